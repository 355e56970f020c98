/*
 * Serves as the base for nodes that carry a boolean test. The test is read from a 'test' attribute
 * or from a leading test child element, and it is written back the same way. To evaluate it, the
 * optional prefix is joined to the test text, turned into an expression through the document once,
 * and then reused. During evaluation, parameter names resolve against the collection through a
 * handler that is attached for that call only.
 */
using System;
using System.Data;
using System.Xml.Linq;

namespace Garberex.Data.XSql
{
    internal abstract class XSqlTestNodeBase : XSqlNodeBase, IXSqlTest
    {
        private string _Test;
        private string _TestPrefix;
        private Garberex.Expressions.Expression TestExpression;
        
        public virtual string Test { get { return _Test; } set { _Test = value; } }

        public string TestPrefix { get { return _TestPrefix; } set { _TestPrefix = value; } }

        protected override void Load(XNode node)
        {
            _Test = TryGetAttribute(node, "test");
            if (_Test == null)
            {
                var el = node as XElement;
                // Only the first child node is checked; if it is not a test element, UnfoundTest
                // is raised.
                var n = el.FirstNode as XElement;
                if (n != null && n.Name.LocalName == "test")
                {
                    _Test = n.Value;
                    if (_Test != null) return;
                }
                ThrowException(XSqlError.UnfoundTest);
            }
        }

        protected XElement CreateXTest(string nodeName)
        {
            XElement x = new XElement(nodeName);
            string t = this.Test;
            if (t != null)
            {
                // Text containing any of the XmlEscapes characters is placed in a CDATA child
                // element so it is written as is; other text goes into an attribute.
                if (t.IndexOfAny(XmlEscapes) > -1)
                {
                    x.Add(new XElement("test", new XCData(t)));
                }
                else
                {
                    x.SetAttributeValue("test", t);
                }
            }
            this.CreateXChildren(x);
            return x;
        }

        public virtual string GetTest(XSqlParameterCollection parameters)
        {
            return _TestPrefix + _Test;
        }

        public virtual Garberex.Expressions.Expression CreateExpression(XSqlParameterCollection parameters)
        {
           return CreateExpression(parameters, false);
        }

        public virtual Garberex.Expressions.Expression CreateExpression(XSqlParameterCollection parameters, bool renew)
        {
            // When renew is true, the stored expression is discarded so it is rebuilt from the
            // current prefix and test.
            if (renew) lock (this) TestExpression = null;
            // The expression is built only once, so later changes to the prefix or the test have
            // no effect unless renew is passed.
            if (TestExpression == null) lock (this) if (TestExpression == null) TestExpression = Document.CreateExpression(GetTest(parameters));
            return TestExpression;
        }

        public virtual bool CompileTest(XSqlParameterCollection parameters)
        {
            var expr = CreateExpression(parameters);
            
            Garberex.Expressions.EvaluateParameterHandler handler = (n, a) => a.Result = parameters.GetValue(n);

            // The shared expression is locked while this call's handler is attached, so concurrent
            // evaluations cannot read each other's parameters.
            lock (expr)
            {
                expr.EvaluateParameter += handler;

                try
                {
                    object result = expr.Evaluate();
                    // Only a boxed true counts as true; null and any other value give false.
                    return Equals(result, true);
                }
                finally
                {
                    expr.EvaluateParameter -= handler;
                }
            }
        }
    }
}
