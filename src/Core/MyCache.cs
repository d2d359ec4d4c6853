/*
 * Keeps each string in its own isolated-storage file named by the key, opening the application's
 * user store anew on every call. Set takes the value first and the key second, and replaces any
 * earlier file. Get reads the whole file and throws for a key never set, so ContainKey is the test
 * to make first.
 */
using System.IO;
using System.IO.IsolatedStorage;

namespace WP7Quavotro.Core
{
    /// <summary>
    /// Small text values kept in isolated storage, one file a key, so that they outlive a restart.
    /// </summary>
    public static class MyCache
    {
        public static bool ContainKey(string key)
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                return store.FileExists(key);
            }
        }

        public static string Get(string key)
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            using (StreamReader reader = new StreamReader(store.OpenFile(key, FileMode.Open)))
            {
                return reader.ReadToEnd();
            }
        }

        public static void Set(string value, string key)
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            using (StreamWriter writer = new StreamWriter(store.CreateFile(key)))
            {
                writer.Write(value);
            }
        }
    }
}
