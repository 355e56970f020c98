namespace Garberex.Data.XSql
{
    /// <summary>
    /// 接口XSql节点类。
    /// </summary>
    /// <remarks>
    /// 除该节点外不允许出现文本节点。
    /// </remarks>
    public interface IXSqlNode : IXSqlName
    {
        /// <summary>
        /// cache 模式。
        /// </summary>
        XSqlCacheMode CacheMode { get; }
    }
}
