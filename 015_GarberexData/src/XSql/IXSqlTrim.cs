namespace Garberex.Data.XSql {
    /// <summary>
    /// コンパイル動作時に特別な動きをするXSqlNodeを抽象化したインターフェイス
    /// </summary>
    public interface IXSqlTrim : IXSql {
        /// <summary>
        /// プロパティーによる動作の調整が可能
        /// </summary>
        string Trim { get; }
    }
}
