namespace Garberex.Data.XSql {
    /// <summary>
    /// Expression要素のデーター抽象
    /// </summary>
    public interface IXSqlExpressionNode : IXSqlName {
        /// <summary>
        /// 計算式
        /// </summary>
        string Expression { get; }
        /// <summary>
        /// 式の結果を得る
        /// </summary>
        /// <param name="parameters"></param>
        /// <returns></returns>
        object CompileObject(XSqlParameterCollection parameters);
    }
}
