/*
 * Supplies the SQL Server catalog queries for table names, view names and a table's columns from
 * INFORMATION_SCHEMA, and maps a column's DATA_TYPE to a .NET type. SqlGeneratorBase runs these
 * queries through its engine and calls GetFieldType once for each column row while it builds field
 * settings.
 */
using System;
using System.Data;
using Garberex.Data;

namespace XSqlModelGenerator
{
    public class MsSqlGenerator : SqlGeneratorBase
    {
        public MsSqlGenerator(QueryEngineBase engine) : base(engine) { }

        protected override string TablesSql
        {
            get { return "SELECT TABLE_NAME FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_TYPE = 'BASE TABLE' ORDER BY TABLE_NAME"; }
        }

        protected override string ViewsSql
        {
            get { return "SELECT TABLE_NAME FROM INFORMATION_SCHEMA.VIEWS ORDER BY TABLE_NAME"; }
        }

        protected override string ColumnsSql
        {
            // The columns come back as name, type and nullable in that order, which is the layout
            // CreateField and GetFieldType read by index 0, 1 and 2. GetColumns replaces {0} with
            // the engine's parameter marker, so the table name is bound as a parameter.
            get { return "SELECT COLUMN_NAME, DATA_TYPE, IS_NULLABLE FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME = {0} ORDER BY ORDINAL_POSITION"; }
        }

        protected override Type GetFieldType(DataRow column)
        {
            // The type name is lower-cased before matching, so "INT" and "int" both give Int32.
            // Any type not listed, such as varchar, nvarchar, uniqueidentifier or time, falls
            // through to String.
            switch (Convert.ToString(column[1]).ToLowerInvariant())
            {
                case "bit": return System.Types.Boolean;
                case "tinyint":
                case "smallint": return System.Types.Int16;
                case "int": return System.Types.Int32;
                case "bigint": return System.Types.Int64;
                case "real": return System.Types.Single;
                case "float": return System.Types.Double;
                case "decimal":
                case "numeric":
                case "money":
                case "smallmoney": return System.Types.Decimal;
                case "date":
                case "datetime":
                case "datetime2":
                case "smalldatetime": return System.Types.DateTime;
                case "binary":
                case "varbinary":
                case "image":
                case "timestamp":
                case "rowversion": return System.Types.ByteArray;
                default: return System.Types.String;
            }
        }
    }
}
