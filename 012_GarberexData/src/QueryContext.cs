using System;
using System.Data;
using System.Data.Common;
using System.Collections.Generic;
using SysDataExts = System.Data.DataExts;
using System.Data.SqlClient;
using Oracle = DDTek.Oracle;

namespace Garberex.Data
{
    /// <summary>
    /// 表示数据库在查询数据时需要的上下文,包括连接,事务等对象
    /// </summary>
    public class QueryContext : IDisposable
    {
        /// <summary>
        /// 上下文关联的查询引擎
        /// </summary>
        readonly QueryEngineBase Engine;

        /// <summary>
        /// 上下文关联的查询连接
        /// </summary>
        readonly DbConnection Connection;

        /// <summary>
        /// 上下文关联的事务
        /// </summary>
        DbTransaction Transaction;

        #region 创建实例
        /// <summary>
        /// 使用数据查询引擎初始化数据上下文的新实例
        /// </summary>
        /// <param name="engine">上下文对应的查询引擎</param>
        internal QueryContext(QueryEngineBase engine)
        {
            // The engine is required because it creates the connection and runs every command of
            // this context.
            if (engine == null) throw new ArgumentNullException("engine");
            this.Engine = engine;
            // The connection is created here but not opened. The field is readonly, so the context
            // uses this one connection for its whole life and closes it in Close.
            this.Connection = engine.CreateConnection();
        }
        #endregion

        #region 直接执行命令
        #region ExecuteScalar
        /// <summary>
        /// 执行查询,并返回查询结果的第一行第一列。
        /// </summary>
        /// <param name="command">需要执行的命令</param>
        /// <returns>执行的结果</returns>
        public ScalarResult ExecuteScalar(ExecuteCommand command)
        {
            return Engine.ExecuteScalar(Connection, command, false);
        }

        /// <summary>
        /// 执行查询,并返回查询结果的第一行第一列。
        /// </summary>
        /// <param name="commandText">查询字符串</param>
        /// <returns>执行的结果</returns>
        public ScalarResult ExecuteScalar(string commandText)
        {
            return this.ExecuteScalar(new ExecuteCommand(commandText));
        }

        /// <summary>
        /// 执行查询参数,并返回查询结果的第一行第一列。
        /// </summary>
        /// <param name="commandText">查询字符串</param>
        /// <param name="parameters">传递的参数</param>
        /// <returns>执行的结果</returns>
        public ScalarResult ExecuteScalar(string commandText, ExecuteParameterCollection parameters)
        {
            return ExecuteScalar(new ExecuteCommand(commandText, parameters));
        }

        /// <summary>
        /// 执行查询,并返回查询结果的第一行第一列。
        /// </summary>
        /// <param name="commandText">查询字符串</param>
        /// <param name="parameters">查询参数</param>
        /// <returns></returns>
        public ScalarResult ExecuteScalar(string commandText, params Object[] parameters)
        {
            return ExecuteScalar(new ExecuteCommand(commandText, parameters));
        }

        /// <summary>
        /// 执行查询,并返回查询结果的第一行第一列。
        /// </summary>
        /// <param name="commandText">查询字符串</param>
        /// <param name="parameters">查询参数</param>
        /// <returns></returns>
        public ScalarResult ExecuteScalar(string commandText, params ExecuteParameter[] parameters)
        {
            return ExecuteScalar(new ExecuteCommand(commandText, parameters));
        }

        /// <summary>
        /// 执行查询,并返回查询结果的第一行第一列。
        /// </summary>
        /// <param name="commandText">查询字符串</param>
        /// <param name="objectInstance">参数的对象实例</param>
        /// <returns></returns>
        public ScalarResult ExecuteScalar(string commandText, Object objectInstance)
        {
            // A single argument that is not an array, such as 5 or a string, binds to this
            // overload and not to the params Object[] one. When the argument conversions tie, C#
            // prefers the overload that applies without expanding params. The value is then
            // wrapped in an ExecuteParameterCollection rather than passed as one positional value.
            // To get the positional form, pass the value inside an Object[].
            return this.ExecuteScalar(new ExecuteCommand(commandText, new ExecuteParameterCollection(objectInstance)));
        }
        #endregion

        #region ExecuteNonQuery
        /// <summary>
        /// 执行不产生结果集的查询
        /// </summary>
        /// <param name="command">需要执行的命令</param>
        /// <returns>执行的结果</returns>
        public NonQueryResult ExecuteNonQuery(ExecuteCommand command)
        {
            // Transaction is null unless OpenTransaction was used, and the engine then receives a
            // null transaction.
            return Engine.ExecuteNonQuery(Connection, Transaction, command, false);
        }

        /// <summary>
        /// 执行不产生结果集的查询
        /// </summary>
        /// <param name="commandText">查询字符串</param>
        /// <returns>执行的结果</returns>
        public NonQueryResult ExecuteNonQuery(string commandText)
        {
            return this.ExecuteNonQuery(new ExecuteCommand(commandText));
        }

        /// <summary>
        /// 执行不产生结果集的查询
        /// </summary>
        /// <param name="commandText">查询字符串</param>
        /// <param name="parameters">查询参数</param>
        /// <returns>执行的结果</returns>
        public NonQueryResult ExecuteNonQuery(string commandText, ExecuteParameterCollection parameters)
        {
            return ExecuteNonQuery(new ExecuteCommand(commandText, parameters));
        }

        /// <summary>
        /// 执行不产生结果集的查询
        /// </summary>
        /// <param name="commandText">查询字符串</param>
        /// <param name="parameters">查询参数</param>
        /// <returns>执行的结果</returns>
        public NonQueryResult ExecuteNonQuery(string commandText, params Object[] parameters)
        {
            return ExecuteNonQuery(new ExecuteCommand(commandText, parameters));
        }

        /// <summary>
        /// 执行不产生结果集的查询
        /// </summary>
        /// <param name="commandText">查询字符串</param>
        /// <param name="parameters">查询参数</param>
        /// <returns></returns>
        public NonQueryResult ExecuteNonQuery(string commandText, params ExecuteParameter[] parameters)
        {
            return ExecuteNonQuery(new ExecuteCommand(commandText, parameters));
        }

        /// <summary>
        /// 执行不产生结果集的查询
        /// </summary>
        /// <param name="commandText">查询字符串</param>
        /// <param name="objectInstance">参数的对象实例</param>
        /// <returns></returns>
        public NonQueryResult ExecuteNonQuery(string commandText, object objectInstance)
        {
            // As with ExecuteScalar, one non-array argument binds here and not to params Object[],
            // so it is wrapped in an ExecuteParameterCollection.
            return this.ExecuteNonQuery(new ExecuteCommand(commandText, new ExecuteParameterCollection(objectInstance)));
        }
        #endregion

        #region ExecuteNonQuery - Multi
        /// <summary>
        /// 执行多个不产生结果集的查询 (以多个命令的方式执行，与使用事务执行有本质区别)
        /// </summary>
        /// <param name="commands">执行的命令集合</param>
        /// <returns></returns>
        public MultiNonQueryResult ExecuteNonQuery(List<ExecuteCommand> commands)
        {
            // A null callback is passed on to the engine.
            return ExecuteNonQuery(commands, null);
        }

        /// <summary>
        /// 执行多个不产生结果集的查询(以多个命令的方式执行，与使用事务执行有本质区别)
        /// </summary>
        /// <param name="commands">执行的命令集合</param>
        /// <param name="completed">执行完毕的回调</param>
        /// <returns></returns>
        public MultiNonQueryResult ExecuteNonQuery(List<ExecuteCommand> commands, ExecuteCompletedHandler completed)
        {
            // Uses the same connection and transaction as single commands. Per the summary, the
            // commands run one after another and not as one unit; ExecuteTransaction is the method
            // for that.
            return this.Engine.ExecuteNonQuery(this.Connection, this.Transaction, commands, completed, false);
        }
        #endregion
        #endregion

        #region 产生单个结果集的命令

