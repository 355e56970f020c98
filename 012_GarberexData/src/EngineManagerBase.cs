using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;

namespace Garberex.Data
{
    /// <summary>
    /// 表示一组引擎管理器的基类。
    /// </summary>
    /// <typeparam name="TEngine">引擎的类型。</typeparam>
    /// <typeparam name="TCommand">执行命令的类型。</typeparam>
    public abstract class EngineManagerBase<TEngine, TCommand> : ExecuteEventObjectBase<TCommand>, IEnumerable<TEngine>
        where TEngine : class
        where TCommand:ExecuteCommandBase
    {
        /// <summary>
        /// 指示当前是一个 Business 引擎。
        /// </summary>
        public const string SourceBusiness = "Business";
        /// <summary>
        /// 指示当前是一个 History 引擎。
        /// </summary>
        public const string SourceHistory = "History";
        /// <summary>
        /// 指示当前是一个 Platform 引擎。
        /// </summary>
        public const string SourcePlatform = "Platform";
        /// <summary>
        /// 内部的引擎管理器。
        /// </summary>
        Dictionary<string, TEngine> _internalManager= new Dictionary<string, TEngine>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// 指示当前是一个 Business 引擎。
        /// </summary>
        TEngine _Business;
        /// <summary>
        /// 获取标识为 Business 的引擎。
        /// </summary>
        public TEngine Business { get { return _Business; } }
        /// <summary>
        /// 获取已添加的引擎数。
        /// </summary>
        public int Count { get { return _internalManager.Count; } }
        /// <summary>
        /// 指示当前是一个 History 引擎。
        /// </summary>
        TEngine _History;
        /// <summary>
        /// 获取标识为 History 的引擎。
        /// </summary>
        public TEngine History { get { return _History; } }
        /// <summary>
        /// 获取引擎的名集合。
        /// </summary>
        public IEnumerable<string> Names { get { return _internalManager.Keys; } }
        /// <summary>
        /// 指示当前是一个 Platform 引擎。
        /// </summary>
        TEngine _Platform;
        /// <summary>
        /// 获取标识为 Platform 的引擎。
        /// </summary>
        public TEngine Platform { get { return _Platform; } }
        /// <summary>
        /// 获取指定名称的引擎。
        /// </summary>
        public TEngine this[string name]
        {
            get
            {
                TEngine engine;
                // Lookup ignores case. An unknown name throws instead of returning null, and a
                // null name throws from the dictionary.
                if (_internalManager.TryGetValue(name, out engine)) {
                    return engine;
                }
                throw new ArgumentException("无法找到标识为“" + name + "”的引擎。", "name");
            }
        }
        /// <summary>
        /// 清理引擎管理器中的所有引擎。
        /// </summary>
        public virtual void Clear()
        {
            // Shortcuts and dictionary are reset together, so Business, History and Platform never
            // point at an engine that is no longer held.
            _Business =default(TEngine);
            _History = default(TEngine);
            _Platform = default(TEngine);
            _internalManager.Clear();
        }
        /// <summary>
        /// 返回一个循环访问的枚举数的枚举器。
        /// </summary>
        IEnumerator<TEngine> IEnumerable<TEngine>.GetEnumerator()
        {
            // The dictionary's value enumerator implements IEnumerator<TEngine>, so the cast
            // always succeeds; the order is not specified.
            return (IEnumerator<TEngine>)_internalManager.Values.GetEnumerator();
        }
        /// <summary>
        /// 返回一个循环访问的枚举数的枚举器。
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return (IEnumerator)_internalManager.Values.GetEnumerator();
        }
        /// <summary>
        /// 添加一个引擎。
        /// </summary>
        protected virtual void AddEngine(string name, TEngine engine) {
            // The switch compares case-sensitively, unlike the dictionary: "business" is stored
            // and found by the indexer but does not set Business.
            switch (name)
            {
                case SourceBusiness :
                    _Business = engine; break;
                case SourceHistory:
                    _History = engine; break;
                case SourcePlatform:
                    _Platform = engine; break;
            }
            // A name already present, ignoring case, makes Add throw ArgumentException.
            _internalManager.Add(name, engine);
        }
    }
}
