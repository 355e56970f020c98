/*
 * Oracle engine built on System.Data.OracleClient, created either from a full connection string or
 * from server, user and password. It supplies Oracle connections, adapters and command builders to
 * the base class and returns ':' as ParameterStart.
 */
namespace Garberex.Data
{
    using System.Data.OracleClient;

    public class OracleQuery : QueryEngineBase
    {
        public OracleQuery(string connectionString) : base(QueryEngineProvider.Oracle, connectionString)
        {
        }

        public OracleQuery(string server, string user, string pwd) : this(BuildConnectionString(server, user, pwd))
        {
        }

        /// <summary>
        /// This is a static helper because a chained constructor call cannot run statements first.
        /// The builder quotes values that contain separators such as ';' or '='.
        /// </summary>
        private static string BuildConnectionString(string server, string user, string pwd)
        {
            System.Data.Common.DbConnectionStringBuilder builder = new System.Data.Common.DbConnectionStringBuilder();
            builder["data source"] = server;
            builder["user"] = user;
            builder["password"] = pwd;
            return builder.ConnectionString;
        }

        public override System.Data.Common.DbCommandBuilder CreateCommandBuilder()
        {
            return new OracleCommandBuilder();
        }

        public override System.Data.Common.DbConnection CreateConnection()
        {
            return new OracleConnection(this.ConnectionString);
        }

        public override System.Data.Common.DbDataAdapter CreateDataAdapter(System.Data.Common.DbCommand command)
        {
            // A command that is not an OracleCommand becomes null here, leaving the adapter
            // without a select command.
            return new OracleDataAdapter(command as OracleCommand);
        }

        protected override char ParameterStart
        {
            get
            {
                return ':';
            }
        }
    }
}
