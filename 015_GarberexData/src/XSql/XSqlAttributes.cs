/*
 * Defines the attribute names read from XSql XML elements, plus extension methods that read an
 * attribute's value without null checks at each call site.
 */
using System;
using System.IO;
using System.Xml.Linq;


namespace Garberex.Data.XSql
{
    internal static class XSqlAttributes
    {
        public const string Name = "name";

        public const string Path = "path";

        public const string Test = "test";

        public const string Var = "var";

        public const string In = "in";

        public const string Trim = "trim";

        public const string Index = "index";

        public const string Children = "index";

        public const string Prefix = "prefix";

        public const string Cache = "cache";

        public const string Type = "type";

        public const string Ignores = "ignores";

        public const string To = "to";

        public const string Direction = "direction";

        public const string Required = "required";

        public const string Owner = "owner";

        /// <summary>
        /// Returns string.Empty when the element is null or has no such attribute, so a missing
        /// attribute and an empty one look the same to callers.
        /// </summary>
        public static string TryGetAttribute(this XElement elem, string name)
        {
            if (elem != null)
            {
                var attr = elem.Attribute(name);
                if (attr != null)
                    return attr.Value;
            }
            return string.Empty;
        }

        /// <summary>
        /// A node that is not an XElement (text, comment) becomes null through the as cast, so the
        /// result is string.Empty.
        /// </summary>
        public static string TryGetAttribute(this XNode node, string name)
        {
            XElement elem = node as XElement;

            return TryGetAttribute(elem, name);
        }
    }
}
