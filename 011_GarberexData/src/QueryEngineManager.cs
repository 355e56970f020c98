/*
 * Registers QueryEngineBase instances by name, linking each engine back to this manager before it
 * is stored.
 */
using System;

namespace Garberex.Data
{
    /// <summary>提供数据引擎的管理功能。</summary>
    public class QueryEngineManager : EngineManagerBase<QueryEngineBase, ExecuteCommand>
    {
        /// <summary>初始化 QueryEngineManager 类的新实例。</summary>
        public QueryEngineManager() { }

        /// <summary>将指定的查询引擎添加到管理器中。</summary>
        /// <param name="name">添加到管理器中的查询引擎名称，此名称必须为一个唯一的名称，否则将引发异常。</param>
        /// <param name="query">添加到管理器中的查询引擎，这个查询引擎为可选引擎，请根据需要进行设置。</param>
        /// <exception cref="System.ArgumentNullException">键 name 为空。</exception>
        public void Add(String name, QueryEngineBase query)
        {
            // An empty name is rejected here as well as null, although the base dictionary would
            // accept an empty-string key.
            if (String.IsNullOrEmpty(name)) throw new ArgumentNullException("name");
            query._Name = name;
            query._Manager = this;
            this.AddEngine(name, query);
        }
    }
}
