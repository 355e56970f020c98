/*
 * Countable enumerable sequence of IXSqlNode items, read-only through this interface.
 */
using System.Collections.Generic;

namespace Garberex.Data.XSql {
    public interface IXSqlNodeCollection : IEnumerable<IXSqlNode> {
        int Count { get; }
    }
}
