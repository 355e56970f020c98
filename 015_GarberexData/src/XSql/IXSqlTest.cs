namespace Garberex.Data.XSql {
    /// <summary>
    /// 解析だけのための要素
    /// </summary>
    public interface IXSqlTest : IXSql{
        /// <summary>
        /// Raw test expression as written; TestPrefix decides how its outcome is used.
        /// </summary>
        string Test { get; }
        /// <summary>OnTestされたらFalseを返すかを決定する
        /// </summary>
        string TestPrefix { get; }
    }
}
