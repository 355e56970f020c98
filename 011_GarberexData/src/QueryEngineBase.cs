/*
 * Runs SQL text and stored procedures through an ADO.NET provider; derived engines supply the
 * connection, data adapter, command builder and parameter separator. Each single-command path
 * follows one pattern: it builds a DbCommand on a fresh connection, clears the command's Aborted
 * flag, raises OnExecuting, and runs the command. An exception raised while running goes into the
 * result instead of being thrown. The connection is then closed, and OnExecuted is raised with the
 * result. Convenience overloads only wrap a string and parameters into an ExecuteCommand, and the
 * batch and transaction methods share one connection while reporting the index where execution
 * stopped.
 */
using System.Data.Common;
using System;
using System.Data;
using Garberex;
using System.Collections.Generic;
using System.Diagnostics;
using Garberex.Dynamic;

namespace Garberex.Data
{
    public abstract class QueryEngineBase : ExecuteEventObjectEngineBase<QueryEngineManager, ExecuteCommand>, IQueryEngine
    {
        #region Fields

        /// <summary>
        /// Replaces the caught exception whenever the command was flagged Aborted, so a cancelled
        /// run reports this fixed message instead of the provider's error.
        /// </summary>
        private const string CancelCommandErrorString = "操作已被强制终止。";

        private string _ConnectionString;
        private QueryEngineProvider _Provider;

        /// <summary>
        /// Provider hooks. CreateConnection backs every CreateCommand call, and CreateDataAdapter
        /// wraps a command for Fill here and for Update in updatable results.
        /// </summary>
        public abstract DbCommandBuilder CreateCommandBuilder();
        public abstract DbConnection CreateConnection();
        public abstract DbDataAdapter CreateDataAdapter(DbCommand command);

        #endregion


        /// <summary>
        /// Separator that FillParamters uses to split a parameter key into direction, name and
        /// size; it is also put back in front of the name.
        /// </summary>
        protected abstract char ParameterStart { get; }

        #region ExecuteScalar
        /// <summary>
        /// Returns the first column of the first row via DbCommand.ExecuteScalar. The value o stays
        /// null on failure, and the exception travels in the result. A failure inside
        /// CreateCommand, such as empty command text, happens before the try and does propagate.
        /// </summary>
        public ScalarResult ExecuteScalar(ExecuteCommand command)
        {
            object o = null;
            Exception ex = null;
            DbCommand comm = CreateCommand(command);
            // Cleared before OnExecuting, so a cancel flag left over from an earlier run is not
            // read as belonging to this one.
            command.Aborted = false;

            OnExecuting(ExecuteType.Scalar, command);

            try
            {
                comm.Connection.Open();
                o = comm.ExecuteScalar();
            }
            catch (Exception exp)
            {
                // Aborted is read only after the failure: if it was set in the meantime, the
                // provider error is swapped for the cancel message.
                if (command.Aborted)
                {
                    ex = new Exception(CancelCommandErrorString);
                }
                else
                {
                    ex = exp;
                }
            }
            finally
            {
                // TryClose runs whether or not Open succeeded, so the per-call connection is not
                // left open.
                comm.Connection.TryClose();
            }

            ScalarResult result = new ScalarResult();
            // The result keeps the engine and the DbCommand together with the value and any
            // exception.
            result.Initialization(this, comm, o, ex);

            // OnExecuted fires for failures too, and only after the connection is closed.
            OnExecuted(ExecuteType.Scalar, result, command);

            return result;
        }

        public ScalarResult ExecuteScalar(string commandString, ParameterCollection parameters)
        {
            return ExecuteScalar(new ExecuteCommand(commandString, parameters));
        }

        /// <summary>
        /// The params values are passed to the ExecuteCommand constructor unchanged; that
        /// constructor decides how they map to parameters.
        /// </summary>
        public ScalarResult ExecuteScalar(string commandString, params object[] parameters)
        {
            return ExecuteScalar(new ExecuteCommand(commandString, parameters));
        }

        public ScalarResult ExecuteScalar(string commandString, object anonymouInsatnce)
        {
            return ExecuteScalar(new ExecuteCommand(commandString, new ParameterCollection(anonymouInsatnce)));
        }

        #endregion

        #region ExecuteNonQuery

