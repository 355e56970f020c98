/*
 * Wraps the failing node and an XSqlError kind with the message, so callers can branch on Error
 * instead of parsing text.
 */
using System;

namespace Garberex.Data.XSql
{
    /// <summary>
    /// 表示一个异常错误
    /// </summary>
    public class XSqlException : Exception
    {
        private IXSql _Node;
        private XSqlError _Error;
        /// <summary>
        /// Both constructors leave this null; it is assigned only through the internal
        /// AttributeName setter.
        /// </summary>
        private string _AttributeName;

        /// <summary>
        /// 返回出错的节点
        /// </summary>
        public IXSql Node { get { return _Node; } }

        /// <summary>
        /// 获取异常的类型
        /// </summary>
        public XSqlError Error { get { return _Error; } }

        /// <summary>
        /// 获取无效的属性名称
        /// </summary>
        public string AttributeName { get { return _AttributeName; } internal set { _AttributeName = value; } }

		internal XSqlException(IXSql node, XSqlError error, string message)
			: base(message)
        {
            _Node = node;
            _Error = error;
        }

		/// <summary>
		/// A null message makes the base Exception fall back to its default message text.
		/// </summary>
		internal XSqlException(IXSql node, XSqlError error)
			: this(node, error, null)
        { }
    }
}
