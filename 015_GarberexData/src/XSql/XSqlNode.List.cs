/*
 * Holds a node's children in order and joins their compiled text into one string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Garberex.Data.XSql
{
    internal class XSqlNodeCollection : List<IXSql>, IXSqlCollection
    {
        public XSqlNodeCollection() { }

        public XSqlNodeCollection(int capacity) : base(capacity) { }

        public IXSql FirstNode { get { if (this.Count > 0) return this[0]; return null; } }

        public string Compile(XSqlParameterCollection parameters)
        {
            // An empty list yields null, and a single child's result is returned unchanged with no
            // spacing added.
            if (this.Count == 0) return null;
            else if (this.Count == 1) return this[0].Compile(parameters);
            else
            {
                var sb = new System.Text.StringBuilder();
                bool lastEndsWith = false;

                foreach (var child in this)
                {
                    var text = child.Compile(parameters);
                    // Null or empty results are skipped. A space is inserted only when neither
                    // side has whitespace at the join: "a" followed by "b" gives "a b", and "a "
                    // followed by "b" also gives "a b".
                    if (text != null && text.Length > 0)
                    {
                        if (sb.Length > 0 && !lastEndsWith && !Char.IsWhiteSpace(text[0]))
                            sb.Append(' ');
                        sb.Append(text);
                        lastEndsWith = Char.IsWhiteSpace(text, text.Length - 1);
                    }
                }
                return sb.ToString();
            }
        }
    }
}
