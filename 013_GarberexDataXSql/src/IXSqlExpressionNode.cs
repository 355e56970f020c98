namespace Garberex.Data.XSql
{
    /// <summary>
    /// 接口XSql表达式节点。
    /// </summary>
    /// <remarks>
    /// 该节点用于对指定表达式求值并输出。
    /// </remarks>
    public interface IXSqlExpressionNode : IXSqlName
    {
        /// <summary>
        /// 获取表达式。
        /// </summary>
        string Expression { get; }

        /// <summary>
        /// 获取表达式求值后的对象。
        /// </summary>
        object CompileObject(XSqlParameterCollection parameters);
    }
}
