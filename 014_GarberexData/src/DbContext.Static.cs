/*
 * Gives each model type static access to named SQL statements. Each closed generic Db<TModel>
 * holds one shared document, found lazily through XSqlManager.Find<TModel>, which writes back
 * through the Document setter. Every Execute method turns a statement name and its parameters into
 * a command with Document.CreateCommand and runs it on My.Engine. Context instead wraps the same
 * document in a new DbContext bound to the document's engine context. TransactionArgument carries
 * one name and parameter set for the transaction methods.
 */
using System;
using Garberex.Expressions;
using System.Collections.Generic;
using Garberex.Data.XSql;

namespace Garberex.Data
{
    /// <summary>
    /// 为模型提供静态的数据库操作。
    /// </summary>
    public class Db<TModel> where TModel : class, IModelLoadable, new()
    {
        private static readonly object SyncObject = new object();
        /// <summary>
        /// Static fields in a generic class exist once per closed type, so each model type has its
        /// own document. The field is null until it is set or found.
        /// </summary>
        private static IXSqlDocument _Document;

        internal bool HasDocument
        {
            get { return _Document != null; }
        }

        /// <summary>
        /// 为模型提供静态的数据库执行文档。
        /// </summary>
        public static IXSqlDocument Document
        {
            get
            {
                if (_Document == null)
                {
                    lock (SyncObject)
                    {
                        // Checked again inside the lock so that only one thread runs the lookup.
                        // Find<TModel> assigns through the setter below, which takes SyncObject
                        // again; that nested lock succeeds because Monitor locks are reentrant on
                        // the owning thread.
                        if (_Document == null)
                        {
                            XSqlManager.Find<TModel>();
                        }
                    }
                }

                // When no document is registered or configured for the model, Find leaves the
                // field null. This getter then returns null, and the next read tries the lookup
                // again.
                return _Document;
            }
            set
            {
                if (_Document != value)
                {
                    lock (SyncObject)
                    {
                        if (_Document != value) _Document = value;
                    }
                }
            }
        }

        /// <summary>
        /// 为模型提供静态的数据库执行上下文。
        /// </summary>
        public static DbContext<TModel> Context
        {
            // A new DbContext is built on every read of this property.
            get { return new DbContext<TModel>(Document); }
        }

        /// <summary>
        /// 执行数据库查询字段操作。
        /// </summary>
        public static Result<List<TModel>> ExecuteModels(string name, XSqlParameterCollection parameters = null)
        {
            // Runs on My.Engine, not on the document's own engine. A null Document fails here with
            // a NullReferenceException when CreateCommand is called.
            return My.Engine.ExecuteModels<TModel>(Document.CreateCommand(name, parameters));
        }

        /// <summary>
        /// 执行数据库查询单一字段操作。
        /// </summary>
        public static Result<TModel> ExecuteModel(string name, XSqlParameterCollection parameters = null)
        {
            return My.Engine.ExecuteModel<TModel>(Document.CreateCommand(name, parameters));
        }

        /// <summary>
        /// 执行数据库查询第一行第一列的操作。
        /// </summary>
        public static ScalarResult ExecuteScalar(string name, XSqlParameterCollection parameters = null)
        {
            return My.Engine.ExecuteScalar(Document.CreateCommand(name, parameters));
        }

        /// <summary>
        /// 执行数据库事务操作。
        /// </summary>
        public static NonQueryResult ExecuteNonQuery(string name, XSqlParameterCollection parameters = null)
        {
            return My.Engine.ExecuteNonQuery(Document.CreateCommand(name, parameters));
        }

        /// <summary>
        /// 执行数据库操作，并返回数据集合。
        /// </summary>
        public static TableResult ExecuteTable(string name, XSqlParameterCollection parameters = null)
        {
            return My.Engine.ExecuteTable(Document.CreateCommand(name, parameters));
        }

        /// <summary>
        /// 执行数据库操作，并返回数据表集合。
        /// </summary>
        public static DataSetResult ExecuteDataSet(string name, XSqlParameterCollection parameters = null)
        {
            return My.Engine.ExecuteDataSet(Document.CreateCommand(name, parameters));
        }

        /// <summary>
        /// 执行一组数据库操作。
        /// </summary>
        public static MultiNonQueryResult ExecuteTransaction(IEnumerable<TransactionArgument> args)
        {
            // Every command is built before any of them runs. If CreateCommand throws for one
            // argument, the whole batch stops before the engine sees it.
            List<ExecuteCommand> cmds = new List<ExecuteCommand>();
            foreach (var item in args)
            {
                cmds.Add(Document.CreateCommand(item.Name, item.Parameters));
            }

            return My.Engine.ExecuteTransaction(cmds);
        }

        /// <summary>
        /// 执行一组数据库操作。
        /// </summary>
        public static MultiNonQueryResult ExecuteTransaction(params TransactionArgument[] args)
        {
            // The cast selects the IEnumerable overload. Without it, the array would bind to this
            // params overload again and recurse without end.
            return ExecuteTransaction((IEnumerable<TransactionArgument>)args);
        }

    }

    /// <summary>
    /// 表示一个数据库操作的参数。
    /// </summary>
    public class TransactionArgument
    {

        private string _Name;
        private XSqlParameterCollection _Parameters;

        /// <summary>
        /// 获取或设置数据库语句的名称。
        /// </summary>
        public string Name
        {
            get { return _Name; }
            set { _Name = value; }
        }

        /// <summary>
        /// Never returns null. A missing collection, including one passed as null to the
        /// constructor, is replaced by an empty one on first read, and that one is kept.
        /// </summary>
        public XSqlParameterCollection Parameters
        {
            get
            {
                if (_Parameters == null)
                {
                    _Parameters = new XSqlParameterCollection();
                }

                return _Parameters;
            }
        }

        public TransactionArgument() { }
        public TransactionArgument(string name, XSqlParameterCollection parameters)
        {
            this._Name = name;
            this._Parameters = parameters;
        }
    }
}