        /// <summary>
        /// Same flow as ExecuteScalar, with the affected-row count from ExecuteNonQuery as the
        /// value. The count stays 0 when the command fails.
        /// </summary>
        public NonQueryResult ExecuteNonQuery(ExecuteCommand command)
        {
            int value = 0;
            Exception ex = null;
            DbCommand comm = CreateCommand(command);

            command.Aborted = false;            
            OnExecuting(ExecuteType.NoQuery, command);

            try
            {
                comm.Connection.Open();
                value = comm.ExecuteNonQuery();
            }
            catch (Exception exp)
            {
                if (command.Aborted)
                {
                    ex = new Exception(CancelCommandErrorString);
                }
                else
                {
                    ex = exp;
                }
            }
            finally
            {
                comm.Connection.TryClose();
            }

            NonQueryResult result = new NonQueryResult();
            result.Initialization(this, comm, value, ex);
            OnExecuted(ExecuteType.NoQuery, result, command);
            return result;

        }

        public NonQueryResult ExecuteNonQuery(string commandString, ParameterCollection parameters)
        {
            return ExecuteNonQuery(new ExecuteCommand(commandString, parameters));
        }

        public NonQueryResult ExecuteNonQuery(string commandString, params object[] parameters)
        {
            return ExecuteNonQuery(new ExecuteCommand(commandString, parameters));
        }

        public NonQueryResult ExecuteNonQuery(string commandString, object anonymouInsatnce)
        {
            return ExecuteNonQuery(new ExecuteCommand(commandString, new ParameterCollection(anonymouInsatnce)));
        }

        /// <summary>
        /// No per-command callback is passed, so only an error stops the batch.
        /// </summary>
        public MultiNonQueryResult ExecuteNonQuery(List<ExecuteCommand> commands)
        {
            return ExecuteNonQuery(commands, null);
        }

        /// <summary>
        /// Runs all commands on one shared connection without a transaction, so commands that
        /// succeeded before a failure stay applied. Affected-row counts are summed. completed is
        /// called after each command with its index, and returning false throws
        /// ExecuteAbortException, which lands in the catch like any other error.
        /// </summary>
        public MultiNonQueryResult ExecuteNonQuery(List<ExecuteCommand> commands, ExecuteCompletedHandler completed)
        {
            int resultValue = 0, index = 0;
            Exception ex = null;
            DbCommand comm = null;
            DbConnection conn = CreateConnection();
            bool haveCompleted = completed != null;
            OnExecuting(ExecuteType.MultiNoQuery, commands);
            try
            {
                conn.Open();
                foreach (var command in commands)
                {
                    // Each command is built on the shared, already open connection instead of
                    // getting a connection of its own.
                    comm = CreateCommand(conn, command);
                    resultValue += comm.ExecuteNonQuery();

                    if (haveCompleted && !completed.Invoke(index, command))
                    {
                        throw new ExecuteAbortException();
                    }
                    index++;
                }
                // Reached only when every command ran, so -1 means completion. Otherwise index
                // keeps the position of the failing or stopped command: with three commands where
                // the second throws, index is 1 and resultValue holds only the first command's
                // count.
                index = -1;
            }
            catch (Exception escription)
            {
                //取消当前操作，停止执行后面的命令。
                if (commands != null && commands.Count > 0 && commands[0].Aborted)
                {
                    // The first command's Aborted flag alone decides whether the cancel message is
                    // used for the whole batch.
                    ex = new Exception(CancelCommandErrorString);
                }
                else
                {
                    ex = escription;
                }
            }
            finally
            {
                conn.TryClose();
            }

            MultiNonQueryResult result = new MultiNonQueryResult(index);
            // comm is the last DbCommand created, or null if opening the connection failed before
            // any command was built.
            result.Initialization(this, comm, resultValue, ex);

            OnExecuted(ExecuteType.MultiNoQuery, result, commands);

            return result;
        }