        #region ExecuteEntities
        /// <summary>
        /// 执行命令,按照内部指定的方式填充实体集合并返回<br />
        /// 列的名称与类型支持使用以下方式进行定义(按照优先直接依次查找)<br />
        /// 1.属性使用特性 DataField 的 Name 特性制定。<br />
        /// 示例:<br />
        /// <code lang="cs" title="使用特性 DataField 指定查询列">
        /// [DataField("NAME")]
        /// public String Name { set; get; }
        /// </code>
        /// 3.清除下划线并使用 Name 的小写格式。<br />
        /// 示例:<br />
        /// <code lang="cs" title="清除下划线并使用 Name 的小写格式。">
        /// [DataField("NAME")]
        /// public String Name { set; get; }
        /// </code>
        /// </summary>
        /// <typeparam name="TEntity">数据类型</typeparam>
        /// <param name="command">需要执行的命令</param>
        /// <returns>执行的结果</returns>
        public EntityCollectionResult<TEntity> ExecuteEntities<TEntity>(ExecuteCommand command) where TEntity : new()
        {
            // Unlike ExecuteModels, there is no failure check here. The TableResult, failed or
            // not, goes straight to EntityCollectionResult.
            var result = this.ExecuteTable(command);
            return new EntityCollectionResult<TEntity>(result);
        }

        /// <summary>
        /// 执行命令,按照内部指定的方式填充实体集合并返回<br />
        /// 列的名称与类型支持使用以下方式进行定义(按照优先直接依次查找)<br />
        /// 1.属性使用特性 DataField 的 Name 特性制定。<br />
        /// 示例:<br />
        /// <code lang="cs" title="使用特性 DataField 指定查询列">
        /// [DataField("NAME")]
        /// public String Name { set; get; }
        /// </code>
        /// 3.清除下划线并使用 Name 的小写格式。<br />
        /// 示例:<br />
        /// <code lang="cs" title="清除下划线并使用 Name 的小写格式。">
        /// [DataField("NAME")]
        /// public String Name { set; get; }
        /// </code>
        /// </summary>
        /// <typeparam name="TEntity">数据类型</typeparam>
        /// <param name="commandText">执行的命令文本</param>
        /// <returns>执行的结果</returns>
        public EntityCollectionResult<TEntity> ExecuteEntities<TEntity>(string commandText) where TEntity : new()
        {
            return this.ExecuteEntities<TEntity>(new ExecuteCommand(commandText));
        }

        /// <summary>
        /// 执行命令,按照内部指定的方式填充实体集合并返回<br />
        /// 列的名称与类型支持使用以下方式进行定义(按照优先直接依次查找)<br />
        /// 1.属性使用特性 DataField 的 Name 特性制定。<br />
        /// 示例:<br />
        /// <code lang="cs" title="使用特性 DataField 指定查询列">
        /// [DataField("NAME")]
        /// public String Name { set; get; }
        /// </code>
        /// 3.清除下划线并使用 Name 的小写格式。<br />
        /// 示例:<br />
        /// <code lang="cs" title="清除下划线并使用 Name 的小写格式。">
        /// [DataField("NAME")]
        /// public String Name { set; get; }
        /// </code>
        /// </summary>
        /// <typeparam name="TEntity">数据类型</typeparam>
        /// <param name="commandText">查询的字符串</param>
        /// <param name="parameters">查询的参数</param>
        /// <returns></returns>
        public EntityCollectionResult<TEntity> ExecuteEntities<TEntity>(string commandText, ExecuteParameterCollection parameters) where TEntity : new()
        {
            return this.ExecuteEntities<TEntity>(new ExecuteCommand(commandText, parameters));
        }

        /// <summary>
        /// 执行命令,按照内部指定的方式填充实体集合并返回<br />
        /// 列的名称与类型支持使用以下方式进行定义(按照优先直接依次查找)<br />
        /// 1.属性使用特性 DataField 的 Name 特性制定。<br />
        /// 示例:<br />
        /// <code lang="cs" title="使用特性 DataField 指定查询列">
        /// [DataField("NAME")]
        /// public String Name { set; get; }
        /// </code>
        /// 3.清除下划线并使用 Name 的小写格式。<br />
        /// 示例:<br />
        /// <code lang="cs" title="清除下划线并使用 Name 的小写格式。">
        /// [DataField("NAME")]
        /// public String Name { set; get; }
        /// </code>
        /// </summary>
        /// <typeparam name="TEntity">数据类型</typeparam>
        /// <param name="commandText">查询的字符串</param>
        /// <param name="parameters">查询的参数</param>
        /// <returns></returns>
        public EntityCollectionResult<TEntity> ExecuteEntities<TEntity>(string commandText, params Object[] parameters) where TEntity : new()
        {
            return this.ExecuteEntities<TEntity>(new ExecuteCommand(commandText, parameters));
        }

        /// <summary>
        /// 执行命令,按照内部指定的方式填充实体集合并返回<br />
        /// 列的名称与类型支持使用以下方式进行定义(按照优先直接依次查找)<br />
        /// 1.属性使用特性 DataField 的 Name 特性制定。<br />
        /// 示例:<br />
        /// <code lang="cs" title="使用特性 DataField 指定查询列">
        /// [DataField("NAME")]
        /// public String Name { set; get; }
        /// </code>
        /// 3.清除下划线并使用 Name 的小写格式。<br />
        /// 示例:<br />
        /// <code lang="cs" title="清除下划线并使用 Name 的小写格式。">
        /// [DataField("NAME")]
        /// public String Name { set; get; }
        /// </code>
        /// </summary>
        /// <param name="commandText">执行的命令文本</param>
        /// <param name="parameters">参数</param>
        /// <typeparam name="TEntity">数据类型</typeparam>
        /// <returns>执行的结果</returns>
        public EntityCollectionResult<TEntity> ExecuteEntities<TEntity>(string commandText, params ExecuteParameter[] parameters) where TEntity : new()
        {
            return this.ExecuteEntities<TEntity>(new ExecuteCommand(commandText, parameters));
        }

        /// <summary>
        /// 执行命令,按照内部指定的方式填充实体集合并返回<br />
        /// 列的名称与类型支持使用以下方式进行定义(按照优先直接依次查找)<br />
        /// 1.属性使用特性 DataField 的 Name 特性制定。<br />
        /// 示例:<br />
        /// <code lang="cs" title="使用特性 DataField 指定查询列">
        /// [DataField("NAME")]
        /// public String Name { set; get; }
        /// </code>
        /// 3.清除下划线并使用 Name 的小写格式。<br />
        /// 示例:<br />
        /// <code lang="cs" title="清除下划线并使用 Name 的小写格式。">
        /// [DataField("NAME")]
        /// public String Name { set; get; }
        /// </code>
        /// </summary>
        /// <typeparam name="TEntity">数据类型</typeparam>
        /// <param name="commandText">查询的字符串</param>
        /// <param name="objectInstance">参数的对象</param>
        /// <returns></returns>
        public EntityCollectionResult<TEntity> ExecuteEntities<TEntity>(string commandText, Object objectInstance) where TEntity : new()
        {
            // As with ExecuteScalar, one non-array argument lands here instead of in the params
            // Object[] overload and is wrapped as a parameter collection.
            return this.ExecuteEntities<TEntity>(new ExecuteCommand(commandText, new ExecuteParameterCollection(objectInstance)));
        }
        #endregion

        #region ExecuteEntity
        /// <summary>
        /// 执行命令,按照内部指定的方式填充实体集合并返回第一条记录<br />
        /// 列的名称与类型支持使用以下方式进行定义(按照优先直接依次查找)<br />
        /// 1.属性使用特性 DataField 的 Name 特性制定。<br />
        /// 示例:<br />
        /// <code lang="cs" title="使用特性 DataField 指定查询列">
        /// [DataField("NAME")]
        /// public String Name { set; get; }
        /// </code>
        /// 3.清除下划线并使用 Name 的小写格式。<br />
        /// 示例:<br />
        /// <code lang="cs" title="清除下划线并使用 Name 的小写格式。">
        /// [DataField("NAME")]
        /// public String Name { set; get; }
        /// </code>
        /// </summary>
        /// <typeparam name="TEntity">数据类型</typeparam>
        /// <param name="command">需要执行的命令</param>
        /// <returns>执行的结果，无数据时返回实体类型的默认值</returns>
        public EntityResult<TEntity> ExecuteEntity<TEntity>(ExecuteCommand command) where TEntity : new()
        {
            // There is no failure or empty check here. The TableResult goes to EntityResult as it
            // is.
            var result = this.ExecuteTable(command: command);
            return new EntityResult<TEntity>(result);
        }

