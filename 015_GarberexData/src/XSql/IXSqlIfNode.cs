namespace Garberex.Data.XSql {
    /// <summary>
    /// If element: its children when the test is true, else those of a following else element.
    /// </summary>
    public interface IXSqlIfNode : IXSqlTest {
    }
}
