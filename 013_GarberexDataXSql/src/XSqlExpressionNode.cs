/*
 * Holds a named expression whose trimmed inner text is compiled once per node and evaluated
 * against the parameter collection, yielding a string through CompileObject rather than through
 * Compile.
 */
using System;
using System.Xml;
using Garberex.Expressions;

namespace Garberex.Data.XSql
{
    internal class XSqlExpressionNode : XSqlNameNodeBase, IXSqlExpressionNode
	{
		public const string NodeName = "expression";

		public override XSqlType Type
		{
			get { return XSqlType.Expression; }
		}

		private string _Expression;
		public string Expression
		{
			get { return _Expression; }
			set { _Expression = value; }
		}
		
        protected override void Load(XmlNode node)
		{
			base.Load(node);
			_Expression = node.InnerText;
			// Whitespace-only text counts as missing and throws UnfoundText.
			if (_Expression == null || (_Expression = _Expression.Trim()).Length == 0)
				ThrowException(XSqlError.UnfoundText, NodeName);
		}

		public override string Compile(XSqlParameterCollection parameters)
		{
			// Produces no SQL text of its own; the value is available only through CompileObject.
			return null;
		}

		public object CompileObject(XSqlParameterCollection parameters)
		{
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
			// Each call pops one entry, so an array must have been pushed for every evaluation;
			// with none ever pushed the collection throws ArgumentException.
			object[] expressionParrameters = parameters.PopExpressionParrameters();

			EvaluateParameterHandler handler = delegate(string name, ParameterArgs args)
			{
				args.Result = parameters.GetValue(name);
			};
			// Locking the shared expression keeps one call's handler from answering another call's
			// lookups; a null result becomes an empty string through Convert.ToString.
			lock (_compiledExpression)
			{
				_compiledExpression.EvaluateParameter += handler;
				try
				{
					return Convert.ToString(_compiledExpression.Evaluate());
				}
				finally
				{
					_compiledExpression.EvaluateParameter -= handler;
				}
			}
		}

		private Expression _compiledExpression;

        public override string ToString()
        {
            return _Expression;
        }
	}
}
