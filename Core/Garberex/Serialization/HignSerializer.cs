/*
 * Turns a value into compact text and back. Writer appends to a StringBuilder, and Reader walks
 * the text with a Position cursor. Both sides number reference-type objects from 0 in order of
 * first appearance, so @i points to the same object on both sides. Writer numbers an object before
 * writing its members, and Reader numbers it right after creating it, before reading its members,
 * so cycles resolve. DeserializeString throws unless the whole text is consumed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Text;

namespace Garberex.Serialization
{
    /// <summary>
    /// Compact text format of public properties and fields:
    /// <c>n</c> null; <c>"text"</c> string or char (\ escapes " and \); a bare token for numbers, booleans, enums (as numbers)
    /// and dates; <c>[a,b]</c> arrays and lists; <c>{Name:value,...}</c> objects; <c>@i</c> the i-th object already written
    /// (cyclic and shared references); <c>&lt;TypeName&gt;</c> before a value whose type is not the declared one.
    /// </summary>
    public class HignSerializer : SerializerBase
    {
        public HignSerializer() : this(Encoding.UTF8) { }

        public HignSerializer(Encoding encoding) : base(encoding) { }

        /// <summary>
        /// A new Writer per call, so object numbering starts at 0 each time.
        /// </summary>
        protected override string SerializeString(object value, Type type)
        {
            var writer = new Writer();
            writer.Write(value, type);
            return writer.Text.ToString();
        }

        protected override object DeserializeString(string text, Type type)
        {
            var reader = new Reader(text);
            object value = reader.Read(type);
            // Rejects trailing text after one complete value.
            if (reader.Position != text.Length) throw new SerializationException("Unexpected text at " + reader.Position + ".");
            return value;
        }

        private sealed class Writer
        {
            public readonly StringBuilder Text = new StringBuilder();
            /// <summary>
            /// Maps each object written to its number; the number is the count before adding, so
            /// the first object is 0.
            /// </summary>
            private readonly Dictionary<object, int> _Objects = new Dictionary<object, int>(ReferenceComparer.Instance);

            public void Write(object value, Type declared)
            {
                if (value == null) { Text.Append('n'); return; }
                Type type = value.GetType();
                // Scalars and lists are never numbered. Value types are skipped too, and Reader
                // skips them at the same point, which keeps the indices in step.
                bool isObject = !IsScalar(type) && !(value is IList);
                if (isObject && !type.IsValueType)
                {
                    int index;
                    if (_Objects.TryGetValue(value, out index)) { Text.Append('@').Append(index); return; }
                    _Objects.Add(value, _Objects.Count);
                }
                // Example: an int in an int? member gets no prefix, while an int in an object
                // member is written as its TypeName in angle brackets before the number.
                if (type != declared && type != Nullable.GetUnderlyingType(declared)) Text.Append('<').Append(TypeName(type)).Append('>');

                // A char is written as a one-character string. In an object member the type prefix
                // makes Reader parse it back as a char.
                if (value is string || value is char) WriteString(value.ToString());
                else if (IsScalar(type)) Text.Append(ScalarToString(value));
                else if (value is IList)
                {
                    Type itemType = ItemType(type);
                    Text.Append('[');
                    int i = 0;
                    foreach (var item in (IList)value)
                    {
                        if (i++ > 0) Text.Append(',');
                        Write(item, itemType);
                    }
                    Text.Append(']');
                }
                else
                {
                    Text.Append('{');
                    int i = 0;
                    // Members are written in Member.Of order, but Reader finds them by name.
                    foreach (var member in Member.Of(type))
                    {
                        if (i++ > 0) Text.Append(',');
                        Text.Append(member.Name).Append(':');
                        Write(member.Get(value), member.Type);
                    }
                    Text.Append('}');
                }
            }

            private void WriteString(string value)
            {
                Text.Append('"');
                foreach (char c in value)
                {
                    // Only the quote and the backslash are escaped; any other character, control
                    // characters included, is written as it is.
                    if (c == '"' || c == '\\') Text.Append('\\');
                    Text.Append(c);
                }
                Text.Append('"');
            }
        }

        private sealed class Reader
        {
            private readonly string _Text;
            private readonly List<object> _Objects = new List<object>();
            public int Position;

            public Reader(string text) { _Text = text; }

            public object Read(Type declared)
            {
                // A Nullable declared type is read as its underlying type.
                Type type = Nullable.GetUnderlyingType(declared) ?? declared;
                char c = _Text[Position];
                if (c == 'n') { Position++; return null; }
                // Token steps over the '@' and stops at the next ',', ']' or '}'. The index must
                // refer to an object already read.
                if (c == '@') return _Objects[int.Parse(Token())];
                if (c == '<')
                {
                    // The type name runs to the first '>', and the char after it starts the value
                    // itself.
                    int end = _Text.IndexOf('>', Position);
                    if (end < 0) throw new SerializationException("Unclosed type name.");
                    type = ResolveType(_Text.Substring(Position + 1, end - Position - 1));
                    Position = end + 1;
                    c = _Text[Position];
                }

                if (c == '"')
                {
                    string text = ReadString();
                    // Quoted text stays a string when object or string is expected; otherwise,
                    // e.g. for a char, it goes through ParseScalar.
                    return type == typeof(object) || type == typeof(string) ? text : ParseScalar(text, type);
                }
                if (c == '[')
                {
                    Type itemType = ItemType(type);
                    var items = new List<object>();
                    Position++;
                    // "[]" gives an empty list; otherwise items are read until Next meets ']'.
                    if (_Text[Position] != ']')
                        do items.Add(Read(itemType)); while (Next(']'));
                    else Position++;
                    return ToList(items, type);
                }
                if (c == '{')
                {
                    object value = CreateInstance(type);
                    // Numbered before its members are read, so a member holding @ of this object
                    // gets the instance itself.
                    if (!type.IsValueType) _Objects.Add(value);
                    Position++;
                    if (_Text[Position] != '}')
                        do
                        {
                            // The member name runs to the next ':', so a name cannot contain ':'.
                            int colon = _Text.IndexOf(':', Position);
                            if (colon < 0) throw new SerializationException("Member name without value.");
                            var member = Member.Find(type, _Text.Substring(Position, colon - Position));
                            Position = colon + 1;
                            member.Set(ref value, Read(member.Type));
                        } while (Next('}'));
                    else Position++;
                    return value;
                }
                // A bare token, e.g. "12" in "{A:12,B:n}", is parsed for the expected type.
                return ParseScalar(Token(), type);
            }

            /// <summary>Steps over ',' (true) or the closing char (false).</summary>
            private bool Next(char close)
            {
                // Steps past the separator or closing char whichever it is, and throws on anything
                // else.
                char c = _Text[Position++];
                if (c == ',') return true;
                if (c == close) return false;
                throw new SerializationException("',' or '" + close + "' expected at " + (Position - 1) + ".");
            }

            private string Token()
            {
                int start = Position;
                if (_Text[Position] == '@') start = ++Position;
                while (Position < _Text.Length && ",]}".IndexOf(_Text[Position]) < 0) Position++;
                if (Position == start) throw new SerializationException("Value expected at " + start + ".");
                return _Text.Substring(start, Position - start);
            }

            private string ReadString()
            {
                var text = new StringBuilder();
                for (Position++; _Text[Position] != '"'; Position++)
                {
                    // A backslash takes the next char literally, which undoes WriteString's
                    // escapes.
                    if (_Text[Position] == '\\') Position++;
                    text.Append(_Text[Position]);
                }
                Position++;
                return text.ToString();
            }
        }
    }
}
