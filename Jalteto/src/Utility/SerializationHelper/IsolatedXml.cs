using System.IO;
using System.IO.IsolatedStorage;
using System.Runtime.Serialization;

namespace Utility.SerializationHelper
{
    /// <summary>
    /// Reads and writes one object as XML in isolated storage, for the serializers beside it.
    /// </summary>
    internal static class IsolatedXml
    {
        public static void Save<TData>(string path, TData data)
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            using (Stream stream = store.OpenFile(path, FileMode.Create))
            {
                new DataContractSerializer(typeof(TData)).WriteObject(stream, data);
            }
        }

        /// <summary>
        /// False when nothing has been saved at the path.
        /// </summary>
        public static bool TryLoad<TData>(string path, out TData data)
        {
            data = default(TData);
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (!store.FileExists(path))
                {
                    return false;
                }
                using (Stream stream = store.OpenFile(path, FileMode.Open, FileAccess.Read))
                {
                    data = (TData)new DataContractSerializer(typeof(TData)).ReadObject(stream);
                    return true;
                }
            }
        }
    }
}
