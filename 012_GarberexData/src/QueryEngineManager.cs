/*
 * Registers query engines under names and stamps each engine with its name and this manager before
 * storing it. The Business, History and Platform names also fill the matching shortcut properties.
 */
using System;
using System.Data.Common;

namespace Garberex.Data
{
    /// <summary>
    /// 表示一个数据库引擎管理器。
    /// </summary>
    public class QueryEngineManager : EngineManagerBase<QueryEngineBase, ExecuteCommand> { 
        /// <summary>
        /// 初始化 QueryEngineManager 的新实例。
        /// </summary>
        public QueryEngineManager() { }
        /// <summary>
        /// 在查询引擎管理器中添加一个查询引擎。
        /// </summary>
        public void Add(string name, QueryEngineBase query) {
            if (string.IsNullOrEmpty(name)) throw new ArgumentNullException("name");
            query._Name = name;
            query._Manager = this;
            base.AddEngine(name,query);
        }
    }
}
