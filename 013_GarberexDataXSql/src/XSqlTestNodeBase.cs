/*
 * Base for nodes that decide by a boolean expression: the test text comes from a test attribute
 * or, failing that, from a leading test child, is built into an expression once through the
 * document, and is evaluated with parameter names resolved from the collection.
 */
using System;
using Garberex.Expressions;

namespace Garberex.Data.XSql
{
    internal abstract class XSqlTestNodeBase : XSqlNodeBase, IXSqlTest
    {
        private string _Test;
        public string Test
        {
            get { return _Test; }
            set { _Test = value; }
        }

        private string _TestPrefix;
        public string TestPrefix
        {
            get { return _TestPrefix; }
            set { _TestPrefix = value; }
        }

        #region IXSqlNode 成员

        protected override void Load(System.Xml.XmlNode node)
        {
            _Test = TryGetAttribute(node, "test");
        }

        #endregion

        #region IXSqlTest 成员

        public virtual string GetTest(XSqlParameterCollection parameters)
        {
            if (_Test == null)
            {
                lock (this)
                {
                    if (_Test == null)
                    {
                        // Without a test attribute the first child must be a test node, else
                        // UnfoundTest is thrown; its compiled text is stored, so the parameters of
                        // the first call decide the text for every later call.
                        IXSql child = Children.FirstNode;
                        if (child == null || child.Type != XSqlType.Test)
                            ThrowException(XSqlError.UnfoundTest);
                        string value = child.Compile(parameters);
                        _Test = value;
                    }
                }
            }
            // TestPrefix is prepended on every call, letting a switch put its operand before a
            // case's test.
            return _TestPrefix + _Test;
        }

        public virtual Expression CreateExpression(XSqlParameterCollection parameters)
        {
            return CreateExpression(parameters, false);
        }
        public virtual Expression CreateExpression(XSqlParameterCollection parameters, bool renew)
        {
            // Passing renew drops the cached expression so it is rebuilt from the current test
            // text.
            if (renew)
            {
                lock (this)
                {
                    TestExpression = null;
                }
            }
            if (TestExpression == null)
            {
                lock (this)
                {
                    if (TestExpression == null)
                        TestExpression = Document.CreateExpression(GetTest(parameters));
                }
            }

            return TestExpression;
        }
        private Expression TestExpression;

        public virtual bool CompileTest(XSqlParameterCollection parameters)
        {
            // The whole evaluation holds the node's lock, which CreateExpression may take again
            // because monitors are re-entrant, so concurrent callers cannot swap handlers
            // mid-evaluation.
            lock (this)
            {
            CreateExpression(parameters);

            EvaluateParameterHandler handler = delegate(string name, ParameterArgs args)
            {
                args.Result = parameters.GetValue(name);
            };
            TestExpression.EvaluateParameter += handler;
            try
            {
                object result = TestExpression.Evaluate();
                // Only a boolean true passes; a result of 1 or "true" counts as false.
                return Equals(result, true);
            }
            finally
            {
                TestExpression.EvaluateParameter -= handler;
            }
            }
        }

        #endregion
    }
}
