/*
 * Inserts the compiled text of another statement from the same document, looked up by its required
 * path attribute.
 */
using System;

namespace Garberex.Data.XSql
{
    internal class XSqlIncludeNode : XSqlNodeBase, IXSqlIncludeNode
    {
        public const string NodeName = "include";

        public override XSqlType Type
        {
            get { return XSqlType.Include; }
        }

        private string _Path;

        public string Path
        {
            get { return _Path; }
            set { _Path = value; }
        }

        protected override void Load(System.Xml.XmlNode node)
        {
            _Path = GetAttribute(node, "path");
        }

        public override string Compile(XSqlParameterCollection parameters)
        {
            IXSqlNode xsqlNode = Document.XSqls[_Path];
            if (xsqlNode == null)
                ThrowException(XSqlError.NoExists, _Path);

            // The included statement compiles against the same collection, so parameters it adds
            // or removes remain changed for the caller.
            return xsqlNode.Compile(parameters);
        }
    }
}
