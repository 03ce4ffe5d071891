/*
 * Writes a System.Type as its assembly-qualified name and resolves that name back to a Type on
 * read.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using Wintellect.Sterling.Exceptions;
using Wintellect.Sterling.Serialization;

namespace StrerlingSerializerStore
{
    [SuppressMessage("Microsoft.Maintainability", "CA1506")]
    public class TypeSerializer : BaseSerializer
    {
        #region ISterlingSerializer Members

        public override bool CanSerialize(Type targetType)
        {
            // Accepts Type and any subclass of it, such as runtime type objects.
            return typeof(Type).IsAssignableFrom(targetType);
        }

        public override void Serialize(object target, BinaryWriter writer)
        {
            var actualType = target as Type;
            
            if (null == actualType)
            {
                throw new SterlingSerializerException(this, target.GetType());
            }

            // Types without an assembly-qualified name, such as generic type parameters, are
            // rejected.
            if (actualType.AssemblyQualifiedName == null)
            {
                throw new SterlingSerializerException(this, target.GetType());
            }

            // The string is written length-prefixed, which ReadString in Deserialize relies on.
            writer.Write(actualType.AssemblyQualifiedName);
        }

        public override object Deserialize(Type type, BinaryReader reader)
        {
            // Type.GetType yields null, not an exception, for a name it cannot resolve.
            return Type.GetType(reader.ReadString());
        }

        #endregion
    }
}
