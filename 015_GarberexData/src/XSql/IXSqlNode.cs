namespace Garberex.Data.XSql {
    /// <summary>
    /// メインのXSql要素のインターフェイス
    /// </summary>
    public interface IXSqlNode : IXSqlName {
        /// <summary>
        /// XSqlNodeのキャッシュの挙動を切り替えます
        /// </summary>
        XSqlCacheMode CacheMode { get; }

        /// <summary>
        /// Kept as the raw attribute string; no parsed form is exposed here.
        /// </summary>
        string Ignores { get; }
    }
}
