/*
 * Runs named statements of one document through an explicit QueryContext instead of the shared
 * engine, so every call on an instance goes through that same context. Each method builds an
 * ExecuteCommand from a statement name and optional parameters with the document's CreateCommand,
 * then passes it to the matching QueryContext method. Disposing the instance closes the context; a
 * using block does this automatically.
 */
using System;
using System.Collections.Generic;
using Garberex.Expressions;

namespace Garberex.Data
{
    /// <summary>
    /// 数据库操作上下文。
    /// </summary>
    public class DbContext<TModel> : IDisposable where TModel : class, IModelLoadable, new()
    {
        private QueryContext _Context;
        private XSql.IXSqlDocument _Document;

        /// <summary>
        /// 数据库上下文。
        /// </summary>
        public QueryContext Context
        {
            get { return _Context; }
        }

        /// <summary>
        /// 数据库执行文档。
        /// </summary>
        public XSql.IXSqlDocument Document
        {
            get { return _Document; }
        }

        /// <summary>
        /// 创建数据的操作上下文。
        /// </summary>
        public DbContext(XSql.IXSqlDocument document)
            : this(document, document == null ? null : document.Engine.Context)
        {
        }

        /// <summary>
        /// 创建数据的操作上下文。
        /// </summary>
        public DbContext(XSql.IXSqlDocument document, QueryContext queryContext)
        {
            // Neither value is checked here; a null document or context is stored as it is, and
            // the first Execute call then fails on it. The one-argument constructor passes a null
            // context for a null document instead of reading its engine.
            this._Document = document;
            this._Context = queryContext;
        }

        /// <summary>
        /// 执行数据库查询字段操作。
        /// </summary>
        public Result<List<TModel>> ExecuteModels(string name, XSqlParameterCollection parameters = null)
        {
            // The statement is looked up in _Document but run on _Context. With the two-argument
            // constructor, that context need not come from the document's engine.
            return _Context.ExecuteModels<TModel>(_Document.CreateCommand(name, parameters));
        }

        /// <summary>
        /// 执行数据库查询单一字段操作。
        /// </summary>
        public Result<TModel> ExecuteModel(string name, XSqlParameterCollection parameters = null)
        {
            return _Context.ExecuteModel<TModel>(_Document.CreateCommand(name, parameters));
        }

        /// <summary>
        /// 执行数据库查询第一行第一列的操作。
        /// </summary>
        public ScalarResult ExecuteScalar(string name, XSqlParameterCollection parameters = null)
        {
            return _Context.ExecuteScalar(_Document.CreateCommand(name, parameters));
        }

        /// <summary>
        /// 执行数据库事务操作。
        /// </summary>
        public NonQueryResult ExecuteNonQuery(string name, XSqlParameterCollection parameters = null)
        {
            return _Context.ExecuteNonQuery(_Document.CreateCommand(name, parameters));
        }

        /// <summary>
        /// 执行数据库操作，并返回数据集合。
        /// </summary>
        public TableResult ExecuteTable(string name, XSqlParameterCollection parameters = null)
        {
            return _Context.ExecuteTable(_Document.CreateCommand(name, parameters));
        }

        /// <summary>
        /// 执行数据库操作，并返回数据表集合。
        /// </summary>
        public DataSetResult ExecuteDataSet(string name, XSqlParameterCollection parameters = null)
        {
            return _Context.ExecuteDataSet(_Document.CreateCommand(name, parameters));
        }

        /// <summary>
        /// 执行一组数据库操作。
        /// </summary>
        public MultiNonQueryResult ExecuteTransaction(IEnumerable<TransactionArgument> args)
        {
            // All commands are created first, so an error from CreateCommand for any argument
            // means the context never receives the batch.
            List<ExecuteCommand> cmds = new List<ExecuteCommand>();
            foreach (var item in args)
            {
                cmds.Add(_Document.CreateCommand(item.Name, item.Parameters));
            }

            return _Context.ExecuteTransaction(cmds);
        }

        /// <summary>
        /// 执行一组数据库操作。
        /// </summary>
        public MultiNonQueryResult ExecuteTransaction(params TransactionArgument[] args)
        {
            // Without the cast, the array would bind back to this params overload and call itself
            // endlessly.
            return ExecuteTransaction((IEnumerable<TransactionArgument>)args);
        }

        void IDisposable.Dispose()
        {
            // This is an explicit interface implementation, so Close is reached only through an
            // IDisposable reference, such as a using statement, and not through a DbContext-typed
            // variable.
            _Context.Close();
        }
    }
}
