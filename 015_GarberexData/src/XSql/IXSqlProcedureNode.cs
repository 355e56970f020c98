namespace Garberex.Data.XSql {
    /// <summary>
    /// Stored procedure element (proc).
    /// </summary>
    public interface IXSqlProcedureNode : IXSqlNode {
    }
}
