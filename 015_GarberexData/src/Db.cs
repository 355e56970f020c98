/*
 * Gives each model type a static entry point that runs named XSql commands. On first use it looks
 * up the model's configured XSql element and keeps it. Each Execute method asks the element's
 * document to build an ExecuteCommand from a command name and parameters, then hands that command
 * to the document's engine. Because the fields are static in a generic class, every closed
 * Db<TModel> has its own cached element and its own lock.
 */
using System.Collections.Generic;
using Garberex.Data.XSql;

namespace Garberex.Data
{
    public class Db<TModel> where TModel : class , IModelLoadable, new()
    {
        /// <summary>
        /// Static members of a generic type exist once per TModel, so Db&lt;A&gt; and Db&lt;B&gt;
        /// each lock on a different object.
        /// </summary>
        private static readonly object SyncObject = new object();

        private static XSqlElement _Element;

        public static IXSqlDocument Document
        {
            get
            {
                if (_Element == null)
                {
                    lock (SyncObject)
                    {
                        // The second null check inside the lock stops two threads that both saw
                        // null from each calling XSqlSetting.Get.
                        if (_Element == null)
                        {
                            _Element = XSqlSetting.Get<TModel>();
                            // When no element is configured for TModel, nothing is cached, so the
                            // next read of Document runs the lookup again.
                            if (_Element == null)
                                return null;
                        }
                    }
                }

                // Reading Document on the element registers its XSql file on the first call (see
                // XSqlElement.Document).
                return _Element.Document;
            }
        }

        public static DbContext<TModel> Context
        {
            get
            {
                // Each read builds a new DbContext bound to the engine's Context, so the caller
                // must keep and dispose the instance it got rather than read this property again.
                return new DbContext<TModel>(Document);
            }
        }

        public static Result<List<TModel>> ExecuteModels(string name, XSqlParameterCollection parameters = null)
        {
            return Document.Engine.ExecuteModels<TModel>(Document.CreateCommand(name, parameters));
        }

        public static Result<TModel> ExecuteModel(string name, XSqlParameterCollection parameters = null)
        {
            return Document.Engine.ExecuteModel<TModel>(Document.CreateCommand(name, parameters));
        }

        public static ScalarResult ExecuteScalar(string name, XSqlParameterCollection parameters = null)
        {
            return Document.Engine.ExecuteScalar(Document.CreateCommand(name, parameters));
        }

        public static NonQueryResult ExecuteNonQuery(string name, XSqlParameterCollection parameters = null)
        {
            return Document.Engine.ExecuteNonQuery(Document.CreateCommand(name, parameters));
        }

        public static TableResult ExecuteTable(string name, XSqlParameterCollection parameters = null)
        {
            return Document.Engine.ExecuteTable(Document.CreateCommand(name, parameters));
        }

        public static DataSetResult ExecuteDataSet(string name, XSqlParameterCollection parameters = null)
        {
            return Document.Engine.ExecuteDataSet(Document.CreateCommand(name, parameters));
        }

        /// <summary>
        /// Every command is built before any is run, so an error in building a later command
        /// happens before the engine starts the transaction.
        /// </summary>
        public static MultiNonQueryResult ExecuteTransaction(IEnumerable<TransactionArgument> args)
        {
            var commands = new List<ExecuteCommand>();

            foreach (var arg in args)
            {
                commands.Add(Document.CreateCommand(arg.Name, arg.Parameters));
            }

            return Document.Engine.ExecuteTransaction(commands);
        }

        public static MultiNonQueryResult ExecuteTransaction(params TransactionArgument[] args)
        {
            // The cast makes the call bind to the IEnumerable overload; without it this method
            // would call itself.
            return ExecuteTransaction((IEnumerable<TransactionArgument>)args);
        }
    }

}
