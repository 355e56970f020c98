namespace Garberex.Data.XSql
{
    /// <summary>
    /// 接口XSql test。
    /// </summary>
    public interface IXSqlTestNode : IXSqlTextNode
    {
    }
}
