namespace Garberex.Data.XSql
{
    /// <summary>
    /// XSql节点类型。
    /// </summary>
    public enum XSqlType
    {
        /// <summary>
        /// xsql节点。
        /// </summary>
        XSql = 0,

        /// <summary>
        /// 表达式节点。
        /// </summary>
        Expression = 1,

        /// <summary>
        /// If节点。
        /// </summary>
        If = 2,

        /// <summary>
        /// Else节点。
        /// </summary>
        Else = 3,

        /// <summary>
        /// Switch节点。
        /// </summary>
        Switch = 4,

        /// <summary>
        /// Switch条件分支节点。
        /// </summary>
        Case = 5,

        /// <summary>
        /// Switch默认分支节点。
        /// </summary>
        Default = 6,

        /// <summary>
        /// Foreach节点。
        /// </summary>
        Foreach = 7,

        /// <summary>
        /// Include节点。
        /// </summary>
        Include = 8,

        /// <summary>
        /// Trim节点。
        /// </summary>
        Trim = 9,

        /// <summary>
        /// Parameters节点。
        /// </summary>
        Parameters = 10,

        /// <summary>
        /// 文本节点。
        /// </summary>
        Text = 11,

        /// <summary>
        /// test操作节点。
        /// </summary>
        Test = 12,
    }
}
