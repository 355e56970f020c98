/*
 * Base contract for XSql elements: links to parent, siblings, children and owning document,
 * element kind, XML text and source position, plus loading from an XML node and the compilation it
 * inherits from IXSqlCompile.
 */
using System;
using System.Xml.Linq;

namespace Garberex.Data.XSql {
    /// <summary>
    /// XSqlの要素の基本インターフェイス
    /// </summary>
    public interface IXSql : IXSqlCompile{
        IXSql Parent { get; }
        IXSql Next { get; }
        IXSql Previous { get; }
        IXSqlCollection Children { get; }
        IXSqlDocument Document { get; }
        XSqlType Type { get; }

        /// <summary>
        /// XSQLのXMLの文字列
        /// </summary>
        string Xml { get; }
        void Load(XNode node);

        /// <summary>
        /// xsql行番号
        /// </summary>
        int LineNumber { get; }

        /// <summary>
        /// xsql桁番号
        /// </summary>
        int LinePosition { get; }

    }
}