        /// <summary>
        /// 执行命令,按照内部指定的方式填充实体集合并返回第一条记录<br />
        /// 列的名称与类型支持使用以下方式进行定义(按照优先直接依次查找)<br />
        /// 1.属性使用特性 DataField 的 Name 特性制定。<br />
        /// 示例:<br />
        /// <code lang="cs" title="使用特性 DataField 指定查询列">
        /// [DataField("NAME")]
        /// public String Name { set; get; }
        /// </code>
        /// 3.清除下划线并使用 Name 的小写格式。<br />
        /// 示例:<br />
        /// <code lang="cs" title="清除下划线并使用 Name 的小写格式。">
        /// [DataField("NAME")]
        /// public String Name { set; get; }
        /// </code>
        /// </summary>
        /// <typeparam name="TEntity">数据类型</typeparam>
        /// <param name="commandText">执行的命令文本</param>
        /// <returns>执行的结果，无数据时返回实体类型的默认值</returns>
        public EntityResult<TEntity> ExecuteEntity<TEntity>(string commandText) where TEntity : new()
        {
            return this.ExecuteEntity<TEntity>(new ExecuteCommand(commandText: commandText));
        }

        /// <summary>
        /// 执行命令,按照内部指定的方式填充实体集合并返回第一条记录<br />
        /// 列的名称与类型支持使用以下方式进行定义(按照优先直接依次查找)<br />
        /// 1.属性使用特性 DataField 的 Name 特性制定。<br />
        /// 示例:<br />
        /// <code lang="cs" title="使用特性 DataField 指定查询列">
        /// [DataField("NAME")]
        /// public String Name { set; get; }
        /// </code>
        /// 3.清除下划线并使用 Name 的小写格式。<br />
        /// 示例:<br />
        /// <code lang="cs" title="清除下划线并使用 Name 的小写格式。">
        /// [DataField("NAME")]
        /// public String Name { set; get; }
        /// </code>
        /// </summary>
        /// <typeparam name="TEntity">数据类型</typeparam>
        /// <param name="commandText">查询的字符串</param>
        /// <param name="parameters">查询的参数</param>
        /// <returns>执行的结果，无数据时返回实体类型的默认值</returns>
        public EntityResult<TEntity> ExecuteEntity<TEntity>(string commandText, ExecuteParameterCollection parameters) where TEntity : new()
        {
            return this.ExecuteEntity<TEntity>(new ExecuteCommand(commandText: commandText, parameters: parameters));
        }

        /// <summary>
        /// 执行命令,按照内部指定的方式填充实体集合并返回第一条记录<br />
        /// 列的名称与类型支持使用以下方式进行定义(按照优先直接依次查找)<br />
        /// 1.属性使用特性 DataField 的 Name 特性制定。<br />
        /// 示例:<br />
        /// <code lang="cs" title="使用特性 DataField 指定查询列">
        /// [DataField("NAME")]
        /// public String Name { set; get; }
        /// </code>
        /// 3.清除下划线并使用 Name 的小写格式。<br />
        /// 示例:<br />
        /// <code lang="cs" title="清除下划线并使用 Name 的小写格式。">
        /// [DataField("NAME")]
        /// public String Name { set; get; }
        /// </code>
        /// </summary>
        /// <typeparam name="TEntity">数据类型</typeparam>
        /// <param name="commandText">查询的字符串</param>
        /// <param name="parameters">查询的参数</param>
        /// <returns>执行的结果，无数据时返回实体类型的默认值</returns>
        public EntityResult<TEntity> ExecuteEntity<TEntity>(string commandText, params Object[] parameters) where TEntity : new()
        {
            return this.ExecuteEntity<TEntity>(new ExecuteCommand(commandText: commandText, parameters: parameters));
        }

        /// <summary>
        /// 执行命令,按照内部指定的方式填充实体集合并返回第一条记录<br />
        /// 列的名称与类型支持使用以下方式进行定义(按照优先直接依次查找)<br />
        /// 1.属性使用特性 DataField 的 Name 特性制定。<br />
        /// 示例:<br />
        /// <code lang="cs" title="使用特性 DataField 指定查询列">
        /// [DataField("NAME")]
        /// public String Name { set; get; }
        /// </code>
        /// 3.清除下划线并使用 Name 的小写格式。<br />
        /// 示例:<br />
        /// <code lang="cs" title="清除下划线并使用 Name 的小写格式。">
        /// [DataField("NAME")]
        /// public String Name { set; get; }
        /// </code>
        /// </summary>
        /// <typeparam name="TEntity">数据类型</typeparam>
        /// <param name="commandText">执行的命令文本</param>
        /// <param name="parameters">参数</param>
        /// <returns>执行的结果，无数据时返回实体类型的默认值</returns>
        public EntityResult<TEntity> ExecuteEntity<TEntity>(string commandText, params ExecuteParameter[] parameters) where TEntity : new()
        {
            return this.ExecuteEntity<TEntity>(new ExecuteCommand(commandText: commandText, parameters: parameters));
        }

        /// <summary>
        /// 执行命令,按照内部指定的方式填充实体集合并返回第一条记录<br />
        /// 列的名称与类型支持使用以下方式进行定义(按照优先直接依次查找)<br />
        /// 1.属性使用特性 DataField 的 Name 特性制定。<br />
        /// 示例:<br />
        /// <code lang="cs" title="使用特性 DataField 指定查询列">
        /// [DataField("NAME")]
        /// public String Name { set; get; }
        /// </code>
        /// 3.清除下划线并使用 Name 的小写格式。<br />
        /// 示例:<br />
        /// <code lang="cs" title="清除下划线并使用 Name 的小写格式。">
        /// [DataField("NAME")]
        /// public String Name { set; get; }
        /// </code>
        /// </summary>
        /// <typeparam name="TEntity">数据类型</typeparam>
        /// <param name="commandText">查询的字符串</param>
        /// <param name="objectInstance">参数的对象</param>
        /// <returns>执行的结果，无数据时返回实体类型的默认值</returns>
        public EntityResult<TEntity> ExecuteEntity<TEntity>(string commandText, Object objectInstance) where TEntity : new()
        {
            // As with ExecuteScalar, one non-array argument lands here instead of in the params
            // Object[] overload and is wrapped as a parameter collection.
            return this.ExecuteEntity<TEntity>(new ExecuteCommand(commandText: commandText, parameters: new ExecuteParameterCollection(objectInstance)));
        }
        #endregion

        #region ExecuteModels
        /// <summary>
        /// 执行命令,按照内部指定的方式填充实体集合并返回
        /// 列的名称与类型支持使用以下方式进行定义(按照优先直接依次查找)
        /// 1.属性使用特性 DataField 的 Name 特性制定。
        /// 示例:
        /// <code lang="cs" title="使用特性 DataField 指定查询列">
        /// [DataField("NAME")]
        /// public String Name { set; get; }
        /// </code>
        /// 2.清除下划线并使用 Name 的小写格式。
        /// 示例:
        /// <code lang="cs" title="清除下划线并使用 Name 的小写格式。">
        /// [DataField("NAME")]
        /// public String Name { set; get; }
        /// </code>
        /// </summary>
        /// <typeparam name="TEntity">数据类型</typeparam>
        /// <param name="command">需要执行的命令</param>
        /// <returns>执行的结果</returns>
        public Result<List<TEntity>> ExecuteModels<TEntity>(ExecuteCommand command) where TEntity : new()
        {
            var r = this.ExecuteTable(command: command);
            // A failed query passes its exception on as a failed Result, and no mapping is
            // attempted.
            if (r.IsFailed) return r.Exception;

            // No row-count check is made here, so a successful query with zero rows is handed to
            // CreateReadonlyEntities as it is.
            return SysDataExts.CreateReadonlyEntities<List<TEntity>, TEntity>(r.Value);
        }

        /// <summary>
        /// 执行命令,按照内部指定的方式填充实体集合并返回
        /// 列的名称与类型支持使用以下方式进行定义(按照优先直接依次查找)
        /// 1.属性使用特性 DataField 的 Name 特性制定。
        /// 示例:
        /// <code lang="cs" title="使用特性 DataField 指定查询列">
        /// [DataField("NAME")]
        /// public String Name { set; get; }
        /// </code>
        /// 2.清除下划线并使用 Name 的小写格式。
        /// 示例:
        /// <code lang="cs" title="清除下划线并使用 Name 的小写格式。">
        /// [DataField("NAME")]
        /// public String Name { set; get; }
        /// </code>
        /// </summary>
        /// <typeparam name="TEntity">数据类型</typeparam>
        /// <param name="commandText">执行的命令文本</param>
        /// <returns>执行的结果</returns>
        public Result<List<TEntity>> ExecuteModels<TEntity>(string commandText) where TEntity : new()
        {
            return this.ExecuteModels<TEntity>(new ExecuteCommand(commandText: commandText));
        }

