// Part of the stand-in for the Windows Phone platform: not an SDK type. It plays the phone's part of
// wiping an app's data, so that a test can begin from a known store.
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
    }
}
