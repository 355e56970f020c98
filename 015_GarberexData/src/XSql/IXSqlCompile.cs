namespace Garberex.Data.XSql {
    /// <summary>
    /// XSqlの解析を行うインターフェイスです。
    /// </summary>
    public interface IXSqlCompile {
        /// <summary>
        /// XSqlNodeの解析を行ない、キャッシュ情報を構築します
        /// </summary>
        /// <param name="parameters"></param>
        /// <returns></returns>
        string Compile(XSqlParameterCollection parameters);
    }
}
