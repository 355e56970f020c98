/*
 * Builds XSql node trees in code instead of from XML. Each builder method creates a node tied to a
 * working document and attaches the given children through AppendChildren. Create adds the
 * finished top-level nodes to that working document, serializes it to XML and parses the XML into
 * a new document. The result is therefore built the same way as a loaded file, with registration
 * and line data. The working document is then replaced, so later builder calls start empty.
 */
using System;
using System.Data;

namespace Garberex.Data.XSql
{
	public class XSqlFactory
	{
		XSqlDocument _Document;
		public XSqlFactory(QueryEngineBase engine)
		{
			_Document = new XSqlDocument(engine);
		}
		/// <summary>
		/// Links the children in argument order as siblings and gives each the parent. Null or
		/// empty input does nothing. The first child is not linked to any child the parent already
		/// had.
		/// </summary>
		public void AppendChildren(IXSql parent, params IXSql[] children)
		{
			if (children == null || children.Length == 0)
				return;
			// The parent's Children must be an XSqlNodeCollection, as every XSqlNodeBase provides.
			XSqlNodeCollection xsqls = parent.Children as XSqlNodeCollection;
			XSqlNodeBase pre = null, node;
			foreach (var xsql in children)
			{
				node = (XSqlNodeBase)xsql;
				if (pre != null)
				{
					pre.Next = node;
					node.Previous = pre;
				}
				node.Parent = parent;
				xsqls.Add(node);
				pre = node;
			}
		}

		public IXSqlDocument Create(params IXSqlNode[] children)
		{
			foreach (var xsql in children)
			{
				_Document.XSqls.Add(xsql);
			}
			// The XML round trip means only what CreateXObject writes survives into the returned
			// document.
			var doc = new XSqlDocument(_Document.Engine);
			doc.LoadXml(_Document.CreateXml());
			// Nodes already built keep their reference to the old working document.
			_Document = new XSqlDocument(_Document.Engine);
			return doc;
		}

		public IXSqlProcedureNode Procedure(string name, XSqlCacheMode cache, string ignores, params IXSql[] children)
		{
			var n = new XSqlProcedureNode
			{
				Name = name,
				CacheMode = cache,
				Ignores = ignores,
				Document = _Document
			};
			AppendChildren(n, children);
			return n;
		}

		public IXSqlNode XSql(string name,XSqlCacheMode cache,string ignores, params IXSql[] children)
		{
			var n = new XSqlNode { Name = name, CacheMode = cache, Ignores = ignores, Document = _Document };
			AppendChildren(n, children);
			return n;
		}
		public IXSqlIfNode If(string test, params IXSql[] children)
		{
			var n = new XSqlIfNode { Test = test, Document = _Document };
			AppendChildren(n, children);
			return n;
		}
		public IXSqlElseNode Else(params IXSql[] children)
		{
			var n = new XSqlElseNode { Document = _Document };
			AppendChildren(n, children);
			return n;
		}
		/// <summary>
		/// Arguments come in the order var, in, index, trim, which differs from the order of the
		/// XML attributes.
		/// </summary>
		public IXSqlForeachNode Foreach(string var, string @in,string index, string trim, params IXSql[] children)
		{
			var n = new XSqlForeachNode
			{
				Var = var,
				In = @in,
				Trim = trim,
				Index = index,
				Document = _Document
			};
			AppendChildren(n, children);
			return n;
		}
		public IXSqlTextNode Text( string text)
		{
			return new XSqlTextNode { Text = text,Document = _Document };
		}
		public IXSqlIncludeNode Include(string path,string owner)
		{
			return new XSqlIncludeNode { Path = path,Document = _Document,Owner = owner };
		}
		public IXSqlSwitchNode Switch(string test, params IXSql[] children)
		{
			var n = new XSqlSwitchNode { Document = _Document, Test = test };
			AppendChildren(n, children);
			return n;
		}
		public IXSqlCaseNode Case(string test, params IXSql[] children)
		{
			var n = new XSqlCaseNode { Document = _Document, Test = test };
			AppendChildren(n, children);
			return n;
		}
		public IXSqlDefaultNode Default(params IXSql[] children)
		{
			var n = new XSqlDefaultNode { Document = _Document };
			AppendChildren(n, children);
			return n;
		}
		public IXSqlTrimNode Trim(string prefix,string trim, params IXSql[] children)
		{
			var n = new XSqlTrimNode { Prefix = prefix, Trim = trim, Document = _Document };
			AppendChildren(n, children);
			return n;
		}
		/// <summary>
		/// 表达式节点
		/// </summary>
		/// <param name="name"></param>
		/// <param name="expression"></param>
		/// <returns></returns>
		public IXSqlExpressionNode Expression(string name,string expression)
		{
			// No Document is set here; the node gets one when Create reparses the XML.
			return new XSqlExpressionNode{ Name = name,Expression = expression };
		}
		/// <summary>
		/// 参数定义节点
		/// </summary>
		/// <param name="children"></param>
		/// <returns></returns>
		public IXSqlParametersNode Parameters( params IXSql[] children)
		{
			var n = new XSqlParametersNode{ Document = _Document };
			AppendChildren(n, children);
			return n;
		}
		/// <summary>
		/// 参数节点
		/// </summary>
		/// <param name="name"></param>
		/// <param name="to"></param>
		/// <param name="required"></param>
		/// <returns></returns>
		public IXSqlParameterNode Parameter(string name, string to,bool required,ParameterDirection direction)
		{
			// As with Expression, the document is assigned only when Create rebuilds the tree from
			// XML.
			return new XSqlParameterNode{ Name = name, To = to,Required = required, Direction = direction };
		}
	}
}
