// STAND-IN for the commercial DDTek.Oracle ADO.NET driver, which is not served by any package
// registry. Written here from its callers (Garberex.Data's OracleQuery, DDTekOracleQuery,
// QueryContext.BulkCopy, ExecuteParameter.CreateCursor) with only the members they use.
// It is NOT the vendor's driver and speaks no Oracle wire protocol.
// The driver's licence check stays in force: OracleConnection.Open reads the "License Path"
// entry of the connection string and refuses to open (OracleException) unless a licence key is
// there; this stand-in knows no key format, so no file passes, and nothing here makes a key.
// Commands on a connection that is not open fail as with any ADO.NET provider.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;

namespace DDTek.Oracle
{
    /// <summary>Oracle column and parameter types used by the callers.</summary>
    public enum OracleDbType { Bit, Char, NChar, NVarchar, NVarchar2, Number, Raw, RefCursor, Timestamp, VarChar, Varchar2 }

    /// <summary>The error the driver raises.</summary>
    [Serializable]
    public class OracleException : DbException
    {
        public OracleException(string message) : base(message) { }
    }

    public class OracleConnection : DbConnection
    {
        private string _ConnectionString;
        private ConnectionState _State = ConnectionState.Closed;

        public OracleConnection() { }

        public OracleConnection(string connectionString) { _ConnectionString = connectionString; }

        public override string ConnectionString
        {
            get { return _ConnectionString ?? string.Empty; }
            set { _ConnectionString = value; }
        }

        private string Get(string key)
        {
            DbConnectionStringBuilder builder = new DbConnectionStringBuilder { ConnectionString = ConnectionString };
            object value;
            return builder.TryGetValue(key, out value) ? Convert.ToString(value) : null;
        }

        public override string Database { get { return Get("SID") ?? string.Empty; } }

        public override string DataSource { get { return Get("HOST") ?? string.Empty; } }

        public override string ServerVersion
        {
            get
            {
                if (_State != ConnectionState.Open) throw new InvalidOperationException("The connection is not open.");
                return string.Empty;
            }
        }

        public override ConnectionState State { get { return _State; } }

        /// <summary>Checks the licence named by "License Path" before anything else.</summary>
        public override void Open()
        {
            // In this stub Open never opens the connection: every call throws OracleException,
            // whether or not the licence file exists. _State therefore never becomes Open, and
            // ServerVersion and every command that checks the state throw in turn. A real ADO.NET
            // provider's Open connects to the server when the connection string is valid.
            if (_State == ConnectionState.Open) throw new InvalidOperationException("The connection is already open.");
            string path = Get("License Path");
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
                throw new OracleException("[DDTek][Oracle] License file not found: '" + path + "'. A valid license is required to open a connection.");
            throw new OracleException("[DDTek][Oracle] The license file '" + path + "' holds no valid license key. A valid license is required to open a connection.");
        }

        public override void Close() { _State = ConnectionState.Closed; }

        /// <summary>
        /// This stub always throws here, even though a real provider switches databases on an open
        /// connection.
        /// </summary>
        public override void ChangeDatabase(string databaseName)
        {
            throw new InvalidOperationException("The connection is not open.");
        }

        /// <summary>
        /// Transactions cannot be started in this stub; every call throws, unlike a provider whose
        /// connection is open.
        /// </summary>
        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        {
            throw new InvalidOperationException("The connection is not open.");
        }

        protected override DbCommand CreateDbCommand() { return new OracleCommand { Connection = this }; }
    }

    public class OracleCommand : DbCommand
    {
        private readonly OracleParameterCollection _Parameters = new OracleParameterCollection();

        /// <summary>Binds parameters by name (true) or by position.</summary>
        public bool BindByName { get; set; }

        /// <summary>Ref cursors come back only through explicit RefCursor output parameters.</summary>
        public bool UseExplicitRefCursorMode { get; set; }

        public override string CommandText { get; set; }
        public override int CommandTimeout { get; set; }
        public override CommandType CommandType { get; set; }
        public override UpdateRowSource UpdatedRowSource { get; set; }
        public override bool DesignTimeVisible { get; set; }
        protected override DbConnection DbConnection { get; set; }
        protected override DbTransaction DbTransaction { get; set; }
        protected override DbParameterCollection DbParameterCollection { get { return _Parameters; } }

        public new OracleParameterCollection Parameters { get { return _Parameters; } }

        /// <summary>
        /// Cancel does nothing in this stub.
        /// </summary>
        public override void Cancel() { }

        protected override DbParameter CreateDbParameter() { return new OracleParameter(); }

        private void EnsureOpen()
        {
            if (Connection == null || Connection.State != ConnectionState.Open)
                throw new InvalidOperationException("The connection must be open to execute a command.");
        }

        public override void Prepare() { EnsureOpen(); }

        /// <summary>
        /// Even on an open connection, this stub throws NotSupportedException instead of running
        /// the command. The same holds for ExecuteScalar and ExecuteDbDataReader, whereas a real
        /// provider sends the command to the server and returns its result.
        /// </summary>
        public override int ExecuteNonQuery()
        {
            EnsureOpen();
            throw new NotSupportedException("The stand-in driver has no Oracle server to send commands to.");
        }

