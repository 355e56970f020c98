namespace Garberex.Data.XSql
{
    /// <summary>
    /// 含名称的XSql接口。
    /// </summary>
    public interface IXSqlName : IXSql
    {
        /// <summary>
        /// 获取XSql名称。
        /// </summary>
        string Name { get; }
    }
}
