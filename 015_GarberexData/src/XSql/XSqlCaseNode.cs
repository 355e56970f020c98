/*
 * Holds one test branch of a switch; the switch evaluates the test and compiles this node's
 * children itself, so compiling the case directly yields null.
 */
using System;
using System.Xml.Linq;

namespace Garberex.Data.XSql
{
    internal class XSqlCaseNode : XSqlTestNodeBase, IXSqlCaseNode
    {
        public const string NodeName = "case";

        public override XSqlType Type { get { return XSqlType.Case; } }

        public override XObject CreateXObject()
        {
            return CreateXTest(NodeName);
        }
        
        public override string Compile(XSqlParameterCollection parameters)
        {
            return null;
        }
    }
}
