/*
 * Writes values in PHP serialize() text and reads them back. Writer builds the text in a
 * StringBuilder, while Reader works over bytes, because s: lengths count bytes in the serializer's
 * Encoding. Both sides give every value a number from 1 in the order the values are met, nulls,
 * scalars and list items included. Array index keys and member name keys do not get a number, so
 * r:n on the writer side names the same object the reader stored under n. Parse throws unless
 * every byte is consumed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Text;

namespace Garberex.Serialization
{
    /// <summary>
    /// PHP serialize() text of public properties and fields: N; b:1; i:5; d:0.5; s:len:"text"; (len in bytes of the encoding),
    /// a:n:{i:0;value...} for arrays and lists, O:len:"Class":n:{s:len:"Name";value...} for objects, r:n; for an object
    /// already written (n counts the values, from 1). A class whose type is not the declared one is named by its full type name.
    /// </summary>
    public class PHPSerializer : SerializerBase
    {
        public PHPSerializer() : this(Encoding.UTF8) { }

        public PHPSerializer(Encoding encoding) : base(encoding) { }

        /// <summary>
        /// A new Writer per call, so value numbering starts at 1 each time.
        /// </summary>
        protected override string SerializeString(object value, Type type)
        {
            var writer = new Writer(Encoding);
            writer.Write(value, type);
            return writer.Text.ToString();
        }

        protected override object DeserializeString(string text, Type type)
        {
            // The text is turned into bytes, so string lengths can be checked as byte counts.
            return Parse(Encoding.GetBytes(text), type);
        }

        /// <summary>
        /// The whole stream is copied into memory, because Reader indexes bytes directly.
        /// </summary>
        protected override object Deserialize(Stream stream, Type type)
        {
            var bytes = new MemoryStream();
            stream.CopyTo(bytes);
            return Parse(bytes.ToArray(), type);
        }

        private object Parse(byte[] bytes, Type type)
        {
            var reader = new Reader(bytes, Encoding);
            object value = reader.Read(type);
            if (reader.Position != bytes.Length) throw new SerializationException("Unexpected data at " + reader.Position + ".");
            return value;
        }

        private sealed class Writer
        {
            public readonly StringBuilder Text = new StringBuilder();
            private readonly Encoding _Encoding;
            private readonly Dictionary<object, int> _Objects = new Dictionary<object, int>(ReferenceComparer.Instance);
            /// <summary>
            /// Counts every value written; member name keys go through WriteString, not Write, so
            /// they are not counted.
            /// </summary>
            private int _Count;

            public Writer(Encoding encoding) { _Encoding = encoding; }

            public void Write(object value, Type declared)
            {
                // Counted before the null check, just as Reader counts at the start of Read.
                _Count++;
                if (value == null) { Text.Append("N;"); return; }
                Type type = value.GetType();
                // Strings, chars and dates are all written as s:. Reader returns the text for
                // object or string, and parses it for any other declared type.
                if (value is string || value is char || value is DateTime) WriteString(value is string ? (string)value : ScalarToString(value));
                else if (value is bool) Text.Append("b:").Append((bool)value ? 1 : 0).Append(';');
                else if (value is double || value is float || value is decimal) Text.Append("d:").Append(ScalarToString(value)).Append(';');
                else if (IsScalar(type)) Text.Append("i:").Append(ScalarToString(value)).Append(';');
                else if (value is IList)
                {
                    var list = (IList)value;
                    Type itemType = ItemType(type);
                    // Example: a list holding 5 and "x" gives a:2:{i:0;i:5;i:1;s:1:"x";}.
                    Text.Append("a:").Append(list.Count).Append(":{");
                    for (int i = 0; i < list.Count; i++)
                    {
                        Text.Append("i:").Append(i).Append(';');
                        Write(list[i], itemType);
                    }
                    Text.Append('}');
                }
                else
                {
                    int index;
                    // Reference types are recorded under _Count, which has already counted this
                    // value. So a top-level object is 1, and a later repeat of it becomes r:1;.
                    if (!type.IsValueType)
                    {
                        if (_Objects.TryGetValue(value, out index)) { Text.Append("r:").Append(index).Append(';'); return; }
                        _Objects.Add(value, _Count);
                    }
                    var members = Member.Of(type);
                    Text.Append("O:");
                    // The class name is the short Name when the type is the declared one,
                    // otherwise TypeName(type). Reader accepts the declared type's Name or
                    // FullName and resolves anything else.
                    WriteString(type == declared ? type.Name : TypeName(type), false);
                    Text.Append(':').Append(members.Length).Append(":{");
                    foreach (var member in members)
                    {
                        WriteString(member.Name);
                        Write(member.Get(value), member.Type);
                    }
                    Text.Append('}');
                }
            }

            /// <summary>
            /// A class name (asValue false) gets neither the s: prefix nor the closing ';'.
            /// </summary>
            private void WriteString(string value, bool asValue = true)
            {
                if (asValue) Text.Append("s:");
                // The text is not escaped. Reader finds its end by the byte length, so quotes
                // inside it are harmless; e.g. "é" in UTF-8 gives s:2:"é";.
                Text.Append(_Encoding.GetByteCount(value)).Append(":\"").Append(value).Append('"');
                if (asValue) Text.Append(';');
            }
        }

        private sealed class Reader
        {
            private readonly byte[] _Bytes;
            private readonly Encoding _Encoding;
            private readonly Dictionary<int, object> _Objects = new Dictionary<int, object>();
            private int _Count;
            public int Position;

            public Reader(byte[] bytes, Encoding encoding) { _Bytes = bytes; _Encoding = encoding; }

            public object Read(Type declared)
            {
                // The number is taken before any nested value is read, matching the order in which
                // Writer counted.
                int number = ++_Count;
                Type type = Nullable.GetUnderlyingType(declared) ?? declared;
                char tag = (char)_Bytes[Position++];
                if (tag == 'N') { Expect(';'); return null; }
                Expect(':');
                switch (tag)
                {
                    // Only the token "1" counts as true.
                    case 'b': return Token(';') == "1";
                    case 'i': return ParseScalar(Token(';'), type == typeof(object) ? typeof(long) : type);
                    case 'd': return ParseScalar(Token(';'), type == typeof(object) ? typeof(double) : type);
                    // The number must belong to an object already read, or the lookup throws.
                    case 'r': return _Objects[int.Parse(Token(';'))];
                    case 's':
                        string text = String();
                        Expect(';');
                        return type == typeof(object) || type == typeof(string) ? text : ParseScalar(text, type);
                    case 'a':
                        Type itemType = ItemType(type);
                        var items = new List<object>();
                        int count = int.Parse(Token(':'));
                        Expect('{');
                        for (int i = 0; i < count; i++)
                        {
                            // Index keys are read and dropped; items keep stream order.
                            Key();
                            items.Add(Read(itemType));
                        }
                        Expect('}');
                        return ToList(items, type);
                    case 'O':
                        string name = String();
                        // Any other name is resolved as a type name.
                        if (name != type.Name && name != type.FullName) type = ResolveType(name);
                        Expect(':');
                        object value = CreateInstance(type);
                        // Stored before its members are read, so a member holding r: of this
                        // object gets the instance itself.
                        if (!type.IsValueType) _Objects[number] = value;
                        int members = int.Parse(Token(':'));
                        Expect('{');
                        for (int i = 0; i < members; i++)
                        {
                            // Member keys are matched to members by name, so the order of members
                            // in the data does not matter.
                            var member = Member.Find(type, Key());
                            member.Set(ref value, Read(member.Type));
                        }
                        Expect('}');
                        return value;
                }
                throw new SerializationException("Unknown type tag '" + tag + "'.");
            }

            /// <summary>An array key (i:n; or s:len:"text";) as text.</summary>
            private string Key()
            {
                // Keys go through neither Read nor _Count, which keeps reference numbers in step
                // with Writer.
                char tag = (char)_Bytes[Position++];
                Expect(':');
                if (tag == 'i') return Token(';');
                // Position - 2 points back at the tag byte.
                if (tag != 's') throw new SerializationException("Key expected at " + (Position - 2) + ".");
                string key = String();
                Expect(';');
                return key;
            }

            /// <summary>len:"text" with len in bytes.</summary>
            private string String()
            {
                // Checks the byte length against the remaining bytes, decodes exactly that many,
                // then requires the closing quote.
                int length = int.Parse(Token(':'));
                Expect('"');
                if (length < 0 || length > _Bytes.Length - Position) throw new SerializationException("Invalid string length " + length + ".");
                string text = _Encoding.GetString(_Bytes, Position, length);
                Position += length;
                Expect('"');
                return text;
            }

            /// <summary>The text up to end, stepping over end.</summary>
            private string Token(char end)
            {
                // Scans to the end char and decodes the bytes as ASCII, leaving Position just past
                // the end char.
                int start = Position;
                while (_Bytes[Position] != end) Position++;
                return Encoding.ASCII.GetString(_Bytes, start, Position++ - start);
            }

            private void Expect(char c)
            {
                // Compares one byte with c and steps past it.
                if (_Bytes[Position++] != c) throw new SerializationException("'" + c + "' expected at " + (Position - 1) + ".");
            }
        }
    }
}
