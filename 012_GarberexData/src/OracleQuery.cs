using System;
using System.Data;
using System.Data.OleDb;
using System.Data.Common;
using System.IO;
using DDTek.Oracle;

namespace Garberex.Data
{
    /// <summary>
    /// 提供对 Oracle 数据源的查询功能。
    /// </summary>
    public class OracleQuery : QueryEngineBase
    {
        private static string _LicensePath;

        /// <summary>
        /// 获取或设置加入到连接字符串中 DDTek 的 License 路径，如果当前连接字符串已经设置则忽略。
        /// 默认值为当前目录下的 DDTek.lic 文件。
        /// </summary>
        public static string LicensePath
        {
            get
            {
                // Null means "not set", so assigning null brings the default file back on the next
                // read.
                if (null == _LicensePath)
                    _LicensePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DDTek.lic");
                return _LicensePath;
            }
            set { _LicensePath = value; }
        }

        /// <summary>
        /// A null string passes through unchanged. The check is a case-insensitive substring
        /// search, so "License Path=" anywhere in the string, even inside a value, counts as
        /// already set. Example: "HOST=h;SID=s" becomes "HOST=h;SID=s;License Path=" followed by
        /// LicensePath.
        /// </summary>
        private static string CheckConnectionString(string connectionString)
        {
            if (null != connectionString)
            {
                // 检查连接字符串是否已含有 DDTek 的 License Path 属性
                if (connectionString.IndexOf("License Path=", StringComparison.CurrentCultureIgnoreCase) == -1)
                {
                    // Without the separator the appended key would run into the last value.
                    if (!connectionString.EndsWith(";"))
                        connectionString = connectionString + ";";

                    // LicensePath is read once, when the instance is built. Changing it later does
                    // not affect engines that already exist.
                    connectionString = connectionString + "License Path=" + LicensePath;
                }
            }
            return connectionString;
        }

        /// <summary>
        /// Copied onto each command in NewCommand, so a change affects only commands created
        /// afterwards.
        /// </summary>
        private bool _BindByName = true;

        /// <summary>
        /// 以指定连接字符串初始化 <see cref="OracleQuery"/> 类的新实例。
        /// </summary>
        /// <param name="connectionString">数据库链接字符串。</param>
        public OracleQuery(string connectionString)
            : base(QueryEngineProvider.Oracle, CheckConnectionString(connectionString))
        {
        }

        /// <summary>
        /// 以指定主机地址、端口、SID、用户、密码初始化 <see cref="OracleQuery"/> 类的新实例。
        /// </summary>
        /// <param name="host">主机地址。</param>
        /// <param name="port">端口。</param>
        /// <param name="sid">SID。</param>
        /// <param name="user">登陆用户。</param>
        /// <param name="password">用户密码。</param>
        public OracleQuery(string host, int port, string sid, string user, string password)
            : this(string.Format(@"HOST={0};PORT={1};SID={2};USER ID={3};PASSWORD={4};License Path={5}",
                host, port, sid, user, password, LicensePath))
        {
        }

        /// <summary>
        /// 以指定主机地址、SID、用户、密码初始化 <see cref="OracleQuery"/> 类的新实例。
        /// </summary>
        /// <param name="host">主机地址。</param>
        /// <param name="sid">SID。</param>
        /// <param name="user">登陆用户。</param>
        /// <param name="pwd">用户密码。</param>
        public OracleQuery(string host, string sid, string user, string pwd)
            : this(host, 1521, sid, user, pwd)
        {
        }

        /// <summary>
        /// 以服务名，用户名密码按默认方式（使用 localhost）连接初始化 <see cref="OracleQuery"/> 类的新实例。
        /// </summary>
        /// <param name="server">服务名。</param>
        /// <param name="user">登陆用户。</param>
        /// <param name="pwd">用户密码。</param>
        public OracleQuery(string server, string user, string pwd)
            : this("localhost", server, user, pwd)
        {
        }

        /// <summary>
        /// 获取或设置指定是否在发送到服务器的 Oracle 命令与参数名称和 <see cref="OracleParameter"/> 对象运行之间执行绑定。
        /// 此属性默认值为 true。请避免将此项设置为 False。
        /// </summary>
        public bool BindByName
        {
            get { return _BindByName; }
            set { _BindByName = value; }
        }

        /// <summary>
        /// 创建用于生成表达式的一个命令生成器。
        /// </summary>
        /// <returns>一个以 <see cref="DbCommandBuilder"/> 类型表达的命令构造器。</returns>
        public override DbCommandBuilder CreateCommandBuilder()
        {
            return new OracleCommandBuilder();
        }

        /// <summary>
        /// 创建一个数据库链接。
        /// </summary>
        /// <returns>创建的链接对象。</returns>
        public override DbConnection CreateConnection()
        {
            return CreateOracleConnection();
        }

        /// <summary>
        /// 创建一个数据库链接。
        /// </summary>
        /// <returns>创建的链接对象。</returns>
        protected virtual OracleConnection CreateOracleConnection()
        {
            return new OracleConnection(ConnectionString);
        }