        /// <summary>
        /// 执行命令,按照内部指定的方式填充实体集合并返回
        /// 列的名称与类型支持使用以下方式进行定义(按照优先直接依次查找)
        /// 1.属性使用特性 DataField 的 Name 特性制定。
        /// 示例:
        /// <code lang="cs" title="使用特性 DataField 指定查询列">
        /// [DataField("NAME")]
        /// public String Name { set; get; }
        /// </code>
        /// 2.清除下划线并使用 Name 的小写格式。
        /// 示例:
        /// <code lang="cs" title="清除下划线并使用 Name 的小写格式。">
        /// [DataField("NAME")]
        /// public String Name { set; get; }
        /// </code>
        /// </summary>
        /// <typeparam name="TEntity">数据类型</typeparam>
        /// <param name="commandText">查询的字符串</param>
        /// <param name="parameters">查询的参数</param>
        /// <returns>执行的结果</returns>
        public Result<List<TEntity>> ExecuteModels<TEntity>(string commandText, ExecuteParameterCollection parameters) where TEntity : new()
        {
            return this.ExecuteModels<TEntity>(new ExecuteCommand(commandText: commandText, parameters: parameters));
        }

        /// <summary>
        /// 执行命令,按照内部指定的方式填充实体集合并返回
        /// 列的名称与类型支持使用以下方式进行定义(按照优先直接依次查找)
        /// 1.属性使用特性 DataField 的 Name 特性制定。
        /// 示例:
        /// <code lang="cs" title="使用特性 DataField 指定查询列">
        /// [DataField("NAME")]
        /// public String Name { set; get; }
        /// </code>
        /// 2.清除下划线并使用 Name 的小写格式。
        /// 示例:
        /// <code lang="cs" title="清除下划线并使用 Name 的小写格式。">
        /// [DataField("NAME")]
        /// public String Name { set; get; }
        /// </code>
        /// </summary>
        /// <typeparam name="TEntity">数据类型</typeparam>
        /// <param name="commandText">查询的字符串</param>
        /// <param name="parameters">查询的参数</param>
        /// <returns>执行的结果</returns>
        public Result<List<TEntity>> ExecuteModels<TEntity>(string commandText, params Object[] parameters) where TEntity : new()
        {
            return this.ExecuteModels<TEntity>(new ExecuteCommand(commandText: commandText, parameters: parameters));
        }

        /// <summary>
        /// 执行命令,按照内部指定的方式填充实体集合并返回
        /// 列的名称与类型支持使用以下方式进行定义(按照优先直接依次查找)
        /// 1.属性使用特性 DataField 的 Name 特性制定。
        /// 示例:
        /// <code lang="cs" title="使用特性 DataField 指定查询列">
        /// [DataField("NAME")]
        /// public String Name { set; get; }
        /// </code>
        /// 2.清除下划线并使用 Name 的小写格式。
        /// 示例:
        /// <code lang="cs" title="清除下划线并使用 Name 的小写格式。">
        /// [DataField("NAME")]
        /// public String Name { set; get; }
        /// </code>
        /// </summary>
        /// <typeparam name="TEntity">数据类型</typeparam>
        /// <param name="commandText">执行的命令文本</param>
        /// <param name="parameters">参数</param>
        /// <returns>执行的结果</returns>
        public Result<List<TEntity>> ExecuteModels<TEntity>(string commandText, params ExecuteParameter[] parameters) where TEntity : new()
        {
            return this.ExecuteModels<TEntity>(new ExecuteCommand(commandText: commandText, parameters: parameters));
        }

        /// <summary>
        /// 执行命令,按照内部指定的方式填充实体集合并返回
        /// 列的名称与类型支持使用以下方式进行定义(按照优先直接依次查找)
        /// 1.属性使用特性 DataField 的 Name 特性制定。
        /// 示例:
        /// <code lang="cs" title="使用特性 DataField 指定查询列">
        /// [DataField("NAME")]
        /// public String Name { set; get; }
        /// </code>
        /// 2.清除下划线并使用 Name 的小写格式。
        /// 示例:
        /// <code lang="cs" title="清除下划线并使用 Name 的小写格式。">
        /// [DataField("NAME")]
        /// public String Name { set; get; }
        /// </code>
        /// </summary>
        /// <typeparam name="TEntity">数据类型</typeparam>
        /// <param name="commandText">查询的字符串</param>
        /// <param name="objectInstance">参数的对象实例</param>
        /// <returns>执行的结果</returns>
        public Result<List<TEntity>> ExecuteModels<TEntity>(string commandText, Object objectInstance) where TEntity : new()
        {
            // As with ExecuteScalar, one non-array argument lands here instead of in the params
            // Object[] overload and is wrapped as a parameter collection.
            return this.ExecuteModels<TEntity>(new ExecuteCommand(commandText: commandText, parameters: new ExecuteParameterCollection(objectInstance)));
        }
        #endregion

        #region ExecuteModel
        /// <summary>
        /// 执行命令,按照内部指定的方式填充实体集合并返回第一条记录<br />
        /// 列的名称与类型支持使用以下方式进行定义(按照优先直接依次查找)<br />
        /// 1.属性使用特性 DataField 的 Name 特性制定。<br />
        /// 示例:<br />
        /// <code lang="cs" title="使用特性 DataField 指定查询列">
        /// [DataField("NAME")]
        /// public String Name { set; get; }
        /// </code>
        /// 3.清除下划线并使用 Name 的小写格式。<br />
        /// 示例:<br />
        /// <code lang="cs" title="清除下划线并使用 Name 的小写格式。">
        /// [DataField("NAME")]
        /// public String Name { set; get; }
        /// </code>
        /// </summary>
        /// <typeparam name="TEntity">数据类型</typeparam>
        /// <param name="command">需要执行的命令</param>
        /// <returns>执行的结果，无数据时返回实体类型的默认值</returns>
        public Result<TEntity> ExecuteModel<TEntity>(ExecuteCommand command) where TEntity : new()
        {
            var r = this.ExecuteTable(command: command);
            // A failed query returns its exception, converted into a failed Result<TEntity>, and
            // the table is not read.
            if (r.IsFailed) return r.Exception;
            // An empty table is not a failure. A Result built by the parameterless constructor is
            // returned, and CreateEntity is not called.
            if (r.Value.Rows.Count == 0) return new Result<TEntity>();

            // Reached only when the query succeeded with at least one row.
            return SysDataExts.CreateEntity<TEntity>(r.Value);
        }

        /// <summary>
        /// 执行命令,按照内部指定的方式填充实体集合并返回第一条记录<br />
        /// 列的名称与类型支持使用以下方式进行定义(按照优先直接依次查找)<br />
        /// 1.属性使用特性 DataField 的 Name 特性制定。<br />
        /// 示例:<br />
        /// <code lang="cs" title="使用特性 DataField 指定查询列">
        /// [DataField("NAME")]
        /// public String Name { set; get; }
        /// </code>
        /// 3.清除下划线并使用 Name 的小写格式。<br />
        /// 示例:<br />
        /// <code lang="cs" title="清除下划线并使用 Name 的小写格式。">
        /// [DataField("NAME")]
        /// public String Name { set; get; }
        /// </code>
        /// </summary>
        /// <typeparam name="TEntity">数据类型</typeparam>
        /// <param name="commandText">执行的命令文本</param>
        /// <returns>执行的结果，无数据时返回实体类型的默认值</returns>
        public Result<TEntity> ExecuteModel<TEntity>(string commandText) where TEntity : new()
        {
            return this.ExecuteModel<TEntity>(new ExecuteCommand(commandText: commandText));
        }

        /// <summary>
        /// 执行命令,按照内部指定的方式填充实体集合并返回第一条记录<br />
        /// 列的名称与类型支持使用以下方式进行定义(按照优先直接依次查找)<br />
        /// 1.属性使用特性 DataField 的 Name 特性制定。<br />
        /// 示例:<br />
        /// <code lang="cs" title="使用特性 DataField 指定查询列">
        /// [DataField("NAME")]
        /// public String Name { set; get; }
        /// </code>
        /// 3.清除下划线并使用 Name 的小写格式。<br />
        /// 示例:<br />
        /// <code lang="cs" title="清除下划线并使用 Name 的小写格式。">
        /// [DataField("NAME")]
        /// public String Name { set; get; }
        /// </code>
        /// </summary>
        /// <typeparam name="TEntity">数据类型</typeparam>
        /// <param name="commandText">查询的字符串</param>
        /// <param name="parameters">查询的参数</param>
        /// <returns>执行的结果，无数据时返回实体类型的默认值</returns>
        public Result<TEntity> ExecuteModel<TEntity>(string commandText, ExecuteParameterCollection parameters) where TEntity : new()
        {
            return this.ExecuteModel<TEntity>(new ExecuteCommand(commandText: commandText, parameters: parameters));
        }

