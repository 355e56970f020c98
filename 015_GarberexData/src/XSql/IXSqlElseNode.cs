namespace Garberex.Data.XSql {
    /// <summary>
    /// Else element following an if element.
    /// </summary>
    public interface IXSqlElseNode : IXSql {
    }
}
