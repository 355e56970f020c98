/*
 * Exception raised for a faulty XSql node. The constructor stores the node, error kind and
 * attribute name, then builds the message once from a format chosen by error kind. The node's XML
 * fills {0} and the attribute text fills {1}. Message is overridden to return that text instead of
 * the base exception message.
 */
using System;
using System.My;
using Garberex.Expressions;

namespace Garberex.Data.XSql
{
    /// <summary>
    /// 处理 XSql 语句的异常。
    /// </summary>
    public class XSqlException : Exception
    {
        private IXSql _Node;
        private XSqlError _Error;
        private string _AttributeName;
        private string _Message;

        /// <summary>
        /// 引发异常的节点。
        /// </summary>
        public IXSql Node
        {
            get { return _Node; }
        }

        /// <summary>
        /// XSql 语句的错误类型。
        /// </summary>
        public XSqlError Error
        {
            get { return _Error; }
        }

        /// <summary>
        /// 引发异常的属性名称。
        /// </summary>
        public string AttributeName
        {
            get { return _AttributeName; }
            // Setting this after construction does not rebuild Message, which keeps the attribute
            // given to the constructor.
            internal set { _AttributeName = value; }
        }

        /// <summary>
        /// 引发异常的文本内容。
        /// </summary>
        public override string Message
        {
            get { return _Message; }
        }

        internal XSqlException(IXSql node, XSqlError error, string attr)
        {
            _Node = node;
            _Error = error;
            _AttributeName = attr;

            // Every listed case reads node.Xml, so a null node makes them throw
            // NullReferenceException. Only the default case leaves the node untouched.
            switch (error)
            {
                case XSqlError.UnfoundText:
                    _Message = string.Format("当前节点的找不到文本内容。！\r\n{0}", node.Xml);
                    break;
                case XSqlError.UnfoundTest:
                    _Message = string.Format("当前节点的找不到 Test 内容（判断语句）。！\r\n{0}", node.Xml);
                    break;
                case XSqlError.UnfoundAttribute:
                    _Message = string.Format("当前节点的找不到属性 {1}。！\r\n{0}", node.Xml, attr);
                    break;
                case XSqlError.InvalidValue:
                    _Message = string.Format("当前节点的内容 {1} 不合法。！\r\n{0}", node.Xml, attr);
                    break;
                case XSqlError.InvalidNodeType:
                    _Message = string.Format("当前节点下不允许此类型 {1} 的节点。！\r\n{0}", node.Xml, attr);
                    break;
                case XSqlError.InvalidResult:
                    _Message = string.Format("XSql 节点({1})编译的返回值为空！\r\n{0}", node.Xml, attr);
                    break;
                case XSqlError.NoExists:
                    _Message = string.Format("对象 {1} 不存在！\r\n{0}", node.Xml, attr);
                    break;
                default:
                    // Kinds without a format fall back to the enum name followed directly by the
                    // attribute, with no separator between them.
                    _Message = error.ToString() + attr;
                    break;
            }
        }
    }
}
