namespace Garberex.Data.XSql
{
    /// <summary>
    /// 表示加载的 xsql 文件缓存模式
    /// </summary>
    public enum XSqlCacheMode
    {
        /// <summary>
        /// 没有任何缓存，每次调用前动态加载，主要用于调试或测试
        /// </summary>
        None,
        /// <summary>
        /// 每次调用生成仅保留值的缓存，RequestEnd 时会清空
        /// </summary>
        Values,
        /// <summary>
        /// 包含全名称的仅保留值的缓存，不会因为 RequestEnd 时被清空
        /// </summary>
        Names,
        /// <summary>
        /// 包含全名称的测试和返回值的缓存，不会因为 RequestEnd 时被清空，默认为此缓存模式
        /// </summary>
        Forever,
    }
}
