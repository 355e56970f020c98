/*
 * Marks the fallback branch of a switch, chosen when no earlier case matches. It reads no
 * attributes and writes back only its children.
 */
using System;
using System.Xml.Linq;

namespace Garberex.Data.XSql
{
    internal class XSqlDefaultNode : XSqlNodeBase, IXSqlDefaultNode
    {
        public const string NodeName = "default";

        public override XSqlType Type { get { return XSqlType.Default; } }

        public override XObject CreateXObject()
        {
            XElement x = new XElement(NodeName);
            CreateXChildren(x);
            return x;
        }

        protected override void Load(XNode node)
        {
        }

        /// <summary>
        /// The switch compiles this node's children directly, so compiling the default node itself
        /// yields no text.
        /// </summary>
        public override string Compile(XSqlParameterCollection parameters)
        {
            return null;
        }
    }
}
