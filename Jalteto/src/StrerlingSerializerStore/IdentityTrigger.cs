/*
 * Gives Sterling records of one type automatic integer keys. On construction the trigger reads the
 * largest stored key and continues from one past it. Before each save, any record whose Id is
 * below 1 is stamped with the next number. Deletes are always allowed, and nothing happens after a
 * save.
 */
using System.Linq;
using Wintellect.Sterling;
using Wintellect.Sterling.Database;
using Wintellect.Sterling.Keys;

namespace StrerlingSerializerStore
{
    /// <summary>
    /// Identity Trigger for simple auto identity columns
    /// </summary>
    /// <typeparam name="T">The type of object we're trigging</typeparam>
    public class IdentityTrigger<T> : BaseSterlingTrigger<T, int> where T : class, IBaseModel, new()
    {
        /// <summary>
        /// The current identity index
        /// </summary>
        private static int _idx = 1;

        /// <summary>
        /// Construct an identity trigger
        /// </summary>
        /// <param name="database"></param>
        public IdentityTrigger(ISterlingDatabaseInstance database)
        {
            // load the initial data
            if (database.Query<T, int>().Any())
            {
                // Example: stored keys 3, 7 and 5 make the next id 8; with no records the counter
                // keeps its starting value of 1. The counter is static, so every trigger for the
                // same T shares it.
                IdentityTrigger<T>._idx = (from key in database.Query<T, int>() select key.Key).Max() + 1;
            }
        }

        /// <summary>
        /// Do the <see cref="int"/>
        /// </summary>
        /// <param name="instance"><see cref="T"/></param>
        /// <returns>modified</returns>
        public override bool BeforeSave(T instance)
        {
            // Ids of 1 or more are kept as given, and the counter does not advance for them.
            if (instance.Id < 1)
            {
                instance.Id = IdentityTrigger<T>._idx++;
            }
            return true;
        }

        /// <summary>
        /// After save is called, do nothing
        /// </summary>
        /// <param name="instance"></param>
        public override void AfterSave(T instance)
        {
        }

        /// <summary>
        /// Before the delete is done, always allow
        /// </summary>
        /// <param name="key">the key</param>
        /// <returns>always true</returns>
        public override bool BeforeDelete(int key)
        {
            return true;
        }
    }
}
