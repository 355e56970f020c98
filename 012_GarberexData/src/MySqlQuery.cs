/*
 * Supplies the MySQL provider objects that the base query engine asks for: connections from the
 * stored connection string, data adapters, command builders, and a text description of a
 * parameter. The shorter constructors fill in localhost and port 3306. They compose a connection
 * string from the data source, port, database, user, password and character set.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using MySql.Data.MySqlClient;

namespace Garberex.Data
{
    /// <summary>
    /// 使用 MySql 处理 SQL 查询语句。
    /// </summary>
    public class MySqlQuery : QueryEngineBase
    {
        /// <summary>
        /// 使用指定的连接字符串初始化 MySqlQuery 的新实例。
        /// </summary>
        public MySqlQuery(string connectionString) : base(QueryEngineProvider.MySql, connectionString) { }
        /// <summary>
        /// 使用指定的连接参数初始化 MySqlQuery 的新实例。
        /// </summary>
        public MySqlQuery(string database, string user, string password, string charset) : this("localhost", database, user, password, charset) { }
        /// <summary>
        /// 使用指定的连接参数初始化 MySqlQuery 的新实例。
        /// </summary>
        public MySqlQuery(string dataSource, string database, string user, string password, string charset) : this(dataSource, 3306, database, user, password, charset) { }
        /// <summary>
        /// 使用指定的连接参数初始化 MySqlQuery 的新实例。
        /// </summary>
        public MySqlQuery(string dataSource, int port, string database, string user, string password, string charset)
            : this(string.Format("DataSource={0};Port={1};Database={2};User={3};Password={4};CharSet={5}", dataSource, port, database, user, password, charset)) { }
    
        /// <summary>
        /// 根据 MySql 数据库处理程序的命令生成器对象的新实例。
        /// </summary>
        public override DbCommandBuilder CreateCommandBuilder()
        {
            return new MySqlCommandBuilder();
        }
        /// <summary>
        /// 创建一个 MySql 数据库的连接实例。
        /// </summary>
        public override DbConnection CreateConnection()
        {
            // Each call makes a new, unopened connection from the stored connection string.
            return new MySqlConnection(ConnectionString);
        }
        /// <summary>
        /// 创建一个 MySql 数据库的数据适配器。
        /// </summary>
        public override DbDataAdapter CreateDataAdapter(DbCommand command)
        {
            // A command that is not a MySqlCommand is passed on as null.
            return new MySqlDataAdapter(command as MySqlCommand);
        }
        /// <summary>
        /// 获取一个 MySql 数据库参数的描述。
        /// </summary>
        public override string DescribeParameter(DbParameter parameter)
        {
            // Expects a MySqlParameter. Any other type leaves mp null, and reading its name then
            // throws.
            MySqlParameter mp = parameter as MySqlParameter;
            string des = mp.ParameterName;
            // Input and ReturnValue directions add no suffix.
            switch (mp.Direction)
            {
                case ParameterDirection.InputOutput:
                    des += " IN OUT";
                    break;
                case ParameterDirection.Output:
                    des += " OUT";
                    break;
            }
            des += " " + mp.MySqlDbType;
            // Only these types show a size. For example, an Output VarChar parameter named p with
            // size 50 gives "p OUT VarChar(50)".
            switch (mp.MySqlDbType)
            {
                case MySqlDbType.Decimal:
                case MySqlDbType.Float:
                case MySqlDbType.Double:
                case MySqlDbType.VarString:
                case MySqlDbType.Binary:
                case MySqlDbType.VarBinary:
                case MySqlDbType.VarChar:
                case MySqlDbType.String:
                    des += "(" + mp.Size + ")";
                    break;
            } return des;
        }
    }
}
