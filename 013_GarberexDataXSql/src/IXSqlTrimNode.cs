namespace Garberex.Data.XSql
{
    /// <summary>
    /// XSql trim 接口。
    /// </summary>
    public interface IXSqlTrimNode : IXSqlTrim
    {
        /// <summary>
        /// 获取前缀。
        /// </summary>
        string Prefix { get; set; }
    }
}
