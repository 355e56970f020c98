namespace Garberex.Data.XSql {
    /// <summary>
    /// Parameters element: expression, xsql and parameter children that set parameters.
    /// </summary>
    public interface IXSqlParametersNode : IXSql {
    }
}
