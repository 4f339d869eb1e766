// Part of the stand-in for the Windows Phone platform: not an SDK type. It plays the phone's part of
// wiping an app's data, so that a test can begin from a known store, and reads and writes the files in
// which the other stand-ins keep their state.
using System.IO;
using System.IO.IsolatedStorage;

namespace Microsoft.Phone
{
    public static class Emulator
    {
        /// <summary>Bumped by Reset; stand-ins that cache what the store holds read it again when it changes.</summary>
        public static int Generation { get; private set; }

        /// <summary>Wipes the app's isolated store: files, settings, database contents, tiles, reminders.</summary>
        public static void Reset()
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                store.Remove();
            }
            Generation++;
        }

        /// <summary>The text of a stand-in's file in the isolated store, or null when there is none.</summary>
        internal static string ReadFile(string name)
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (!store.FileExists(name)) return null;
                using (StreamReader reader = new StreamReader(store.OpenFile(name, FileMode.Open, FileAccess.Read)))
                {
                    return reader.ReadToEnd();
                }
            }
        }

        internal static void WriteFile(string name, string text)
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            using (StreamWriter writer = new StreamWriter(store.OpenFile(name, FileMode.Create, FileAccess.Write)))
            {
                writer.Write(text);
            }
        }
    }
}
