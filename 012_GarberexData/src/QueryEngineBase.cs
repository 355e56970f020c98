/*
 * Abstract base for a database engine that turns ExecuteCommand objects into provider DbCommands
 * and runs them as scalar, non-query, table, data set, entity, reader, batch and transactional
 * calls. Subclasses supply the provider pieces: connections, data adapters, command builders and
 * parameter descriptions. CreateCommand builds every DbCommand from the command's text, valid
 * parameters and timeout. Most public overloads wrap their arguments in an ExecuteCommand and
 * forward to an internal worker that takes a connection, an optional transaction and an autoClosed
 * flag. The workers raise OnExecuting for a key and open the connection if it is closed. They
 * store exceptions in the result instead of throwing them, then raise OnExecuted with the same
 * key.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

namespace Garberex.Data
{
    /// <summary>
    /// The OnExecuting and OnExecuted hooks called by the execute methods are not declared in this
    /// class, so they are inherited from the event base class named here with QueryEngineManager
    /// and ExecuteCommand.
    /// </summary>
    public abstract class QueryEngineBase : ExecuteEventObjectEngineBase<QueryEngineManager, ExecuteCommand>, IQueryEngine
    {
        // 默认参数前缀
        private const string DEFAULT_PREFIX = "@";
        // 连接字符
        private string _ConnectionString;
        // 引擎提供程序
        private QueryEngineProvider _Provider;

        /// <summary>
        /// 是否忽略实体中找不到的属性
        /// </summary>
        public static bool IgnoreUnfoundEntityProperty = true;

        // 描述参数
        public abstract string DescribeParameter(DbParameter parameter);
        // 创建命令串构建器
        public abstract DbCommandBuilder CreateCommandBuilder();
        // 创建连接
        public abstract DbConnection CreateConnection();
        // 创建数据适配器
        public abstract DbDataAdapter CreateDataAdapter(DbCommand command);

        /// <summary>
        /// Leaves both fields unset, so until Initialization runs, Provider is null and
        /// ConnectionString reads as an empty string.
        /// </summary>
        protected QueryEngineBase()
        {
        }

        protected QueryEngineBase(QueryEngineProvider provider, string connectionString)
        {
            // Initialization is virtual and is called from this constructor, so a subclass
            // override runs before that subclass's own constructor body has executed.
            Initialization(provider, connectionString);
        }

        /// <summary>
        /// 获取或设置连接字符串
        /// </summary>
        public string ConnectionString
        {
            get
            {
                // A stored null is reported as an empty string, so callers can test length or
                // concatenate without a null check, even though the field itself may hold null.
                if (_ConnectionString == null)
                    return string.Empty;
                return _ConnectionString;
            }
            set
            {
                // Stored without validation, so null and empty values are accepted here and only
                // show up when something later uses the string.
                _ConnectionString = value;
            }
        }

        /// <summary>
        /// 获取引擎提供程序
        /// </summary>
        public QueryEngineProvider Provider
        {
            get
            {
                // There is no setter; the provider changes only when Initialization runs, from the
                // two-argument constructor or a subclass.
                return _Provider;
            }
        }

        /// <summary>
        /// 创建一个新的查询上下文
        /// </summary>
        public virtual QueryContext Context
        {
            get
            {
                // Builds a fresh QueryContext bound to this engine on every read, so two reads
                // give two separate contexts; keep the returned instance if state must carry
                // across calls.
                return new QueryContext(this);
            }
        }

        /// <summary>
        /// 命令文本中的参数前缀
        /// </summary>
        public virtual string ParameterPrefixWithText
        {
            get
            {
                // The base engine uses the same prefix in command text and in the parameter
                // collection; a provider whose SQL marker differs from its parameter-name marker
                // overrides one of these two properties.
                return DEFAULT_PREFIX;
            }
        }

        /// <summary>
        /// 参数集合中的参数前缀
        /// </summary>
        public virtual string ParameterPrefixWithCollection
        {
            get
            {
                return DEFAULT_PREFIX;
            }
        }

        protected virtual DbCommand NewCommand(DbConnection conn)
        {
            // Factory hook used by CreateCommand; a command made by DbConnection.CreateCommand is
            // bound to that connection, which is how the schema helpers below reach it through
            // dbCommand.Connection.
            return conn.CreateCommand();
        }

        /// <summary>
        /// 创建命令，命令文本以“&gt;”开头时表示存储过程
        /// </summary>
        protected virtual DbCommand CreateCommand(DbConnection conn, string commandText)
        {
            // Null or empty text is rejected before any command is created, which also keeps the
            // read of commandText[0] below in range.
            if (string.IsNullOrEmpty(commandText))
                throw new ArgumentNullException("commandText");
            DbCommand dbCommand = NewCommand(conn);
            char firstChar = commandText[0];
            // A leading '>' marks a stored procedure: for ">GetOrders" the marker is removed,
            // CommandText becomes "GetOrders" and CommandType becomes StoredProcedure; any other
            // text keeps the provider's default command type.
            if (firstChar == '>')
            {
                // Only the first character is stripped, so ">>x" yields a stored procedure named
                // ">x".
                commandText = commandText.Remove(0, 1);
                dbCommand.CommandType = CommandType.StoredProcedure;
            }
            dbCommand.CommandText = commandText;
            return dbCommand;
        }

        protected DbCommand CreateCommand(ExecuteCommand command)
        {
            // Pairs a brand-new connection with the command; the schema helpers use this and close
            // that connection themselves in their finally blocks.
            return CreateCommand(CreateConnection(), command);
        }

        public virtual DbCommand CreateCommand(DbConnection conn, ExecuteCommand command)
        {
            // The final SQL comes from the command's ToString, so a '>' prefix must be present in
            // that string for the call to run as a stored procedure.
            string commandText = command.ToString();
            DbCommand dbCommand = CreateCommand(conn, commandText);
            // An empty collection skips parameter filling entirely; FillParameters further drops
            // entries whose IsValid is false.
            if (command.Parameters.Count > 0)
                FillParameters(dbCommand, command.Parameters);
            // The timeout is copied from the ExecuteCommand on every build, so each DbCommand
            // carries the caller's setting rather than the provider default.
            dbCommand.CommandTimeout = command.Timeout;
            // The built DbCommand is attached to the ExecuteCommand through SetRuntimeObject
            // before it is returned to the worker.
            command.SetRuntimeObject(dbCommand);
            return dbCommand;
        }

        protected virtual void FillParameters(DbCommand command, ExecuteParameterCollection parameters)
        {
            foreach (ExecuteParameter parameter in parameters)
            {
                // Invalid entries are left out without notice, so the DbCommand may hold fewer
                // parameters than the collection; ExecuteValues addresses Parameters by position
                // and depends on that count.
                if (parameter.IsValid)
                    command.Parameters.Add(parameter.CreateParameter(command));
            }
        }

        #region ExecuteScalar

        /// <summary>
        /// Scalar worker. The caller supplies the connection and autoClosed decides whether it is
        /// closed afterwards, so passing false keeps it open for more work. Errors while opening or
        /// executing are stored in the ScalarResult, but errors from building the command or from
        /// OnExecuting happen before the try block and reach the caller.
        /// </summary>
        internal ScalarResult ExecuteScalar(DbConnection connection, ExecuteCommand command, bool autoClosed)
        {
            object value = null;
            Exception exception = null;
            // Built before the try block, so an empty command text throws ArgumentNullException to
            // the caller instead of landing in the result.
            DbCommand dbCommand = CreateCommand(connection, command);

            // The flag is cleared before the executing event; if it is set by the time an
            // exception is caught, that exception is reported as ExecuteAbortException.Instance
            // instead.
            command.Aborted = false;
            // The key returned here is handed back to OnExecuted unchanged, pairing the two events
            // of this one execution.
            object key = OnExecuting(ExecuteType.Scalar, command);
            try
            {
                // Only a closed connection is opened, so a connection the caller already opened is
                // reused in its current state.
                if (connection.State == ConnectionState.Closed)
                    connection.Open();
                value = dbCommand.ExecuteScalar();
                // DBNull from the provider is turned into null; ExecuteScalar also returns null
                // when the query yields no rows, so the result cannot tell an empty result set
                // from a NULL value.
                if (Convert.IsDBNull(value))
                    value = null;
            }
            catch (Exception ex)
            {
                // When Aborted is set, the real exception is replaced by the shared abort
                // instance, so cancellation is recognised by that one object and the original
                // error is not kept.
                if (command.Aborted)
                {
                    exception = ExecuteAbortException.Instance;
                }
                else
                {
                    exception = ex;
                }
            }
            finally
            {
                // Closing runs in finally, before the result is built and OnExecuted is raised, so
                // with autoClosed the connection is already closed when the executed event fires.
                if (autoClosed)
                    connection.TryClose();
            }
            ScalarResult result = new ScalarResult();
            // On failure value is still null because the assignment inside try was never reached,
            // and the DbCommand is passed along either way.
            result.Initialization(this, dbCommand, value, exception);
            OnExecuted(ExecuteType.Scalar, result, command, key);
            return result;
        }

        /// <summary>
        /// 执行查询，并返回查询所返回的结果集中第一行的第一列。其他列和行将被忽略。
        /// </summary>
        /// <param name="command"></param>
        /// <returns></returns>
        public ScalarResult ExecuteScalar(ExecuteCommand command)
        {
            // Each call creates its own connection and lets the worker close it, so nothing is
            // shared between calls.
            return ExecuteScalar(CreateConnection(), command, true);
        }

        /// <summary>
        /// 执行查询，并返回查询所返回的结果集中第一行的第一列。其他列或行将被忽略。
        /// </summary>
        /// <param name="commandText"></param>
        /// <returns></returns>
        public ScalarResult ExecuteScalar(string commandText)
        {
            return ExecuteScalar(new ExecuteCommand(commandText));
        }

        /// <summary>
        /// 执行查询，并返回查询所返回的结果集中第一行的第一列。其他列或行将被忽略。
        /// </summary>
        /// <param name="commandText"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public ScalarResult ExecuteScalar(string commandText, ExecuteParameterCollection parameters)
        {
            return ExecuteScalar(new ExecuteCommand(commandText, parameters));
        }

        /// <summary>
        /// 执行查询，并返回查询所返回的结果集中第一行的第一列。其他列或行将被忽略。
        /// </summary>
        /// <param name="commandText"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public ScalarResult ExecuteScalar(string commandText, params object[] parameters)
        {
            // C# prefers the object objectInstance overload over this one when a single argument
            // is given that is not an ExecuteParameter, so one plain value such as 5 is treated as
            // an object instance, not as a positional parameter.
            return ExecuteScalar(new ExecuteCommand(commandText, parameters));
        }
        
        /// <summary>
        /// 执行查询，并返回查询所返回的结果集中第一行的第一列。其他列或行将被忽略。
        /// </summary>
        /// <param name="commandText"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public ScalarResult ExecuteScalar(string commandText, params ExecuteParameter[] parameters)
        {
            return ExecuteScalar(new ExecuteCommand(commandText, parameters));
        }

        /// <summary>
        /// 使用命令文本中定义的参数名与实例的参数属性名对应
        /// 执行查询，并返回查询所返回的结果集中第一行的第一列。其他列或行将被忽略。
        /// </summary>
        /// <param name="commandText"></param>
        /// <param name="objectInstance"></param>
        /// <returns></returns>
        public ScalarResult ExecuteScalar(string commandText, object objectInstance)
        {
            return ExecuteScalar(new ExecuteCommand(commandText, new ExecuteParameterCollection(objectInstance)));
        }

        #endregion

        #region ExecuteNonQuery
        /// <summary>
        /// Same flow as the scalar worker plus an optional transaction: when one is given it is
        /// attached to the command, and committing or rolling it back stays with the caller.
        /// </summary>
        internal NonQueryResult ExecuteNonQuery(DbConnection connection, DbTransaction transaction, ExecuteCommand command, bool autoClosed)
        {
            int num = 0;
            Exception exception = null;

            DbCommand dbCommand = CreateCommand(connection, command);

            if (transaction != null)
                dbCommand.Transaction = transaction;

            command.Aborted = false;
            object key = OnExecuting(ExecuteType.NoQuery, command);
            try
            {
                if (connection.State == ConnectionState.Closed)
                    connection.Open();
                // num stays 0 if execution throws; the count is whatever the provider reports for
                // the statement.
                num = dbCommand.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                if (command.Aborted)
                {
                    exception = ExecuteAbortException.Instance;
                }
                else
                {
                    exception = ex;
                }
            }
            finally
            {
                if (autoClosed)
                    connection.TryClose();
            }
            // The result gets the affected count and any captured exception, so callers check it
            // for failure rather than catching.
            NonQueryResult result = new NonQueryResult();
            result.Initialization(this, dbCommand, num, exception);
            OnExecuted(ExecuteType.NoQuery, result, command, key);
            return result;
        }

        /// <summary>
        /// Runs the commands one after another on one connection without a transaction of its own,
        /// so statements that succeeded before a failure stay applied unless a transaction passed
        /// by the caller is rolled back.
        /// </summary>
        internal MultiNonQueryResult ExecuteNonQuery(DbConnection connection, DbTransaction transaction, List<ExecuteCommand> commands, ExecuteCompletedHandler completed, bool autoClosed)
        {
            int num = 0;
            int index = 0;
            Exception exception = null;
            DbCommand dbCommand = null;
            // Caches whether a callback was supplied; when present it runs after each command, and
            // returning false stops the batch.
            bool flag = (completed != null);
            // One OnExecuting and OnExecuted pair covers the whole list rather than each command,
            // and no Aborted flag is cleared here.
            object key = OnExecuting(ExecuteType.MultiNoQuery, commands);
            try
            {
                if (connection.State == ConnectionState.Closed)
                    connection.Open();
                foreach (ExecuteCommand command in commands)
                {
                    // A new DbCommand is built per command; dbCommand ends up holding the last one
                    // built, which is what the result receives.
                    dbCommand = CreateCommand(connection, command);
                    if (transaction != null)
                        dbCommand.Transaction = transaction;
                    // Affected counts are summed: commands touching 2, 3 and 1 rows give num = 6.
                    num += dbCommand.ExecuteNonQuery();
                    // The callback receives the zero-based index of the command just executed;
                    // returning false throws the shared abort exception, which the catch below
                    // records.
                    if (flag && !completed(index, command))
                    {
                        throw ExecuteAbortException.Instance;
                    }
                    index++;
                }
                // Reaching the end sets index to -1 as the success marker. After a failure, index
                // holds the position of the command that failed or whose callback returned false.
                // For example, with three commands where the second throws, index is 1 and num is
                // the first command's count.
                index = -1;
            }
            catch (Exception ex)
            {
                // Abort detection reads only the first command's Aborted flag; otherwise the
                // caught exception, including the abort instance thrown above, is kept as it is.
                if (commands != null && commands.Count > 0 && commands[0].Aborted)
                {
                    exception = ExecuteAbortException.Instance;
                }
                else
                {
                    exception = ex;
                }
            }
            finally
            {
                if (autoClosed)
                    connection.TryClose();
            }
            // The stop index is handed to MultiNonQueryResult, so -1 means every command ran and
            // any other value is the position where the batch stopped.
            MultiNonQueryResult result = new MultiNonQueryResult(index);
            result.Initialization(this, dbCommand, num, exception);
            OnExecuted(ExecuteType.MultiNoQuery, result, commands, key);
            return result;
        }

        /// <summary>
        /// 使用给定的命令执行非查询性的 SQL 语句，并返回受影响的记录数。
        /// </summary>
        /// <param name="command"></param>
        /// <returns></returns>
        public NonQueryResult ExecuteNonQuery(ExecuteCommand command)
        {
            // Passes no transaction and autoClosed true, so the statement runs on its own fresh
            // connection, which is closed afterwards.
            return ExecuteNonQuery(CreateConnection(), null, command, true);
        }

        /// <summary>
        /// 使用给定的命令文本执行非查询性的 SQL 语句，并返回受影响的记录数。
        /// </summary>
        /// <param name="commandText"></param>
        /// <returns></returns>
        public NonQueryResult ExecuteNonQuery(string commandText)
        {
            return ExecuteNonQuery(new ExecuteCommand(commandText));
        }

        /// <summary>
        /// 使用给定的命令文本和参数执行非查询性的 SQL 语句，并返回受影响的记录数。
        /// </summary>
        /// <param name="commandText"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public NonQueryResult ExecuteNonQuery(string commandText, ExecuteParameterCollection parameters)
        {
            return ExecuteNonQuery(new ExecuteCommand(commandText, parameters));
        }

        /// <summary>
        /// 使用给定的命令文本和参数执行非查询性的 SQL 语句，并返回受影响的记录数。
        /// </summary>
        /// <param name="commandText"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public NonQueryResult ExecuteNonQuery(string commandText, params object[] parameters)
        {
            return ExecuteNonQuery(new ExecuteCommand(commandText, parameters));
        }

        public NonQueryResult ExecuteNonQuery(string commandText, params ExecuteParameter[] parameters)
        {
            return ExecuteNonQuery(new ExecuteCommand(commandText, parameters));
        }

        /// <summary>
        /// 执行非查询性的 SQL 语句，并返回受影响的记录数。
        /// </summary>
        /// <param name="commandText"></param>
        /// <param name="objectInstance"></param>
        /// <returns></returns>
        public NonQueryResult ExecuteNonQuery(string commandText, object objectInstance)
        {
            return ExecuteNonQuery(new ExecuteCommand(commandText, new ExecuteParameterCollection(objectInstance)));
        }

        /// <summary>
        /// 依次执行给定的每个非查询性的 SQL 命令，并返回受影响的记录数。
        /// </summary>
        /// <param name="commands"></param>
        /// <returns></returns>
        public MultiNonQueryResult ExecuteNonQuery(List<ExecuteCommand> commands)
        {
            return ExecuteNonQuery(commands, null);
        }

        /// <summary>
        /// 依次执行给定的每个非查询性的 SQL 命令，并返回受影响的记录数。
        /// </summary>
        /// <param name="commands"></param>
        /// <param name="completed"></param>
        /// <returns></returns>
        public MultiNonQueryResult ExecuteNonQuery(List<ExecuteCommand> commands, ExecuteCompletedHandler completed)
        {
            // The whole list shares one fresh connection, which is closed once the batch ends or
            // stops.
            return ExecuteNonQuery(CreateConnection(), null, commands, completed, true);
        }


        #endregion

        #region ExecuteEntities<TEntity>
        /// <summary>
        /// 使用给定的命令文本执行查询性的 SQL 语句，并返回实体。
        /// </summary>
        /// <typeparam name="TEntity"></typeparam>
        /// <param name="command"></param>
        /// <returns></returns>
        public EntityCollectionResult<TEntity> ExecuteEntities<TEntity>(ExecuteCommand command) where TEntity : new()
        {
            // The whole result set is first loaded into a DataTable by ExecuteTable, and the
            // TableResult, failed or not, is handed to EntityCollectionResult.
            return new EntityCollectionResult<TEntity>(this.ExecuteTable(command));
        }

        public EntityCollectionResult<TEntity> ExecuteEntities<TEntity>(string commandText) where TEntity : new()
        {
            return ExecuteEntities<TEntity>(new ExecuteCommand(commandText));
        }

        public EntityCollectionResult<TEntity> ExecuteEntities<TEntity>(string commandText, ExecuteParameterCollection parameters) where TEntity : new()
        {
            return ExecuteEntities<TEntity>(new ExecuteCommand(commandText, parameters));
        }

        public EntityCollectionResult<TEntity> ExecuteEntities<TEntity>(string commandText, params object[] parameters) where TEntity : new()
        {
            return ExecuteEntities<TEntity>(new ExecuteCommand(commandText, parameters));
        }

        public EntityCollectionResult<TEntity> ExecuteEntities<TEntity>(string commandText, params ExecuteParameter[] parameters) where TEntity : new()
        {
            return ExecuteEntities<TEntity>(new ExecuteCommand(commandText, parameters));
        }

        public EntityCollectionResult<TEntity> ExecuteEntities<TEntity>(string commandText, object objectInstance) where TEntity : new()
        {
            return ExecuteEntities<TEntity>(new ExecuteCommand(commandText, new ExecuteParameterCollection(objectInstance)));
        }
        #endregion

        #region ExecuteEntity<TEntity>

        /// <summary>
        /// 使用给定的命令文本执行查询性的 SQL 语句，并返回实体。
        /// </summary>
        /// <typeparam name="TEntity"></typeparam>
        /// <param name="command"></param>
        /// <returns></returns>
        public EntityResult<TEntity> ExecuteEntity<TEntity>(ExecuteCommand command) where TEntity : new()
        {
            // Receives the full TableResult, so every row returned by the query is loaded even
            // though a single entity is wanted.
            return new EntityResult<TEntity>(this.ExecuteTable(command));
        }

        public EntityResult<TEntity> ExecuteEntity<TEntity>(string commandText) where TEntity : new()
        {
            return ExecuteEntity<TEntity>(new ExecuteCommand(commandText));
        }

        public EntityResult<TEntity> ExecuteEntity<TEntity>(string commandText, ExecuteParameterCollection parameters) where TEntity : new()
        {
            return ExecuteEntity<TEntity>(new ExecuteCommand(commandText, parameters));
        }

        public EntityResult<TEntity> ExecuteEntity<TEntity>(string commandText, params object[] parameters) where TEntity : new()
        {
            return ExecuteEntity<TEntity>(new ExecuteCommand(commandText, parameters));
        }

        public EntityResult<TEntity> ExecuteEntity<TEntity>(string commandText, params ExecuteParameter[] parameters) where TEntity : new()
        {
            return ExecuteEntity<TEntity>(new ExecuteCommand(commandText, parameters));
        }

        public EntityResult<TEntity> ExecuteEntity<TEntity>(string commandText, object objectInstance) where TEntity : new()
        {
            return ExecuteEntity<TEntity>(new ExecuteCommand(commandText, new ExecuteParameterCollection(objectInstance)));
        }
        #endregion

        #region ExecuteModels<TEntity>

        /// <summary>
        /// 使用给定的命令文本执行查询性的 SQL 语句，并返回模型。
        /// </summary>
        /// <typeparam name="TEntity"></typeparam>
        /// <param name="command"></param>
        public Result<List<TEntity>> ExecuteModels<TEntity>(ExecuteCommand command) where TEntity : new()
        {
            // The failure check comes first; returning result.Exception relies on a conversion
            // from Exception to Result<List<TEntity>>, so the caller gets a failed result instead
            // of a thrown exception.
            TableResult result = ExecuteTable(command);
            if (result.IsFailed)
                return result.Exception;

            // Reached only with a filled table; CreateReadonlyEntities builds the List<TEntity>,
            // which converts to the returned Result.
            return result.Value.CreateReadonlyEntities<List<TEntity>, TEntity>();
        }

        public Result<List<TEntity>> ExecuteModels<TEntity>(string commandText) where TEntity : new()
        {
            return ExecuteModels<TEntity>(new ExecuteCommand(commandText));
        }

        public Result<List<TEntity>> ExecuteModels<TEntity>(string commandText, ExecuteParameterCollection parameters) where TEntity : new()
        {
            return ExecuteModels<TEntity>(new ExecuteCommand(commandText, parameters));
        }

        public Result<List<TEntity>> ExecuteModels<TEntity>(string commandText, params object[] parameters) where TEntity : new()
        {
            return ExecuteModels<TEntity>(new ExecuteCommand(commandText, parameters));
        }

        public Result<List<TEntity>> ExecuteModels<TEntity>(string commandText, params ExecuteParameter[] parameters) where TEntity : new()
        {
            return ExecuteModels<TEntity>(new ExecuteCommand(commandText, parameters));
        }

        public Result<List<TEntity>> ExecuteModels<TEntity>(string commandText, object objectInstance) where TEntity : new()
        {
            return ExecuteModels<TEntity>(new ExecuteCommand(commandText, new ExecuteParameterCollection(objectInstance)));
        }

        #endregion

        #region ExecuteModel<TEntity>

        /// <summary>
        /// 使用给定的命令文本执行查询性的 SQL 语句，并返回实体。
        /// 注意：只返回实体首行数据
        /// </summary>
        /// <typeparam name="TEntity"></typeparam>
        /// <param name="command"></param>
        public Result<TEntity> ExecuteModel<TEntity>(ExecuteCommand command) where TEntity : new()
        {
            TableResult result = ExecuteTable(command);
            if (result.IsFailed)
                return result.Exception;

            // With zero rows a default Result<TEntity> is returned rather than calling
            // CreateEntity on an empty table.
            if (result.Value.Rows.Count == 0)
                return new Result<TEntity>();

            return result.Value.CreateEntity<TEntity>();
        }

        public Result<TEntity> ExecuteModel<TEntity>(string commandText) where TEntity : new()
        {
            return ExecuteModel<TEntity>(new ExecuteCommand(commandText));
        }

        public Result<TEntity> ExecuteModel<TEntity>(string commandText, ExecuteParameterCollection parameters) where TEntity : new()
        {
            return ExecuteModel<TEntity>(new ExecuteCommand(commandText, parameters));
        }

        public Result<TEntity> ExecuteModel<TEntity>(string commandText, params object[] parameters) where TEntity : new()
        {
            return ExecuteModel<TEntity>(new ExecuteCommand(commandText, parameters));
        }

        public Result<TEntity> ExecuteModel<TEntity>(string commandText, params ExecuteParameter[] parameters) where TEntity : new()
        {
            return ExecuteModel<TEntity>(new ExecuteCommand(commandText, parameters));
        }

        public Result<TEntity> ExecuteModel<TEntity>(string commandText, object objectInstance) where TEntity : new()
        {
            return ExecuteModel<TEntity>(new ExecuteCommand(commandText, new ExecuteParameterCollection(objectInstance)));
        }

        #endregion

        #region ExecuteTable

        internal TableResult ExecuteTable(DbConnection connection, DbTransaction transaction, ExecuteCommand command, bool autoClosed)
        {
            // The DataTable is named after command.TableName, and on failure it is still passed to
            // the result together with the exception.
            DataTable table = new DataTable(command.TableName);
            Exception exception = null;
            DbCommand dbCommand = CreateCommand(connection, command);
            DbDataAdapter dataAdapter = CreateDataAdapter(dbCommand);
            if (transaction != null)
                dbCommand.Transaction = transaction;
            command.Aborted = false;
            object key = OnExecuting(ExecuteType.Table, command);
            try
            {
                // Because the connection is opened explicitly, DbDataAdapter.Fill finds it open
                // and leaves it open, so closing is governed by autoClosed alone.
                if (connection.State == ConnectionState.Closed)
                    connection.Open();
                // Fill loads every row into memory before returning, so large results cost memory
                // in proportion to their size.
                dataAdapter.Fill(table);
            }
            catch (Exception ex)
            {
                if (command.Aborted)
                {
                    exception = ExecuteAbortException.Instance;
                }
                else
                {
                    exception = ex;
                }
            }
            finally
            {
                if (autoClosed)
                    connection.TryClose();
            }
            TableResult result = new TableResult();
            result.Initialization(this, dbCommand, table, exception);
            OnExecuted(ExecuteType.Table, result, command, key);
            return result;
        }

        public TableResult ExecuteTable(ExecuteCommand command)
        {
            return ExecuteTable(CreateConnection(), null, command, true);
        }

        public TableResult ExecuteTable(string commandText)
        {
            return ExecuteTable(new ExecuteCommand(commandText));
        }

        public TableResult ExecuteTable(string commandText, ExecuteParameterCollection parameters)
        {
            return ExecuteTable(new ExecuteCommand(commandText, parameters));
        }

        public TableResult ExecuteTable(string commandText, params object[] parameters)
        {
            return ExecuteTable(new ExecuteCommand(commandText, parameters));
        }

        public TableResult ExecuteTable(string commandText, params ExecuteParameter[] parameters)
        {
            return ExecuteTable(new ExecuteCommand(commandText, parameters));
        }

        public TableResult ExecuteTable(string commandText, object objectInstance)
        {
            return ExecuteTable(new ExecuteCommand(commandText, new ExecuteParameterCollection(objectInstance)));
        }
        #endregion

        #region ExecuteDataSet

        /// <summary>
        /// TDataSet needs a parameterless constructor, which admits typed DataSet subclasses; Fill
        /// adds the results under command.TableName, and further result sets get numbered names
        /// such as TableName1.
        /// </summary>
        internal DataSetResult<TDataSet> ExecuteDataSet<TDataSet>(DbConnection connection, DbTransaction transaction, ExecuteCommand command, bool autoClosed)
            where TDataSet : DataSet, new()
        {
            TDataSet result = new TDataSet();

            Exception exception = null;
            DbCommand dbCommand = CreateCommand(connection, command);
            DbDataAdapter dataAdapter = CreateDataAdapter(dbCommand);

            if (transaction != null)
                dbCommand.Transaction = transaction;

            command.Aborted = false;
            object key = OnExecuting(ExecuteType.DataSet, command);
            try
            {
                if (connection.State == ConnectionState.Closed)
                    connection.Open();
                dataAdapter.Fill(result, command.TableName);
            }
            catch (Exception ex)
            {
                if (command.Aborted)
                {
                    exception = ExecuteAbortException.Instance;
                }
                else
                {
                    exception = ex;
                }
            }
            finally
            {
                if (autoClosed)
                    connection.TryClose();
            }
            DataSetResult<TDataSet> r = new DataSetResult<TDataSet>();
            r.Initialization(this, dbCommand, result, exception);
            OnExecuted(ExecuteType.DataSet, r, command, key);

            return r;
        }

        public DataSetResult<TDataSet> ExecuteDataSet<TDataSet>(ExecuteCommand command) where TDataSet : DataSet, new()
        {
            return ExecuteDataSet<TDataSet>(CreateConnection(), null, command, true);
        }

        public DataSetResult<TDataSet> ExecuteDataSet<TDataSet>(string commandText) where TDataSet : DataSet, new()
        {
            return ExecuteDataSet<TDataSet>(new ExecuteCommand(commandText));
        }

        public DataSetResult<TDataSet> ExecuteDataSet<TDataSet>(string commandText, params object[] parameters) where TDataSet : DataSet, new()
        {
            return ExecuteDataSet<TDataSet>(new ExecuteCommand(commandText, parameters));
        }

        public DataSetResult<TDataSet> ExecuteDataSet<TDataSet>(string commandText, ExecuteParameterCollection parameters) where TDataSet : DataSet, new()
        {
            return ExecuteDataSet<TDataSet>(new ExecuteCommand(commandText, parameters));
        }

        public DataSetResult<TDataSet> ExecuteDataSet<TDataSet>(string commandText, params ExecuteParameter[] parameters) where TDataSet : DataSet, new()
        {
            return ExecuteDataSet<TDataSet>(new ExecuteCommand(commandText, parameters));
        }

        public DataSetResult<TDataSet> ExecuteDataSet<TDataSet>(string commandText, object anonymousInsatnce) where TDataSet : DataSet, new()
        {
            return ExecuteDataSet<TDataSet>(new ExecuteCommand(commandText, new ExecuteParameterCollection(anonymousInsatnce)));
        }

        public DataSetResult ExecuteDataSet(ExecuteCommand command)
        {
            // Runs the generic worker with a plain DataSet and wraps its typed result in the
            // non-generic DataSetResult.
            return new DataSetResult(ExecuteDataSet<DataSet>(command));
        }

        public DataSetResult ExecuteDataSet(string commandText)
        {
            return ExecuteDataSet(new ExecuteCommand(commandText));
        }

        public DataSetResult ExecuteDataSet(string commandText, ExecuteParameterCollection parameters)
        {
            return ExecuteDataSet(new ExecuteCommand(commandText, parameters));
        }

        public DataSetResult ExecuteDataSet(string commandText, params object[] parameters)
        {
            return ExecuteDataSet(new ExecuteCommand(commandText, parameters));
        }

        public DataSetResult ExecuteDataSet(string commandText, params ExecuteParameter[] parameters)
        {
            return ExecuteDataSet(new ExecuteCommand(commandText, parameters));
        }

        public DataSetResult ExecuteDataSet(string commandText, object objectInstance)
        {
            return ExecuteDataSet(new ExecuteCommand(commandText, new ExecuteParameterCollection(objectInstance)));
        }


        #endregion

        #region transaction

        /// <summary>
        /// 在事务中执行指定集合中的每个 SQL 命令
        /// </summary>
        /// <param name="connection">数据库连接</param>
        /// <param name="transaction">已有的事务，为 null 时开始一个新事务</param>
        /// <param name="commands">待执行的 SQL 命令集</param>
        /// <param name="completed">每条命令执行后的回调，返回 false 时终止执行</param>
        /// <param name="autoClosed">执行完毕后是否关闭连接</param>
        internal MultiNonQueryResult ExecuteTransaction(DbConnection connection, DbTransaction transaction, List<ExecuteCommand> commands, ExecuteCompletedHandler completed, bool autoClosed)
        {
            int num = 0;
            int index = 0;
            DbCommand dbCommand1 = null;
            Exception exception = null;
            ExecuteCommand current = null;
            bool flag = (completed != null);
            DbTransaction dbTransaction = null;
            ExecuteCommand command = null;
            object key = OnExecuting(ExecuteType.Transaction, commands);
            try
            {
                if (connection.State == ConnectionState.Closed)
                    connection.Open();
                // A transaction is begun only when none is passed in, and only after the
                // connection is open.
                dbTransaction = transaction ?? connection.BeginTransaction();

                // Null entries are skipped but still advance index, so callback indices and the
                // failure index match list positions.
                while (index < commands.Count)
                {
                    current = commands[index];
                    if (current != null)
                    {
                        // Only the entry at position 0 is kept in command and has its Aborted flag
                        // cleared.
                        if (index == 0)
                        {
                            command = current;
                            current.Aborted = false;
                        }
                        dbCommand1 = CreateCommand(connection, current);
                        command.SetRuntimeObject(dbCommand1);
                        // Every command runs under the same transaction, whether it was passed in
                        // or begun above.
                        dbCommand1.Transaction = dbTransaction;
                        num += dbCommand1.ExecuteNonQuery();
                        // Returning false from the callback throws the abort instance, which sends
                        // control to the rollback in the catch block.
                        if (flag && !completed(index, current))
                        {
                            throw ExecuteAbortException.Instance;
                        }

                    }
                    index++;
                }
                // The commit runs only after every command has succeeded, and index becomes -1.
                // With four commands and the callback returning false at index 2, the three
                // executed statements are rolled back and index 2 is reported.
                dbTransaction.Commit();
                index = -1;
            }
            catch (Exception ex)
            {
                // Unlike the other workers this ignores Aborted: an abort from the callback
                // arrives as ExecuteAbortException.Instance itself, other errors arrive unchanged,
                // and num still holds the counts of statements that were rolled back.
                exception = ex;
                // Rollback is attempted only when a transaction exists; a failure while opening
                // the connection leaves dbTransaction null.
                if (dbTransaction != null)
                    dbTransaction.Rollback();
            }
            finally
            {
                if (autoClosed)
                    connection.TryClose();
                dbTransaction.TryDispose();
            }

            MultiNonQueryResult r = new MultiNonQueryResult(index);
            r.Initialization(this, dbCommand1, num, exception);
            OnExecuted(ExecuteType.Transaction, r, commands, key);
            return r;
        }

        /// <summary>
        /// Runs one parameterised command repeatedly, once per row of parametersValues, inside a
        /// single transaction; the DbCommand is built once and only parameter values change between
        /// runs.
        /// </summary>
        internal MultiNonQueryResult ExecuteValues(DbConnection connection, DbTransaction transaction, ExecuteCommand command, object[][] parametersValues, ExecuteCompletedHandler completed, bool autoClosed)
        {
            int num = 0;
            int index = 0;
            DbCommand dbCommand = null;
            Exception exception = null;
            bool flag = (completed != null);
            DbTransaction dbTransaction = null;
            object key = OnExecuting(ExecuteType.Values, command);
            try
            {
                if (connection.State == ConnectionState.Closed)
                    connection.Open();
                dbTransaction = transaction ?? connection.BeginTransaction();
                dbCommand = CreateCommand(connection, command);
                dbCommand.Transaction = dbTransaction;
                command.SetRuntimeObject(dbCommand);
                // Values go in by position, values[i] into Parameters[i]. A command with @name and
                // @age and rows {"a",1} and {"b",2} runs twice and num sums both counts. A longer
                // row makes the indexer throw and rolls everything back; a shorter one keeps the
                // last row's values.
                foreach (object[] values in parametersValues)
                {
                    for (int i = 0; i < values.Length; i++)
                    {
                        dbCommand.Parameters[i].Value = values[i];
                    }
                    num += dbCommand.ExecuteNonQuery();
                    // The callback receives the row index and the same ExecuteCommand on every
                    // pass.
                    if (flag && !completed(index, command))
                    {
                        throw ExecuteAbortException.Instance;
                    }
                    index++;
                }
                // The commit happens only after all rows ran; any failure rolls back every row,
                // including those already executed.
                dbTransaction.Commit();
                index = -1;
            }
            catch (Exception ex)
            {
                exception = ex;
                if (dbTransaction != null)
                    dbTransaction.Rollback();
            }
            finally
            {
                if (autoClosed)
                    connection.TryClose();
                dbTransaction.TryDispose();
            }
            // Index is -1 on success, otherwise the zero-based row where the run stopped.
            MultiNonQueryResult result = new MultiNonQueryResult(index);
            result.Initialization(this, dbCommand, num, exception);
            OnExecuted(ExecuteType.Values, result, command, key);
            return result;
        }

        /// <summary>
        /// 在事务中执行指定集合中的每个 SQL 命令
        /// </summary>
        /// <param name="commands">待执行的 SQL 命令集</param>
        /// <param name="completed">每条命令执行后的回调，返回 false 时终止执行</param>
        /// <returns></returns>
        public MultiNonQueryResult ExecuteTransaction(List<ExecuteCommand> commands, ExecuteCompletedHandler completed)
        {
            return ExecuteTransaction(CreateConnection(), null, commands, completed, true);
        }

        /// <summary>
        /// 在事务中执行指定集合中的每个 SQL 命令
        /// </summary>
        /// <param name="commands">待执行的 SQL 命令集</param>
        /// <returns></returns>
        public MultiNonQueryResult ExecuteTransaction(List<ExecuteCommand> commands)
        {
            return ExecuteTransaction(commands, null);
        }

        /// <summary>
        /// 在事务中执行指定的每个 SQL 命令
        /// </summary>
        /// <param name="commands"></param>
        /// <returns></returns>
        public MultiNonQueryResult ExecuteTransaction(params ExecuteCommand[] commands)
        {
            // The params array is copied into a new list, and no callback is passed.
            return ExecuteTransaction(new List<ExecuteCommand>(commands), null);
        }
        #endregion

        #region values

        /// <summary>
        /// 使用给定的命令开始执行事务性的 SQL 语句，
        /// 每条 SQL 语句都涉及同一张表，但每一行的参数值不同。
        /// </summary>
        /// <param name="command"></param>
        /// <param name="parametersValues"></param>
        /// <returns></returns>
        public MultiNonQueryResult ExecuteValues(ExecuteCommand command, object[][] parametersValues)
        {
            return ExecuteValues(command, parametersValues, null);
        }

        /// <summary>
        /// 使用给定的命令开始执行事务性的 SQL 语句，
        /// 每条 SQL 语句都涉及同一张表，但每一行的参数值不同。
        /// </summary>
        /// <param name="command"></param>
        /// <param name="parametersValues"></param>
        /// <param name="completed"></param>
        /// <returns></returns>
        public MultiNonQueryResult ExecuteValues(ExecuteCommand command, object[][] parametersValues, ExecuteCompletedHandler completed)
        {
            // Uses a fresh connection and begins its own transaction, closing the connection when
            // done.
            return ExecuteValues(CreateConnection(), null, command, parametersValues, completed, true);
        }

        #endregion

        /// <summary>
        /// 在忽略查询结果数据的情况，尝试获取一个空的结果集，以推导出
        /// 结果的列信息
        /// </summary>
        /// <returns></returns>
        public Result<DataTable> GetNoDataTable(ExecuteCommand command)
        {
            // Builds the command on its own new connection, which is opened here and closed in
            // finally regardless of outcome.
            DbCommand dbCommand = CreateCommand(command);
            try
            {
                dbCommand.Connection.Open();
                // Only the column names and field types are copied into this table; no rows are
                // read into it.
                DataTable dataTable = new DataTable("SchemaTable");

                using (DbDataReader dataReader = dbCommand.ExecuteReader())
                {
                    for (int len = 0; len < dataReader.FieldCount; len++)
                    {
                        // Column i gets the reader's i-th name and CLR type; a result with
                        // duplicate column names makes Columns.Add throw, which comes back as a
                        // failed result.
                        dataTable.Columns.Add(dataReader.GetName(len), dataReader.GetFieldType(len));
                    }
                    // Returning from inside using disposes the reader before the finally closes
                    // the connection; the DataTable converts to Result<DataTable>.
                    return dataTable;
                }
            }
            catch (Exception ex)
            {
                // Any error, including opening the connection, becomes a failed result through the
                // Exception conversion rather than being thrown.
                return ex;
            }
            finally
            {
                dbCommand.Connection.TryClose();
            }
        }

        /// <summary>
        /// 当子类支持时则返回一个存储过程的参数列表
        /// </summary>
        /// <param name="procedureName">存储过程名称</param>
        /// <returns></returns>
        public virtual Result<string[]> GetProcedureParameters(string procedureName)
        {
            // Relies on a conversion from a message string to Result<string[]>; engines that can
            // list procedure parameters override this method.
            return "当前引擎不支持获取存储过程的参数！";
        }

        /// <summary>
        /// 获取模式信息
        /// </summary>
        public Result<DataTable> GetSchema()
        {
            return GetSchema(null, null);
        }
        /// <summary>
        /// 获取模式信息
        /// </summary>
        /// <param name="collectionName"></param>
        public Result<DataTable> GetSchema(string collectionName)
        {
            return GetSchema(collectionName, null);
        }
        /// <summary>
        /// 获取模式信息
        /// </summary>
        /// <param name="collectionName"></param>
        /// <param name="restrictionValues"></param>
        public Result<DataTable> GetSchema(string collectionName, string[] restrictionValues)
        {
            // A new connection is opened just for this metadata call and closed in finally.
            var connection = CreateConnection();
            try
            {
                connection.Open();
                // A null or empty collection name requests MetaDataCollections, the provider's
                // list of available schema collections; restrictionValues may be null for no
                // filtering.
                return connection.GetSchema(string.IsNullOrEmpty(collectionName) ? DbMetaDataCollectionNames.MetaDataCollections : collectionName, restrictionValues);
            }
            catch (Exception ex)
            {
                return ex;
            }
            finally
            {
                connection.TryClose();
            }
        }
        /// <summary>
        /// 从实现 DbDataReader 的 GetSchemaTable 方法返回一个 System.Data.DataTable
        /// 该 System.Data.DataTable 描述当前结果集的列元数据。
        /// </summary>
        public Result<DataTable> GetSchemaTable(ExecuteCommand command)
        {
            return GetSchemaTable(command, CommandBehavior.Default);
        }
        /// <summary>
        /// 从实现 DbDataReader 的 GetSchemaTable 方法返回一个 System.Data.DataTable
        /// 该 System.Data.DataTable 描述当前结果集的列元数据。
        /// </summary>
        public Result<DataTable> GetSchemaTable(ExecuteCommand command, CommandBehavior behavior)
        {
            var dbCommand = CreateCommand(command);
            try
            {
                dbCommand.Connection.Open();

                // The behaviour is passed straight to ExecuteReader; CommandBehavior.SchemaOnly
                // asks the provider for column metadata without producing rows, while Default
                // executes the command normally.
                using (var dataReader = dbCommand.ExecuteReader(behavior))
                {
                    return dataReader.GetSchemaTable();
                }
            }
            catch (Exception ex)
            {
                return ex;
            }
            finally
            {
                dbCommand.Connection.TryClose();
            }
        }
        /// <summary>
        /// 通过执行的命令，返回当前结果集的列名数组
        /// </summary>
        public Result<string[]> GetSchemaTableColumnNames(ExecuteCommand command)
        {
            return GetSchemaTableColumnNames(command, CommandBehavior.Default);
        }
        /// <summary>
        /// 通过执行的命令，返回当前结果集的列名数组
        /// </summary>
        public Result<string[]> GetSchemaTableColumnNames(ExecuteCommand command, CommandBehavior behavior)
        {
            var dbCommand = CreateCommand(command);
            try
            {
                dbCommand.Connection.Open();

                using (var dataReader = dbCommand.ExecuteReader(behavior))
                {
                    var count = dataReader.FieldCount;
                    // The array length equals FieldCount, so a command returning no result set
                    // yields an empty array.
                    string[] result = new string[count];
                    for (int i = 0; i < count; i++)
                    {
                        result[i] = dataReader.GetName(i);
                    }
                    return result;
                }
            }
            catch (Exception ex)
            {
                return ex;
            }
            finally
            {
                dbCommand.Connection.TryClose();
            }
        }

        /// <summary>
        /// 测试当前引擎是否可以打开一个连接，连接失败时返回的结果包含异常对象。
        /// </summary>
        /// <returns></returns>
        public Result TestConnection()
        {
            Result r = new Result();
            DbConnection conn = null;
            try
            {
                // The using block disposes the connection as soon as Open succeeds, so a success
                // result shows only that a connection could be opened; nothing stays open.
                using (conn = CreateConnection())
                {
                    conn.Open();
                }
            }
            catch (System.Exception ex)
            {
                // Failures are recorded on the result through ToFailded rather than thrown.
                r.ToFailded(ex);
            }
            finally
            {
                if (conn != null)
                {
                    System.Data.DataExts.TryClose(conn);
                }
            }
            return r;
        }

        /// <summary>
        /// 以给定的参数初始化此对象
        /// </summary>
        /// <param name="provider"></param>
        /// <param name="connectionString"></param>
        protected virtual void Initialization(QueryEngineProvider provider, string connectionString)
        {
            // Both values are stored without checks; a subclass override of this method also runs
            // when the two-argument constructor is used.
            _Provider = provider;
            _ConnectionString = connectionString;
        }

        #region ExecuteReader

        /// <summary>
        /// Runs a caller-supplied handler over a live reader. The reader is disposed as soon as the
        /// handler returns, so the handler must read everything it needs inside that call. The
        /// result carries false as its value; any output is whatever the handler produced on its
        /// own.
        /// </summary>
        internal ReaderResult ExecuteReader(DbConnection connection, DbTransaction transaction, ExecuteReaderHandler rd, ExecuteCommand command, bool autoClosed)
        {
            Exception exception = null;
            DbDataReader dataReader = null;

            DbCommand dbCommand = CreateCommand(connection, command);
            if (transaction != null)
                dbCommand.Transaction = transaction;
            command.Aborted = false;
            object key = OnExecuting(ExecuteType.Reader, command);
            try
            {
                if (connection.State == ConnectionState.Closed)
                    connection.Open();
                using (dataReader = dbCommand.ExecuteReader())
                {
                    // Exceptions thrown by the handler are caught like database errors and end up
                    // in the result.
                    rd(dataReader);
                }

            }
            catch (Exception ex)
            {
                if (command.Aborted)
                {
                    exception = ExecuteAbortException.Instance;
                }
                else
                {
                    exception = ex;
                }
            }
            finally
            {
                if (autoClosed)
                    connection.TryClose();
            }

            ReaderResult result = new ReaderResult();
            // The ExecuteReaderHandler has no return value here, so the result is initialised with
            // a fixed false.
            result.Initialization(this, dbCommand, false, exception);
            OnExecuted(ExecuteType.Reader, result, command, key);
            return result;
        }

        /// <summary>
        /// 执行读取数据库记录的委托
        /// </summary>
        /// <param name="rd"></param>
        /// <param name="command"></param>
        /// <returns></returns>
        public ReaderResult ExecuteReader(ExecuteReaderHandler rd, ExecuteCommand command)
        {
            return ExecuteReader(this.CreateConnection(), null, rd, command, true);
        }

        /// <summary>
        /// 执行读取数据库记录的委托
        /// </summary>
        /// <param name="rd"></param>
        /// <param name="commandText"></param>
        /// <returns></returns>
        public ReaderResult ExecuteReader(ExecuteReaderHandler rd, string commandText)
        {
            return ExecuteReader(rd, new ExecuteCommand(commandText));
        }

        public ReaderResult ExecuteReader(ExecuteReaderHandler rd, string commandText, ExecuteParameterCollection parameters)
        {
            return ExecuteReader(rd, new ExecuteCommand(commandText, parameters));
        }

        public ReaderResult ExecuteReader(ExecuteReaderHandler rd, string commandText, params object[] parameters)
        {
            return ExecuteReader(rd, new ExecuteCommand(commandText, parameters));
        }

        public ReaderResult ExecuteReader(ExecuteReaderHandler rd, string commandText, params ExecuteParameter[] parameters)
        {
            return ExecuteReader(rd, new ExecuteCommand(commandText, parameters));
        }

        public ReaderResult ExecuteReader(ExecuteReaderHandler rd, string commandText, object objectInstance)
        {
            return ExecuteReader(rd, new ExecuteCommand(commandText, new ExecuteParameterCollection(objectInstance)));
        }


        /// <summary>
        /// 执行读取数据库记录的委托
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="transaction"></param>
        /// <param name="rd"></param>
        /// <param name="command"></param>
        /// <param name="autoClosed"></param>
        /// <returns></returns>
        internal ReaderResult<TResultValue> ExecuteReader<TResultValue>(DbConnection connection, DbTransaction transaction, ExecuteReaderHandler<TResultValue> rd, ExecuteCommand command, bool autoClosed)
        {
            Exception exception = null;
            DbDataReader dataReader = null;
            TResultValue result = default(TResultValue);
            DbCommand dbCommand = CreateCommand(connection, command);

            if (transaction != null)
                dbCommand.Transaction = transaction;
            
            // Cleared before the executing event, so only an abort signalled during this run
            // replaces the caught exception.
            command.Aborted = false;
            object key = OnExecuting(ExecuteType.Reader, command);
            try
            {
                if (connection.State == ConnectionState.Closed)
                    connection.Open();
                // With autoClosed, CommandBehavior.CloseConnection makes disposing the reader
                // close the connection as well, and the later TryClose runs on an already closed
                // connection; without it a connection supplied by the caller stays open.
                using (dataReader = dbCommand.ExecuteReader(autoClosed ? CommandBehavior.CloseConnection : CommandBehavior.Default))
                {
                    // The handler's return value becomes the result value; it stays
                    // default(TResultValue) if opening, executing or the handler itself throws.
                    result = rd(dataReader);
                }
            }
            catch (Exception ex)
            {
                if (command.Aborted)
                {
                    exception = ExecuteAbortException.Instance;
                }
                else
                {
                    exception = ex;
                }
            }
            finally
            {
                if (autoClosed)
                    connection.TryClose();
            }

            ReaderResult<TResultValue> r = new ReaderResult<TResultValue>();
            r.Initialization(this, dbCommand, result, exception);
            OnExecuted(ExecuteType.Reader, r, command, key);

            return r;
        }

        public ReaderResult<TResultValue> ExecuteReader<TResultValue>(ExecuteReaderHandler<TResultValue> rd, ExecuteCommand command)
        {
            // Each call uses a fresh connection that is closed once the handler has finished with
            // the reader.
            return ExecuteReader<TResultValue>(CreateConnection(), null, rd, command, true);
        }

        public ReaderResult<TResultValue> ExecuteReader<TResultValue>(ExecuteReaderHandler<TResultValue> rd, string commandText)
        {
            return ExecuteReader<TResultValue>(rd, new ExecuteCommand(commandText));
        }

        public ReaderResult<TResultValue> ExecuteReader<TResultValue>(ExecuteReaderHandler<TResultValue> rd, string commandText, ExecuteParameterCollection parameters)
        {
            return ExecuteReader<TResultValue>(rd, new ExecuteCommand(commandText, parameters));
        }

        public ReaderResult<TResultValue> ExecuteReader<TResultValue>(ExecuteReaderHandler<TResultValue> rd, string commandText, params object[] parameters)
        {
            return ExecuteReader<TResultValue>(rd, new ExecuteCommand(commandText, parameters));
        }

        public ReaderResult<TResultValue> ExecuteReader<TResultValue>(ExecuteReaderHandler<TResultValue> rd, string commandText, params ExecuteParameter[] parameters)
        {
            return ExecuteReader<TResultValue>(rd, new ExecuteCommand(commandText, parameters));
        }

        public ReaderResult<TResultValue> ExecuteReader<TResultValue>(ExecuteReaderHandler<TResultValue> rd, string commandText, object objectInstance)
        {
            return ExecuteReader<TResultValue>(rd, new ExecuteCommand(commandText, new ExecuteParameterCollection(objectInstance)));
        }

        #endregion
    }
}
