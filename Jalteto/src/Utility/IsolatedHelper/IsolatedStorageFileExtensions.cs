/*
 * Empties a folder tree in isolated storage depth first: files go first, then each sub-folder is
 * purged before it is deleted.
 */
using System.IO;
using System.IO.IsolatedStorage;

namespace Utility
{
    public static class IsolatedStorageFileExtensions
    {
        /// <summary>
        /// Deletes every file and sub-folder under the folder, keeping the folder itself.
        /// </summary>
        public static void PurgeDirectory(this IsolatedStorageFile store, string path)
        {
            // A null, empty or missing path does nothing.
            if (string.IsNullOrEmpty(path) || !store.DirectoryExists(path))
            {
                return;
            }
            // The "*" pattern returns bare names, so each one is joined back to the path before
            // deleting.
            foreach (string file in store.GetFileNames(Path.Combine(path, "*")))
            {
                store.DeleteFile(Path.Combine(path, file));
            }
            foreach (string directory in store.GetDirectoryNames(Path.Combine(path, "*")))
            {
                string subPath = Path.Combine(path, directory);
                store.PurgeDirectory(subPath);
                // The sub-folder is deleted only after the recursive purge has emptied it.
                store.DeleteDirectory(subPath);
            }
        }
    }
}
