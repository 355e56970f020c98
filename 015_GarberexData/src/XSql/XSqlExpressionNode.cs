/*
 * Stores a named expression taken from the element's trimmed text, writes it back as a name
 * attribute plus text, and evaluates it against the current parameters. The expression is parsed
 * once through the document and then reused. Each evaluation resolves parameter names through a
 * handler that is attached for that call only. CompileObject returns the raw value, which the
 * parameters node binds under this node's name, while Compile returns the value as a string.
 */
using System;
using System.Data;
using System.Xml.Linq;

namespace Garberex.Data.XSql
{
    internal class XSqlExpressionNode : XSqlNameNodeBase, IXSqlExpressionNode
    {
        public const string NodeName = "expression";
        private string _Expression;

        private Garberex.Expressions.Expression _compiledExpression;

        public override XSqlType Type { get { return XSqlType.Expression; } }

        public string Expression { get { return _Expression; } set { _Expression = value; } }

        public override XObject CreateXObject()
        {
            XElement x = new XElement(NodeName);
            x.SetAttributeValue("name", Name);
            x.SetValue(this._Expression);
            return x;
        }

        protected override void Load(XNode node)
        {
            base.Load(node);
            XElement el = node as XElement;
            // Empty or whitespace-only text is rejected, and the trimmed text is kept, so "  a+1 "
            // is stored as "a+1".
            _Expression = el.Value;
            if (_Expression == null || (_Expression = _Expression.Trim()).Length == 0)
                ThrowException(XSqlError.UnfoundText, NodeName);
        }

        public override string Compile(XSqlParameterCollection parameters)
        {
            return Convert.ToString(CompileObject(parameters));
        }

        public object CompileObject(XSqlParameterCollection parameters)
        {
            // Double-checked lock: the expression is created at most once even when several
            // threads compile at the same time.
            if (_compiledExpression == null)
            {
                lock (this)
                {
                    if (_compiledExpression == null)
                    { 
                        _compiledExpression = Document.CreateExpression(_Expression);
                    }
                }
            }

            Garberex.Expressions.EvaluateParameterHandler handler = (n, a) => a.Result = parameters.GetValue(n);

            // The handler reads this call's parameters, so the shared expression stays locked
            // while the handler is attached, evaluated and detached; otherwise concurrent callers
            // could see each other's values.
            lock (_compiledExpression)
            {
                _compiledExpression.EvaluateParameter += handler;
                try
                {
                    return _compiledExpression.Evaluate();
                }
                finally
                {
                    _compiledExpression.EvaluateParameter -= handler;
                }
            }
        }

        public override string ToString()
        {
            return _Expression;
        }
    }
}
