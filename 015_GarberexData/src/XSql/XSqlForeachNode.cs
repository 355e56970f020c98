/*
 * Repeats its children once for each item of a list parameter and joins the results, which are
 * then trimmed by the base class. The list comes from the parameter named by 'in': a string is
 * split at commas, and any other value must be enumerable. While the children compile, a name
 * converter on the parameter collection maps the loop variable, and the optional index name, to
 * per-pass names, so each pass refers to a different parameter. Load requires 'var' and 'in' and
 * treats 'index' as optional.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace Garberex.Data.XSql
{
    internal class XSqlForeachNode : XSqlTrimNodeBase, IXSqlForeachNode
    {
        public const string NodeName = "foreach";

        private string _Var;
        private string _In;
        private string _Index;
        
        public string Var { get { return _Var; } set { _Var = value; } }

        public string In { get { return _In; } set { _In = value; } }

        public string Index { get { return _Index; } set { _Index = value; } }

        public override XSqlType Type { get { return XSqlType.Foreach; } }

        public override XObject CreateXObject()
        {
            XElement x = new XElement(NodeName);
            x.SetAttributeValue("var", _Var);
            x.SetAttributeValue("in", _In);
            x.SetAttributeValue("index", _Index);
            x.SetAttributeValue("trim", Trim);
            CreateXChildren(x);
            return x;
        }

        protected override void Load(XNode node)
        {
            base.Load(node);
            _Var = GetAttribute(node, "var");
            _In = GetAttribute(node, "in");
            _Index = TryGetAttribute(node, "index");
        }

        public override string Compile(XSqlParameterCollection parameters)
        {
            // A missing parameter, or a value that is neither a string nor enumerable, leaves list
            // null and leads to the InvalidValue error below.
            var it = parameters[_In];
            IEnumerable list = null;

            if (it != null)
            {
                var item = it.Value;
                if (item is string)
                {                     
                    var string_items = Convert.ToString(item);
                    // Example: "1,2,3" yields three items. Parts are not trimmed, so "1, 2" yields
                    // "1" and " 2".
                    list = string_items.Split(new char[]{','});
                }
                else list = item as IEnumerable;
            }

            if (list == null) ThrowException(XSqlError.InvalidValue, "in");
            // The loop names must not already exist as parameters, because during the loop the
            // converter would redirect those names to the per-pass names.
            if (parameters.Contains(_Var)) ThrowException(XSqlError.UnfoundAttribute, "var");
            if (_Index != null && parameters.Contains(_Index)) ThrowException(XSqlError.UnfoundAttribute, "index");

            StringBuilder sb = new StringBuilder();
            int index = 0;

            if (_Index == null)
            {
                string newName = null;
                // newName is captured by the delegate, so each assignment inside the loop changes
                // what the converter returns on that pass.
                Func<string, string> fn = delegate(string oldName)
                {
                    if (oldName == _Var) return newName;
                    return oldName;
                };

                parameters.NameConverter += fn;

                foreach (var item in list)
                {
                    // With in="ids", successive passes map the variable to ids_0, ids_1 and so on;
                    // the item values themselves are not read here.
                    newName = _In + "_" + (index++);
                    sb.Append(Children.Compile(parameters));
                }
                parameters.NameConverter -= fn;
            }
            else
            {
                string newName = null;
                string newIndexName = null;

                Func<string, string> fn = delegate(string oldName)
                {
                    if (oldName == _Var) return newName;
                    else if (oldName == _Index) return newIndexName;
                    return oldName;
                };

                parameters.NameConverter += fn;

                foreach (var item in list)
                {
                    newName = _In + "_" + index;
                    newIndexName = _Index + "_" + index;
                    // The position is stored under the per-pass index name, for example i_0 = 0
                    // and i_1 = 1, so children can read it.
                    parameters.Add(newIndexName, index++);
                    sb.Append(Children.Compile(parameters));
                }
                parameters.NameConverter -= fn;
            }  
            
            // Once every pass has compiled, the list parameter is removed from the collection.
            parameters.Remove(_In);
            return TrimText(sb.ToString());
        }
    }
}
