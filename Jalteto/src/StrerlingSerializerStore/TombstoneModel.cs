using System.Collections.Generic;

namespace StrerlingSerializerStore
{
    /// <summary>
    /// Model class that is used to serialize an entity.
    /// </summary>
    public class TombstoneModel
    {
        /// <summary>
        /// Base constructor
        /// </summary>
        public TombstoneModel()
        {
            this.State = new Dictionary<string, object>();
        }

        /// <summary>
        /// Gets or sets the type of Sync
        /// </summary>
        public System.Type SyncType { get; set; }

        /// <summary>
        /// Serialized State dictionary
        /// </summary>
        public Dictionary<string, object> State { get; set; }

        /// <summary>
        /// Tries to read from the current state
        /// </summary>
        /// <typeparam name="T">Type</typeparam>
        /// <param name="key">Key</param>
        /// <param name="defaultValue">Default value</param>
        /// <returns>Returns the state object</returns>
        public T TryGet<T>(string key, T defaultValue)
        {
            if (this.State.ContainsKey(key))
            {
                return (T)this.State[key];
            }
            return defaultValue;
        }
    }
}