        /// <summary>
        /// Works like the batch method but inside one DbTransaction. Commit happens only after
        /// every command has run, and any exception, including a stop requested through completed,
        /// rolls everything back. Null entries are skipped, but index still advances past them.
        /// </summary>
        public MultiNonQueryResult ExecuteTransaction(List<ExecuteCommand> commands, ExecuteCompletedHandler completed)
        {
            int resultValue = 0, index = 0;
            DbCommand comm = null;
            Exception ex = null;
            ExecuteCommand command = null;
            DbConnection conn = CreateConnection();
            bool haveCompleted = completed != null;
            DbTransaction tran = null;

            //保持对象的一致性
            ExecuteCommand firstCommand = null;

            OnExecuting(ExecuteType.Transaction, commands);


            try
            {
                //开始事务处理
                conn.Open();
                tran = conn.BeginTransaction();

                // The loop runs by index, so index tracks the position even across null entries.
                while (index < commands.Count)
                {
                    command = commands[index];
                    if (command != null)
                    {
                        // The first command anchors the whole transaction: its Aborted flag is
                        // cleared here, and it is the flag checked in the catch.
                        if (index == 0)
                        {
                            firstCommand = command;
                            command.Aborted = false;
                        }
                        comm = CreateCommand(conn, command);
                        // Each new DbCommand is also registered on the first command, so the first
                        // command always refers to the statement now running.
                        firstCommand.SetRuntimeObject(comm);
                        // Enlists the command so that Commit or Rollback covers it.
                        comm.Transaction = tran;
                        resultValue += comm.ExecuteNonQuery();

                        // Returning false from completed throws, which rolls back the commands
                        // already run in this transaction.
                        if (haveCompleted && !completed.Invoke(index, command))
                        {
                            throw new ExecuteAbortException();
                        }
                    }
                    index++;
                }

                tran.Commit();
                // index becomes -1 only after a successful commit.
                index = -1;
            }
            catch (Exception escription)
            {
                //取消当前操作，停止执行后面的命令。
                if (commands != null && commands.Count > 0 && commands[0].Aborted)
                {
                    ex = new Exception(CancelCommandErrorString);
                }
                else
                {
                    ex = escription;
                }

                //执行回滚操作
                if (tran != null)
                    tran.Rollback();
            }
            finally
            {
                conn.TryClose();
                tran.TryDispose();
            }

            // resultValue can include rows from commands that the rollback undid, so a failed
            // transaction should be judged by its exception and index, not by the count.
            MultiNonQueryResult result = new MultiNonQueryResult(index);
            result.Initialization(this, comm, resultValue, ex);
            OnExecuted(ExecuteType.Transaction, result, commands);
            return result;
        }

        public MultiNonQueryResult ExecuteTransaction(List<ExecuteCommand> commands)
        {
            return ExecuteTransaction(commands, null);
        }

