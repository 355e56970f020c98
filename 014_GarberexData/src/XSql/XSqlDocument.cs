/*
 * Parses XML whose root element is named "document" into a tree of XSql nodes and can write the
 * registered nodes back out as XML. Load and LoadXml read the XML with line info, and
 * AnalyzeXmlNodeChildren walks the child nodes. For each child, Analyze gets a node object from
 * AnalyzeElement or builds a text node, links it to its parent and preceding sibling, lets it read
 * its own attributes, and registers top-level xsql and proc nodes. A top-level include element
 * loads another file into the same document. CreateCommand looks a registered node up by name and
 * has it build an ExecuteCommand from the parameters.
 */
using System;
using System.Xml;
using Garberex.Expressions;
using System.Xml.Linq;
using System.IO;

namespace Garberex.Data.XSql
{
	/// <summary>
	/// XML文件标记对象
	/// </summary>
	internal class XSqlDocument : IXSqlDocument, INameNode
	{
		const string NodeName = "document";
		/// <summary>
		/// Handed to nodes through their Document; it is null for Empty.
		/// </summary>
		QueryEngineBase _Engine;
		public XSqlDocument(QueryEngineBase queryEngine)
		{
			_Engine = queryEngine;
			_XSqls = new XSqlCollection(11);
		}
		/// <summary>
		/// 这个引擎必须与创建XSql命令的引擎是同类的，
		/// OracleXSql也只能由OracleQueryEngine所创建。
		/// </summary>
		public QueryEngineBase Engine
		{
			get { return _Engine; }
			set { _Engine = value; }
		}

		XSqlCollection _XSqls;
		public IXSqlNode this[string name] { get { return _XSqls[name]; } }
		public XSqlCollection XSqls { get { return _XSqls; } }

		IXSqlNodeCollection IXSqlDocument.XSqls
		{
			get { return _XSqls; }
		}
		string _Name;
		public string Name { get { return _Name; } set { _Name = value; } }
		/// <summary>
		/// Built with a null engine, so commands created from it have no engine to run against.
		/// </summary>
		public static readonly XSqlDocument Empty = new XSqlDocument(null);
		public object Tag { get; set; }
		string _Path;
		/// <summary>
		/// Set only by the first Load(string) call, so files pulled in by include do not replace
		/// it.
		/// </summary>
		public string Path { get { return _Path; } }
		public ExecuteCommand CreateCommand(string name)
		{
			return CreateCommand(name, null);
		}
		public ExecuteCommand CreateCommand(string name, XSqlParameterCollection parameters)
		{
			// An unknown name raises XSqlException with NoExists and no node attached.
			var xsql = _XSqls[name];
			if (xsql == null)
				throw new XSqlException(null, XSqlError.NoExists, name);
			return CreateCommand(xsql, parameters);
		}
		public ExecuteCommand CreateCommand(IXSqlNode xsqlNode)
		{
			return CreateCommand(xsqlNode, null);
		}
		public ExecuteCommand CreateCommand(IXSqlNode xsqlNode, XSqlParameterCollection parameters)
		{
			if (xsqlNode == null)
				throw new ArgumentNullException("xsqlNode");
			// A null argument is replaced by an empty collection, so the node never compiles
			// against null.
			if (parameters == null)
				parameters = new XSqlParameterCollection(0);
			return (xsqlNode as XSqlNode).CreateCommand(parameters);
		}
		#region 加载
		void Load(XDocument document)
		{
			var documentNode = document.Root;
			// Any other root name raises NotSupportedException, with the root's XML as the
			// message.
			if (documentNode.Name != NodeName)
				throw new NotSupportedException(documentNode.ToString());
			// A null parent marks the children as top-level, which is what lets Analyze register
			// them by name.
			AnalyzeXmlNodeChildren(null, documentNode);
		}
		XDocument CreateDocument()
		{
			var doc = new XElement(NodeName);
			XDocument document = new XDocument(doc);
			// Only nodes registered in _XSqls are written, in collection order; top-level text and
			// loaded include files are not part of the output.
			foreach (XSqlNodeBase xsql in _XSqls)
			{
				doc.Add(xsql.CreateXObject());
			}
			return document;
		}
		/// <summary>
		/// 保存文件
		/// </summary>
		/// <param name="fileName"></param>
		public void Save(string fileName)
		{
			var doc = CreateDocument();
			doc.Save(fileName);
		}
		/// <summary>
		/// 保存文件
		/// </summary>
		/// <param name="writer"></param>
		public void Save(TextWriter writer)
		{
			var doc = CreateDocument();
			doc.Save(writer);
		}
		/// <summary>
		/// 保存文件
		/// </summary>
		/// <param name="writer"></param>
		public void Save(XmlWriter writer)
		{
			var doc = CreateDocument();
			doc.Save(writer);
		}
		/// <summary>
		/// 创建XML字符串
		/// </summary>
		/// <returns></returns>
		public string CreateXml()
		{
			var doc = CreateDocument();
			return doc.ToString();
		}
		/// <summary>
		/// 加载文件
		/// </summary>
		/// <param name="path"></param>
		public void Load(string path)
		{
			// GetFullPath resolves a relative path against the current directory at the time of
			// this first load.
			if (_Path == null) _Path = System.IO.Path.GetFullPath(path);
			// SetLineInfo is needed because each node records its line number and position from
			// IXmlLineInfo while loading.
			Load(XDocument.Load(path, LoadOptions.SetLineInfo));
		}
		/// <summary>
		/// 加载XML
		/// </summary>
		/// <param name="xml"></param>
		public void LoadXml(string xml)
		{
			Load(XDocument.Parse(xml, LoadOptions.SetLineInfo));
		}
		/// <summary>
		/// 分析XmlNode子节点
		/// </summary>
		/// <param name="parent"></param>
		/// <param name="parentXmlNode"></param>
		internal void AnalyzeXmlNodeChildren(XSqlNodeBase parent, XElement parentXmlNode)
		{
			// previous only moves on non-null results, so skipped nodes (comments, test elements,
			// top-level includes) leave no gap in the sibling chain.
			XSqlNodeBase previous = null;
			foreach (XNode childXmlNode in parentXmlNode.Nodes())
			{
				XSqlNodeBase node = Analyze(childXmlNode, parent, previous);
				if (node == null)
					continue;
				else
					previous = node;
			}
		}

