namespace Garberex.Data.XSql{
    /// <summary>
    /// XSqlに問題がある場合の列挙型
    /// </summary>
    public enum XSqlError {
        /// <summary>
        /// 要素の内部テキストが見付からない
        /// </summary>
        UnfoundText,
        /// <summary>
        /// A required test expression is missing, in the same way UnfoundText covers missing inner
        /// text.
        /// </summary>
        UnfoundTest,
        /// <summary>
        /// 要素が含有する属性が見付からない
        /// </summary>
        UnfoundAttribute,
        /// <summary>
        /// 含有する属性の値に不正な値が定義されている
        /// </summary>
        InvalidValue,
        /// <summary>
        /// 要素が有するコンテンツのタイプが不正
        /// </summary>
        InvalidNodeType,
        /// <summary>
        /// 期待した結果が返らなかった
        /// </summary>
        InvalidResult,
        NoExists,
    }
}
