/*
 * Holds shared Type instances and reflection look-ups that search public and non-public members. A
 * look-up with no match returns null instead of throwing.
 */
using System.Reflection;

namespace System
{
    /// <summary>Frequently used types, and member look-ups that see public, private, instance and static members.</summary>
    public static class Types
    {
        public static readonly Type Void = typeof(void);
        public static readonly Type Object = typeof(object);
        public static readonly Type ObjectArray = typeof(object[]);
        public static readonly Type String = typeof(string);
        public static readonly Type Boolean = typeof(bool);
        public static readonly Type Int16 = typeof(short);
        public static readonly Type Int32 = typeof(int);
        public static readonly Type Int64 = typeof(long);
        public static readonly Type Single = typeof(float);
        public static readonly Type Double = typeof(double);
        public static readonly Type Decimal = typeof(decimal);
        public static readonly Type DateTime = typeof(DateTime);
        public static readonly Type ByteArray = typeof(byte[]);

        /// <summary>
        /// These flags still leave out private members declared on base classes.
        /// </summary>
        private const BindingFlags AllMembers = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

        public static ConstructorInfo FindConstructor(Type type, params Type[] parameterTypes)
        {
            // Static is left out, so a type initializer is never returned.
            return type.GetConstructor(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, parameterTypes, null);
        }

        public static FieldInfo FindField(Type type, string name)
        {
            return type.GetField(name, AllMembers);
        }

        public static PropertyInfo FindProperty(Type type, string name)
        {
            // GetProperty throws AmbiguousMatchException when more than one property has the name,
            // such as overloaded indexers.
            return type.GetProperty(name, AllMembers);
        }

        public static MethodInfo FindMethod(Type type, string name, params Type[] parameterTypes)
        {
            // With no parameter types the match is by name alone, so an overloaded name throws
            // AmbiguousMatchException rather than picking the parameterless method.
            return parameterTypes.Length == 0 ? type.GetMethod(name, AllMembers) : type.GetMethod(name, AllMembers, null, parameterTypes, null);
        }
    }
}
