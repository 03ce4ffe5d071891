/*
 * Stand-in for the phone's isolated storage (System.IO.IsolatedStorage): the application's store
 * is a folder on this machine, named by the PHONE_ISOLATED_STORAGE environment variable or else
 * IsolatedStore beside the program. As on the phone, both '\' and '/' separate folders and a
 * leading separator means the store's root. IsolatedStorageSettings keeps the application
 * settings in one file in that folder.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace System.IO.IsolatedStorage
{
    public sealed class IsolatedStorageFile : IDisposable
    {
        private readonly string root;

        private IsolatedStorageFile(string root)
        {
            this.root = root;
        }

        public static IsolatedStorageFile GetUserStoreForApplication()
        {
            string root = Environment.GetEnvironmentVariable("PHONE_ISOLATED_STORAGE");
            if (string.IsNullOrEmpty(root))
            {
                root = Path.Combine(AppContext.BaseDirectory, "IsolatedStore");
            }
            Directory.CreateDirectory(root);
            return new IsolatedStorageFile(root);
        }

        internal string FullPath(string path)
        {
            return Path.Combine(root, path.Replace('\\', '/').TrimStart('/'));
        }

        public bool FileExists(string path)
        {
            return File.Exists(FullPath(path));
        }

        public bool DirectoryExists(string dir)
        {
            return Directory.Exists(FullPath(dir));
        }

        public void CreateDirectory(string dir)
        {
            Directory.CreateDirectory(FullPath(dir));
        }

        public void DeleteFile(string file)
        {
            File.Delete(FullPath(file));
        }

        public void DeleteDirectory(string dir)
        {
            Directory.Delete(FullPath(dir));
        }

        public string[] GetFileNames(string searchPattern)
        {
            return Find(searchPattern, Directory.GetFiles);
        }

        public string[] GetDirectoryNames(string searchPattern)
        {
            return Find(searchPattern, Directory.GetDirectories);
        }

        private string[] Find(string searchPattern, Func<string, string, string[]> find)
        {
            string full = FullPath(searchPattern);
            return find(Path.GetDirectoryName(full), Path.GetFileName(full)).Select(Path.GetFileName).ToArray();
        }

        public IsolatedStorageFileStream OpenFile(string path, FileMode mode)
        {
            return OpenFile(path, mode, FileAccess.ReadWrite);
        }

        public IsolatedStorageFileStream OpenFile(string path, FileMode mode, FileAccess access)
        {
            return new IsolatedStorageFileStream(FullPath(path), mode, access);
        }

        public void Dispose()
        {
        }
    }

    public class IsolatedStorageFileStream : FileStream
    {
        /// <summary>
        /// Shares the file for reading, writing and deleting, so a second open of the same file
        /// succeeds here. The library's OpenFile opens with FileShare.None, so such a second open
        /// fails there.
        /// </summary>
        internal IsolatedStorageFileStream(string fullPath, FileMode mode, FileAccess access)
            : base(fullPath, mode, access, FileShare.ReadWrite | FileShare.Delete)
        {
        }
    }

    public sealed class IsolatedStorageSettings
    {
        private const string SettingsFile = "__ApplicationSettings";
        private static IsolatedStorageSettings applicationSettings;
        private readonly Dictionary<string, object> values;

        private IsolatedStorageSettings(Dictionary<string, object> values)
        {
            this.values = values;
        }

        public static IsolatedStorageSettings ApplicationSettings
        {
            get
            {
                if (applicationSettings == null)
                {
                    Dictionary<string, object> values = new Dictionary<string, object>();
                    IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication();
                    if (store.FileExists(SettingsFile))
                    {
                        using (Stream stream = store.OpenFile(SettingsFile, FileMode.Open, FileAccess.Read))
                        {
                            values = (Dictionary<string, object>)Serializer().ReadObject(stream);
                        }
                    }
                    applicationSettings = new IsolatedStorageSettings(values);
                }
                return applicationSettings;
            }
        }

        private static DataContractSerializer Serializer()
        {
            return new DataContractSerializer(typeof(Dictionary<string, object>));
        }

        public object this[string key]
        {
            set { values[key] = value; }
        }

        public bool TryGetValue<T>(string key, out T value)
        {
            object stored;
            if (values.TryGetValue(key, out stored) && stored is T)
            {
                value = (T)stored;
                return true;
            }
            value = default(T);
            return false;
        }

        public bool Remove(string key)
        {
            return values.Remove(key);
        }

        /// <summary>
        /// Writes the settings file only when called. On the phone, the application settings are
        /// also saved automatically when the app exits.
        /// </summary>
        public void Save()
        {
            using (Stream stream = IsolatedStorageFile.GetUserStoreForApplication().OpenFile(SettingsFile, FileMode.Create))
            {
                Serializer().WriteObject(stream, values);
            }
        }
    }
}