        /// <summary>
        /// 创建一个数据库适配器。
        /// </summary>
        /// <param name="command">设置数据库适配器使用的更新命令。</param>
        /// <returns>返回一个基中 <see cref="DbDataAdapter"/> 为 <see cref="OracleDataAdapter"/> 的具体数据库链接。</returns>
        public override DbDataAdapter CreateDataAdapter(DbCommand command)
        {
            return new OracleDataAdapter(command as OracleCommand);
        }

        /// <summary>
        /// 创建一个用于向 Oracle 数据库批量插入数据的操作对象。
        /// </summary>
        /// <returns>返回 <see cref="OracleBulkCopy"/> 实例。</returns>
        public OracleBulkCopy CreateBulkCopy()
        {
            // Each call gets its own new connection from CreateOracleConnection, so subclasses
            // that override that method apply here too.
            return new OracleBulkCopy(CreateOracleConnection());
        }

        /// <summary>
        /// 创建一个数据库命令对象。
        /// </summary>
        /// <param name="conn">与数据库命令关系的数据库链接。</param>
        /// <returns>一个用于执行命令的对象。</returns>
        protected override DbCommand NewCommand(DbConnection conn)
        {
            // The base command for this connection must be an OracleCommand. Any other type gives
            // null, and the next line throws.
            OracleCommand cmd = base.NewCommand(conn) as OracleCommand;
            cmd.BindByName = _BindByName;
            // Ref cursor results are read through RefCursor output parameters that are added
            // explicitly, like those built by CreateCursor.
            cmd.UseExplicitRefCursorMode = true;
            return cmd;
        }

        /// <summary>
        /// 创建一个与指定数据库链接关联的数据库命令。
        /// </summary>
        /// <param name="conn">数据库链接。</param>
        /// <param name="commandText">命令文本。</param>
        /// <returns>一个用于执行命令的对象。</returns>
        protected override DbCommand CreateCommand(DbConnection conn, string commandText)
        {
            // Both null and "" are rejected with ArgumentNullException.
            if (String.IsNullOrEmpty(commandText))
                throw new ArgumentNullException("commandText");

            // Each tab, CR and LF becomes one space, so the text keeps its length. "a\r\nb"
            // becomes "a  b". This also applies inside quoted literals.
            return base.CreateCommand(conn, commandText.Replace('\t', ' ').Replace('\n', ' ').Replace('\r', ' '));
        }

        /// <summary>
        /// 获取一个 <see cref="QueryEngineBase"/> 基类使用的前缀符。
        /// </summary>
        public override string ParameterPrefixWithText { get { return ":"; } }

        /// <summary>
        /// 获取一个 <see cref="QueryEngineBase"/> 基类使用集合对象的前缀符。
        /// </summary>
        public override string ParameterPrefixWithCollection { get { return string.Empty; } }

        /// <summary>
        /// 创建一个用于返回 Oracle 的数据集的参数。
        /// </summary>
        /// <param name="name">游标的名称。</param>
        /// <returns>一个用于返回数据集的参数对象。</returns>
        public ExecuteParameter CreateCursor(string name)
        {
            return new ExecuteParameter(new OracleParameter(name, OracleDbType.RefCursor) { Direction = ParameterDirection.Output });
        }

        /// <summary>
        /// 返回一个简要描述参数信息的字符串。
        /// </summary>
        /// <param name="parameter">描述的参数对象。</param>
        /// <returns>描述信息。</returns>
        public override string DescribeParameter(DbParameter parameter)
        {
            // The parameter must be an OracleParameter. Any other type gives null, and reading
            // ParameterName then throws.
            OracleParameter oraParam = parameter as OracleParameter;

            string ret = oraParam.ParameterName;

            // Input and any direction not listed, such as ReturnValue, add no direction text.
            switch (oraParam.Direction)
            {
                case ParameterDirection.Input:
                    break;
                case ParameterDirection.InputOutput:
                    ret = ret + " IN OUT";
                    break;
                case ParameterDirection.Output:
                    ret = ret + " OUT";
                    break;
            }

            // 添加类型
            ret = ret + " " + oraParam.OracleDbType.ToString();
            // Only the character and raw types listed get a size. Example: an output Varchar2
            // named P_NAME with Size 50 is shown as "P_NAME OUT Varchar2(50)". Other types show
            // only the type name.
            switch (oraParam.OracleDbType)
            {
                // 固长
                case OracleDbType.Char:
                case OracleDbType.NChar:
                case OracleDbType.NVarchar2:
                case OracleDbType.Raw:
                case OracleDbType.NVarchar:
                // 变长
                case OracleDbType.VarChar:
                case OracleDbType.Varchar2:
                    ret = ret + "(" + oraParam.Size + ")";
                    break;
                case OracleDbType.Bit:
                    break;
                case OracleDbType.Number:
                    break;
                case OracleDbType.Timestamp:
                    break;
            }
            return ret;
        }
    }
}