        /// <summary>
        /// The params array is copied into a list for the core method.
        /// </summary>
        public MultiNonQueryResult ExecuteTransaction(params ExecuteCommand[] commands)
        {
            return ExecuteTransaction(new List<ExecuteCommand>(commands), null);
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Leaves the provider and connection string unset until Initialization is called.
        /// </summary>
        protected QueryEngineBase()
        {

        }

        /// <summary>
        /// Initialization is virtual, so an override in a derived class runs from here, before the
        /// derived constructor's body.
        /// </summary>
        protected QueryEngineBase(QueryEngineProvider provider, string connectionString)
        {
            Initialization(provider, connectionString);
        }

        #endregion

        #region Options

        private bool _IgnoreException = true;

        public string ConnectionString
        {
            // Never returns null; an unset value reads as an empty string.
            get { return _ConnectionString ?? string.Empty; }
            set { _ConnectionString = value; }
        }

        public bool IgnoreException
        {
            get { return _IgnoreException; }
            set { _IgnoreException = value; }
        }

        public QueryEngineProvider Provider
        {
            get { return _Provider; }
        }

        #endregion

        #region Utility

        /// <summary>
        /// Creates a command on the given connection without opening it. A leading '&gt;' or '!'
        /// marks a stored procedure and is stripped, so "&gt;GetOrders" becomes CommandText
        /// "GetOrders" with CommandType.StoredProcedure. Any other text keeps the default
        /// CommandType.Text.
        /// </summary>
        public virtual DbCommand CreateCommand(DbConnection conn, string commandText)
        {
            // Null or empty text is rejected before commandText[0] is read.
            if (string.IsNullOrEmpty(commandText)) throw new ArgumentNullException(commandText);

            var command = conn.CreateCommand();

            var headerChar = commandText[0];
            if (headerChar == '>' || headerChar == '!')
            {
                commandText = commandText.Remove(0, 1);
                command.CommandType = CommandType.StoredProcedure;
            }
            command.CommandText = commandText;

            return command;
        }

        /// <summary>
        /// Each call gets its own new, unopened connection; callers open it through comm.Connection
        /// and close it in their finally blocks.
        /// </summary>
        public virtual DbCommand CreateCommand(ExecuteCommand command)
        {
            return CreateCommand(CreateConnection(), command);
        }

        public virtual DbCommand CreateCommand(DbConnection conn, ExecuteCommand command)
        {
            // The command's ToString supplies the SQL text, so the string overload handles any '>'
            // or '!' prefix in it.
            string commandText = command.ToString();
            DbCommand comm = CreateCommand(conn, commandText);

            // Parameters are added only when there are any, and FillParamters derives direction
            // and size from each key.
            if (command.Parameters.Count > 0)
                FillParamters(comm, command.Parameters);

            comm.CommandTimeout = command.Timeout;

            // Registers the live DbCommand on the ExecuteCommand. This happens on every call, so
            // the latest DbCommand replaces any earlier one.
            command.SetRuntimeObject(comm);

            return comm;
        }

        /// <summary>
        /// Returns an empty DataTable named "SchemaTable" whose columns copy the result set's names
        /// and CLR types, with no rows loaded. Unlike the execute methods it raises no events and
        /// does not touch Aborted. Failures come back through Result's implicit conversion from an
        /// exception.
        /// </summary>
        public Result<DataTable> GetNoDataTable(ExecuteCommand command)
        {
            DbCommand comm = CreateCommand(command);
            try
            {
                comm.Connection.Open();
                DataTable table = new DataTable("SchemaTable");

                using (var reader = comm.ExecuteReader())
                {
                    for (int idx = 0; idx < reader.FieldCount; idx++)
                    {
                        table.Columns.Add(reader.GetName(idx), reader.GetFieldType(idx));
                    }
                    // Returning inside using disposes the reader before the finally closes the
                    // connection.
                    return table;
                }
            }
            catch (Exception exp)
            {
                return exp;
            }
            finally
            {
                comm.Connection.TryClose();
            }
        }

        /// <summary>
        /// Virtual default for engines without a parameter lookup: it returns a fixed message,
        /// converted into the result from a string.
        /// </summary>
        public virtual Result<string[]> GetProcedureParameters(string procedureName)
        {
            return "当前引擎不支持获取存储过程的参数！";
        }

        public Result<DataTable> GetSchema()
        {
            return GetSchema(null, null);
        }

        public Result<DataTable> GetSchema(string collectionName)
        {
            return GetSchema(collectionName, null);
        }

        /// <summary>
        /// A null or empty collection name asks for MetaDataCollections, the ADO.NET collection
        /// that lists the schema collections the provider offers.
        /// </summary>
        public Result<DataTable> GetSchema(string collectionName, string[] restrictionValues)
        {
            DbConnection conn = CreateConnection();
            try
            {
                conn.Open();
                return conn.GetSchema(string.IsNullOrEmpty(collectionName)
                    ? DbMetaDataCollectionNames.MetaDataCollections
                    : collectionName, restrictionValues);
            }
            catch (Exception exp)
            {
                return exp;
            }
            finally
            {
                conn.TryClose();
            }
        }

        public Result<DataTable> GetSchemaTable(ExecuteCommand command)
        {
            return GetSchemaTable(command, CommandBehavior.Default);
        }

        /// <summary>
        /// Returns the reader's schema table, which has one row describing each result column.
        /// behavior is passed straight to ExecuteReader, for example SchemaOnly or KeyInfo.
        /// </summary>
        public Result<DataTable> GetSchemaTable(ExecuteCommand command, CommandBehavior behavior)
        {
            DbCommand comm = CreateCommand(command);
            try
            {
                comm.Connection.Open();
                using (var reader = comm.ExecuteReader(behavior))
                {
                    return reader.GetSchemaTable();
                }
            }
            catch (Exception exp)
            {
                return exp;
            }
            finally
            {
                comm.Connection.TryClose();
            }
        }

        public Result<string[]> GetSchemaTableColumnNames(ExecuteCommand command)
        {
            return GetSchemaTableColumnNames(command, CommandBehavior.Default);
        }

        public Result<string[]> GetSchemaTableColumnNames(ExecuteCommand command, CommandBehavior behavior)
        {
            // Works on a new ExecuteCommand built from the given one, so the SetRuntimeObject call
            // inside CreateCommand lands on that new instance and not on the caller's command.
            DbCommand comm = CreateCommand(new ExecuteCommand(command));            
            try
            {
                comm.Connection.Open();
                using (var reader = comm.ExecuteReader(behavior))
                {
                    // Names come back in ordinal order. A statement that returns no result set has
                    // FieldCount 0 and yields an empty array.
                    string[] columnNames = new string[reader.FieldCount];
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        columnNames[i] = reader.GetName(i);
                    }
                    return columnNames;
                }
            }
            catch (Exception exp)
            {
                return exp;
            }
            finally
            {
                comm.Connection.TryClose();
            }
        }

