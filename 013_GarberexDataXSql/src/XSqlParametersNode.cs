/*
 * Contributes no SQL text: when compiled it evaluates each child and adds the value under the
 * child's name to the shared parameter collection, so nodes compiled after it can use those
 * values. Expression children are evaluated directly; xsql children are compiled into a command
 * and run as a scalar query through the document's engine.
 */
using System;

namespace Garberex.Data.XSql
{
    internal class XSqlParametersNode : XSqlNodeBase
    {
        /// <summary>
        /// 节点名称。
        /// </summary>
        public const string NodeName = "parameters";

        /// <summary>
        /// 获取节点类型。
        /// </summary>
        public override XSqlType Type
        {
            get { return XSqlType.Parameters; }
        }

        /// <summary>
        /// Reads no attributes; everything comes from the child nodes.
        /// </summary>
        protected override void Load(System.Xml.XmlNode node)
        {
        }

        public override string Compile(XSqlParameterCollection parameters)
        {
            string name;
            object value;

            foreach (IXSql child in Children)
            {
                if (child.Type == XSqlType.Expression)
                {
                    IXSqlExpressionNode expressionNode = child as IXSqlExpressionNode;
                    if (string.IsNullOrEmpty(expressionNode.Name)) ThrowException(XSqlError.NoExists, "expression.Name");

                    name = expressionNode.Name;
                    value = expressionNode.CompileObject(parameters);
                }
                else if (child.Type == XSqlType.XSql)
                {
                    IXSqlNode xsqlNode = child as IXSqlNode;

                    name = xsqlNode.Name;

                    // Compiles the child with the same parameters, so it sees values bound by
                    // earlier siblings; a failed result rethrows its exception.
                    var result = Document.Engine.ExecuteScalar(Document.CreateCommand(xsqlNode, parameters));
                    if (result.IsFailed) throw result.Exception;
                    value = result.Value;
                }
                else
                {
                    ThrowException(XSqlError.InvalidNodeType, child.Type.ToString());
                    continue;
                }

                // The name is parsed into an XSqlBindItem, whose Name keys the entry and whose
                // Type the value is converted to.
                XSqlBindItem bind = new XSqlBindItem(name);

                parameters.Add(bind.Name, XSqlBindItem.ConvertValue(value, bind.Type));
            }

            return null;
        }
    }
}
