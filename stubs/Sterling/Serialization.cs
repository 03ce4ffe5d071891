/*
 * Serialization part of the Wintellect.Sterling replacement: the serializer base class that
 * extension serializers derive from, its exception, and the record serializer that writes a
 * record's public read-write properties (values, strings, dates, enums, lists, dictionaries, nested
 * objects, and whatever a registered serializer can serialize) to a BinaryWriter and reads them back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Wintellect.Sterling.Exceptions;

namespace Wintellect.Sterling.Serialization
{
    public interface ISterlingSerializer
    {
        bool CanSerialize(Type targetType);
        void Serialize(object target, BinaryWriter writer);
        object Deserialize(Type type, BinaryReader reader);
    }

    public abstract class BaseSerializer : ISterlingSerializer
    {
        public abstract bool CanSerialize(Type targetType);
        public abstract void Serialize(object target, BinaryWriter writer);
        public abstract object Deserialize(Type type, BinaryReader reader);
    }

    internal class RecordSerializer
    {
        private readonly List<BaseSerializer> serializers;

        public RecordSerializer(List<BaseSerializer> serializers)
        {
            this.serializers = serializers;
        }

        public byte[] ToBytes(object instance, Type type)
        {
            MemoryStream stream = new MemoryStream();
            Write(new BinaryWriter(stream), instance, type);
            return stream.ToArray();
        }

        public object FromBytes(byte[] data, Type type)
        {
            return Read(new BinaryReader(new MemoryStream(data)), type);
        }

        /// <summary>
        /// Takes every public read-write instance property that has no index parameters. Properties
        /// marked with Sterling's SterlingIgnore attribute are therefore written here too, while
        /// real Sterling skips them.
        /// </summary>
        private static IEnumerable<PropertyInfo> Properties(Type type)
        {
            return type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0);
        }

        private BaseSerializer Custom(Type type)
        {
            return serializers.FirstOrDefault(s => s.CanSerialize(type));
        }

        // A property whose declared type could hold a subclass records the actual type.
        private bool NeedsTypeName(Type declared)
        {
            return !declared.IsValueType && !declared.IsSealed && Custom(declared) == null;
        }

        private void Write(BinaryWriter writer, object value, Type declared)
        {
            writer.Write(value != null);
            if (value == null)
            {
                return;
            }
            Type type = value.GetType();
            if (NeedsTypeName(declared))
            {
                writer.Write(type.AssemblyQualifiedName);
            }
            BaseSerializer custom = Custom(type);
            if (custom != null)
            {
                custom.Serialize(value, writer);
            }
            else if (type.IsEnum)
            {
                writer.Write(Convert.ToInt64(value));
            }
            else if (type == typeof(string) || type.IsPrimitive || type == typeof(decimal))
            {
                writer.Write(Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture));
            }
            else if (type == typeof(DateTime))
            {
                writer.Write(((DateTime)value).ToBinary());
            }
            else if (value is IDictionary)
            {
                IDictionary dictionary = (IDictionary)value;
                Type[] arguments = type.GetGenericArguments();
                writer.Write(dictionary.Count);
                foreach (DictionaryEntry entry in dictionary)
                {
                    Write(writer, entry.Key, arguments[0]);
                    Write(writer, entry.Value, arguments[1]);
                }
            }
            else if (value is IList)
            {
                IList list = (IList)value;
                writer.Write(list.Count);
                foreach (object item in list)
                {
                    Write(writer, item, type.GetGenericArguments()[0]);
                }
            }
            else if (type.IsClass && type.GetConstructor(Type.EmptyTypes) != null)
            {
                foreach (PropertyInfo property in Properties(type))
                {
                    Write(writer, property.GetValue(value), property.PropertyType);
                }
            }
            else
            {
                throw new SterlingSerializerException(null, type);
            }
        }

        private object Read(BinaryReader reader, Type declared)
        {
            if (!reader.ReadBoolean())
            {
                return null;
            }
            Type type = NeedsTypeName(declared) ? Type.GetType(reader.ReadString(), true) : declared;
            BaseSerializer custom = Custom(type);
            if (custom != null)
            {
                return custom.Deserialize(type, reader);
            }
            if (type.IsEnum)
            {
                return Enum.ToObject(type, reader.ReadInt64());
            }
            if (type == typeof(string) || type.IsPrimitive || type == typeof(decimal))
            {
                return Convert.ChangeType(reader.ReadString(), type, System.Globalization.CultureInfo.InvariantCulture);
            }
            if (type == typeof(DateTime))
            {
                return DateTime.FromBinary(reader.ReadInt64());
            }
            object instance = Activator.CreateInstance(type);
            if (instance is IDictionary)
            {
                Type[] arguments = type.GetGenericArguments();
                int count = reader.ReadInt32();
                for (int i = 0; i < count; i++)
                {
                    object key = Read(reader, arguments[0]);
                    ((IDictionary)instance)[key] = Read(reader, arguments[1]);
                }
            }
            else if (instance is IList)
            {
                int count = reader.ReadInt32();
                for (int i = 0; i < count; i++)
                {
                    ((IList)instance).Add(Read(reader, type.GetGenericArguments()[0]));
                }
            }
            else
            {
                foreach (PropertyInfo property in Properties(type))
                {
                    property.SetValue(instance, Read(reader, property.PropertyType));
                }
            }
            return instance;
        }
    }
}

namespace Wintellect.Sterling.Exceptions
{
    public class SterlingSerializerException : Exception
    {
        public SterlingSerializerException(Serialization.ISterlingSerializer serializer, Type targetType)
            : base(string.Format("The serializer {0} cannot serialize {1}.", serializer == null ? "(none)" : serializer.GetType().Name, targetType.FullName))
        {
        }
    }
}
