// STAND-IN part of the DDTek.Oracle driver (see DDTek.Oracle.cs): the connection string builder
// that 022 XSqlModelGenerator's ConnectionBuilderForm shows in a property grid. Keys and values
// are kept as given (DbConnectionStringBuilder), including "License Path".
using System.Data.Common;

namespace DDTek.Oracle
{
    public class OracleConnectionStringBuilder : DbConnectionStringBuilder
    {
        public OracleConnectionStringBuilder(string connectionString)
        {
            ConnectionString = connectionString;
        }
    }
}
