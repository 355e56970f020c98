/*
 * Holds one configured connection. CreateEngine records the provider, builds an engine from the
 * provider and the element's Path, and registers that engine under the element's Name. The Engine
 * property later looks the engine up by that same Name, so CreateEngine has to run before Engine
 * is read.
 */
using System;
using System.Collections.Generic;

namespace Garberex.Data.XSql
{
    public class XSqlConnection : XSqlElementBase
    {
        private string _Provider;

        public string Provider
        {
            get { return this._Provider; }
        }

        public QueryEngineBase Engine
        {
            get { return Garberex.Data.EngineManagerBase<Garberex.Data.QueryEngineBase, Garberex.Data.ExecuteCommand>.Manager[base.Name]; }
        }

        internal QueryEngineBase CreateEngine(string provider)
        {
            // The element's Path is the exception message, so the error points to the
            // configuration entry.
            if (provider == null)
                throw new ArgumentNullException("provider", this.Path);

            this._Provider = provider;

            // A null engine here, meaning the provider could not be used, is reported the same way
            // as a null provider.
            QueryEngineBase engine = QueryEngineBase.Create(provider, base.Path);

            if (engine == null)
                throw new ArgumentNullException("provider", this.Path);

            Manager.Add(base.Name, engine);

            return engine;
        }
    }

    /// <summary>
    /// Connections are keyed case-insensitively under the current culture.
    /// </summary>
    public class XSqlConnectionCollection : Dictionary<string, XSqlConnection>
    {
        internal XSqlConnectionCollection() : base(StringComparer.CurrentCultureIgnoreCase) { }
    }
}
