/*
 * Compiles its children only when its test is true. When the test is false and the next sibling is
 * an else node, that node's children are compiled instead; when there is no else sibling, null is
 * returned.
 */
using System;
using System.Xml.Linq;

namespace Garberex.Data.XSql
{
    internal class XSqlIfNode : XSqlTestNodeBase, IXSqlIfNode
    {
        public const string NodeName = "if";

        public override XSqlType Type { get { return XSqlType.If; } }

        public override XObject CreateXObject()
        {
            return CreateXTest(NodeName);
        }

        public override string Compile(XSqlParameterCollection parameters)
        {
            bool result = CompileTest(parameters);

            if (result) return Children.Compile(parameters);
            else
            {
                var next = base.Next;
                if (next != null && next.Type == XSqlType.Else)
                {
                    return Next.Children.Compile(parameters);
                }
                return null;
            }
        }
    }
}
