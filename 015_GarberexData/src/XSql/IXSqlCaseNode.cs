namespace Garberex.Data.XSql {
    /// <summary>
    /// Case element of a switch.
    /// </summary>
    public interface IXSqlCaseNode : IXSqlTest {
    }
}
