/*
 * Renders its children when its test evaluates to true, otherwise the children of an else node
 * that directly follows it, and otherwise nothing.
 */
using System;

namespace Garberex.Data.XSql
{
	internal class XSqlIfNode : XSqlTestNodeBase, IXSqlIfNode
	{
		public const string NodeName = "if";

		public override XSqlType Type
		{
			get { return XSqlType.If; }
		}

		public override string Compile(XSqlParameterCollection parameters)
		{
			bool isIf = CompileTest(parameters);
			if (isIf)
				return Children.Compile(parameters);
			else
			{
				IXSql next = Next;
				if (next != null && next.Type == XSqlType.Else)
					return Next.Children.Compile(parameters);
			}
			return null;
		}
	}

    internal class XSqlElseNode : XSqlNodeBase
	{
		public const string NodeName = "else";

		public override XSqlType Type
		{
			get { return XSqlType.Else; }
		}

		protected override void Load(System.Xml.XmlNode node)
		{
		}

		/// <summary>
		/// An else node contributes no text of its own; its children are rendered only by a
		/// preceding if whose test fails.
		/// </summary>
		public override string Compile(XSqlParameterCollection parameters)
		{
			return null;
		}
	}
}
