/*
 * Expands a loop over an array parameter into repeated SQL text. Compile reads the parameter named
 * by In, splits a string value on commas, or takes any other value as an IEnumerable. It then
 * compiles the children once per item while a name converter renames Var, and Index when set, to
 * suffixed names. The joined text is trimmed by the trim attribute, and the In parameter is
 * removed afterwards.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace Garberex.Data.XSql
{
	internal class XSqlForeachNode : XSqlTrimNodeBase, IXSqlForeachNode
	{
		public const string NodeName = "foreach";
		string _Var;
		public string Var
		{
			get { return _Var; }
			set { _Var = value; }
		}
		string _In;
		/// <summary>
		/// 数组参数
		/// </summary>
		public string In
		{
			get { return _In; }
			set { _In = value; }
		}
		string _Index;
		/// <summary>
		/// 索引属性名称
		/// </summary>
		public string Index
		{
			get { return _Index; }
			set { _Index = value; }
		}

		public override XSqlType Type
		{
			get { return XSqlType.Foreach; }
		}
		public override System.Xml.Linq.XObject CreateXObject()
		{
			var x = new XElement(NodeName);
			x.SetAttributeValue("var", _Var);
			x.SetAttributeValue("in", _In);
			x.SetAttributeValue("index", _Index);
			x.SetAttributeValue("trim", Trim);
			CreateXChildren(x);
			return x;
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
			var executeParam = parameters[_In];
			IEnumerable ies = null;
			if (executeParam != null)
			{
				var p = executeParam.Value;
				if (p is string)
				{
					var s = Convert.ToString(p);
					ies = s.Split(',');
				}
				else
				{
					ies = p as IEnumerable;
				}
				if (ies == null)
				{
					ThrowException(XSqlError.InvalidValue, "in");
				}
			}
			else
			{
				ThrowException(XSqlError.InvalidValue, "in");
			}
			// The loop names must not already exist in the collection, otherwise compiling fails
			// with UnfoundAttribute.
			if (parameters.Contains(_Var))
				ThrowException(XSqlError.UnfoundAttribute, "var");
			if (_Index != null)
				if (parameters.Contains(_Index))
					ThrowException(XSqlError.UnfoundAttribute, "index");
			StringBuilder sb = new StringBuilder();
			int m = 0;
			if (_Index == null)
			{
				string newName = null;
				Func<string, string> wf = (s) =>
					{
						if (s == _Var)
							return newName;
						else
							return s;
					};
				parameters.NameConverter += wf;
				foreach (var ie in ies)
				{
					// With Var "id" and three items, the children are compiled with "id" read as
					// id_0, id_1, then id_2; those entries are expected to hold the item values,
					// as AddArray creates them.
					newName = _Var + "_" + (m++);
					sb.Append(Children.Compile(parameters));
				}
				parameters.NameConverter -= wf;
			}
			else
			{
				string newName = null;
				string newIndexName = null;
				Func<string, string> wf = (s) =>
				{
					if (s == _Var)
						return newName;
					else if (s == _Index)
						return newIndexName;
					else
						return s;
				};
				parameters.NameConverter += wf;
				foreach (var ie in ies)
				{
					newName = _Var + "_" + m;
					newIndexName = _Index + "_" + m;
					// With Index "i", the parameter i_0 is added with value 0, then i_1 with 1,
					// and so on; these entries stay in the collection after the loop.
					parameters.Add(newIndexName, m++);
					sb.Append(Children.Compile(parameters));
				}
				parameters.NameConverter -= wf;
			}
			// Remove takes the raw name, and the converter is already detached, so the In
			// parameter itself is removed.
			parameters.Remove(_In);
			return TrimText(sb.ToString());
		}
	}
}