        /// <summary>
        /// Opens and disposes a fresh connection. A failure to create or open it is recorded on the
        /// result instead of being thrown, and on success the Result is returned as constructed.
        /// </summary>
        public Result TestConnection()
        {
            Result result = new Result();
            DbConnection conn = null;
            try
            {
                using (conn = CreateConnection())
                {
                    conn.Open();
                }
            }
            catch (Exception exp)
            {
                result.ToFailded(exp);
            }
            finally
            {
                if (conn != null)
                {
                    conn.TryClose();
                }
            }

            return result;
        }
        #endregion

        #region VirtualMethod

        protected virtual void FillParamters(DbCommand comm, ParameterCollection parameters)
        {
            foreach (var paramItem in parameters)
            {
                string paramName = paramItem.Key;
                DbParameter param = comm.CreateParameter();
                var propInfos = paramName.Split(ParameterStart);
                if (propInfos.Length == 1)
                {
                    //使用默认设置，输入参数
                }
                else if (propInfos.Length == 2 || propInfos.Length == 3)
                {
                    paramName = ParameterStart + propInfos[1];
                    // Matching ignores case. An empty or unknown prefix, such as "i", leaves the
                    // DbParameter's default direction, Input.
                    switch (propInfos[0].ToLower())
                    {
                        case "io": 
                            param.Direction = ParameterDirection.InputOutput;
                            break;
                        case "o": 
                            param.Direction = ParameterDirection.Output;
                            break;
                        case "rv": 
                            param.Direction = ParameterDirection.ReturnValue; 
                            break;
                    }

                    if (propInfos.Length == 3)
                    {
                        // When CastTo returns null for the size text, Size falls back to 50.
                        param.Size = propInfos[2].CastTo<int>() ?? 50;
                    }
                }
                else
                {
                    throw new ArgumentException("参数名" + paramItem.Key + "错误！请以\"[ I | IO | O | RV]@name@size\"作为格式。");

                }

                // A null value becomes DBNull.Value, which ADO.NET providers need in order to send
                // SQL NULL.
                param.Value = paramItem.Value ?? DBNull.Value;
                param.ParameterName = paramName;

                comm.Parameters.Add(param);
            }
        }

        /// <summary>
        /// Called by the two-argument constructor; it stores the provider and connection string
        /// exactly as given.
        /// </summary>
        protected virtual void Initialization(QueryEngineProvider provider, string connectionString)
        {
            _Provider = provider;
            _ConnectionString = connectionString;
        }

        /// <summary>
        /// After the base handling, writes the result's log text for this execute type to the debug
        /// output. Debug.WriteLine is compiled only into builds that define DEBUG.
        /// </summary>
        protected override void VirtualExecuted(ExecuteType type, System.IResult result, ExecuteCommand command, List<ExecuteCommand> commands)
        {
            base.VirtualExecuted(type, result, command, commands);
            Debug.WriteLine((result as IQueryResult).BuilderResultLog(type));    
        }
        #endregion

        #region ComplationExecute

        /// <summary>
        /// Entity results wrap the TableResult from ExecuteTable, so they share its events, abort
        /// handling and failure reporting.
        /// </summary>
        public EntityCollectionResult<TEntity> ExecuteEntities<TEntity>(ExecuteCommand command) where TEntity : new()
        {
            return new EntityCollectionResult<TEntity>(this.ExecuteTable(command));
        }

