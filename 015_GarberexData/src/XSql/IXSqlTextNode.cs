/*
 * XSql element whose content is a single Text string.
 */
namespace Garberex.Data.XSql {
    /// <summary>
    /// Text要素の操作
    /// </summary>
    public interface IXSqlTextNode : IXSql {
        string Text { get; }
    }

}
