using System.Collections.Generic;

namespace Garberex.Data.XSql {
    /// <summary>
    /// Child nodes of an XSql element; Compile joins the children's text.
    /// </summary>
    public interface IXSqlCollection : IEnumerable<IXSql>, IXSqlCompile {
        int Count { get; }
    }
}
