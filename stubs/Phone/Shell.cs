// Stand-in for the phone's live tiles (Microsoft.Phone.Shell.ShellTile and the tile data kinds, their text
// fields only: the faces the phone draws from images are not rebuilt here): the list of pinned tiles,
// the app's main tile always first, kept in the isolated store file "__ShellTiles" (JSON: each tile's
// navigation URI and its last tile data with that data's type).
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Microsoft.Phone.Shell
{
    public abstract class ShellTileData
    {
        public string Title { get; set; }
    }

    /// <summary>The tile of phones before 7.8: front title, back title and back text.</summary>
    public class StandardTileData : ShellTileData
    {
        public string BackTitle { get; set; }
        public string BackContent { get; set; }
    }

    /// <summary>The flip tile of 7.8 and later: as the standard tile, plus the back text of the wide size.</summary>
    public class FlipTileData : ShellTileData
    {
        public string BackTitle { get; set; }
        public string BackContent { get; set; }
        public string WideBackContent { get; set; }
    }

    public sealed class ShellTile
    {
        const string FileName = "__ShellTiles";
        static List<ShellTile> tiles;
        static int loadedGeneration = -1;

        ShellTile(Uri navigationUri, ShellTileData data)
        {
            NavigationUri = navigationUri;
            Data = data;
        }

        public Uri NavigationUri { get; private set; }

        /// <summary>What the tile shows now: the data it was last created or updated with.</summary>
        public ShellTileData Data { get; private set; }

        public static IEnumerable<ShellTile> ActiveTiles
        {
            get { return Tiles.ToList(); }
        }

        static List<ShellTile> Tiles
        {
            get
            {
                if (loadedGeneration != Emulator.Generation)
                {
                    loadedGeneration = Emulator.Generation;
                    string saved = Emulator.ReadFile(FileName);
                    tiles = saved == null ? new List<ShellTile> { new ShellTile(new Uri("/", UriKind.Relative), null) }
                        : JArray.Parse(saved).Select(t => new ShellTile(new Uri((string)t["Uri"], UriKind.Relative),
                            t["Type"].Type == JTokenType.Null ? null : (ShellTileData)t["Data"].ToObject(Type.GetType((string)t["Type"])))).ToList();
                }
                return tiles;
            }
        }

        static void Save()
        {
            JArray list = new JArray(Tiles.Select(t => new JObject(new JProperty("Uri", t.NavigationUri.OriginalString),
                new JProperty("Type", t.Data == null ? null : t.Data.GetType().AssemblyQualifiedName),
                new JProperty("Data", t.Data == null ? null : JToken.FromObject(t.Data)))));
            Emulator.WriteFile(FileName, list.ToString(Formatting.None));
        }

        /// <summary>Pins a secondary tile; the phone refuses a second tile with the same URI.</summary>
        public static void Create(Uri navigationUri, ShellTileData initialData)
        {
            if (Tiles.Any(t => t.NavigationUri.OriginalString == navigationUri.OriginalString))
            {
                throw new InvalidOperationException("Tiles can only be created when the application is in the foreground or a tile with this uri already exists");
            }
            Tiles.Add(new ShellTile(navigationUri, initialData));
            Save();
        }

        public void Update(ShellTileData data)
        {
            Data = data;
            Save();
        }

        /// <summary>Unpins a secondary tile; the main tile cannot be deleted.</summary>
        public void Delete()
        {
            if (NavigationUri.OriginalString == "/") throw new InvalidOperationException("The application tile cannot be deleted.");
            Tiles.RemoveAll(t => t.NavigationUri.OriginalString == NavigationUri.OriginalString);
            Save();
        }
    }
}
