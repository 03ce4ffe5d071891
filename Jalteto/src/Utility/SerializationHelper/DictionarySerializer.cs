using System.Collections.Generic;

namespace Utility.SerializationHelper
{
    /// <summary>
    /// A dictionary saved as XML in isolated storage.
    /// </summary>
    public class DictionarySerializer<K, V>
    {
        public Dictionary<K, V> Dictionary { get; set; }

        public void SaveXML(string path)
        {
            IsolatedXml.Save(path, Dictionary);
        }

        /// <summary>
        /// Null when nothing has been saved at the path.
        /// </summary>
        public static DictionarySerializer<K, V> LoadXML(string path)
        {
            Dictionary<K, V> dictionary;
            if (!IsolatedXml.TryLoad(path, out dictionary))
            {
                return null;
            }
            return new DictionarySerializer<K, V>() { Dictionary = dictionary };
        }
    }
}
