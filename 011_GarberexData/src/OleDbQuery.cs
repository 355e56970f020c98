/*
 * Opens Access database files through OLE DB. It picks the Jet or ACE provider, builds the
 * connection string from a file name and optional password, and passes it to the base engine. It
 * also supplies OLE DB connections, adapters and command builders to the base class, formats
 * parameters as text, and can copy the database file as a backup. Only the file-based constructors
 * set Filename.
 */
namespace Garberex.Data
{
    using System;
    using System.Data.OleDb;
    using System.IO;

    public class OleDbQuery : QueryEngineBase
    {
        public string Filename;

        public OleDbQuery(string connectionString) : base(QueryEngineProvider.Microsoft_OleDb_After_2007, connectionString)
        {
        }

        public OleDbQuery(QueryEngineProvider oledbProvider, string filename) : this(oledbProvider, filename, null)
        {
        }

        /// <summary>
        /// Filename is stored before the connection string is built and Initialization runs.
        /// </summary>
        public OleDbQuery(QueryEngineProvider oledbProvider, string filename, string pwd)
        {
            this.Filename = filename;
            string connectionString = "Provider=Microsoft.";
            switch (oledbProvider)
            {
                // Only these two providers are accepted. Any other value throws before
                // Initialization runs.
                case QueryEngineProvider.Microsoft_OleDb_Before_2003:
                    connectionString = connectionString + "Jet.OleDb.4.0";
                    break;

                case QueryEngineProvider.Microsoft_OleDb_After_2007:
                    connectionString = connectionString + "Ace.OleDb.12.0";
                    break;

                default:
                    throw new ArgumentException("oledbProvider 参数只允许是 Microsoft_Access_2000_2003 或 Microsoft_Access_2007！");
            }
            // File name and password are inserted verbatim inside single quotes. For example,
            // Before_2003 with file a.mdb and no password gives
            // Provider=Microsoft.Jet.OleDb.4.0;Data Source='a.mdb';Persist Security Info=False;
            connectionString = connectionString + ";Data Source='" + filename + "';";
            if (string.IsNullOrEmpty(pwd))
            {
                connectionString = connectionString + "Persist Security Info=False;";
            }
            else
            {
                connectionString = connectionString + "Jet OleDb:DataBase Password='" + pwd + "';";
            }
            base.Initialization(oledbProvider, connectionString);
        }

        public Exception BackupFile(string filename)
        {
            // Returns null on success and an Exception otherwise instead of throwing. With the
            // connection-string constructor, Filename is null and the exception from the FileInfo
            // constructor is returned.
            try
            {
                FileInfo info = new FileInfo(this.Filename);
                if (!info.Exists)
                {
                    return new Exception("无法找到要备份的数据库物理路径！");
                }
                // The true flag overwrites an existing file at the target path.
                info.CopyTo(filename, true);
                return null;
            }
            catch (Exception exception)
            {
                return exception;
            }
        }

        public override System.Data.Common.DbCommandBuilder CreateCommandBuilder()
        {
            return new OleDbCommandBuilder();
        }

        public override System.Data.Common.DbConnection CreateConnection()
        {
            return new OleDbConnection(this.ConnectionString);
        }

        public override System.Data.Common.DbDataAdapter CreateDataAdapter(System.Data.Common.DbCommand command)
        {
            // A command that is not an OleDbCommand becomes null here, giving an adapter without a
            // select command.
            return new OleDbDataAdapter(command as OleDbCommand);
        }

        public override string DescribeParameter(System.Data.Common.DbParameter parameter)
        {
            // The cast throws for a parameter that is not an OleDbParameter. For example, an input
            // Integer parameter @id of size 4 reads "@id Input Integer(4)".
            return parameter.ParameterName + " " + parameter.Direction + " " + ((OleDbParameter)parameter).OleDbType + "(" + parameter.Size + ")";
        }

        protected char ParameterStart
        {
            get
            {
                return '@';
            }
        }
    }
}