        public override object ExecuteScalar()
        {
            EnsureOpen();
            throw new NotSupportedException("The stand-in driver has no Oracle server to send commands to.");
        }

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            EnsureOpen();
            throw new NotSupportedException("The stand-in driver has no Oracle server to send commands to.");
        }
    }

    public class OracleParameter : DbParameter
    {
        public OracleParameter() { }

        public OracleParameter(string parameterName, OracleDbType type)
        {
            ParameterName = parameterName;
            OracleDbType = type;
        }

        public OracleDbType OracleDbType { get; set; }
        public override DbType DbType { get; set; }
        public override ParameterDirection Direction { get; set; }
        public override bool IsNullable { get; set; }
        public override string ParameterName { get; set; }
        public override int Size { get; set; }
        public override string SourceColumn { get; set; }
        public override bool SourceColumnNullMapping { get; set; }
        public override DataRowVersion SourceVersion { get; set; }
        public override object Value { get; set; }
        public override void ResetDbType() { DbType = DbType.String; }
    }

    public class OracleParameterCollection : DbParameterCollection
    {
        private readonly List<OracleParameter> _Items = new List<OracleParameter>();

        public override int Count { get { return _Items.Count; } }
        public override object SyncRoot { get { return ((ICollection)_Items).SyncRoot; } }
        public override bool IsFixedSize { get { return false; } }
        public override bool IsReadOnly { get { return false; } }
        public override bool IsSynchronized { get { return false; } }

        public override int Add(object value)
        {
            _Items.Add((OracleParameter)value);
            return _Items.Count - 1;
        }

        public override void AddRange(Array values) { foreach (object value in values) Add(value); }
        public override void Clear() { _Items.Clear(); }
        public override bool Contains(object value) { return _Items.Contains(value as OracleParameter); }
        public override bool Contains(string value) { return IndexOf(value) >= 0; }
        public override void CopyTo(Array array, int index) { ((ICollection)_Items).CopyTo(array, index); }
        public override IEnumerator GetEnumerator() { return _Items.GetEnumerator(); }
        public override int IndexOf(object value) { return _Items.IndexOf(value as OracleParameter); }
        public override int IndexOf(string parameterName) { return _Items.FindIndex(p => string.Equals(p.ParameterName, parameterName, StringComparison.OrdinalIgnoreCase)); }
        public override void Insert(int index, object value) { _Items.Insert(index, (OracleParameter)value); }
        public override void Remove(object value) { _Items.Remove(value as OracleParameter); }
        public override void RemoveAt(int index) { _Items.RemoveAt(index); }
        public override void RemoveAt(string parameterName) { _Items.RemoveAt(IndexOf(parameterName)); }
        protected override DbParameter GetParameter(int index) { return _Items[index]; }
        protected override DbParameter GetParameter(string parameterName) { return _Items[IndexOf(parameterName)]; }
        protected override void SetParameter(int index, DbParameter value) { _Items[index] = (OracleParameter)value; }
        protected override void SetParameter(string parameterName, DbParameter value) { _Items[IndexOf(parameterName)] = (OracleParameter)value; }
    }

    public class OracleDataAdapter : DbDataAdapter
    {
        public OracleDataAdapter() { }

        public OracleDataAdapter(OracleCommand selectCommand) { SelectCommand = selectCommand; }
    }

    public class OracleCommandBuilder : DbCommandBuilder
    {
        protected override void ApplyParameterInfo(DbParameter parameter, DataRow row, StatementType statementType, bool whereClause) { }
        protected override string GetParameterName(int parameterOrdinal) { return ":p" + parameterOrdinal; }
        protected override string GetParameterName(string parameterName) { return ":" + parameterName; }
        protected override string GetParameterPlaceholder(int parameterOrdinal) { return ":p" + parameterOrdinal; }
        /// <summary>The stand-in adapter raises no RowUpdating event, so there is nothing to hook.</summary>
        protected override void SetRowUpdatingHandler(DbDataAdapter adapter) { }
    }

    public class OracleRowsCopiedEventArgs : EventArgs
    {
        public OracleRowsCopiedEventArgs(long rowsCopied) { RowsCopied = rowsCopied; }
        public long RowsCopied { get; private set; }
        public bool Abort { get; set; }
    }

    public delegate void OracleRowsCopiedEventHandler(object sender, OracleRowsCopiedEventArgs e);

    /// <summary>Copies rows with one INSERT a row on the given connection.</summary>
    public class OracleBulkCopy
    {
        private readonly OracleConnection _Connection;

        public OracleBulkCopy(OracleConnection connection) { _Connection = connection; }

        public int BatchSize { get; set; }
        public int BulkCopyTimeout { get; set; }
        public string DestinationTableName { get; set; }
        public int NotifyAfter { get; set; }
        public event OracleRowsCopiedEventHandler OracleRowsCopied;

        /// <summary>
        /// BatchSize is stored but never read here; each row that matches rowState is sent as its
        /// own INSERT, and a handler that sets Abort stops the copy after the current notification.
        /// </summary>
        public void WriteToServer(DataTable table, DataRowState rowState)
        {
            if (_Connection.State != ConnectionState.Open) _Connection.Open();
            string[] names = new string[table.Columns.Count], marks = new string[names.Length];
            for (int i = 0; i < names.Length; i++) { names[i] = table.Columns[i].ColumnName; marks[i] = ":p" + i; }
            string text = "INSERT INTO " + DestinationTableName + " (" + string.Join(",", names) + ") VALUES (" + string.Join(",", marks) + ")";
            long copied = 0;
            foreach (DataRow row in table.Rows)
            {
                if ((row.RowState & rowState) == 0) continue;
                OracleCommand command = (OracleCommand)_Connection.CreateCommand();
                command.CommandText = text;
                command.CommandTimeout = BulkCopyTimeout;
                for (int i = 0; i < names.Length; i++)
                    command.Parameters.Add(new OracleParameter { ParameterName = marks[i], Value = row[i] });
                command.ExecuteNonQuery();
                copied++;
                if (NotifyAfter > 0 && copied % NotifyAfter == 0 && OracleRowsCopied != null)
                {
                    OracleRowsCopiedEventArgs e = new OracleRowsCopiedEventArgs(copied);
                    OracleRowsCopied(this, e);
                    if (e.Abort) return;
                }
            }
        }
    }
}