        /// <summary>
        /// 执行命令,按照内部指定的方式填充实体集合并返回第一条记录<br />
        /// 列的名称与类型支持使用以下方式进行定义(按照优先直接依次查找)<br />
        /// 1.属性使用特性 DataField 的 Name 特性制定。<br />
        /// 示例:<br />
        /// <code lang="cs" title="使用特性 DataField 指定查询列">
        /// [DataField("NAME")]
        /// public String Name { set; get; }
        /// </code>
        /// 3.清除下划线并使用 Name 的小写格式。<br />
        /// 示例:<br />
        /// <code lang="cs" title="清除下划线并使用 Name 的小写格式。">
        /// [DataField("NAME")]
        /// public String Name { set; get; }
        /// </code>
        /// </summary>
        /// <typeparam name="TEntity">数据类型</typeparam>
        /// <param name="commandText">查询的字符串</param>
        /// <param name="parameters">查询的参数</param>
        /// <returns>执行的结果，无数据时返回实体类型的默认值</returns>
        public Result<TEntity> ExecuteModel<TEntity>(string commandText, params Object[] parameters) where TEntity : new()
        {
            return this.ExecuteModel<TEntity>(new ExecuteCommand(commandText: commandText, parameters: parameters));
        }

        /// <summary>
        /// 执行命令,按照内部指定的方式填充实体集合并返回第一条记录<br />
        /// 列的名称与类型支持使用以下方式进行定义(按照优先直接依次查找)<br />
        /// 1.属性使用特性 DataField 的 Name 特性制定。<br />
        /// 示例:<br />
        /// <code lang="cs" title="使用特性 DataField 指定查询列">
        /// [DataField("NAME")]
        /// public String Name { set; get; }
        /// </code>
        /// 3.清除下划线并使用 Name 的小写格式。<br />
        /// 示例:<br />
        /// <code lang="cs" title="清除下划线并使用 Name 的小写格式。">
        /// [DataField("NAME")]
        /// public String Name { set; get; }
        /// </code>
        /// </summary>
        /// <typeparam name="TEntity">数据类型</typeparam>
        /// <param name="commandText">执行的命令文本</param>
        /// <param name="parameters">参数</param>
        /// <returns>执行的结果，无数据时返回实体类型的默认值</returns>
        public Result<TEntity> ExecuteModel<TEntity>(string commandText, params ExecuteParameter[] parameters) where TEntity : new()
        {
            return this.ExecuteModel<TEntity>(new ExecuteCommand(commandText: commandText, parameters: parameters));
        }

        /// <summary>
        /// 执行命令,按照内部指定的方式填充实体集合并返回第一条记录<br />
        /// 列的名称与类型支持使用以下方式进行定义(按照优先直接依次查找)<br />
        /// 1.属性使用特性 DataField 的 Name 特性制定。<br />
        /// 示例:<br />
        /// <code lang="cs" title="使用特性 DataField 指定查询列">
        /// [DataField("NAME")]
        /// public String Name { set; get; }
        /// </code>
        /// 3.清除下划线并使用 Name 的小写格式。<br />
        /// 示例:<br />
        /// <code lang="cs" title="清除下划线并使用 Name 的小写格式。">
        /// [DataField("NAME")]
        /// public String Name { set; get; }
        /// </code>
        /// </summary>
        /// <typeparam name="TEntity">数据类型</typeparam>
        /// <param name="commandText">查询的字符串</param>
        /// <param name="objectInstance">参数的对象实例</param>
        /// <returns>执行的结果，无数据时返回实体类型的默认值</returns>
        public Result<TEntity> ExecuteModel<TEntity>(string commandText, Object objectInstance) where TEntity : new()
        {
            // As with ExecuteScalar, one non-array argument lands here instead of in the params
            // Object[] overload and is wrapped as a parameter collection.
            return this.ExecuteModel<TEntity>(new ExecuteCommand(commandText: commandText, parameters: new ExecuteParameterCollection(objectInstance)));
        }
        #endregion

        #region ExecuteTable
        /// <summary>
        /// 执行查询，返回一张数据表
        /// </summary>
        /// <param name="command">需要执行的命令</param>
        /// <returns>执行的结果</returns>
        public TableResult ExecuteTable(ExecuteCommand command)
        {
            return Engine.ExecuteTable(Connection, Transaction, command, false);
        }

        /// <summary>
        /// 执行查询，返回一张数据表
        /// </summary>
        /// <param name="commandText">查询字符串</param>
        /// <returns>执行的结果</returns>
        public TableResult ExecuteTable(string commandText)
        {
            return this.ExecuteTable(new ExecuteCommand(commandText));
        }

        /// <summary>
        /// 执行查询，返回一张数据表
        /// </summary>
        /// <param name="commandText">查询字符串</param>
        /// <param name="parameters">查询参数</param>
        /// <returns>执行的结果</returns>
        public TableResult ExecuteTable(string commandText, ExecuteParameterCollection parameters)
        {
            return ExecuteTable(new ExecuteCommand(commandText, parameters));
        }

        /// <summary>
        /// 执行查询，返回一张数据表
        /// </summary>
        /// <param name="commandText">查询字符串</param>
        /// <param name="parameters">查询参数</param>
        /// <returns>执行的结果</returns>
        public TableResult ExecuteTable(string commandText, params Object[] parameters)
        {
            return ExecuteTable(new ExecuteCommand(commandText, parameters));
        }

        /// <summary>
        /// 执行查询，返回一张数据表
        /// </summary>
        /// <param name="commandText">查询字符串</param>
        /// <param name="parameters">查询参数</param>
        /// <returns>执行的结果</returns>
        public TableResult ExecuteTable(string commandText, params ExecuteParameter[] parameters)
        {
            return ExecuteTable(new ExecuteCommand(commandText, parameters));
        }

        /// <summary>
        /// 执行查询，返回一张数据表
        /// </summary>
        /// <param name="commandText">查询字符串</param>
        /// <param name="objectInstance">参数对象的实例</param>
        /// <returns>执行的结果</returns>
        public TableResult ExecuteTable(string commandText, Object objectInstance)
        {
            // As with ExecuteScalar, one non-array argument lands here instead of in the params
            // Object[] overload and is wrapped as a parameter collection.
            return this.ExecuteTable(new ExecuteCommand(commandText, new ExecuteParameterCollection(objectInstance)));
        }
        #endregion

        #region ExecuteDataSet
        /// <summary>
        /// 使用指定的数据集类型加载数据库命令的查询结果到数据集中(仅支持以 SelectCommand 方式执行查询的提供程序)
        /// </summary>
        /// <typeparam name="TDataSet">数据集类型。数据集将通过调用无参构造函数生成实例结果</typeparam>
        /// <param name="command">执行查询的命令</param>
        /// <returns>执行的查询结果</returns>
        public DataSetResult<TDataSet> ExecuteDataSet<TDataSet>(ExecuteCommand command)
            where TDataSet : DataSet, new()
        {
            // TDataSet needs a public parameterless constructor, as the new() constraint enforces,
            // because the result data set is created from it.
            return Engine.ExecuteDataSet<TDataSet>(Connection, Transaction, command, false);
        }

        /// <summary>
        /// 使用指定的数据集类型加载数据库命令的查询结果到数据集中(仅支持以 SelectCommand 方式执行查询的提供程序)
        /// </summary>
        /// <typeparam name="TDataSet">数据集类型。数据集将通过调用无参构造函数生成实例结果</typeparam>
        /// <param name="commandText">执行的命令</param>
        /// <returns>执行的查询结果</returns>
        public DataSetResult<TDataSet> ExecuteDataSet<TDataSet>(string commandText) where TDataSet : DataSet, new()
        {
            return this.ExecuteDataSet<TDataSet>(new ExecuteCommand(commandText));
        }

        /// <summary>
        /// 使用指定的数据集类型加载数据库命令的查询结果到数据集中(仅支持以 SelectCommand 方式执行查询的提供程序)
        /// </summary>
        /// <typeparam name="TDataSet">数据集类型。数据集将通过调用无参构造函数生成实例结果</typeparam>
        /// <param name="commandText">执行的命令</param>
        /// <param name="parameters">参数</param>
        /// <returns>执行的查询结果</returns>
        public DataSetResult<TDataSet> ExecuteDataSet<TDataSet>(string commandText, params Object[] parameters) where TDataSet : DataSet, new()
        {
            return this.ExecuteDataSet<TDataSet>(new ExecuteCommand(commandText, parameters));
        }

