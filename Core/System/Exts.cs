using System.ComponentModel;
using System.Xml;

namespace System
{
    /// <summary>Extension methods the whole code base uses.</summary>
    public static class Exts
    {
        /// <summary>The attribute's value, or an empty string when the node lacks it.</summary>
        public static string TryGetAttribute(this XmlNode node, string name)
        {
            XmlAttribute attribute = node.Attributes == null ? null : node.Attributes[name];
            return attribute == null ? string.Empty : attribute.Value;
        }

        /// <summary>Drops the last character.</summary>
        public static string RemoveEnd(this string value)
        {
            return string.IsNullOrEmpty(value) ? value : value.Substring(0, value.Length - 1);
        }

        public static void TryDispose(this IDisposable value)
        {
            if (value == null) return;
            try { value.Dispose(); }
            catch { }
        }

        /// <summary>The value converted to T, or null when it is null or cannot be converted.</summary>
        public static T? CastTo<T>(this object value) where T : struct
        {
            if (value == null || Convert.IsDBNull(value)) return null;
            try { return (T)ChangeType(value, typeof(T)); }
            catch { return null; }
        }

        public static object ChangeType(this object value, Type type)
        {
            if (value == null || Convert.IsDBNull(value)) return type.GetDefaultValue();
            if (type.IsInstanceOfType(value)) return value;
            Type underlying = Nullable.GetUnderlyingType(type) ?? type;
            if (underlying.IsEnum) return value is string ? Enum.Parse(underlying, (string)value) : Enum.ToObject(underlying, value);
            if (value is IConvertible) return Convert.ChangeType(value, underlying);
            return TypeDescriptor.GetConverter(underlying).ConvertFrom(value);
        }

        public static object GetDefaultValue(this Type type)
        {
            return type.IsValueType && type != typeof(void) ? Activator.CreateInstance(type) : null;
        }
    }
}