        public EntityCollectionResult<TEntity> ExecuteEntities<TEntity>(string commandString, ParameterCollection parameters) where TEntity : new()
        {
            return ExecuteEntities<TEntity>(new ExecuteCommand(commandString, parameters));
        }

        public EntityCollectionResult<TEntity> ExecuteEntities<TEntity>(string commandString, params object[] parameters) where TEntity : new()
        {
            return ExecuteEntities<TEntity>(new ExecuteCommand(commandString, parameters));
        }

        public EntityCollectionResult<TEntity> ExecuteEntities<TEntity>(string commandString, object anonymouInsatnce) where TEntity : new()
        {
            return ExecuteEntities<TEntity>(new ExecuteCommand(commandString, new ParameterCollection(anonymouInsatnce)));
        }

        public EntityResult<TEntity> ExecuteEntity<TEntity>(ExecuteCommand command) where TEntity : new()
        {
            return new EntityResult<TEntity>(this.ExecuteTable(command));
        }

        public EntityResult<TEntity> ExecuteEntity<TEntity>(string commandString, ParameterCollection parameters) where TEntity : new()
        {
            return ExecuteEntity<TEntity>(new ExecuteCommand(commandString, parameters));
        }

        public EntityResult<TEntity> ExecuteEntity<TEntity>(string commandString, params object[] parameters) where TEntity : new()
        {
            return ExecuteEntity<TEntity>(new ExecuteCommand(commandString, parameters));
        }

        public EntityResult<TEntity> ExecuteEntity<TEntity>(string commandString, object anonymouInsatnce) where TEntity : new()
        {
            return ExecuteEntity<TEntity>(new ExecuteCommand(commandString, new ParameterCollection(anonymouInsatnce)));
        }

        /// <summary>
        /// A failed table query passes its exception through; otherwise CreateReadonlyEntities
        /// converts the table into a List&lt;TEntity&gt;.
        /// </summary>
        public Result<List<TEntity>> ExecuteModels<TEntity>(ExecuteCommand command) where TEntity : new()
        {
            var result = ExecuteTable(command);
            if(result.IsFailed) return result.Exception;
            return result.Value.CreateReadonlyEntities<List<TEntity>,TEntity>();
        }

        public Result<List<TEntity>> ExecuteModels<TEntity>(string commandString, ParameterCollection parameters)
            where TEntity : new()
        {
            return ExecuteModels<TEntity>(new ExecuteCommand(commandString, parameters));
        }

        public Result<List<TEntity>> ExecuteModels<TEntity>(string commandString, params object[] parameters)
            where TEntity : new()
        {
            return ExecuteModels<TEntity>(new ExecuteCommand(commandString, parameters));
        }

        public Result<List<TEntity>> ExecuteModels<TEntity>(string commandString, object anonymouInsatnce)
            where TEntity : new()
        {
            return ExecuteModels<TEntity>(new ExecuteCommand(commandString, new ParameterCollection(anonymouInsatnce)));
        }

        public Result<TEntity> ExecuteModel<TEntity>(ExecuteCommand command) where TEntity : new()
        {
            var result = ExecuteTable(command);
            if (result.IsFailed) return result.Exception;
            // An empty table gives a plain Result<TEntity> with no entity mapped, not a failure.
            if (result.Value.Rows.Count == 0) return new Result<TEntity>();
            return result.Value.CreateEntity<TEntity>();
        }

        public Result<TEntity> ExecuteModel<TEntity>(string commandString, ParameterCollection parameters)
            where TEntity : new()
        {
            return ExecuteModel<TEntity>(new ExecuteCommand(commandString, parameters));
        }

        public Result<TEntity> ExecuteModel<TEntity>(string commandString, params object[] parameters) where TEntity : new()
        {
            return ExecuteModel<TEntity>(new ExecuteCommand(commandString, parameters));
        }

        public Result<TEntity> ExecuteModel<TEntity>(string commandString, object anonymouInsatnce) where TEntity : new()
        {
            return ExecuteModel<TEntity>(new ExecuteCommand(commandString, new ParameterCollection(anonymouInsatnce)));
        }

        #endregion

        #region ExecuteReader