        /// <summary>
        /// 使用指定的数据集类型加载数据库命令的查询结果到数据集中(仅支持以 SelectCommand 方式执行查询的提供程序)
        /// </summary>
        /// <typeparam name="TDataSet">数据集类型。数据集将通过调用无参构造函数生成实例结果</typeparam>
        /// <param name="commandText">执行的命令</param>
        /// <param name="parameters">参数</param>
        /// <returns>执行的查询结果</returns>
        public DataSetResult<TDataSet> ExecuteDataSet<TDataSet>(string commandText, ExecuteParameterCollection parameters) where TDataSet : DataSet, new()
        {
            return this.ExecuteDataSet<TDataSet>(new ExecuteCommand(commandText, parameters));
        }

        /// <summary>
        /// 使用指定的数据集类型加载数据库命令的查询结果到数据集中(仅支持以 SelectCommand 方式执行查询的提供程序)
        /// </summary>
        /// <typeparam name="TDataSet">数据集类型。数据集将通过调用无参构造函数生成实例结果</typeparam>
        /// <param name="commandText">执行的命令</param>
        /// <param name="parameters">参数</param>
        /// <returns>执行的查询结果</returns>
        public DataSetResult<TDataSet> ExecuteDataSet<TDataSet>(string commandText, params ExecuteParameter[] parameters) where TDataSet : DataSet, new()
        {
            return this.ExecuteDataSet<TDataSet>(new ExecuteCommand(commandText, parameters));
        }

        /// <summary>
        /// 使用指定的数据集类型加载数据库命令的查询结果到数据集中(仅支持以 SelectCommand 方式执行查询的提供程序)
        /// </summary>
        /// <typeparam name="TDataSet">数据集类型。数据集将通过调用无参构造函数生成实例结果</typeparam>
        /// <param name="commandText">执行的命令</param>
        /// <param name="anonymousInsatnce">参数匿名类型实例。利用匿名类型时,声明变量时，须使用 var 关键词代替类型,可禁用类型创建警告</param>
        /// <returns>执行的查询结果</returns>
        /// <remarks>
        /// <para>
        ///     必须指定参数的名称。参数名称必须与数据实体的属性名称一致。<br />
        ///     利用匿名类型时,声明变量时，须使用 var 关键词代替类型,可禁用类型创建警告
        /// </para>
        /// </remarks>
        /// <example>
        /// 正确的示例:<br />
        /// <code lang="cs">
        ///var com = db.CreateSelectCommand(@"SELECT  ""ENTITY_NAME""                ""name"", 
        ///                                             ""ENTITY_DESCRITION""         ""description""
        ///                                     FROM    ""VW_CODE_ENTITY""
        ///                                     WHERE   ROWNUM = 1");
        ///geter.Text = "修改值";
        ///NonQueryResult r = com.ExecuteNonQuery();
        /// </code>
        /// 错误的示例:<br />
        /// 无论何种情况(参数同名或不同名)，设置参数的名称和类型，使用匿名类型的参数名称必须与实体不同
        /// <code lang="cs">
        ///var com = db.CreateSelectCommand(@"SELECT  ""ENTITY_NAME""            ""name"", 
        ///                                         ""ENTITY_DESCRITION""     ""description""
        ///                                  FROM    ""VW_CODE_ENTITY""
        ///                                  WHERE   (""ENTITY_NAME"" = :name OR ""ENTITY_DESCRITION"" = :name) AND ROWNUM = 1");
        ///geter.Text = "再次修改值";
        ///NonQueryResult r = com.ExecuteNonQuery();
        /// </code>
        /// </example>
        public DataSetResult<TDataSet> ExecuteDataSet<TDataSet>(string commandText, object anonymousInsatnce) where TDataSet : DataSet, new()
        {
            // As with ExecuteScalar, one non-array argument lands here instead of in the params
            // Object[] overload and is wrapped as a parameter collection.
            return this.ExecuteDataSet<TDataSet>(new ExecuteCommand(commandText, new ExecuteParameterCollection(anonymousInsatnce)));
        }

        /// <summary>
        /// 加载数据库命令的查询结果到数据集中(仅支持以 SelectCommand 方式执行查询的提供程序)
        /// </summary>
        /// <param name="command">执行查询的命令</param>
        /// <returns>执行的查询结果</returns>
        public DataSetResult ExecuteDataSet(ExecuteCommand command)
        {
            // Runs through the generic overload with a plain DataSet, then wraps that typed result
            // in the non-generic DataSetResult.
            return new DataSetResult(ExecuteDataSet<DataSet>(command));
        }

        /// <summary>
        /// 加载数据库命令的查询结果到数据集中(仅支持以 SelectCommand 方式执行查询的提供程序)
        /// </summary>
        /// <param name="commandText">执行的命令</param>
        /// <returns>执行的查询结果</returns>
        public DataSetResult ExecuteDataSet(string commandText)
        {
            return this.ExecuteDataSet(new ExecuteCommand(commandText));
        }

        /// <summary>
        /// 加载数据库命令的查询结果到数据集中(仅支持以 SelectCommand 方式执行查询的提供程序)
        /// </summary>
        /// <param name="commandText">执行的命令</param>
        /// <param name="parameters">参数</param>
        /// <returns>执行的查询结果</returns>
        public DataSetResult ExecuteDataSet(string commandText, ExecuteParameterCollection parameters)
        {
            return this.ExecuteDataSet(new ExecuteCommand(commandText, parameters));
        }

        /// <summary>
        /// 加载数据库命令的查询结果到数据集中(仅支持以 SelectCommand 方式执行查询的提供程序)
        /// </summary>
        /// <param name="commandText">执行的命令</param>
        /// <param name="parameters">参数</param>
        /// <returns>执行的查询结果</returns>
        public DataSetResult ExecuteDataSet(string commandText, params Object[] parameters)
        {
            return this.ExecuteDataSet(new ExecuteCommand(commandText, parameters));
        }

        /// <summary>
        /// 加载数据库命令的查询结果到数据集中(仅支持以 SelectCommand 方式执行查询的提供程序)
        /// </summary>
        /// <param name="commandText">执行的命令</param>
        /// <param name="parameters">参数</param>
        /// <returns>执行的查询结果</returns>
        public DataSetResult ExecuteDataSet(string commandText, params ExecuteParameter[] parameters)
        {
            return this.ExecuteDataSet(new ExecuteCommand(commandText, parameters));
        }

        /// <summary>
        /// 加载数据库命令的查询结果到数据集中(仅支持以 SelectCommand 方式执行查询的提供程序)
        /// </summary>
        /// <param name="commandText">执行的命令</param>
        /// <param name="objectInstance">参数匿名类型实例。利用匿名类型时,声明变量时，须使用 var 关键词代替类型,可禁用类型创建警告</param>
        /// <returns>执行的查询结果</returns>
        /// <remarks>
        /// <para>
        ///     必须指定参数的名称。参数名称必须与数据实体的属性名称一致。<br />
        ///     利用匿名类型时,声明变量时，须使用 var 关键词代替类型,可禁用类型创建警告
        /// </para>
        /// </remarks>
        /// <example>
        /// 正确的示例:<br />
        /// <code lang="cs">
        ///var com = db.CreateSelectCommand(@"SELECT  ""ENTITY_NAME""                ""name"", 
        ///                                             ""ENTITY_DESCRITION""         ""description""
        ///                                     FROM    ""VW_CODE_ENTITY""
        ///                                     WHERE   ROWNUM = 1");
        ///geter.Text = "修改值";
        ///NonQueryResult r = com.ExecuteNonQuery();
        /// </code>
        /// 错误的示例:<br />
        /// 无论何种情况(参数同名或不同名)，设置参数的名称和类型，使用匿名类型的参数名称必须与实体不同
        /// <code lang="cs">
        ///var com = db.CreateSelectCommand(@"SELECT  ""ENTITY_NAME""            ""name"", 
        ///                                         ""ENTITY_DESCRITION""     ""description""
        ///                                  FROM    ""VW_CODE_ENTITY""
        ///                                  WHERE   (""ENTITY_NAME"" = :name OR ""ENTITY_DESCRITION"" = :name) AND ROWNUM = 1");
        ///geter.Text = "再次修改值";
        ///NonQueryResult r = com.ExecuteNonQuery();
        /// </code>
        /// </example>
        public DataSetResult ExecuteDataSet(string commandText, object objectInstance)
        {
            // As with ExecuteScalar, one non-array argument lands here instead of in the params
            // Object[] overload and is wrapped as a parameter collection.
            return ExecuteDataSet(new ExecuteCommand(commandText, new ExecuteParameterCollection(objectInstance)));
        }
        #endregion

