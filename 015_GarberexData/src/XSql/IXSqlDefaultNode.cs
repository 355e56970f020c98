namespace Garberex.Data.XSql {
    /// <summary>
    /// Default element of a switch, taken when no case before it matched.
    /// </summary>
    public interface IXSqlDefaultNode : IXSql {
    }
}
