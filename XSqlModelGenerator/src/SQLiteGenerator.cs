using System;
using System.Data;
using Garberex.Data;

namespace XSqlModelGenerator
{
    public class SQLiteGenerator : SqlGeneratorBase
    {
        public SQLiteGenerator(QueryEngineBase engine) : base(engine) { }

        protected override string TablesSql
        {
            get { return "SELECT name FROM sqlite_master WHERE type = 'table' AND name NOT LIKE 'sqlite_%' ORDER BY name"; }
        }

        protected override string ViewsSql
        {
            get { return "SELECT name FROM sqlite_master WHERE type = 'view' ORDER BY name"; }
        }

        protected override string ColumnsSql
        {
            get { return "SELECT name, type, CASE \"notnull\" WHEN 0 THEN 'YES' ELSE 'NO' END AS nullable FROM pragma_table_info({0}) ORDER BY cid"; }
        }

        /// <summary>
        /// SQLite 的类型亲和规则：INT → Int64，CHAR/CLOB/TEXT → String，BLOB（或无类型）→ byte[]，REAL/FLOA/DOUB → Double。
        /// </summary>
        protected override Type GetFieldType(DataRow column)
        {
            var dbType = Convert.ToString(column[1]);
            if (Has(dbType, "BOOL")) return System.Types.Boolean;
            // The tests run in order and the first match wins. "FLOATING POINT" contains INT, so
            // it gives Int64 before the FLOA test is reached.
            if (Has(dbType, "INT")) return System.Types.Int64;
            if (Has(dbType, "CHAR", "CLOB", "TEXT")) return System.Types.String;
            // An empty declared type gives byte[]. Types that match none of the tests, such as
            // NUMERIC or DECIMAL(10,2), end at Decimal, while DATETIME matches DATE.
            if (dbType.Length == 0 || Has(dbType, "BLOB")) return System.Types.ByteArray;
            if (Has(dbType, "REAL", "FLOA", "DOUB")) return System.Types.Double;
            if (Has(dbType, "DATE", "TIME")) return System.Types.DateTime;
            return System.Types.Decimal;
        }
    }
}
