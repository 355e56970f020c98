/*
 * Writes an object graph to a binary stream and reads it back. WriteValue and ReadValue recurse
 * through values in the same order, and each value begins with a one-byte tag that tells the
 * reader which type follows. The value itself then follows: primitives by TypeCode, enums as
 * Int64, byte arrays with a length prefix, dictionaries and lists as a count and then their items,
 * and any other object as the fields from FieldsOf in a fixed order. No names are written, so the
 * reader depends on both sides seeing the same field layout for each type.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;

namespace Garberex.Serialization
{
    /// <summary>
    /// Binary format of the object graph: every value starts with a tag (null, the declared type, a TypeCode, or a type name),
    /// so object and object[] members keep their runtime types. Classes need not be [Serializable]: all instance fields,
    /// private ones too, are written, but [NonSerialized], [Ignore] and delegate fields; arrays, lists and dictionaries
    /// are written as their items. Strings use the serializer's encoding.
    /// </summary>
    public class FastBinarySerializer : SerializerBase
    {
        /// <summary>
        /// NullTag has no payload. DeclaredTag means the runtime type equals the type the caller
        /// expects, so nothing more is needed. CodeTag is followed by one TypeCode byte. NamedTag
        /// is followed by a type name string, which the reader resolves through ResolveType.
        /// </summary>
        private const byte NullTag = 0, DeclaredTag = 1, CodeTag = 2, NamedTag = 3;

        /// <summary>
        /// Shared by all instances and threads; the field list is computed once per type through
        /// GetOrAdd.
        /// </summary>
        private static readonly ConcurrentDictionary<Type, FieldInfo[]> FieldCache = new ConcurrentDictionary<Type, FieldInfo[]>();

        public FastBinarySerializer() : this(Encoding.UTF8) { }

        public FastBinarySerializer(Encoding encoding) : base(encoding) { }

        // The top value is written as an object, so any reader type that fits it reads it.
        protected override void Serialize(Stream stream, object value, Type type)
        {
            // leaveOpen is true, so disposing the writer leaves the caller's stream open.
            using (var writer = new BinaryWriter(stream, Encoding, true)) WriteValue(writer, value, typeof(object));
        }

        protected override object Deserialize(Stream stream, Type type)
        {
            // The declared type is object here, so the leading tag must carry the real type.
            using (var reader = new BinaryReader(stream, Encoding, true)) return ReadValue(reader, typeof(object));
        }

        /// <summary>
        /// Walks from the type up its base chain, stopping before object. DeclaredOnly takes each
        /// level's own fields once, including private fields of base classes, with derived fields
        /// coming before base fields. The reader sets fields in this same order, so adding,
        /// removing or reordering fields makes earlier data unreadable.
        /// </summary>
        private static FieldInfo[] FieldsOf(Type type)
        {
            return FieldCache.GetOrAdd(type, t =>
            {
                var fields = new List<FieldInfo>();
                for (; t != null && t != typeof(object); t = t.BaseType)
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (!f.IsNotSerialized && !f.IsDefined(typeof(IgnoreAttribute), false) && !typeof(Delegate).IsAssignableFrom(f.FieldType)) fields.Add(f);
                return fields.ToArray();
            });
        }

        private void WriteValue(BinaryWriter writer, object value, Type declared)
        {
            if (value == null) { writer.Write(NullTag); return; }
            Type type = value.GetType();
            TypeCode code = Type.GetTypeCode(type);
            // Example: an int in an int field gets DeclaredTag and then 4 bytes. An int in an
            // object field gets CodeTag, the byte 9 (TypeCode.Int32) and then 4 bytes. Codes at or
            // below DBNull (Empty, Object, DBNull) and enums go by name, because an enum's
            // TypeCode is that of its underlying integer and would lose the enum type.
            if (type == declared) writer.Write(DeclaredTag);
            else if (code > TypeCode.DBNull && !type.IsEnum) { writer.Write(CodeTag); writer.Write((byte)code); }
            else { writer.Write(NamedTag); writer.Write(TypeName(type)); }

            // Every enum takes 8 bytes whatever its underlying size; ReadValue turns them back
            // with Enum.ToObject.
            if (type.IsEnum) { writer.Write(Convert.ToInt64(value)); return; }
            switch (code)
            {
                case TypeCode.Boolean: writer.Write((bool)value); return;
                // Written as a 16-bit code unit, so a char always takes 2 bytes rather than going
                // through the writer's encoding.
                case TypeCode.Char: writer.Write((ushort)(char)value); return;
                case TypeCode.SByte: writer.Write((sbyte)value); return;
                case TypeCode.Byte: writer.Write((byte)value); return;
                case TypeCode.Int16: writer.Write((short)value); return;
                case TypeCode.UInt16: writer.Write((ushort)value); return;
                case TypeCode.Int32: writer.Write((int)value); return;
                case TypeCode.UInt32: writer.Write((uint)value); return;
                case TypeCode.Int64: writer.Write((long)value); return;
                case TypeCode.UInt64: writer.Write((ulong)value); return;
                case TypeCode.Single: writer.Write((float)value); return;
                case TypeCode.Double: writer.Write((double)value); return;
                case TypeCode.Decimal: writer.Write((decimal)value); return;
                // ToBinary keeps the DateTimeKind along with the ticks.
                case TypeCode.DateTime: writer.Write(((DateTime)value).ToBinary()); return;
                // BinaryWriter writes a length prefix, then the string in the serializer's
                // encoding.
                case TypeCode.String: writer.Write((string)value); return;
            }
            // Written as a length and then raw bytes. Other arrays take the IList branch below as
            // a count plus tagged items, which is the layout the reader's IsArray branch expects.
            if (value is byte[])
            {
                writer.Write(((byte[])value).Length);
                writer.Write((byte[])value);
            }
            else if (value is IDictionary)
            {
                var dictionary = (IDictionary)value;
                // For a generic dictionary the key and value types are the declared ones, so
                // matching items get the short DeclaredTag. A non-generic dictionary gives object
                // twice, so each item carries its own type.
                Type[] itemTypes = DictionaryTypes(type);
                writer.Write(dictionary.Count);
                foreach (DictionaryEntry entry in dictionary)
                {
                    WriteValue(writer, entry.Key, itemTypes[0]);
                    WriteValue(writer, entry.Value, itemTypes[1]);
                }
            }
            else if (value is IList)
            {
                var list = (IList)value;
                Type itemType = ItemType(type);
                writer.Write(list.Count);
                foreach (var item in list) WriteValue(writer, item, itemType);
            }
            else
            {
                // Any value that is not primitive, byte[], dictionary or list goes here, structs
                // included.
                foreach (var field in FieldsOf(type)) WriteValue(writer, field.GetValue(value), field.FieldType);
            }
        }

        private object ReadValue(BinaryReader reader, Type declared)
        {
            Type type;
            switch (reader.ReadByte())
            {
                case NullTag: return null;
                case DeclaredTag: type = declared; break;
                // The byte is turned back into a type by name, e.g. 9 gives "System.Int32";
                // throwOnError makes an unknown code raise.
                case CodeTag: type = Type.GetType("System." + (TypeCode)reader.ReadByte(), true); break;
                case NamedTag: type = ResolveType(reader.ReadString()); break;
                default: throw new SerializationException("Unknown value tag.");
            }

            if (type.IsEnum) return Enum.ToObject(type, reader.ReadInt64());
            switch (Type.GetTypeCode(type))
            {
                case TypeCode.Boolean: return reader.ReadBoolean();
                case TypeCode.Char: return (char)reader.ReadUInt16();
                case TypeCode.SByte: return reader.ReadSByte();
                case TypeCode.Byte: return reader.ReadByte();
                case TypeCode.Int16: return reader.ReadInt16();
                case TypeCode.UInt16: return reader.ReadUInt16();
                case TypeCode.Int32: return reader.ReadInt32();
                case TypeCode.UInt32: return reader.ReadUInt32();
                case TypeCode.Int64: return reader.ReadInt64();
                case TypeCode.UInt64: return reader.ReadUInt64();
                case TypeCode.Single: return reader.ReadSingle();
                case TypeCode.Double: return reader.ReadDouble();
                case TypeCode.Decimal: return reader.ReadDecimal();
                case TypeCode.DateTime: return DateTime.FromBinary(reader.ReadInt64());
                case TypeCode.String: return reader.ReadString();
            }
            if (type == typeof(byte[])) return reader.ReadBytes(ReadCount(reader));
            if (type.IsArray)
            {
                Type itemType = type.GetElementType();
                // ReadCount limits the size before the array is allocated.
                Array array = Array.CreateInstance(itemType, ReadCount(reader));
                for (int i = 0; i < array.Length; i++) array.SetValue(ReadValue(reader, itemType), i);
                return array;
            }
            // Dictionaries, lists and plain objects are created empty first and then filled from
            // the stream.
            object value = CreateInstance(type);
            if (value is IDictionary)
            {
                Type[] itemTypes = DictionaryTypes(type);
                for (int i = ReadCount(reader); i > 0; i--) ((IDictionary)value).Add(ReadValue(reader, itemTypes[0]), ReadValue(reader, itemTypes[1]));
            }
            else if (value is IList)
            {
                Type itemType = ItemType(type);
                for (int i = ReadCount(reader); i > 0; i--) ((IList)value).Add(ReadValue(reader, itemType));
            }
            else
            {
                // Fields are set in the same order FieldsOf gave when writing.
                foreach (var field in FieldsOf(type)) field.SetValue(value, ReadValue(reader, field.FieldType));
            }
            return value;
        }

        /// <summary>A count that the rest of the stream can hold (each item takes a byte at least).</summary>
        private static int ReadCount(BinaryReader reader)
        {
            // Example: with 10 bytes left in a seekable stream, a count of 1000 throws before
            // anything is allocated. On a stream that cannot seek, only negative counts are
            // rejected.
            int count = reader.ReadInt32();
            Stream stream = reader.BaseStream;
            if (count < 0 || (stream.CanSeek && count > stream.Length - stream.Position)) throw new SerializationException("Invalid item count " + count + ".");
            return count;
        }

        /// <summary>
        /// Takes the generic arguments of the first IDictionary&lt;,&gt; interface found, e.g.
        /// Dictionary&lt;string,int&gt; gives string and int.
        /// </summary>
        private static Type[] DictionaryTypes(Type type)
        {
            foreach (var i in type.GetInterfaces())
                if (i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IDictionary<,>)) return i.GetGenericArguments();
            return new[] { typeof(object), typeof(object) };
        }
    }
}
