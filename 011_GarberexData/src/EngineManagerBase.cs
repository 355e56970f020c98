/*
 * Keeps named query engines in a dictionary whose keys ignore case. Engines registered under the
 * three well-known names are also mirrored into the Business, History and Platform fields for
 * direct access. Derived managers register engines through AddEngine, and callers read them
 * through the indexer, Names, Count or enumeration. Clear resets the dictionary and the three
 * fields together.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Garberex.Data
{
    /// <summary>提供支持多引擎查询操作中基础的引擎管理器的实现。</summary>
    /// <typeparam name="TEngine">表示查询引擎。</typeparam>
    /// <typeparam name="TCommand">表示命令类型，它必须是 ExecuteCommandBase 派生类。</typeparam>
    public abstract class EngineManagerBase<TEngine, TCommand> : ExecuteEventObjectBase<TCommand>, IEnumerable<TEngine>
        where TEngine : class
        where TCommand : ExecuteCommandBase
    {
        /// <summary>Business 数据引擎标识。</summary>
        public const string SourceBusiness = "Business";
        /// <summary>History 数据引擎标识。</summary>
        public const string SourceHistory = "History";
        /// <summary>Platform 数据引擎标识。</summary>
        public const string SourcePlatform = "Platform";
        /// <summary>内部管理器对象。</summary>
        private Dictionary<String, TEngine> _internalManager = new Dictionary<String, TEngine>(StringComparer.OrdinalIgnoreCase);
        /// <summary>Business 查询引擎。</summary>
        private TEngine _Business;
        /// <summary>如果有配置 History 查询引擎时，则会包含查询历史记录所需要用到的查询引擎。</summary>
        private TEngine _History;
        /// <summary>Platform 数据引擎。</summary>
        private TEngine _Platform;

        /// <summary>初始化 EngineManagerBase&lt;TEngine, TCommand&gt; 类的新实例。</summary>
        protected EngineManagerBase() { }

        /// <summary>获取 Business 数据引擎。</summary>
        public TEngine Business
        {
            get { return this._Business; }
        }
        /// <summary>获取查询引擎的数量。</summary>
        public int Count
        {
            get { return this._internalManager.Count; }
        }
        /// <summary>获取 History 数据引擎。</summary>
        public TEngine History
        {
            get { return this._History; }
        }
        /// <summary>获取所有的查询引擎的标识名称。</summary>
        public IEnumerable<String> Names
        {
            // Returns the dictionary's live key view, so later additions or a Clear show up in it.
            get { return this._internalManager.Keys; }
        }
        /// <summary>获取 Platform 数据引擎。</summary>
        public TEngine Platform
        {
            get { return this._Platform; }
        }
        /// <summary>获取指定标识名称的查询引擎。</summary>
        /// <param name="name">表示查询引擎的标识名称。</param>
        /// <exception cref="System.ArgumentException">如果未将指定的标识名称添加到管理器内部时引发。
        /// </exception>
        public TEngine this[String name]
        {
            get
            {
                TEngine result;
                // Lookup ignores case, so "business" finds an engine added as "Business". A null
                // name makes TryGetValue throw ArgumentNullException instead of the
                // ArgumentException below.
                if (this._internalManager.TryGetValue(name, out result))
                {
                    return result;
                }
                throw new ArgumentException("无法找到标识为“" + name + "”的引擎。", "name");
            }
        }

        /// <summary>清除内部的哈希表中的所有查询引擎。</summary>
        public virtual void Clear()
        {
            // The shortcut fields are cleared along with the dictionary, so after Clear they no
            // longer return the removed engines.
            this._Business = null;
            this._History = null;
            this._Platform = null;
            this._internalManager.Clear();
        }
        /// <summary>返回一个循环访问集合的枚举数。</summary>
        /// <returns>可用于循环访问集合的 IEnumerator&lt;TEngine&gt; 对象。</returns>
        IEnumerator<TEngine> IEnumerable<TEngine>.GetEnumerator()
        {
            // Enumerates the engine values only, not the names; Names gives the keys.
            return this._internalManager.Values.GetEnumerator();
        }
        /// <summary>返回一个循环访问集合的枚举数。</summary>
        /// <returns>可用于循环访问集合的 System.Collections.IEnumerator 对象。</returns>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return this._internalManager.Values.GetEnumerator();
        }
        /// <summary>向哈希表中添加一个指定的查询引擎。</summary>
        /// <param name="name">添加到哈希表中的查询引擎标识。</param>
        /// <param name="engine">添加到哈希表中的查询引擎。</param>
        /// <exception cref="System.ArgumentException">哈希表中已存在同样的键。</exception>
        /// <exception cref="System.ArgumentNullException">键为空。</exception>
        protected virtual void AddEngine(String name, TEngine engine)
        {
            String key = name;
            // A null name skips the switch and falls through to Add, which throws
            // ArgumentNullException.
            if (key != null)
            {
                // The switch compares exactly and is case-sensitive, so "business" is stored in
                // the dictionary but leaves the Business field unset.
                switch (key)
                {
                    case SourceBusiness:
                        this._Business = engine;
                        break;
                    case SourceHistory:
                        this._History = engine;
                        break;
                    case SourcePlatform:
                        this._Platform = engine;
                        break;
                }
            }
            // Add throws ArgumentException when the name is already present, ignoring case. For
            // example, adding "PLATFORM" after "Platform" throws.
            this._internalManager.Add(name, engine);
        }
    }
}
