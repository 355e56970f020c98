/*
 * Compiles only the children of the first matching branch among its own children. The switch's
 * test is passed to each case as a prefix, so a case is evaluated as the switch test followed by
 * the case's text.
 */
using System;
using System.Xml.Linq;

namespace Garberex.Data.XSql
{
    internal class XSqlSwitchNode : XSqlTestNodeBase, IXSqlSwitchNode
    {
        public const string NodeName = "switch";

        public override XSqlType Type { get { return XSqlType.Switch; } }

        public override XObject CreateXObject()
        {
            return CreateXTest(NodeName);
        }

        public override string Compile(XSqlParameterCollection parameters)
        {
            string test = GetTest(parameters);

            IXSql node = null;
            
            foreach (var item in base.Children)
            {
                if (item.Type == XSqlType.Case)
                {
                    var c = item as XSqlCaseNode;
                    // Example: switch test "x" and case test "==1" are evaluated as "x==1".
                    c.TestPrefix = test;
                    
                    bool result = c.CompileTest(parameters);
                    
                    if (result)
                    {
                        node = item;
                        break;
                    }
                }
                else if (item.Type == XSqlType.Default)
                {
                    // A default ends the search wherever it appears, so any case placed after it
                    // is never checked.
                    node = item;
                    break;
                }
                else ThrowException(XSqlError.InvalidNodeType, item.Type.ToString());
            }

            // When no case matches and there is no default, the switch yields null.
            if (node == null) return null;
            return node.Children.Compile(parameters);
        }
    }
}
