namespace Garberex.Data.XSql
{
    /// <summary>
    /// 异常类型
    /// </summary>
    public enum XSqlError
    {
        /// <summary>
        /// 没有找到 xsql 节点
        /// </summary>
        UnfoundXSql,
        /// <summary>
        /// 没有找到 text 节点
        /// </summary>
        UnfoundText,
        /// <summary>
        /// 没有找到 test 节点
        /// </summary>
        UnfoundTest,
        /// <summary>
        /// 没有找到指定的属性
        /// </summary>
        UnfoundAttribute,
        /// <summary>
        /// 解析的时候失败
        /// </summary>
        Invalid,
        /// <summary>
        /// 无效的父节点
        /// </summary>
        InvalidParent,
        /// <summary>
        /// 无效的节点类型
        /// </summary>
        InvalidNodeType,
        /// <summary>
        /// 无效的结果
        /// </summary>
        InvalidResult,
        /// <summary>
        /// 不存在的接口或程序集。
        /// </summary>
        NoExists,
    }
}