        #region ExecuteTransaction
        /// <summary>
        /// 以事务的方式执行多个不产生结果集的查询
        /// </summary>
        /// <param name="commands">执行的命令集合</param>
        /// <param name="completed">执行完毕的回调</param>
        /// <returns>执行的结果</returns>
        public MultiNonQueryResult ExecuteTransaction(List<ExecuteCommand> commands, ExecuteCompletedHandler completed)
        {
            // The context's current transaction is handed to the engine along with the commands.
            // It is null unless OpenTransaction was used.
            return this.Engine.ExecuteTransaction(this.Connection, this.Transaction, commands, completed, false);
        }

        /// <summary>
        /// 以事务的方式执行多个不产生结果集的查询
        /// </summary>
        /// <param name="commands">执行的命令集合</param>
        /// <returns>执行的结果</returns>
        public MultiNonQueryResult ExecuteTransaction(List<ExecuteCommand> commands)
        {
            return ExecuteTransaction(commands, null);
        }

        /// <summary>
        /// 以事务的方式执行多个不产生结果集的查询
        /// </summary>
        /// <param name="commands">执行的命令集合</param>
        /// <returns>执行的结果</returns>
        public MultiNonQueryResult ExecuteTransaction(params ExecuteCommand[] commands)
        {
            // The params array is copied into a new List before being passed on. Calling with no
            // commands gives an empty list, not null.
            return ExecuteTransaction(new List<ExecuteCommand>(commands), null);
        }
        #endregion

        #region ExecuteValues
        /// <summary>
        /// 使用多组参数值重复执行同一个不产生结果集的命令
        /// </summary>
        /// <param name="command">执行的命令</param>
        /// <param name="parametersValues">每次执行时使用的参数值</param>
        /// <returns>执行的结果</returns>
        public MultiNonQueryResult ExecuteValues(ExecuteCommand command, object[][] parametersValues)
        {
            return ExecuteValues(command, parametersValues, null);
        }

        /// <summary>
        /// 使用多组参数值重复执行同一个不产生结果集的命令
        /// </summary>
        /// <param name="command">执行的命令</param>
        /// <param name="parametersValues">每次执行时使用的参数值</param>
        /// <param name="completed">执行完毕的回调</param>
        /// <returns>执行的结果</returns>
        public MultiNonQueryResult ExecuteValues(ExecuteCommand command, object[][] parametersValues, ExecuteCompletedHandler completed)
        {
            // Each inner array of parametersValues holds the values for one run of the same
            // command.
            return this.Engine.ExecuteValues(this.Connection, this.Transaction, command, parametersValues, completed, false);
        }
        #endregion

        #region ExecuteReader
        /// <summary>
        /// 委托当前连接对象创建一个数据阅读器
        /// </summary>
        /// <param name="rd">用于处理数据的委托</param>
        /// <param name="command">执行的命令</param>
        public ReaderResult ExecuteReader(ExecuteReaderHandler rd, ExecuteCommand command)
        {
            // The engine runs the command on this connection and transaction, and the rows are
            // read through rd.
            return Engine.ExecuteReader(Connection, Transaction, rd, command, false);
        }

        /// <summary>
        /// 委托当前连接对象创建一个数据阅读器
        /// </summary>
        /// <param name="rd">用于处理数据的委托</param>
        /// <param name="commandText">执行的命令文本</param>
        public ReaderResult ExecuteReader(ExecuteReaderHandler rd, string commandText)
        {
            return this.ExecuteReader(rd, new ExecuteCommand(commandText));
        }

        /// <summary>
        /// 委托当前连接对象创建一个数据阅读器
        /// </summary>
        /// <param name="rd">用于处理数据的委托</param>
        /// <param name="commandText">执行的命令文本</param>
        /// <param name="parameters">参数</param>
        public ReaderResult ExecuteReader(ExecuteReaderHandler rd, string commandText, ExecuteParameterCollection parameters)
        {
            return this.ExecuteReader(rd, new ExecuteCommand(commandText, parameters));
        }

        /// <summary>
        /// 委托当前连接对象创建一个数据阅读器
        /// </summary>
        /// <param name="rd">用于处理数据的委托</param>
        /// <param name="commandText">执行的命令文本</param>
        /// <param name="parameters">参数</param>
        public ReaderResult ExecuteReader(ExecuteReaderHandler rd, string commandText, params Object[] parameters)
        {
            return this.ExecuteReader(rd, new ExecuteCommand(commandText, parameters));
        }

        /// <summary>
        /// 委托当前连接对象创建一个数据阅读器
        /// </summary>
        /// <param name="rd">用于处理数据的委托</param>
        /// <param name="commandText">执行的命令文本</param>
        /// <param name="parameters">参数</param>
        public ReaderResult ExecuteReader(ExecuteReaderHandler rd, string commandText, params ExecuteParameter[] parameters)
        {
            return this.ExecuteReader(rd, new ExecuteCommand(commandText, parameters));
        }

        /// <summary>
        /// 委托当前连接对象创建一个数据阅读器
        /// </summary>
        /// <param name="rd">用于处理数据的委托</param>
        /// <param name="commandText">执行的命令文本</param>
        /// <param name="objectInstance">参数的对象实例</param>
        public ReaderResult ExecuteReader(ExecuteReaderHandler rd, string commandText, Object objectInstance)
        {
            // As with ExecuteScalar, one non-array argument after rd and commandText lands here
            // instead of in the params Object[] overload.
            return this.ExecuteReader(rd, new ExecuteCommand(commandText, new ExecuteParameterCollection(objectInstance)));
        }

        /// <summary>
        /// 委托当前连接对象创建一个数据阅读器
        /// </summary>
        /// <param name="rd">用于处理数据的委托</param>
        /// <param name="command">执行的命令</param>
        public ReaderResult<TResultValue> ExecuteReader<TResultValue>(ExecuteReaderHandler<TResultValue> rd, ExecuteCommand command)
        {
            return Engine.ExecuteReader<TResultValue>(Connection, Transaction, rd, command, false);
        }

        /// <summary>
        /// 委托当前连接对象创建一个数据阅读器
        /// </summary>
        /// <param name="rd">用于处理数据的委托</param>
        /// <param name="commandText">执行的命令文本</param>
        public ReaderResult<TResultValue> ExecuteReader<TResultValue>(ExecuteReaderHandler<TResultValue> rd, string commandText)
        {
            return this.ExecuteReader<TResultValue>(rd, new ExecuteCommand(commandText));
        }

        /// <summary>
        /// 委托当前连接对象创建一个数据阅读器
        /// </summary>
        /// <param name="rd">用于处理数据的委托</param>
        /// <param name="commandText">执行的命令文本</param>
        /// <param name="parameters">参数</param>
        public ReaderResult<TResultValue> ExecuteReader<TResultValue>(ExecuteReaderHandler<TResultValue> rd, string commandText, ExecuteParameterCollection parameters)
        {
            return this.ExecuteReader<TResultValue>(rd, new ExecuteCommand(commandText, parameters));
        }

        /// <summary>
        /// 委托当前连接对象创建一个数据阅读器
        /// </summary>
        /// <param name="rd">用于处理数据的委托</param>
        /// <param name="commandText">执行的命令文本</param>
        /// <param name="parameters">参数</param>
        public ReaderResult<TResultValue> ExecuteReader<TResultValue>(ExecuteReaderHandler<TResultValue> rd, string commandText, params Object[] parameters)
        {
            return this.ExecuteReader<TResultValue>(rd, new ExecuteCommand(commandText, parameters));
        }

        /// <summary>
        /// 委托当前连接对象创建一个数据阅读器
        /// </summary>
        /// <param name="rd">用于处理数据的委托</param>
        /// <param name="commandText">执行的命令文本</param>
        /// <param name="parameters">参数</param>
        public ReaderResult<TResultValue> ExecuteReader<TResultValue>(ExecuteReaderHandler<TResultValue> rd, string commandText, params ExecuteParameter[] parameters)
        {
            return this.ExecuteReader<TResultValue>(rd, new ExecuteCommand(commandText, parameters));
        }

        /// <summary>
        /// 委托当前连接对象创建一个数据阅读器
        /// </summary>
        /// <param name="rd">用于处理数据的委托</param>
        /// <param name="commandText">执行的命令文本</param>
        /// <param name="objectInstance">参数的对象实例</param>
        public ReaderResult<TResultValue> ExecuteReader<TResultValue>(ExecuteReaderHandler<TResultValue> rd, string commandText, Object objectInstance)
        {
            // As with ExecuteScalar, one non-array argument after rd and commandText lands here
            // instead of in the params Object[] overload.
            return this.ExecuteReader<TResultValue>(rd, new ExecuteCommand(commandText, new ExecuteParameterCollection(objectInstance)));
        }
        #endregion
        #endregion

