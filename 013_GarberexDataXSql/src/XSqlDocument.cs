/*
 * Loads XSql definitions from an XML file into a tree of node objects and turns a named definition
 * into an ExecuteCommand. Load starts a fresh collection and LoadDocument parses the file.
 * AnalyzeXmlNodeChildren walks each XML child through Analyze, which builds a node via
 * AnalyzeElement, links it to its document, parent and previous sibling, lets it load itself, and
 * registers root-level xsql nodes by name. A top-level include parses another file into the same
 * collection. CreateCommand compiles a node against a parameter collection, strips blank lines,
 * and pairs the SQL with the parameters marked for binding.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml;
using Garberex.Expressions;

namespace Garberex.Data.XSql
{
    /// <summary>
    /// Xsql定义文档类。
    /// </summary>
    internal class XSqlDocument : IXSqlDocument
    {
        private QueryEngineBase _Engine;
        /// <summary>
        /// Holds the root-level xsql nodes by name. It stays null until Load runs, so the indexer,
        /// XSqls and the name-based CreateCommand need Load to be called first.
        /// </summary>
        private XSqlCollection _XSqls;

        /// <summary>
        /// 初始化XsqlDocument类的新实例。
        /// </summary>
        /// <param name="queryEngine">指定底层数据存储引擎。</param>
        public XSqlDocument(QueryEngineBase queryEngine)
        {
            _Engine = queryEngine;
        }

        /// <summary>
        /// 获取名为<paramref name="name"/>的XSql节点。
        /// </summary>
        /// <param name="name">指定XSql名称。</param>
        /// <returns>返回名为<paramref name="name"/>的XSql节点。未找到返回空引用(Visual Basic中为Nothing)。</returns>
        public IXSqlNode this[string name]
        {
            get { return _XSqls[name]; }
        }

        /// <summary>
        /// 获取数据对象。
        /// </summary>
        public QueryEngineBase Engine
        {
            get { return _Engine; }
            set { _Engine = value; }
        }
		
        /// <summary>
        /// 获取Xsql节点集合。
        /// </summary>
        public XSqlCollection XSqls
        {
            get { return _XSqls; }
        }
		
        /// <summary>
        /// Collects only parameters whose IsBind is set; each key is the engine's
        /// ParameterPrefixWithCollection followed by the parameter name, so unbound parameters take
        /// part in compilation only.
        /// </summary>
        private ExecuteParameterCollection CreateParameters(XSqlParameterCollection parameters)
        {
            ExecuteParameterCollection result = new ExecuteParameterCollection();

            foreach (XSqlParameter parameter in parameters)
            {
                if (parameter.IsBind)
                    result.Add(_Engine.ParameterPrefixWithCollection + parameter.Name, parameter.Value);
            }
			
            return result;
        }
		
        /// <summary>
        /// 创建名为<paramref name="name"/>的XSql的命令对象。
        /// </summary>
        /// <param name="name">指定XSql名称。</param>
        /// <returns>如果成功返回ExecuteCommand类型。如果编译时无结果则引发XSqlException异常。</returns>
        public ExecuteCommand CreateCommand(string name)
        {
            return CreateCommand(name, null);
        }

        /// <summary>
        /// 使用<paramref name="parameters"/>指定参数，创建名为<paramref name="name"/>的XSql的命令对象。
        /// </summary>
        /// <param name="name">指定XSql名称。</param>
        /// <param name="parameters">包含XSql参数的 Garberex.Data.XSql.XSqlParameterCollection对象。</param>
        /// <returns>如果成功返回ExecuteCommand类型。如果编译时无结果则引发XSqlException异常。</returns>
        public ExecuteCommand CreateCommand(string name, XSqlParameterCollection parameters)
        {
            // An unknown name gives an XSqlException with UnfoundXSql and no node attached,
            // whereas the node overload throws ArgumentNullException for a null node.
            IXSqlNode xsql = _XSqls[name];
            if (xsql == null) throw new XSqlException(null, XSqlError.UnfoundXSql);

            return CreateCommand(xsql, parameters);
        }

        /// <summary>
        /// 创建指定XSql的命令对象。
        /// </summary>
        /// <param name="xsql">需要创建命名对象的XSql。</param>
        /// <returns>如果成功返回ExecuteCommand类型。如果编译时无结果则引发XSqlException异常。</returns>
        /// <exception cref="ArgumentNullException">如果xsql等于空引用(Visual Basic中为Nothing)，则引发ArgumentNullException异常。</exception>
        public ExecuteCommand CreateCommand(IXSqlNode xsql)
        {
            return CreateCommand(xsql, null);
        }
		
        /// <summary>
        /// 使用<paramref name="parameters"/>指定参数，创建指定XSql的命令对象。
        /// </summary>
        /// <param name="xsql">需要创建命名对象的XSql。</param>
        /// <param name="parameters">包含XSql参数的 Garberex.Data.XSql.XSqlParameterCollection对象。</param>
        /// <returns>如果成功返回ExecuteCommand类型。如果编译时无结果则引发XSqlException异常。</returns>
        /// <exception cref="ArgumentNullException">如果xsql等于空引用(Visual Basic中为Nothing)，则引发ArgumentNullException异常。</exception>
        public ExecuteCommand CreateCommand(IXSqlNode xsql, XSqlParameterCollection parameters)
        {
            if (xsql == null) throw new ArgumentNullException("xsql");
            // A null collection is replaced with an empty one because compilation receives it and
            // parameters nodes add entries to it.
            if (parameters == null) parameters = new XSqlParameterCollection(0);

            // Compile runs before CreateParameters so that values added during compilation end up
            // in the command's parameters.
            string sql = xsql.Compile(parameters);

            if (sql == null) throw new XSqlException(xsql, XSqlError.InvalidResult);

            // Trailing whitespace is cut first, then the multiline regex deletes every
            // whitespace-only line, e.g. "\n  SELECT a\n   \nFROM t  " becomes "  SELECT a\nFROM
            // t"; indentation in front of text is kept.
            sql = TrimRegex.Replace(sql.TrimEnd(), string.Empty);

            return new ExecuteCommand(sql, CreateParameters(parameters));
        }
		
        /// <summary>
        /// 从指定文件载入XSql。
        /// </summary>
        /// <param name="filename">指定要载入的xsql.xml文件位置。</param>
        public void Load(string filename)
        {
            // Each Load discards earlier definitions; 11 is only the initial capacity. Included
            // files add to this same collection.
            _XSqls = new XSqlCollection(11);

            LoadDocument(filename);
        }

        private void LoadDocument(string filename)
        {
            XmlDocument document = new XmlDocument();
            document.Load(filename);

            XmlElement root = document.DocumentElement;
            // The root element must be named document, otherwise loading stops with
            // NotSupportedException carrying the root's inner XML.
            if (root.Name != "document") throw new NotSupportedException(root.InnerXml);

            // Top-level children get a null parent, which is what enables include handling and
            // name registration for them.
            AnalyzeXmlNodeChildren(null, root);
        }
		
        internal void AnalyzeXmlNodeChildren(XSqlNodeBase parent, XmlNode parentXmlNode)
        {
            // Tracks the last node built so siblings are chained; Analyze returns null for skipped
            // nodes and top-level includes, which resets the chain so the next node gets no
            // Previous.
            XSqlNodeBase previous = null;

            foreach (XmlNode node in parentXmlNode.ChildNodes)
            {
                previous = Analyze(node, parent, previous);
            }
        }

        internal XSqlNodeBase AnalyzeElement(XmlNode xmlNode, XSqlNodeBase parent, XSqlNodeBase previous)
        {
            XSqlNodeBase result;

            switch (xmlNode.Name)
            {
                // At top level, include reads the path attribute, requires the file to exist, and
                // parses it recursively into the same collection, yielding no node; a nested
                // include becomes an XSqlIncludeNode.
                case "include":
                    if (parent == null)
                    {
                        string path = xmlNode.TryGetAttribute(XSqlAttributes.Path);
                        if (!File.Exists(path)) throw new FileNotFoundException(xmlNode.InnerXml, path);

                        LoadDocument(path);
                        return null;
                    }
                    else
                    {
                        return new XSqlIncludeNode();
                    }
                case "xsql":
                    result = new XSqlNode();
                    break;
                // Expression, include and test elements return without AnalyzeXmlNodeChildren, so
                // their XML children are not turned into child nodes here.
                case "expression":
                    return new XSqlExpressionNode();
                case XSqlTrimNode.NodeName:
                    result = new XSqlTrimNode();
                    break;
                case "if":
                    result = new XSqlIfNode();
                    break;
                case "else":
                    result = new XSqlElseNode();
                    break;
                case "switch":
                    result = new XSqlSwitchNode();
                    break;
                case "case":
                    result = new XSqlCaseNode();
                    break;
                case "default":
                    result = new XSqlDefaultNode();
                    break;
                case "foreach":
                    result = new XSqlForeachNode();
                    break;
                case XSqlTestNode.NodeName:
                    return new XSqlTestNode();
                case XSqlParametersNode.NodeName:
                    result = new XSqlParametersNode();
                    break;
                default:
                    // Any other element name stops loading with NotSupportedException holding the
                    // element's outer XML.
                    throw new NotSupportedException(xmlNode.OuterXml);
            }

            // Children are built and loaded before this node is linked to its own parent and
            // before its own Load runs in Analyze.
            AnalyzeXmlNodeChildren(result, xmlNode);
			
            return result;
        }
		
        internal XSqlNodeBase Analyze(XmlNode xmlNode, XSqlNodeBase parent, XSqlNodeBase previous)
        {
            XSqlNodeBase result;

            // Elements and text or CDATA become nodes; comments, processing instructions and other
            // node types are skipped by returning null.
            switch (xmlNode.NodeType)
            {
                case XmlNodeType.Element:
                    result = AnalyzeElement(xmlNode, parent, previous);
                    if (result != null) break;
                    return null;
                case XmlNodeType.Text:
                case XmlNodeType.CDATA:
                    result = new XSqlTextNode();
                    break;
                default:
                    return null;
            }
			
            // Document, parent, child list and sibling links are all set before Load so that a
            // node's Load can reach them.
            result.Document = this;

            if (parent != null)
            {
                result.Parent = parent;
                parent.Children.Add(result);
            }

            if (previous != null)
            {
                result.Previous = previous;
                previous.Next = result;
            }

            IXSql entity = result;
            // Load is called through IXSql because the node classes override it as protected.
            entity.Load(xmlNode);
			
            // Only xsql elements directly under the root are registered by name; nested xsql nodes
            // are reachable only through their parent's Children.
            if (parent == null && entity.Type == XSqlType.XSql)
            {
                _XSqls.Add(result as XSqlNode);
            }

            return result;
        }

        internal Expression CreateExpression(string expression)
        {
            Expression result = new Expression(expression, EvaluateOptions.NoCache | EvaluateOptions.NoThrow);
            return result;
        }

        /// <summary>
        /// Multiline makes ^ match at each line start, so the pattern removes a run of whitespace
        /// ending in a newline only where it begins a line, that is, blank lines.
        /// </summary>
        private static readonly Regex TrimRegex = new Regex(@"^[\s \r\n\t]*\n", RegexOptions.Multiline | RegexOptions.Compiled);
    }
}
