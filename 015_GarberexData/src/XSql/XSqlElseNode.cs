/*
 * Holds the alternative branch that follows an if node. The if node compiles this node's children
 * when its test is false, so Compile here returns null.
 */
using System;
using System.Xml.Linq;

namespace Garberex.Data.XSql
{
    internal class XSqlElseNode : XSqlNodeBase, IXSqlElseNode
    {
        public const string NodeName = "else";

        public override XSqlType Type { get { return XSqlType.Else; } }

        public override XObject CreateXObject()
        {
            XElement x = new XElement(NodeName);
            CreateXChildren(x);
            return x;
        }

        protected override void Load(XNode node)
        {
        }

        public override string Compile(XSqlParameterCollection parameters)
        {
            return null;
        }
    }
}
