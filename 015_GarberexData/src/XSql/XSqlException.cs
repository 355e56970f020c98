/*
 * Carries an XSql error: the failing node, an error kind and an attribute or value name. The
 * message is built once in the constructor from the kind and the name. When a node is given, its
 * line, position and XML text are added to the message. Message is overridden to return that
 * stored text.
 */
using System;
using Garberex.Data.XSql;

namespace Garberex.Data.XSql
{
    /// <summary>
    /// XSql 异常
    /// </summary>
    public class XSqlException : Exception
    {
        IXSql _Node;
        XSqlError _Error;
        string _AttributeName;
        string _Message;

        /// <summary>
        /// 获取 XML 节点对象
        /// </summary>
        public IXSql Node
        {
            get
            {
                return _Node;
            }
        }

        /// <summary>
        /// 获取错误标识
        /// </summary>
        public XSqlError Error
        {
            get
            {
                return _Error;
            }
        }

        /// <summary>
        /// 获取属性名称
        /// </summary>
        public string AttributeName
        {
            get
            {
                return _AttributeName;
            }
            // Setting AttributeName after construction does not rebuild the message, which keeps
            // the attr given to the constructor.
            internal set
            {
                _AttributeName = value;
            }
        }

        /// <summary>
        /// 获取描述此异常的消息
        /// </summary>
        public override string Message
        {
            get
            {
                return _Message;
            }
        }

        /// <summary>
        /// 初始化 <see cref="XSqlException"/> 实例
        /// </summary>
        /// <param name="node">修改时出错的 XML 元素</param>
        /// <param name="error">错误标志</param>
        /// <param name="attr">属性名称</param>
        internal XSqlException(IXSql node, XSqlError error, string attr)
        {
            _Node = node;
            _Error = error;
            _AttributeName = attr;

            // Each listed kind picks a fixed template. For every listed kind except UnfoundText
            // and UnfoundTest, attr fills {0}; those two ignore it.
            switch (error)
            {
                case XSqlError.UnfoundText:
                    _Message = string.Format("当前节点的找不到文本内容！");
                    break;
                case XSqlError.UnfoundTest:
                    _Message = string.Format("当前节点的找不到 Test 内容（判断语句）！");
                    break;
                case XSqlError.UnfoundAttribute:
                    _Message = string.Format("当前节点的找不到属性 {0}！", attr);
                    break;
                case XSqlError.InvalidValue:
                    _Message = string.Format("当前节点的内容 {0} 不合法！", attr);
                    break;
                case XSqlError.InvalidNodeType:
                    _Message = string.Format("当前节点下不允许此类型 {0} 的节点！", attr);
                    break;
                case XSqlError.InvalidResult:
                    _Message = string.Format("XSql 节点({0})编译的返回值为空！", attr);
                    break;
                case XSqlError.NoExists:
                    _Message = string.Format("对象 {0} 不存在！", attr);
                    break;
                default:
                    // An unlisted kind falls back to the enum name with attr appended directly,
                    // with no separator; a null attr appends nothing.
                    _Message = error.ToString() + attr;
                    break;
            }
            // Without a node the message has no location. The added block is split by CRLF line
            // breaks.
            if (node != null) _Message += string.Format("\r\n行 {0} 行位置 {1}\r\nXML：\r\n{2}", node.LineNumber, node.LinePosition, node.Xml);
        }
    }
}
