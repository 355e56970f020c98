/*
 * Evaluates its children in order and adds each result to the parameter collection, so later SQL
 * in the same statement can use them. It produces no text itself. Expression children add their
 * evaluated value, statement and procedure children add the scalar result of running their
 * command, and parameter children are compiled by their own node. Any other child type is an
 * InvalidNodeType error.
 */
using System;
using System.Xml.Linq;

namespace Garberex.Data.XSql
{
    internal class XSqlParametersNode : XSqlNodeBase, IXSqlParametersNode
    {
        public const string NodeName = "parameters";

        public override XSqlType Type { get { return XSqlType.Parameters; } }
                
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
            // Each result is added before the next child runs, so later children can use values
            // that earlier children produced.
            foreach (var item in Children)
            {
                string name;
                object val;
                if (item.Type == XSqlType.Expression)
                {
                    var exp = item as XSqlExpressionNode;
                    name = exp.Name;
                    val = exp.CompileObject(parameters);
                }
                else if (item.Type == XSqlType.XSql || item.Type == XSqlType.Procedure)
                {
                    var node = item as XSqlNode;
                    name = node.Name;
                    var result = Document.Engine.ExecuteScalar(Document.CreateCommand(node, parameters));
                    // A failed query raises the exception carried by its result.
                    if (result.IsFailed) throw result.Exception;
                    val = result.Value;
                }
                else if (item.Type == XSqlType.Parameter)
                {
                    var pnode = item as XSqlParameterNode;
                    pnode.InnerCompile(parameters);
                    continue;
                }
                else
                {
                    base.ThrowException(XSqlError.InvalidNodeType, item.Type.ToString());
                    continue;
                }

                // The value is added under the name that XSqlBindItem derives from the child's
                // name, and ConvertParameter is then applied to the collection.
                var bind = new XSqlBindItem(name);
                parameters.Add(bind.Name, val);
                bind.ConvertParameter(parameters);
            }
            return null;
        }
    }
}
