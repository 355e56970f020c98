/*
 * Expands its children once per element of a list parameter, giving each element its own numbered
 * parameter and temporarily redirecting the loop variable name to it, then trims a leading and
 * trailing separator word from the joined text.
 */
using System;
using System.Collections;
using System.Text;
using System.Xml;

namespace Garberex.Data.XSql
{
	internal class XSqlForeachNode : XSqlTrimNodeBase, IXSqlForeachNode
	{
		public const string NodeName = "foreach";

		private string _Var;
		public string Var
		{
			get { return _Var; }
			set { _Var = value; }
		}

		private string _In;
		public string In
		{
			get { return _In; }
			set { _In = value; }
		}
        private string _Index;
        public string Index
        {
            get { return _Index; }
            set { _Index = value; }
        }

		public override XSqlType Type
		{
			get { return XSqlType.Foreach; }
		}

		protected override void Load(XmlNode node)
		{
			base.Load(node);
			_Var = GetAttribute(node, "var");
			_In = GetAttribute(node, "in");
            _Index = TryGetAttribute(node, "index");
		}

		public override string Compile(XSqlParameterCollection parameters)
		{
			XSqlParameter parameter = parameters[_In];
			IEnumerable collection = null;
			if (parameter != null)
			{
				var value = parameter.Value;
				// A string is never walked as characters; "1,2,3" is split on commas into three
				// string elements.
				collection = value is String ? null : value as IEnumerable;
				if (collection == null && value is String)
				{
					string values = Convert.ToString(value);
					collection = values.Split(',');
				}
				if (collection != null)
				{
				}
				else
					ThrowException(XSqlError.Invalid, "in");
			}
            else
                ThrowException(XSqlError.Invalid, "in");

			// A parameter already stored under the var or index name throws NoExists.
			if (parameters.Contains(_Var))
				ThrowException(XSqlError.NoExists, "var");
			if (_Index != null && parameters.Contains(_Index))
				ThrowException(XSqlError.NoExists, "index");

			StringBuilder builder = new StringBuilder();
			int index = 0;
			string varName;
			object value2;
			if (_Index == null)
			{
				foreach (var value in collection)
				{
					value2 = value;
					// For var=id the elements become id_0, id_1 and so on; the redirection makes
					// #{id} in the children resolve to the current one, and these parameters stay
					// in the collection so the emitted placeholders still have values.
					varName = _Var + "_" + index++;
					parameters.Add(varName, value2);
					parameters.AddBind(_Var, varName);
					builder.Append(Children.Compile(parameters));
					parameters.RemoveBind(_Var);
				}
			}
			else
			{
				string indexName;
				foreach (var value in collection)
				{
					value2 = value;
					varName = _Var + "_" + index;
					indexName = _Index + "_" + index;
					parameters.Add(varName, value2);
					// The index value is the zero-based position, stored as an int under index_0,
					// index_1 and so on.
					parameters.Add(indexName, index++);
					parameters.AddBind(_Var, varName);
					parameters.AddBind(_Index, indexName);
					builder.Append(Children.Compile(parameters));
					parameters.RemoveBind(_Var);
					parameters.RemoveBind(_Index);
				}
			}
			// The source list parameter is removed, so compiling again with the same collection
			// throws Invalid for in.
			parameters.Remove(_In);
            return TrimText(builder.ToString());
		}
	}
}
