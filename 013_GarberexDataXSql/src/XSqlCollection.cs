namespace Garberex.Data.XSql
{
    /// <summary>
    /// 表示一个节点集合
    /// </summary>
    /// <remarks>
    /// 实现此类让其它节点可集合式输出
    /// </remarks>
    public class XSqlCollection : XSqlNameNodeCollection<IXSqlNode>
    {
        /// <summary>
        /// 使用指定的初始容量初始化 XSqlCollection 类的新实例
        /// </summary>
        /// <param name="capacity">此集合最初可存储的节点数</param>
        public XSqlCollection(int capacity)
            : base(capacity)
        { }
    }
}
