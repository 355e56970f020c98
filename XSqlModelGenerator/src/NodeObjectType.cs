namespace XSqlModelGenerator
{
    /// <summary>
    /// 决定数据结点对象类型（表、视图或XSql）
    /// </summary>
    public enum NodeObjectType
    {
        /// <summary>表。</summary>
        Table,
        /// <summary>视图。</summary>
        View,
        /// <summary>XSql。</summary>
        XSql,
    }
}
