/*
 * Compiles its children, passes the text through the base class TrimText, and puts the prefix
 * attribute in front, separated by one space. The prefix can also be set through the public
 * property after loading.
 */
using System;
using System.Xml;

namespace Garberex.Data.XSql
{
    /// <summary>
    /// XSql trim节点。
    /// </summary>
    /// <remarks>
    /// 该节点会替换掉指定字符串。
    /// </remarks>
    internal class XSqlTrimNode : XSqlTrimNodeBase, IXSqlTrimNode
    {
        /// <summary>
        /// 节点名称。
        /// </summary>
        public const string NodeName = "trim";

        private string _Prefix;

        /// <summary>
        /// 获取节点类型。
        /// </summary>
        public override XSqlType Type
        {
            get { return XSqlType.Trim; }
        }

        /// <summary>
        /// 获取或设置前缀。
        /// </summary>
        public string Prefix
        {
            get { return _Prefix; }
            set { _Prefix = value; }
        }

        /// <summary>
        /// 从xml节点加载XsqlTrimNode。
        /// </summary>
        /// <param name="node">指定Xml节点。</param>
        protected override void Load(XmlNode node)
        {
            base.Load(node);
            // Base attributes are read first; the prefix attribute is then read from the same XML
            // node.
            _Prefix = TryGetAttribute(node, XSqlAttributes.Prefix);
        }

        /// <summary>
        /// 编译XsqlTrimNode。
        /// </summary>
        /// <param name="parameters">指定参数集合。</param>
        /// <returns>返回编译后的sql字符串。</returns>
        public override string Compile(XSqlParameterCollection parameters)
        {
            string result = Children.Compile(parameters);
            // When the children yield null, the prefix is dropped too, so nothing is emitted.
            if (result == null) return null;

            result = TrimText(result);

            // A null prefix concatenates as empty, leaving a leading space; e.g. prefix WHERE and
            // trimmed text a = 1 give "WHERE a = 1".
            return _Prefix + " " + result;
        }
    }
}
