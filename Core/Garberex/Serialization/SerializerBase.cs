/*
 * Holds the plumbing that every serializer shares. The public Write, Read and Fast entry points
 * all go through the protected Serialize/Deserialize stream pair or the
 * SerializeString/DeserializeString pair, and the default body of each pair converts through the
 * other: text is encoded with the chosen encoding, and bytes are carried as Base64. The static
 * helpers give each format a common way to name and resolve types, create instances, turn scalars
 * into invariant-culture text and back, and rebuild arrays or lists from the items read. Resolved
 * type names and member lists sit in static concurrent dictionaries, so each is built once per
 * name or type and shared by all instances and threads.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Text;
using Garberex.Dynamic.Factories;

namespace Garberex.Serialization
{
    /// <summary>
    /// Base of the serializers. The Write/Read methods give a Result (a failure never throws); the Fast methods throw.
    /// A serializer overrides the stream pair (binary formats) or the string pair (text formats); the other pair goes through it.
    /// </summary>
    public abstract class SerializerBase
    {
        private readonly Encoding _Encoding;

        /// <summary>
        /// A null encoding falls back to UTF-8, so _Encoding is never null.
        /// </summary>
        protected SerializerBase(Encoding encoding) { _Encoding = encoding ?? Encoding.UTF8; }

        public Encoding Encoding { get { return _Encoding; } }

        /// <summary>
        /// This is the default for text formats: the string form is encoded with _Encoding and
        /// written at the stream's current position, without flushing or closing the stream. By
        /// default Serialize and SerializeString call each other, so a subclass must override one
        /// of them.
        /// </summary>
        protected virtual void Serialize(Stream stream, object value, Type type)
        {
            byte[] bytes = _Encoding.GetBytes(SerializeString(value, type));
            stream.Write(bytes, 0, bytes.Length);
        }

        protected virtual object Deserialize(Stream stream, Type type)
        {
            // leaveOpen is true, so disposing the reader leaves the caller's stream open.
            // Byte-order-mark detection is off, so the text is always decoded with _Encoding from
            // the current position to the end.
            using (var reader = new StreamReader(stream, _Encoding, false, 4096, true)) return DeserializeString(reader.ReadToEnd(), type);
        }

        protected virtual string SerializeString(object value, Type type)
        {
            // This is the default for binary formats: the bytes travel as Base64 text, so the two
            // bytes 0x01 0x02 become "AQI=".
            var stream = new MemoryStream();
            Serialize(stream, value, type);
            return Convert.ToBase64String(stream.ToArray());
        }

        protected virtual object DeserializeString(string text, Type type)
        {
            // Text that is not valid Base64 throws FormatException, which ReadString turns into a
            // failed result.
            return Deserialize(new MemoryStream(Convert.FromBase64String(text)), type);
        }

        public StringResult WriteString<T>(T value)
        {
            // The format receives the declared T, not the runtime type of value. Any exception
            // becomes a failed StringResult through its implicit conversion from Exception.
            try { return new StringResult(SerializeString(value, typeof(T))); }
            catch (Exception e) { return e; }
        }

        public Result<T> ReadString<T>(string text)
        {
            // A deserialized value that cannot be cast to T throws inside the try, so it also ends
            // as a failed result.
            try { return new Result<T>((T)DeserializeString(text, typeof(T))); }
            catch (Exception e) { return e; }
        }

        public Result Write<T>(string path, T value)
        {
            try
            {
                // File.Create replaces an existing file. The stream is disposed before success is
                // reported.
                using (var stream = File.Create(path)) Serialize(stream, value, typeof(T));
                return Result.Successfully;
            }
            catch (Exception e) { return e; }
        }

        public Result<T> Read<T>(string path)
        {
            try
            {
                // Every exception, including a missing file, comes back as a failed Result<T>
                // instead of being thrown.
                using (var stream = File.OpenRead(path)) return new Result<T>((T)Deserialize(stream, typeof(T)));
            }
            catch (Exception e) { return e; }
        }

        public Result<T> Read<T>(Stream stream)
        {
            // The caller keeps ownership of the stream: it is read from its current position and
            // is not disposed here.
            try { return new Result<T>((T)Deserialize(stream, typeof(T))); }
            catch (Exception e) { return e; }
        }

        /// <summary>
        /// This passes typeof(object) as the declared type, so the format sees object rather than
        /// the value's runtime type.
        /// </summary>
        public byte[] FastWriteBytes(object value) { return FastWriteBytes<object>(value); }

        public byte[] FastWriteBytes<T>(T value)
        {
            var stream = new MemoryStream();
            Serialize(stream, value, typeof(T));
            return stream.ToArray();
        }

        /// <summary>
        /// Unlike the Read methods, this lets any exception, such as a failed cast to T, reach the
        /// caller.
        /// </summary>
        public T FastReadBytes<T>(byte[] bytes) { return (T)Deserialize(new MemoryStream(bytes), typeof(T)); }

        #region Helpers of the formats

        /// <summary>
        /// Cache for ResolveType, mapping each name to its type for the life of the process.
        /// </summary>
        private static readonly ConcurrentDictionary<string, Type> NamedTypes = new ConcurrentDictionary<string, Type>();

        /// <summary>Full name for core library types, assembly-qualified name for the others.</summary>
        protected static string TypeName(Type type)
        {
            // For example, typeof(int) gives "System.Int32", while a type from any other assembly
            // carries its assembly part so that ResolveType can find the assembly.
            return type.Assembly == typeof(object).Assembly ? type.FullName : type.AssemblyQualifiedName;
        }

        /// <summary>Finds a type by TypeName, looking first in the assemblies already loaded.</summary>
        protected static Type ResolveType(string name)
        {
            // throwOnError is true, so an unknown name throws. Because GetOrAdd stores nothing
            // when the factory throws, the same name is tried again on the next call. A name with
            // no assembly part is looked up with Type.GetType, which searches the calling assembly
            // and the core library.
            return NamedTypes.GetOrAdd(name, n => Type.GetType(n, FindAssembly, (assembly, typeName, ignoreCase) => assembly == null ? Type.GetType(typeName, false, ignoreCase) : assembly.GetType(typeName, false, ignoreCase), true));
        }

        private static Assembly FindAssembly(AssemblyName name)
        {
            // Assemblies are matched by simple name only, so a name written with a different
            // version, culture or key still binds to an assembly that is already loaded. Otherwise
            // Assembly.Load is tried, and it throws if the assembly cannot be loaded.
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
                if (assembly.GetName().Name == name.Name) return assembly;
            return Assembly.Load(name);
        }

        /// <summary>A new instance through the parameterless constructor (private too), else an uninitialized one.</summary>
        protected static object CreateInstance(Type type)
        {
            // Value types always go through Activator, which gives their default value. Passing
            // true lets a private parameterless constructor run.
            if (type.IsValueType || type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                return Activator.CreateInstance(type, true);
            // No constructor or field initializer runs here, so every field starts at zero or null
            // and the format has to fill in the members.
            return FormatterServices.GetUninitializedObject(type);
        }

        /// <summary>Values written as one text token or string.</summary>
        protected static bool IsScalar(Type type)
        {
            // Nullable types, Guid and TimeSpan are not scalars here.
            return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime);
        }

        protected static string ScalarToString(object value)
        {
            // Format "o" keeps the DateTimeKind, so that ParseScalar with RoundtripKind restores
            // it. "R" makes a double or float parse back to the same value.
            if (value is DateTime) return ((DateTime)value).ToString("o", CultureInfo.InvariantCulture);
            if (value is double) return ((double)value).ToString("R", CultureInfo.InvariantCulture);
            if (value is float) return ((float)value).ToString("R", CultureInfo.InvariantCulture);
            // Enums are written as their number, so a member with value 3 gives "3" and renaming
            // members leaves the text unchanged.
            if (value is Enum) return Convert.ToInt64(value).ToString(CultureInfo.InvariantCulture);
            // The remaining scalars use the invariant culture, so the decimal 1.5 is "1.5"
            // whatever the current culture is. A bool gives "True" or "False", and null gives an
            // empty string.
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        protected static object ParseScalar(string text, Type type)
        {
            // This is the reverse of ScalarToString. Enum.ToObject accepts any number, even one
            // that no member has.
            if (type.IsEnum) return Enum.ToObject(type, long.Parse(text, CultureInfo.InvariantCulture));
            if (type == typeof(DateTime)) return DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
            // Only the first character is kept, and empty text throws IndexOutOfRangeException.
            if (type == typeof(char)) return text[0];
            // Everything else, string and bool included, goes through IConvertible with the
            // invariant culture.
            return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }

        /// <summary>The item type of an array or IList&lt;T&gt; (object for other lists).</summary>
        protected static Type ItemType(Type listType)
        {
            if (listType.IsArray) return listType.GetElementType();
            // The first IList<T> found among the interfaces wins: List<int> gives int, while
            // ArrayList has none and gives object.
            foreach (var i in listType.GetInterfaces())
                if (i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IList<>)) return i.GetGenericArguments()[0];
            return typeof(object);
        }

        /// <summary>Builds an array or list of listType from the items read.</summary>
        protected static object ToList(List<object> items, Type listType)
        {
            // An untyped target is rebuilt as object[].
            if (listType == typeof(object)) listType = typeof(object[]);
            if (listType.IsArray)
            {
                Array array = Array.CreateInstance(listType.GetElementType(), items.Count);
                // SetValue throws InvalidCastException when an item does not fit the element type.
                for (int i = 0; i < items.Count; i++) array.SetValue(items[i], i);
                return array;
            }
            // Targets that are not arrays are created through CreateInstance and filled through
            // the non-generic IList, so listType has to implement it.
            var list = (System.Collections.IList)CreateInstance(listType);
            foreach (var item in items) list.Add(item);
            return list;
        }

        /// <summary>A public readable and writable property or field, reached through compiled handlers.</summary>
        protected sealed class Member
        {
            /// <summary>
            /// Holds one member array per type, shared across threads. Every later call for the
            /// same type gets the same array.
            /// </summary>
            private static readonly ConcurrentDictionary<Type, Member[]> Cache = new ConcurrentDictionary<Type, Member[]>();

            public readonly string Name;
            public readonly Type Type;
            public readonly DynamicGetMemberHandler Get;
            public readonly DynamicSetMemberHandler Set;

            private Member(string name, Type type, DynamicGetMemberHandler get, DynamicSetMemberHandler set)
            {
                Name = name; Type = type; Get = get; Set = set;
            }

            /// <summary>The public instance properties with public get and set, then the public writable fields without [Ignore]/[NonSerialized].</summary>
            public static Member[] Of(Type type)
            {
                return Cache.GetOrAdd(type, t =>
                {
                    var members = new List<Member>();
                    // Indexers are skipped because a Member carries no index.
                    foreach (var p in t.GetProperties(BindingFlags.Public | BindingFlags.Instance))
                        if (p.GetGetMethod() != null && p.GetSetMethod() != null && p.GetIndexParameters().Length == 0)
                            members.Add(new Member(p.Name, p.PropertyType, DynamicGetPropertyFactory.Instance.Create(p), DynamicSetPropertyFactory.Instance.Create(p)));
                    foreach (var f in t.GetFields(BindingFlags.Public | BindingFlags.Instance))
                        if (!f.IsInitOnly && !f.IsNotSerialized && !f.IsDefined(typeof(IgnoreAttribute), false))
                            members.Add(new Member(f.Name, f.FieldType, DynamicGetFieldFactory.Instance.Create(f), DynamicSetFieldFactory.Instance.Create(f)));
                    return members.ToArray();
                });
            }

            public static Member Find(Type type, string name)
            {
                // The match is exact and case-sensitive, and the first member with that name wins.
                // A name the type lacks throws SerializationException, so a reader fails instead
                // of dropping the value.
                foreach (var member in Of(type)) if (member.Name == name) return member;
                throw new SerializationException(type.FullName + " has no public member " + name);
            }
        }

        /// <summary>Identity of objects, for back references.</summary>
        protected sealed class ReferenceComparer : IEqualityComparer<object>
        {
            /// <summary>
            /// The comparer holds no state, so one shared instance serves every dictionary.
            /// </summary>
            public static readonly ReferenceComparer Instance = new ReferenceComparer();
            public new bool Equals(object x, object y) { return ReferenceEquals(x, y); }
            /// <summary>
            /// RuntimeHelpers.GetHashCode ignores any overridden GetHashCode, so two distinct
            /// objects that compare equal still count as separate references.
            /// </summary>
            public int GetHashCode(object obj) { return RuntimeHelpers.GetHashCode(obj); }
        }

        #endregion
    }
}
