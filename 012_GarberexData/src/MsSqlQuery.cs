/*
 * Binds QueryEngineBase to SQL Server: each factory method returns the SqlClient counterpart,
 * using the connection string held by the base class. DescribeParameter renders one parameter for
 * log lines such as the one ExecuteExts.BuilderResultLog builds.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;

namespace Garberex.Data
{
    /// <summary>
    /// 使用 Microsoft SQL Server（SqlClient）处理 SQL 查询语句。
    /// </summary>
    public class MsSqlQuery : QueryEngineBase
    {
        /// <summary>
        /// 使用指定的连接字符串初始化 MsSqlQuery 的新实例。
        /// </summary>
        public MsSqlQuery(string connectionString) : base(QueryEngineProvider.Microsoft_SQL_Server, connectionString) { }

        /// <summary>
        /// 根据 SQL Server 数据库处理程序的命令生成器对象的新实例。
        /// </summary>
        public override DbCommandBuilder CreateCommandBuilder()
        {
            return new SqlCommandBuilder();
        }
        /// <summary>
        /// 创建一个 SQL Server 数据库的连接实例。
        /// </summary>
        public override DbConnection CreateConnection()
        {
            return new SqlConnection(ConnectionString);
        }
        /// <summary>
        /// 创建一个 SQL Server 数据库的数据适配器。
        /// </summary>
        public override DbDataAdapter CreateDataAdapter(DbCommand command)
        {
            return new SqlDataAdapter(command as SqlCommand);
        }
        /// <summary>
        /// 获取一个 SQL Server 数据库参数的描述，例如“@name OUT NVarChar(50)”。
        /// </summary>
        public override string DescribeParameter(DbParameter parameter)
        {
            SqlParameter sp = parameter as SqlParameter;
            string des = sp.ParameterName;
            // Only InputOutput and Output add a word; Input and ReturnValue add nothing after the
            // name.
            switch (sp.Direction)
            {
                case ParameterDirection.InputOutput:
                    des += " IN OUT";
                    break;
                case ParameterDirection.Output:
                    des += " OUT";
                    break;
            }
            des += " " + sp.SqlDbType;
            // Only these binary and character types show a size. Example: an NVarChar Output
            // parameter @name of size 50 gives "@name OUT NVarChar(50)", while an Int input @id
            // gives "@id Int".
            switch (sp.SqlDbType)
            {
                case SqlDbType.Binary:
                case SqlDbType.Char:
                case SqlDbType.NChar:
                case SqlDbType.NVarChar:
                case SqlDbType.VarBinary:
                case SqlDbType.VarChar:
                    des += "(" + sp.Size + ")";
                    break;
            }
            return des;
        }
    }
}
