/*
 * Inserts the SQL of another named statement by compiling it in place with the same parameter
 * collection. The target is looked up by path in this document or, when 'owner' is set, in the
 * document that XSqlManager finds under that name. Load requires 'path' and treats 'owner' as
 * optional.
 */
using System;
using System.Xml.Linq;

namespace Garberex.Data.XSql
{
    internal class XSqlIncludeNode : XSqlNodeBase, IXSqlIncludeNode
    {
        public const string NodeName = "include";
        private string _Owner;
        private string _Path;

        public override XSqlType Type { get { return XSqlType.Include; } }

        public string Owner { get { return _Owner; } set { _Owner = value; } }

        public string Path { get { return _Path; } set { _Path = value; } }

        public override XObject CreateXObject()
        {
            XElement x = new XElement(NodeName);
            x.SetAttributeValue("path", _Path);
            x.SetAttributeValue("owner", _Owner);
            return x;
        }

        protected override void Load(XNode node)
        {
            _Path = GetAttribute(node, "path");
            _Owner = TryGetAttribute(node, "owner");
        }

        public override string Compile(XSqlParameterCollection parameters)
        {
            // If the owner document or the statement at the path cannot be found, a NoExists error
            // is raised with the path.
            XSqlDocument doc = _Owner == null ? Document : XSqlManager.Find(_Owner) as XSqlDocument;
            if (doc == null) ThrowException(XSqlError.NoExists, _Path);
            var node = doc.XSqls[_Path];
            if (node == null) ThrowException(XSqlError.NoExists, _Path);
            return node.Compile(parameters);
        }
    }
}
