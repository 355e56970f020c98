/*
 * Selects one branch: the switch's own test text is prefixed to each case's test, and the first
 * case whose combined expression is true, or the first default reached, has its children rendered.
 */
using System;

namespace Garberex.Data.XSql
{
	internal class XSqlSwitchNode : XSqlTestNodeBase, IXSqlSwitchNode
	{
		public const string NodeName = "switch";

		public override XSqlType Type
		{
			get { return XSqlType.Switch; }
		}

        public override string Compile(XSqlParameterCollection parameters)
		{
            string testValue = GetTest(parameters);
            IXSql node = null;
			foreach (IXSql child in Children)
			{
				if (child.Type == XSqlType.Case)
				{
					XSqlCaseNode caseNode = child as XSqlCaseNode;
                    // With a switch test of type and a case test of =='A', the case evaluates
                    // type=='A'; the case caches that expression after its first build, so later
                    // prefixes do not change it.
                    caseNode.TestPrefix = testValue;
					if (caseNode.CompileTest(parameters))
					{
                        node = child;
						break;
					}
				}
				else if (child.Type == XSqlType.Default)
				{
                    // A default placed before a case wins at once and later cases are never
                    // tested; any other child type throws Invalid.
                    node = child;
					break;
				}
				else
					ThrowException(XSqlError.Invalid, "index");
			}
            return node == null ? null : node.Children.Compile(parameters);
		}
	}

    internal class XSqlCaseNode : XSqlTestNodeBase, IXSqlCaseNode
	{
		public const string NodeName = "case";

		public override XSqlType Type
		{
			get { return XSqlType.Case; }
		}

        /// <summary>
        /// Case and default nodes render nothing themselves; the switch compiles their children.
        /// </summary>
        public override string Compile(XSqlParameterCollection parameters)
        {
            return null;
        }
	}

    internal class XSqlDefaultNode : XSqlNodeBase, IXSqlDefaultNode
	{
		public const string NodeName = "default";

		public override XSqlType Type
		{
			get { return XSqlType.Default; }
		}

		protected override void Load(System.Xml.XmlNode node)
		{
		}
		public override string Compile(XSqlParameterCollection parameters)
		{
			return null;
		}
	}
}