        /// <summary>
        /// Hands the open reader to rd. rd must finish reading before it returns, because the
        /// reader is disposed right afterwards. Exceptions thrown inside rd are captured in the
        /// same way as provider errors.
        /// </summary>
        public ReaderResult ExecuteReader(ExecuteReaderHandler rd, ExecuteCommand command)
        {
            Exception ex = null;
            DbDataReader dr = null;
            DbCommand comm = CreateCommand(command);

            command.Aborted = false;

            OnExecuting(ExecuteType.Reader, command);
            
            try
            {

                comm.Connection.Open();
                // CloseConnection makes disposing the reader close the connection; the TryClose in
                // finally covers the case where ExecuteReader itself threw.
                using (dr = comm.ExecuteReader(CommandBehavior.CloseConnection))
                {
                    rd(dr);
                }
            }
            catch (Exception exp)
            {
                if (command.Aborted)
                {
                    ex = new Exception(CancelCommandErrorString);
                }
                else
                {
                    ex = exp;
                }
            }
            finally
            {
                comm.Connection.TryClose();
            }

            var result = new ReaderResult();
            // A plain reader run has no value, so false is stored in its place.
            result.Initialization(this, comm, false, ex);
            OnExecuted(ExecuteType.Reader, result, command);
            return result;
        }

        public ReaderResult ExecuteReader(ExecuteReaderHandler rd, string commandString, ParameterCollection parameters)
        {
            return ExecuteReader(rd, new ExecuteCommand(commandString, parameters));
        }

        public ReaderResult ExecuteReader(ExecuteReaderHandler rd, string commandString, params object[] parameters)
        {
            return ExecuteReader(rd, new ExecuteCommand(commandString, parameters));
        }

        public ReaderResult ExecuteReader(ExecuteReaderHandler rd, string commandString, object anonymouInsatnce)
        {
            return ExecuteReader(rd, new ExecuteCommand(commandString, new ParameterCollection(anonymouInsatnce)));
        }

        /// <summary>
        /// Stores whatever rd returns as the result value; on failure the value stays
        /// default(TResultValue).
        /// </summary>
        public ReaderResult<TResultValue> ExecuteReader<TResultValue>(ExecuteReaderHandler<TResultValue> rd, ExecuteCommand command)
        {
            Exception ex = null;
            DbDataReader dr = null;
            TResultValue result = default(TResultValue);
            DbCommand comm = CreateCommand(command);

            command.Aborted = false;
            OnExecuting(ExecuteType.Reader, command);
            
            try
            {
                comm.Connection.Open();
                using (dr = comm.ExecuteReader(CommandBehavior.CloseConnection))
                {
                    result = rd(dr);
                }
            }
            catch (Exception exp)
            {
                if (command.Aborted)
                {
                    ex = new Exception(CancelCommandErrorString);
                }
                else
                {
                    ex = exp;
                }
            }
            finally
            {
                comm.Connection.TryClose();
            }

            var rdResult = new ReaderResult<TResultValue>();
            rdResult.Initialization(this, comm, result, ex);
            OnExecuted(ExecuteType.Reader, rdResult, command);
            return rdResult;
        }

        public ReaderResult<TResultValue> ExecuteReader<TResultValue>(ExecuteReaderHandler<TResultValue> rd, string commandString, ParameterCollection parameters)
        {
            return ExecuteReader(rd, new ExecuteCommand(commandString, parameters));
        }

        public ReaderResult<TResultValue> ExecuteReader<TResultValue>(ExecuteReaderHandler<TResultValue> rd, string commandString, params object[] parameters)
        {
            return ExecuteReader(rd, new ExecuteCommand(commandString, parameters));
        }

        public ReaderResult<TResultValue> ExecuteReader<TResultValue>(ExecuteReaderHandler<TResultValue> rd, string commandString, object anonymouInsatnce)
        {
            return ExecuteReader(rd, new ExecuteCommand(commandString, new ParameterCollection(anonymouInsatnce)));
        }
        #endregion

        #region ExecuteDataSet
        /// <summary>
        /// Fills a plain DataSet through the generic overload and wraps it as a DataSetResult.
        /// </summary>
        public DataSetResult ExecuteDataSet(ExecuteCommand command)
        {
            return new DataSetResult(ExecuteDataSet<DataSet>(command));
        }

        public DataSetResult ExecuteDataSet(string commandString, ParameterCollection parameters)
        {
            return ExecuteDataSet(new ExecuteCommand(commandString, parameters));
        }

