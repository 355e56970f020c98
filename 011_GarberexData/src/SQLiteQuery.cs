/*
 * A SQLite-backed query engine that supplies the provider-specific connection, adapter and command
 * builder, each built from the engine's current ConnectionString. ChangePassword and SetPassword
 * open a connection with the current string and apply the key change. Only after that succeeds do
 * they rewrite the stored string through UseConnectionPassword, so that later connections use the
 * new password.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;

namespace Garberex.Data
{
    [Serializable()]
    public class SQLiteQuery : QueryEngineBase
    {
        public SQLiteQuery(String connectionString) : base(QueryEngineProvider.SQLite, connectionString) { }
        public SQLiteQuery(string filename, string passwrod)
        {
            // Version takes the major part of the library's SQLite version string; for example,
            // "3.40.0" gives "3".
            var cs = "Data Source=" + filename + ";Version=" + SQLiteConnection.SQLiteVersion.Substring(0, SQLiteConnection.SQLiteVersion.IndexOf('.'));
            // A password is appended only when non-empty, so a null or empty one gives a
            // connection string with no Password key.
            if (!String.IsNullOrEmpty(passwrod))
            {
                cs = cs + ";Password=" + passwrod;
            }
            base.Initialization(QueryEngineProvider.SQLite, cs);
        }
        public static void CreateFile(string databaseFilename)
        {
            SQLiteConnection.CreateFile(databaseFilename);
        }
        /// <summary>
        /// ChangePassword needs an opened connection, which is built from ConnectionString and so
        /// still carries the current password. On success ConnectionString is updated to the new password.
        /// </summary>
        public Result ChangePassword(string newPassword)
        {
            SQLiteConnection connection = null;
            try
            {
                using (connection = this.CreateSQLiteConnection())
                {
                    connection.Open();
                    connection.ChangePassword(newPassword);
                }
                this.UseConnectionPassword(newPassword);
                return Result.Successfully;
            }
            catch (Exception ex)
            {
                // Any failure, whether opening or changing the key, is returned as a Result rather
                // than thrown, and the stored connection string keeps the old password.
                return (Result)ex;
            }
            finally
            {
                connection.TryClose();
            }
        }
        public override DbCommandBuilder CreateCommandBuilder()
        {
            return new SQLiteCommandBuilder();
        }
        public override DbConnection CreateConnection()
        {
            return CreateSQLiteConnection();
        }
        public override DbDataAdapter CreateDataAdapter(DbCommand command)
        {
            // The as cast turns any DbCommand that is not a SQLiteCommand into null before it
            // reaches the adapter.
            return new SQLiteDataAdapter(command as SQLiteCommand);
        }
        public SQLiteConnection CreateSQLiteConnection()
        {
            return new SQLiteConnection(this.ConnectionString);
        }
        public Result SetPassword(string password)
        {
            SQLiteConnection connection = null;
            try
            {
                using (connection = this.CreateSQLiteConnection())
                {
                    connection.Open();
                    connection.SetPassword(password);
                }
                this.UseConnectionPassword(password);
                return Result.Successfully;
            }
            catch (Exception ex)
            {
                return (Result)ex;
            }
            finally
            {
                connection.TryClose();
            }
        }

        private void UseConnectionPassword(string password)
        {
            var builder = new SQLiteConnectionStringBuilder(this.ConnectionString);
            // A null or empty password removes the Password key entirely; otherwise the builder
            // overwrites or adds it.
            if (String.IsNullOrEmpty(password))
            {
                builder.Remove("Password");
            }
            else
            {
                builder.Password = password;
            }
            // Reinitializing with the rebuilt string is what makes CreateSQLiteConnection pick up
            // the new password.
            base.Initialization(QueryEngineProvider.SQLite, builder.ConnectionString);
        }

        protected Char ParameterStart
        {
            get { return '@'; }
        }

        public override string DescribeParameter(DbParameter parameter)
        {
            // Yields text such as "@Name Output String(50)" from the name, direction, DbType and
            // size.
            return parameter.ParameterName + " " + parameter.Direction + " " + parameter.DbType + "(" + parameter.Size + ")";
        }
    }
}
