/*
 * Small working replacement for Wintellect.Sterling (an object database for the phone that no
 * registry serves), holding only the members the app calls. A database instance names its tables
 * by type and the key function of each table definition. Save serializes a record's public
 * properties (and registered serializers' types) into bytes kept under its key, so Load hands back
 * a fresh copy; Delete removes it and Query lists the keys. Records live in memory, as with
 * Sterling's memory driver, so Flush has nothing left to write.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Wintellect.Sterling.Database;
using Wintellect.Sterling.Keys;
using Wintellect.Sterling.Serialization;

namespace Wintellect.Sterling
{
    public interface ISterlingDatabase
    {
        void RegisterSerializer<T>() where T : BaseSerializer, new();
        ISterlingDatabaseInstance RegisterDatabase<T>() where T : BaseDatabaseInstance, new();
    }

    public interface ISterlingDatabaseInstance
    {
        object Save<T>(T instance) where T : class, new();
        T Load<T>(object key) where T : class, new();
        void Delete<T>(T instance) where T : class;
        List<TableKey<T, TKey>> Query<T, TKey>() where T : class, new();
        void Flush();
    }

    public class SterlingEngine : ISterlingDatabase
    {
        private readonly List<BaseSerializer> serializers = new List<BaseSerializer>();

        public ISterlingDatabase SterlingDatabase
        {
            get { return this; }
        }

        /// <summary>
        /// Does nothing in this stub, so databases can be registered without calling it. Sterling's
        /// engine has to be activated before RegisterDatabase.
        /// </summary>
        public void Activate()
        {
        }

        public void RegisterSerializer<T>() where T : BaseSerializer, new()
        {
            serializers.Add(new T());
        }

        public ISterlingDatabaseInstance RegisterDatabase<T>() where T : BaseDatabaseInstance, new()
        {
            T database = new T();
            database.Register(new RecordSerializer(serializers));
            return database;
        }
    }
}

namespace Wintellect.Sterling.Keys
{
    public class TableKey<T, TKey>
    {
        internal TableKey(TKey key)
        {
            Key = key;
        }

        public TKey Key { get; private set; }
    }
}

namespace Wintellect.Sterling.Database
{
    public interface ITableDefinition
    {
        Type TableType { get; }
        object FetchKey(object instance);
    }

    internal class TableDefinition<T, TKey> : ITableDefinition where T : class, new()
    {
        private readonly Func<T, TKey> keyFunction;

        public TableDefinition(Func<T, TKey> keyFunction)
        {
            this.keyFunction = keyFunction;
        }

        public Type TableType
        {
            get { return typeof(T); }
        }

        public object FetchKey(object instance)
        {
            return keyFunction((T)instance);
        }
    }

    public abstract class BaseDatabaseInstance : ISterlingDatabaseInstance
    {
        private readonly Dictionary<Type, ITableDefinition> tables = new Dictionary<Type, ITableDefinition>();
        private readonly Dictionary<Type, Dictionary<object, byte[]>> records = new Dictionary<Type, Dictionary<object, byte[]>>();
        private RecordSerializer serializer;

        public abstract string Name { get; }

        protected abstract List<ITableDefinition> _RegisterTables();

        protected ITableDefinition CreateTableDefinition<T, TKey>(Func<T, TKey> keyFunction) where T : class, new()
        {
            return new TableDefinition<T, TKey>(keyFunction);
        }

        internal void Register(RecordSerializer recordSerializer)
        {
            serializer = recordSerializer;
            foreach (ITableDefinition table in _RegisterTables())
            {
                tables.Add(table.TableType, table);
                records.Add(table.TableType, new Dictionary<object, byte[]>());
            }
        }

        private Dictionary<object, byte[]> Table(Type type)
        {
            return records[type];
        }

        /// <summary>
        /// Stores the whole object graph as one record and runs no triggers. Sterling, by contrast,
        /// saves referenced objects that have their own table separately and calls a registered
        /// trigger's BeforeSave and AfterSave.
        /// </summary>
        public object Save<T>(T instance) where T : class, new()
        {
            object key = tables.ContainsKey(typeof(T)) ? tables[typeof(T)].FetchKey(instance) : null;
            byte[] data = serializer.ToBytes(instance, typeof(T));
            lock (records)
            {
                Table(typeof(T))[key] = data;
            }
            return key;
        }

        public T Load<T>(object key) where T : class, new()
        {
            byte[] data;
            lock (records)
            {
                if (!Table(typeof(T)).TryGetValue(key, out data))
                {
                    return null;
                }
            }
            return (T)serializer.FromBytes(data, typeof(T));
        }

        public void Delete<T>(T instance) where T : class
        {
            lock (records)
            {
                Table(typeof(T)).Remove(tables[typeof(T)].FetchKey(instance));
            }
        }

        public List<TableKey<T, TKey>> Query<T, TKey>() where T : class, new()
        {
            lock (records)
            {
                return Table(typeof(T)).Keys.Select(key => new TableKey<T, TKey>((TKey)key)).ToList();
            }
        }

        public void Flush()
        {
        }
    }

    /// <summary>
    /// Nothing in this stub calls these methods, because a database instance here offers no way to
    /// register a trigger. Sterling runs them around Save and Delete.
    /// </summary>
    public abstract class BaseSterlingTrigger<T, TKey> where T : class, new()
    {
        public abstract bool BeforeSave(T instance);
        public abstract void AfterSave(T instance);
        public abstract bool BeforeDelete(TKey key);
    }
}
