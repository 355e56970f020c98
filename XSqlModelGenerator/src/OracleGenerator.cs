/*
 * Supplies the Oracle dictionary queries over USER_TABLES, USER_VIEWS and USER_TAB_COLUMNS and
 * maps column types to .NET types. SqlGeneratorBase runs the queries and feeds each column row to
 * GetFieldType, which reads the extra precision and scale columns this class adds.
 */
using System;
using System.Data;
using Garberex.Data;

namespace XSqlModelGenerator
{
    public class OracleGenerator : SqlGeneratorBase
    {
        public OracleGenerator(QueryEngineBase engine) : base(engine) { }

        protected override string TablesSql
        {
            get { return "SELECT TABLE_NAME FROM USER_TABLES ORDER BY TABLE_NAME"; }
        }

        protected override string ViewsSql
        {
            get { return "SELECT VIEW_NAME FROM USER_VIEWS ORDER BY VIEW_NAME"; }
        }

        protected override string ColumnsSql
        {
            // The CASE turns Oracle's Y/N into the YES/NO third column that CreateField expects.
            // DATA_PRECISION and DATA_SCALE follow as columns 3 and 4 for GetFieldType.
            get { return "SELECT COLUMN_NAME, DATA_TYPE, CASE NULLABLE WHEN 'Y' THEN 'YES' ELSE 'NO' END AS IS_NULLABLE, DATA_PRECISION, DATA_SCALE FROM USER_TAB_COLUMNS WHERE TABLE_NAME = {0} ORDER BY COLUMN_ID"; }
        }

        /// <summary>
        /// NUMBER 按精度与小数位选择整数或 Decimal。
        /// </summary>
        protected override Type GetFieldType(DataRow column)
        {
            var dbType = Convert.ToString(column[1]);
            // This is an exact, case-sensitive comparison, unlike the substring tests below.
            if (dbType == "NUMBER")
            {
                // Without a precision, or with a positive scale, the result is Decimal; otherwise
                // the narrowest integer that fits is chosen. For example, NUMBER(3) gives Int16,
                // NUMBER(10,0) gives Int64, and NUMBER(8,2) and NUMBER(20) give Decimal.
                if (column[3] == DBNull.Value || Convert.ToInt32(column[4]) > 0) return System.Types.Decimal;
                int precision = Convert.ToInt32(column[3]);
                if (precision <= 4) return System.Types.Int16;
                if (precision <= 9) return System.Types.Int32;
                if (precision <= 18) return System.Types.Int64;
                return System.Types.Decimal;
            }
            // BINARY_FLOAT is tested first because the FLOAT substring test would otherwise send
            // it to Double. The Has tests match parts of names, so TIMESTAMP(6) WITH TIME ZONE
            // gives DateTime and LONG RAW gives byte[].
            if (dbType == "BINARY_FLOAT") return System.Types.Single;
            if (Has(dbType, "FLOAT", "DOUBLE")) return System.Types.Double;
            if (Has(dbType, "DATE", "TIMESTAMP")) return System.Types.DateTime;
            if (Has(dbType, "BLOB", "RAW")) return System.Types.ByteArray;
            return System.Types.String;
        }
    }
}
