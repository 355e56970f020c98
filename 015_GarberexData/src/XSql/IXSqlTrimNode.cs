namespace Garberex.Data.XSql {
    /// <summary>
    /// Trim要素の動作インターフェイス
    /// </summary>
    public interface IXSqlTrimNode : IXSqlTrim{
        /// <summary>
        /// 前方に出現する予約語(先頭の空白はトリムされるため、末尾を意識して記入する)
        /// </summary>
        string Prefix { get; }
    }
}