        public DataSetResult ExecuteDataSet(string commandString, params object[] parameters)
        {
            return ExecuteDataSet(new ExecuteCommand(commandString, parameters));
        }

        public DataSetResult ExecuteDataSet(string commandString, object anonymouInsatnce)
        {
            return ExecuteDataSet(new ExecuteCommand(commandString, new ParameterCollection(anonymouInsatnce)));
        }

        public DataSetResult<TDataSet> ExecuteDataSet<TDataSet>(ExecuteCommand command)
            where TDataSet : DataSet, new()
        {
            TDataSet ds = new TDataSet();
            Exception ex = null;            
            DbCommand comm = CreateCommand(command);
            DbDataAdapter adapter = CreateDataAdapter(comm);

            command.Aborted = false;
            OnExecuting(ExecuteType.DataSet, command);
            try
            {
                // Because the connection is opened here, Fill leaves it open afterwards, so
                // closing it depends on the finally.
                comm.Connection.Open();
                // The first table is named command.TableName, and further result sets get that
                // name with 1, 2 and so on appended.
                adapter.Fill(ds, command.TableName);
            }
            catch (Exception exp)
            {                
                if (command.Aborted)
                {
                    ex = new Exception(CancelCommandErrorString);
                }
                else
                {
                    ex = exp;
                }
            }
            finally
            {
                comm.Connection.TryClose();
            }

            var result = new DataSetResult<TDataSet>();
            // ds is passed even on failure, so the result holds whatever Fill loaded before the
            // error.
            result.Initialization(this, comm, ds, ex);
            OnExecuted(ExecuteType.DataSet, result, command);
            return result;
        }

        public DataSetResult<TDataSet> ExecuteDataSet<TDataSet>(string commandString, ParameterCollection parameters) where TDataSet : DataSet, new()
        {
            return ExecuteDataSet<TDataSet>(new ExecuteCommand(commandString, parameters));
        }

        public DataSetResult<TDataSet> ExecuteDataSet<TDataSet>(string commandString, params object[] parameters)
            where TDataSet : DataSet, new()
        {
            return ExecuteDataSet<TDataSet>(new ExecuteCommand(commandString, parameters));
        }

        public DataSetResult<TDataSet> ExecuteDataSet<TDataSet>(string commandString, object anonymousInsatnce)
            where TDataSet : DataSet, new()
        {
            return ExecuteDataSet<TDataSet>(new ExecuteCommand(commandString, new ParameterCollection(anonymousInsatnce)));
        }
        #endregion

        #region ExecuteTable
        public TableResult ExecuteTable(ExecuteCommand command)
        {
            // The table takes its name from command.TableName.
            DataTable table = new DataTable(command.TableName);
            Exception ex = null;
            DbCommand comm = CreateCommand(command);
            DbDataAdapter adapter = CreateDataAdapter(comm);

            command.Aborted = false;
            OnExecuting(ExecuteType.Table, command);
            
            try
            {
                //不应该在这里打开，DbDataAdapter.Fill会自动打开，关闭连接，如果引擎不支持的话，就不会关闭
                adapter.Fill(table);
            }
            catch (Exception exp)
            {
                if (command.Aborted)
                {
                    ex = new Exception(CancelCommandErrorString);
                }
                else
                {
                    ex = exp;
                }
            }
            finally 
            {
                //自动打开了，自己关闭
                comm.Connection.TryClose();
            }

            // On failure the table is still passed on, holding whatever rows Fill loaded before
            // the error.
            var result = new TableResult();
            result.Initialization(this, comm, table, ex);
            OnExecuted(ExecuteType.Table, result, command);
            return result;
        }

        public TableResult ExecuteTable(string commandString, ParameterCollection parameters)
        {
            return ExecuteTable(new ExecuteCommand(commandString, parameters));
        }

        public TableResult ExecuteTable(string commandString, params object[] parameters)
        {
            return ExecuteTable(new ExecuteCommand(commandString, parameters));
        }

        public TableResult ExecuteTable(string commandString, object anonymouInsatnce)
        {
            return ExecuteTable(new ExecuteCommand(commandString, new ParameterCollection(anonymouInsatnce)));
        }
        #endregion
    }
}
