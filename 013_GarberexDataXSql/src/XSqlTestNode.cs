using System;
using Garberex.Expressions;

namespace Garberex.Data.XSql
{
    /// <summary>
    /// XSql test节点。
    /// </summary>
    internal class XSqlTestNode : XSqlTextNode, IXSqlTestNode
	{
		/// <summary>
		/// 节点名称。
		/// </summary>
		public new const string NodeName = "test";
		
		/// <summary>
		/// 获取XSql节点类型。
		/// </summary>
		public override XSqlType Type
		{
			// Behaves as a text node and differs only in the reported type. AnalyzeElement returns
			// it without analyzing its XML children.
			get { return XSqlType.Test; } 
		}
    }
}
