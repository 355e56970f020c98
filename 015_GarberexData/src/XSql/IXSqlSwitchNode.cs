namespace Garberex.Data.XSql {
    /// <summary>
    /// Switch element: its test is put before each case test.
    /// </summary>
    public interface IXSqlSwitchNode : IXSqlTest {
    }
}
