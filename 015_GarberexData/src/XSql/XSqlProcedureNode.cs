/*
 * Represents a statement that runs a stored procedure. It caches its command forever by default,
 * writes itself as a proc element, and marks the command text with a leading '>' after trimming
 * it.
 */
using System;
using System.Xml.Linq;

namespace Garberex.Data.XSql
{
    internal class XSqlProcedureNode : XSqlNode, IXSqlProcedureNode
    {
        public const string NodeName = "proc";

        public override XSqlType Type { get { return XSqlType.Procedure; } }

        public XSqlProcedureNode()
        {
            this._CacheMode = XSqlCacheMode.Forever;
        }

        public override XObject CreateXObject()
        {
            return CreateXObject(NodeName);
        }

        protected override ExecuteCommand InnerCreateCommand(XSqlParameterCollection parameters)
        {
            var command = base.InnerCreateCommand(parameters);
            // Example: "  sp_get " becomes ">sp_get".
            command.CommandText = ">" + command.CommandText.Trim();
            return command;
        }
    }
}