		#endregion

		#region 分析节点
		internal XSqlNodeBase AnalyzeElement(XElement xmlNode, XSqlNodeBase parent, XSqlNodeBase previous)
		{
			switch (xmlNode.Name.LocalName)
			{
				case "include":
					// At the top level an include is expanded at once: its file's nodes are
					// registered in this document and no node is kept for the include itself.
					if (parent == null)
					{
						var path = xmlNode.TryGetAttribute("path");
						if (!File.Exists(path))
							throw new FileNotFoundException(xmlNode.ToString(), path);
						Load(path);
						return null;
					}
					// A nested include becomes a node; its children are not walked, and neither
					// are those of parameter or expression elements.
					return new XSqlIncludeNode();
				case "parameter":
					return new XSqlParameterNode();
				case "xsql":
					var x = new XSqlNode();
					AnalyzeXmlNodeChildren(x, xmlNode);
					return x;
				case "proc":
					var pn = new XSqlProcedureNode();
					AnalyzeXmlNodeChildren(pn, xmlNode);
					return pn;
				case "expression":
					return new XSqlExpressionNode();
				case "trim":
					var t = new XSqlTrimNode();
					AnalyzeXmlNodeChildren(t, xmlNode);
					return t;
				case "if":
					var xi = new XSqlIfNode();
					AnalyzeXmlNodeChildren(xi, xmlNode);
					return xi;
				case "else":
					var xe = new XSqlElseNode();
					AnalyzeXmlNodeChildren(xe, xmlNode);
					return xe;
				case "switch":
					var xs = new XSqlSwitchNode();
					AnalyzeXmlNodeChildren(xs, xmlNode);
					return xs;
				case "case":
					var xc = new XSqlCaseNode();
					AnalyzeXmlNodeChildren(xc, xmlNode);
					return xc;
				case "default":
					var xd = new XSqlDefaultNode();
					AnalyzeXmlNodeChildren(xd, xmlNode);
					return xd;
				case "foreach":
					var xf = new XSqlForeachNode();
					AnalyzeXmlNodeChildren(xf, xmlNode);
					return xf;
				// A test element yields no node, and its content is never visited.
				case "test":
					return null;
				case "parameters":
					var xparams = new XSqlParametersNode();
					AnalyzeXmlNodeChildren(xparams, xmlNode);
					return xparams;
				default:
					throw new NotSupportedException(xmlNode.ToString());
			}
		}
		/// <summary>
		/// 分析Xml节点
		/// </summary>
		/// <param name="xmlNode"></param>
		/// <param name="parent"></param>
		/// <param name="previous"></param>
		/// <returns></returns>
		internal XSqlNodeBase Analyze(XNode xmlNode, XSqlNodeBase parent, XSqlNodeBase previous)
		{
			XSqlNodeBase xsql;
			switch (xmlNode.NodeType)
			{
				case XmlNodeType.Element:
					xsql = AnalyzeElement((XElement)xmlNode, parent, previous);
					if (xsql == null)
					{
						return null;
					}
					break;
				case XmlNodeType.Text:
				case XmlNodeType.CDATA:
					xsql = new XSqlTextNode();
					break;
				default:
					return null;
			}
			// The document, parent and previous links are set before Load so the node can use them
			// while reading its attributes.
			xsql.Document = this;
			if (parent != null)
			{
				xsql.Parent = parent;
				parent.Children.Add(xsql);
			}
			if (previous != null)
			{
				xsql.Previous = previous;
				previous.Next = xsql;
			}
			IXSql ixsql = xsql;
			ixsql.Load(xmlNode);

			if (parent == null)
			{
				// Only xsql and proc nodes at the top level become addressable by name; other
				// top-level nodes are linked but not registered.
				switch (ixsql.Type)
				{
					case XSqlType.XSql:
					case XSqlType.Procedure:
						_XSqls.Add(xsql as XSqlNode);
						break;
				}
			}
			return xsql;
		}

		/// <summary>
		/// Custom functions from XSqlManager are attached only when at least one is registered;
		/// otherwise the expression keeps its own defaults.
		/// </summary>
		internal Garberex.Expressions.Expression CreateExpression(string expression)
		{
			var e = new Expression(expression, EvaluateOptions.ParenthesisLess);
			if (XSqlManager.Functions.Count > 0)
			{
				e.Functions = XSqlManager.Functions;
			}
			return e;
		}
		#endregion
	}
}
