using System.Collections.Generic;

namespace Utility.SerializationHelper
{
    /// <summary>
    /// A list saved as XML in isolated storage.
    /// </summary>
    public class CollectionSerializer<T>
    {
        public List<T> ObjectList { get; set; }

        public void SaveXML(string path)
        {
            IsolatedXml.Save(path, ObjectList);
        }

        /// <summary>
        /// Null when nothing has been saved at the path.
        /// </summary>
        public static CollectionSerializer<T> LoadXML(string path)
        {
            List<T> objectList;
            if (!IsolatedXml.TryLoad(path, out objectList))
            {
                return null;
            }
            return new CollectionSerializer<T>() { ObjectList = objectList };
        }
    }
}
