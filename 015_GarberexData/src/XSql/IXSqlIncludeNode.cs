/*
 * XSql element that also exposes Path and Owner strings.
 */
namespace Garberex.Data.XSql {
    public interface IXSqlIncludeNode : IXSql {
        string Path { get; }
        string Owner { get; }
    }

}
