using System;
using System.Data;
using System.Data.Common;
using DDTek.Oracle;

namespace Garberex.Data
{
    /// <summary>
    /// Provides an Oracle instance using DDTek.Oracle
    /// </summary>
    public class DDTekOracleQuery : QueryEngineBase
    {
        /// <summary>
        /// Used for parameter binding, default true
        /// </summary>
        private bool _BindByName = true;

        /// <summary>
        /// Initializes an instance of the class
        /// </summary>
        /// <param name="connectionString">Raw connection string</param>
        public DDTekOracleQuery(string connectionString)
            : base(QueryEngineProvider.Oracle, connectionString)
        {
        }

        /// <summary>
        /// Initializes an instance of the class using arguments to build the connection string
        /// </summary>
        /// <param name="host">Host name</param>
        /// <param name="port">Port; default (1521)</param>
        /// <param name="server">Connect server/SID</param>
        /// <param name="user">User name for login</param>
        /// <param name="password">Password for login</param>
        public DDTekOracleQuery(string host, int port, string server, string user, string password)
            : this(string.Format("HOST={0};PORT={1};SID={2};USER ID={3};PASSWORD={4}", host, port, server, user, password))
        {
        }

        /// <summary>
        /// Initializes an instance of the class using arguments to build the connection string, assumes port (1521)
        /// </summary>
        /// <param name="host">Host name</param>
        /// <param name="server">Connect server/SID</param>
        /// <param name="user">User name for login</param>
        /// <param name="pwd">Password for login</param>
        public DDTekOracleQuery(string host, string server, string user, string pwd)
            : this(host, 1521, server, user, pwd)
        {
        }

        /// <summary>
        /// Initializes an instance of the class using arguments to build the connection string, assume host (localhost) and port (1521)
        /// </summary>
        /// <param name="server">Connect server/SID</param>
        /// <param name="user">User name for login</param>
        /// <param name="pwd">Password for login</param>
        public DDTekOracleQuery(string server, string user, string pwd)
            : this("localhost", server, user, pwd)
        {
        }

        /// <summary>
        /// Gets or set the default bind by name
        /// </summary>
        public bool BindByName
        {
            get
            {
                return _BindByName;
            }
            set
            {
                _BindByName = value;
            }
        }

        /// <summary>
        /// Creates a command builder to use with command adapters usually for usage in batch-like operations
        /// </summary>
        /// <returns>Command builder tied to command adapter (optional)</returns>
        public override DbCommandBuilder CreateCommandBuilder()
        {
            // The builder is returned unattached; the caller must link it to an adapter.
            return new DDTek.Oracle.OracleCommandBuilder();
        }

        /// <summary>
        /// Creates a new connection use to executes commands against the database server
        /// </summary>
        /// <returns>Connection to use</returns>
        public override DbConnection CreateConnection()
        {
            return CreateOracleConnection();
        }

        /// <summary>
        /// Creates a new Oracle connection using the current connection string
        /// </summary>
        /// <returns>Oracle connection to use</returns>
        protected virtual DDTek.Oracle.OracleConnection CreateOracleConnection()
        {
            return new DDTek.Oracle.OracleConnection(ConnectionString);
        }

        /// <summary>
        /// Creates a command adapter for executing a batch of changes
        /// </summary>
        /// <param name="command">Command use to manage the database</param>
        /// <returns></returns>
        public override DbDataAdapter CreateDataAdapter(DbCommand command)
        {
            // An adapter built from a command that is not a DDTek command gets a null select
            // command.
            return new DDTek.Oracle.OracleDataAdapter(command as OracleCommand);
        }

        /// <summary>
        /// Creates a bulk copy object for inserting/updating bulk information in the database
        /// </summary>
        /// <returns></returns>
        public DDTek.Oracle.OracleBulkCopy CreateBulkCopy()
        {
            // The bulk copy owns a fresh connection built from the current connection string, not
            // one shared with other commands.
            return new OracleBulkCopy(CreateOracleConnection());
        }

        /// <summary>
        /// Creates a new database command based on existing database connection using the current command type (stored procedure/text) and timeout 
        /// </summary>
        /// <param name="conn">Existing database connection</param>
        /// <returns></returns>
        protected override DbCommand NewCommand(DbConnection conn)
        {
            // The cast assumes the base builds its command from a DDTek connection; with any other
            // connection type the cast gives null and the next line throws.
            DDTek.Oracle.OracleCommand command = base.NewCommand(conn) as DDTek.Oracle.OracleCommand;
            // Applies the engine-wide binding choice to every command, so with the default of true
            // parameters match by name rather than by position.
            command.BindByName = _BindByName;
            // Ref cursor output parameters are expected to be declared explicitly, which is why
            // CreateCursor adds one as an output parameter.
            command.UseExplicitRefCursorMode = true;
            return command as System.Data.Common.DbCommand;
        }

        /// <summary>
        /// Creates a new database command based on existing database connection, command text. This method replaces extraneous (new lines, tabs and carriage returns) with 
        /// a space
        /// </summary>
        /// <param name="conn">Existing database connection</param>
        /// <param name="commandText">Non-empty command script</param>
        /// <returns></returns>
        protected override DbCommand CreateCommand(DbConnection conn, string commandText)
        {
            // Rejects null and empty text alike, both reported as ArgumentNullException.
            if (string.IsNullOrEmpty(commandText)) throw new ArgumentNullException("commandText");
            // Tabs, line feeds and carriage returns each become one space, so a script written
            // over several lines is sent as a single line with the same length.
            return base.CreateCommand(conn, commandText.Replace(Convert.ToChar(9), ' ').Replace(Convert.ToChar(10), ' ').Replace(Convert.ToChar(13), ' '));
        }

        /// <summary>
        /// Convenient method to create an execute parameter with the name identified as the reference cursor, cast oracle parameter and output
        /// </summary>
        /// <param name="name">Parameter name, this is typically prefixed with a colon (i.e. :name)</param>
        /// <returns></returns>
        public override string DescribeParameter(DbParameter parameter)
        {
            return parameter.ParameterName + " " + parameter.Direction + " " + ((OracleParameter)parameter).OracleDbType;
        }

        public ExecuteParameter CreateCursor(string name)
        {
            // The cursor is an output parameter whose result comes back after execution; the name
            // is passed through as given, prefix included.
            return new ExecuteParameter(new OracleParameter(name, OracleDbType.RefCursor)
            {
                Direction = ParameterDirection.Output
            });
        }
    }

}
