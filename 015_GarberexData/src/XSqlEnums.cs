/*
 * Cache mode flags and the kinds of XSql element.
 */
using System;

namespace Garberex.Data {
    [Flags]
    public enum XSqlCacheMode {
        None = 0,
        Values = 1,
        Names = 2,
        /// <summary>
        /// Forever is Values and Names combined, since 3 equals 1 | 2.
        /// </summary>
        Forever = 3,
    }
}
namespace Garberex.Data.XSql{
    /// <summary>
    /// Xml要素の識別列挙型
    /// </summary>
    public enum XSqlType {
        XSql,
        Procedure,
        Expression,
        If,
        Else,
        Switch,
        Case,
        Default,
        Foreach,
        Include,
        Trim,
        Parameters,
        Parameter,
        Text,
    }
}
