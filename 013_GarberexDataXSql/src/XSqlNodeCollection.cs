/*
 * Ordered child list of a node; it compiles by concatenating each child's SQL in list order, so
 * earlier children run first.
 */
using System.Collections.Generic;
using System.Text;

namespace Garberex.Data.XSql
{
    /// <summary>
    /// XSql节点集合。
    /// </summary>
    public class XSqlNodeCollection : List<IXSql>, IXSqlCompile
    {
        /// <summary>
        /// 初始化Sofire.Data.XSql.XSqlNodeCollection类的新实例。
        /// </summary>
        public XSqlNodeCollection() { }

        /// <summary>
        /// 初始化Sofire.Data.XSql.XSqlNodeCollection类的新实例。
        /// </summary>
        /// <param name="capacity">集合初始容量。</param>
        public XSqlNodeCollection(int capacity) : base(capacity) { }

        /// <summary>
        /// 获取首节点。
        /// </summary>
        public IXSql FirstNode
        {
            get { return Count > 0 ? this[0] : null; }
        }

        /// <summary>
        /// 编译。
        /// </summary>
        /// <param name="parameters">指定参数集合。</param>
        /// <returns>返回编译后的sql字符串。</returns>
        public string Compile(XSqlParameterCollection parameters)
        {
            // Empty yields null, which CreateCommand and trim nodes treat as no result. A single
            // child's result, null included, is returned as is; with two or more, null results
            // append nothing, so the result is a string even when every child gives null.
            if (Count == 0) return null;
            if (Count == 1) return this[0].Compile(parameters);

            StringBuilder sb = new StringBuilder();
            foreach (IXSql node in this)
            {
                sb.Append(node.Compile(parameters));
            }

            return sb.ToString();
        }
    }
}
