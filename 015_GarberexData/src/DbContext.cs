/*
 * Runs named XSql commands the way Db does, but through one QueryContext held by the instance
 * rather than through the engine directly. Calls made on the same DbContext therefore share that
 * context. Disposing the instance closes it. Commands are still built by the document, from a
 * command name and parameters.
 */
using System;
using System.Collections.Generic;
using Garberex.Data.XSql;

namespace Garberex.Data
{
    public class DbContext<TModel> : IDisposable
        where TModel : class, IModelLoadable, new()
    {

        private QueryContext _Context;
        private IXSqlDocument _Document;

        public QueryContext Context
        {
            get { return this._Context; }
        }

        public IXSqlDocument Document
        {
            get { return this._Document; }
        }

        /// <summary>
        /// When document is null, a null context is passed on rather than reading document.Engine.
        /// </summary>
        public DbContext(IXSqlDocument document)
            : this(document, document == null ? null : document.Engine.Context)
        {
        }

        /// <summary>
        /// A caller can supply an existing QueryContext here instead of the engine's default one.
        /// </summary>
        public DbContext(IXSqlDocument document, QueryContext queryContext)
        {
            this._Document = document;
            this._Context = queryContext;
        }

        public Result<List<TModel>> ExecuteModels(string name, XSqlParameterCollection parameters = null)
        {
            return _Context.ExecuteModels<TModel>(_Document.CreateCommand(name, parameters));
        }

        public Result<TModel> ExecuteModel(string name, XSqlParameterCollection parameters = null)
        {
            return _Context.ExecuteModel<TModel>(_Document.CreateCommand(name, parameters));
        }

        public ScalarResult ExecuteScalar(string name, XSqlParameterCollection parameters = null)
        {
            return _Context.ExecuteScalar(_Document.CreateCommand(name, parameters));
        }

        public NonQueryResult ExecuteNonQuery(string name, XSqlParameterCollection parameters = null)
        {
            return _Context.ExecuteNonQuery(_Document.CreateCommand(name, parameters));
        }

        public TableResult ExecuteTable(string name, XSqlParameterCollection parameters = null)
        {
            return _Context.ExecuteTable(_Document.CreateCommand(name, parameters));
        }

        public DataSetResult ExecuteDataSet(string name, XSqlParameterCollection parameters = null)
        {
            return _Context.ExecuteDataSet(_Document.CreateCommand(name, parameters));
        }

        /// <summary>
        /// Builds the whole command list first, then gives it to the held context in a single
        /// ExecuteTransaction call.
        /// </summary>
        public MultiNonQueryResult ExecuteTransaction(IEnumerable<TransactionArgument> args)
        {
            var commands = new List<ExecuteCommand>();

            foreach (var arg in args)
            {
                commands.Add(this._Document.CreateCommand(arg.Name, arg.Parameters));
            }

            return this._Context.ExecuteTransaction(commands);
        }

        public MultiNonQueryResult ExecuteTransaction(params TransactionArgument[] args)
        {
            // The cast selects the IEnumerable overload and avoids calling this method again.
            return this.ExecuteTransaction((IEnumerable<TransactionArgument>)args);
        }

        /// <summary>
        /// Because this is an explicit interface implementation, Dispose is reached only through
        /// IDisposable, for example by a using block. It closes the context whether or not this
        /// instance created it.
        /// </summary>
        void IDisposable.Dispose()
        {
            this._Context.Close();
        }
    }

}
