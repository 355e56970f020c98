using System;
using System.Collections.Generic;

namespace Garberex.Expressions
{
    /// <summary>
    /// How an <see cref="Expression"/> is evaluated.
    /// </summary>
    [Flags]
    public enum EvaluateOptions
    {
        None = 0,
        /// <summary>The parsed form is not kept in the shared parse cache.</summary>
        NoCache = 1,
        /// <summary>An error while parsing or evaluating gives null instead of an exception.</summary>
        NoThrow = 2,
        /// <summary>Parameters are written as bare names (Status == 1), without brackets.</summary>
        ParenthesisLess = 4,
    }

    /// <summary>
    /// Carries the value a handler gives for a parameter name; left null (or DBNull), the name
    /// counts as null.
    /// </summary>
    public class ParameterArgs : EventArgs
    {
        public object Result { get; set; }
    }

    public delegate void EvaluateParameterHandler(string name, ParameterArgs args);

    /// <summary>
    /// A function callable by name from an expression; it gets the evaluated arguments.
    /// </summary>
    public delegate object UserFunction(object[] args);

    /// <summary>
    /// A test or value expression: null, == != &lt; &gt; &lt;= &gt;=, and/or/not, string and number
    /// literals, arithmetic, parameters by name and user functions. The parsing and evaluation are
    /// handed on to NCalc.
    /// </summary>
    public class Expression
    {
        private readonly string _Text;
        private readonly EvaluateOptions _Options;
        private NCalc.Expression _Inner;

        public Expression(string expression, EvaluateOptions options)
        {
            _Text = expression;
            _Options = options;
        }

        /// <summary>
        /// Raised for every parameter name the expression reads.
        /// </summary>
        public event EvaluateParameterHandler EvaluateParameter;

        public Dictionary<string, UserFunction> Functions { get; set; }

        public object Evaluate()
        {
            try
            {
                return CreateInner().Evaluate();
            }
            catch (Exception) when ((_Options & EvaluateOptions.NoThrow) != 0)
            {
                return null;
            }
        }

        private NCalc.Expression CreateInner()
        {
            if (_Inner != null) return _Inner;
            var options = NCalc.ExpressionOptions.AllowNullParameter;
            if ((_Options & EvaluateOptions.NoCache) != 0) options |= NCalc.ExpressionOptions.NoCache;
            var e = new NCalc.Expression(_Text, options);
            e.EvaluateParameter += (name, args) =>
            {
                var a = new ParameterArgs();
                var handler = EvaluateParameter;
                if (handler != null) handler(name, a);
                // A parameter set to null holds DBNull.Value; tests compare it with null.
                args.Result = a.Result is DBNull ? null : a.Result;
            };
            e.EvaluateFunction += (name, args) =>
            {
                UserFunction f;
                var functions = Functions;
                if (functions == null || !functions.TryGetValue(name, out f)) return;
                var values = new object[args.Parameters.Count];
                for (int i = 0; i < values.Length; i++) values[i] = args.Parameters.Evaluate(i);
                args.Result = f(values);
            };
            return _Inner = e;
        }
    }
}