        #region 属性
        /// <summary>
        /// 只读。获取当前的查询连接
        /// </summary>
        public DbConnection ContextConnection { get { return Connection; } }

        /// <summary>
        /// 只读。获取当前的数据库事务
        /// </summary>
        public DbTransaction ContextTransaction { get { return Transaction; } }
        #endregion

        #region 使用事务
        /// <summary>
        /// 获取一个值,该值指示当前连接是否已关闭。
        /// </summary>
        public Boolean IsClosed
        {
            // Only the Closed state counts. A Broken or Connecting connection reports false here,
            // so Open leaves it as it is and OpenTransaction throws on it.
            get { return Connection.State == ConnectionState.Closed; }
        }

        /// <summary>
        /// 打开指定连接且不指定使用事务。只有以事务方式打开的连接在提交或回滚时才有效。
        /// </summary>
        public void Open()
        {
            // Opens only from Closed and starts no transaction, so calling it twice is harmless.
            // Commands then run with a null transaction, and Commit and Rollback throw.
            if (Connection.State == ConnectionState.Closed) Connection.Open();
        }

        /// <summary>
        /// 打开指定连接且指定以事务方式操作所有查询。
        /// </summary>
        /// <remarks>直接使用 Open 方法的连接，无事务的支持。</remarks>
        public void OpenTransaction()
        {
            OpenTransaction(IsolationLevel.Unspecified);
        }

        /// <summary>
        /// 打开指定连接且指定以事务方式操作所有查询。
        /// </summary>
        /// <remarks>直接使用 Open 方法的连接，无事务的支持。</remarks>
        /// <param name="isolationLevel">连接的隔离级别</param>
        public void OpenTransaction(IsolationLevel isolationLevel)
        {
            // Any state other than Closed throws, including a connection already opened by Open.
            // The transactional mode must therefore be chosen before the connection is opened. A
            // transaction cannot be added to a context that is already open; it has to be closed
            // first.
            if (Connection.State != ConnectionState.Closed) throw new NotSupportedException("连接已打开！无法打开事务");
            Connection.Open();
            // Unspecified goes to the parameterless BeginTransaction, so the provider uses its
            // default level instead of receiving Unspecified as an explicit request.
            Transaction = isolationLevel == IsolationLevel.Unspecified
                ? Connection.BeginTransaction()
                : Connection.BeginTransaction(isolationLevel);
        }

        /// <summary>
        /// 提交指定连接已打开的事务
        /// </summary>
        public Result Commit()
        {
            // A missing transaction is a usage error and throws. A failure inside Commit itself is
            // returned as a failed Result, so callers must check the Result and cannot rely on an
            // exception.
            if (Transaction == null) throw new NotSupportedException("并非以事务的方式打开连接。");
            try
            {
                // The Transaction field still holds this transaction afterwards. A second Commit
                // or Rollback reaches the provider again, and its error comes back as a failed
                // Result.
                Transaction.Commit();
            }
            catch (Exception exp)
            {
                // The caught exception becomes the failed Result through Result's conversion from
                // Exception. Nothing is rethrown and the connection is left open.
                return exp;
            }
            return Result.Successfully;
        }

        /// <summary>
        /// 回滚指定连接的事务
        /// </summary>
        public Result Rollback()
        {
            // Same split as Commit: no transaction throws, while a provider failure during the
            // rollback is returned as a failed Result.
            if (Transaction == null) throw new NotSupportedException("并非以事务的方式打开连接。");
            try
            {
                Transaction.Rollback();
            }
            catch (Exception exp)
            {
                return exp;
            }
            return Result.Successfully;
        }
        #endregion

        #region 批量复制

        /// <summary>
        /// Copies only those rows of args.Table whose state matches args.RowState, using the
        /// context's own connection. The connection is cast with as, so it must be a SqlConnection
        /// when the provider is SQL Server.
        /// </summary>
        private void BulkCopyMSSQL(BulkCopyArguments args)
        {
            // 设置批量复制参数
            var bulkCopyer = new SqlBulkCopy(this.Connection as SqlConnection);
            // For SqlBulkCopy, a BatchSize of 0 sends all rows in one batch, and a BulkCopyTimeout
            // of 0 means no time limit.
            bulkCopyer.BatchSize = args.BatchSize;
            bulkCopyer.BulkCopyTimeout = args.BulkCopyTimeout;
            bulkCopyer.DestinationTableName = args.DestinationTableName;
            // SqlRowsCopied is raised each time another NotifyAfter rows have been copied, and 0
            // means it is never raised. For example, NotifyAfter 1000 with 3500 rows calls
            // RowsCopied with 1000, 2000 and 3000.
            bulkCopyer.NotifyAfter = args.NotifyAfter;
            // The callback's return value becomes Abort, so returning true stops the copy and
            // false lets it continue. The count it receives is the running total for this copy.
            if (args.RowsCopied != null) bulkCopyer.SqlRowsCopied += (ss, ee) => ee.Abort = args.RowsCopied(ee.RowsCopied);

            //执行批量复制 
            bulkCopyer.WriteToServer(args.Table, args.RowState);
        }
        /// <summary>
        /// Mirrors the SQL Server path with the Oracle bulk copier. The connection is cast with as,
        /// so it must be an OracleConnection when the provider is Oracle.
        /// </summary>
        private void BulkCopyOracle(BulkCopyArguments args)
        {
            // 设置批量复制参数
            var bulkCopyer = new Oracle.OracleBulkCopy(this.Connection as Oracle.OracleConnection);
            bulkCopyer.BatchSize = args.BatchSize;
            bulkCopyer.BulkCopyTimeout = args.BulkCopyTimeout;
            bulkCopyer.DestinationTableName = args.DestinationTableName;
            bulkCopyer.NotifyAfter = args.NotifyAfter;
            // Same contract as the SQL Server callback: the returned value is written to Abort,
            // and true stops the copy.
            if (args.RowsCopied != null) bulkCopyer.OracleRowsCopied += (ss, ee) => ee.Abort = args.RowsCopied(ee.RowsCopied);

            //执行批量复制 
            bulkCopyer.WriteToServer(args.Table, args.RowState);
        }

        /// <summary>
        /// 将数据表作为源数据表复制到指定数据库表(当前的连接的提供程序须支持数据批量加载功能)
        /// </summary>
        /// <param name="args">批量复制的参数</param>
        public void BulkCopy(BulkCopyArguments args)
        {
            // The dispatch goes by the engine's provider, not by the connection's runtime type.
            // Any provider other than SQL Server or Oracle throws before any row is written.
            switch (Engine.Provider)
            {
                case QueryEngineProvider.Microsoft_SQL_Server:
                    this.BulkCopyMSSQL(args);
                    break;
                case QueryEngineProvider.Oracle:
                    this.BulkCopyOracle(args);
                    break;
                default:
                    throw new NotSupportedException("当前数据提供程序不支持批量加载功能。");
            }
        }
        #endregion

        #region 关闭连接
        /// <summary>
        /// 关闭当前查询连接
        /// </summary>
        public void Close()
        {
            // Only a connection that is not Closed is touched, so Close can run any number of
            // times. That happens, for example, when Dispose is followed later by the finalizer.
            if (this.Connection.State != ConnectionState.Closed)
            {
                try
                {
                    // The transaction is disposed before the connection is closed and is never
                    // committed here. Work not committed before Close is not committed by Close.
                    // Any exception is swallowed so the connection close is still attempted.
                    if (this.Transaction != null) this.Transaction.Dispose();
                }
                catch (Exception) { ;; }

                try
                {
                    // Failures while closing are swallowed as well and are not reported to the
                    // caller.
                    this.Connection.Close();
                }
                catch (Exception) { ;; }

            }
        }

        /// <summary>
        /// 关闭当前查询连接
        /// </summary>
        void IDisposable.Dispose()
        {
            // Dispose is an explicit interface implementation, so it is reachable only through an
            // IDisposable reference or a using block. Other callers use Close, which does the same
            // work.
            this.Close();
        }

        /// <summary>
        /// Runs Close when the context is collected. The connection may have been finalized first
        /// (at process exit it often is), so nothing Close throws leaves the finalizer.
        /// </summary>
        ~QueryContext() { try { this.Close(); } catch (Exception) { ;; } }
        #endregion
    }
}
