using System.IO.IsolatedStorage;

namespace Utility.IsolatedHelper
{
    /// <summary>
    /// Small values kept in the application settings, and folders made on demand in isolated storage.
    /// </summary>
    public class IsoFileHelper
    {
        public static string GetIsolateStorageByStr(string key)
        {
            string value;
            IsolatedStorageSettings.ApplicationSettings.TryGetValue(key, out value);
            return value;
        }

        public static void AddIsolateStorageObj(string key, object value)
        {
            IsolatedStorageSettings.ApplicationSettings[key] = value;
            IsolatedStorageSettings.ApplicationSettings.Save();
        }

        public static void clearIsolateStorageObj(string key)
        {
            IsolatedStorageSettings.ApplicationSettings.Remove(key);
            IsolatedStorageSettings.ApplicationSettings.Save();
        }

        /// <summary>
        /// Creates the folder when it is missing; true when it was already there.
        /// </summary>
        public static bool DirectoryExists(string path)
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (store.DirectoryExists(path))
                {
                    return true;
                }
                store.CreateDirectory(path);
                return false;
            }
        }
    }
}
