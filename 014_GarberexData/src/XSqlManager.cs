/*
 * Keeps a process-wide cache of XSql documents, keyed case-insensitively by a name that is usually
 * a model type's full name, and connects them to Db<TModel>. Register loads a file into the cache
 * once per name. Find returns a cached document, or registers a file on My.Engine when XSqlPackage
 * maps the name to a path. The generic Register, Find and Remove variants also set or clear
 * Db<TModel>.Document. Create builds a document from an XML string without caching it. Every
 * access to the document cache goes through SyncObject.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Garberex.Expressions;

namespace Garberex.Data
{
    /// <summary>
    /// 管理 XSql 文档和查询语句。
    /// </summary>
    public static class XSqlManager
    {
        private static readonly object SyncObject = new object();
        private static readonly Dictionary<string, XSql.IXSqlDocument> _Documents = new Dictionary<string, XSql.IXSqlDocument>(StringComparer.CurrentCultureIgnoreCase);
        /// <summary>
        /// Uses the default, case-sensitive comparer, unlike _Documents, and is handed out directly
        /// with no locking here.
        /// </summary>
        private static readonly Dictionary<string, UserFunction> _Functions = new Dictionary<string, UserFunction>();

        /// <summary>
        /// 获取所有用户函数源。
        /// </summary>
        public static Dictionary<string, UserFunction> Functions
        {
            get { return _Functions; }
        }

        /// <summary>
        /// 获取所有的 XSql 文档 。
        /// </summary>
        public static IEnumerable<XSql.IXSqlDocument> Documents
        {
            get { return _Documents.Values; }
        }

        /// <summary>
        /// 使用模型类型注册一个 XSql 文档到查询引擎工厂，并设置为该模型的静态文档。
        /// </summary>
        public static XSql.IXSqlDocument Register<TModel>(this QueryEngineBase engine, string path) where TModel : class, IModelLoadable, new()
        {
            var document = Register(engine, typeof(TModel), path);
            // Assigned even when the name was already registered; in that case it is the cached
            // document, not one read from path.
            Db<TModel>.Document = document;

            return document;
        }

        /// <summary>
        /// 使用路径注册一个 XSql 文档到查询引擎工厂。
        /// </summary>
        public static XSql.IXSqlDocument Register(this QueryEngineBase engine, string fullName, string path)
        {
            if (engine == null) throw new ArgumentNullException("engine");
            if (string.IsNullOrEmpty(path)) throw new ArgumentNullException("path");
            if (string.IsNullOrEmpty(fullName)) throw new ArgumentNullException("fullName");
            // The file check runs before the cache lookup, so a missing file throws even when the
            // name is already cached.
            if (!File.Exists(path)) throw new FileNotFoundException("未找到 XSql 文档。", path);

            XSql.IXSqlDocument document;

            lock (SyncObject)
            {
                // Only the first registration of a name loads a file. Later calls with another
                // path or engine get the cached document back. If Load throws, nothing is added to
                // the cache.
                if (!_Documents.TryGetValue(fullName, out document))
                {
                    var doc = new XSql.XSqlDocument(engine);
                    doc.Load(path);
                    doc.Name = fullName;
                    // The name is set before the document becomes visible in the cache.
                    _Documents.Add(fullName, doc);

                    document = doc;
                }
            }

            return document;
        }

        /// <summary>
        /// 使用类型注册一个 XSql 文档到查询引擎工厂。
        /// </summary>
        public static XSql.IXSqlDocument Register(this QueryEngineBase engine, Type type, string path)
        {
            if (type == null) throw new ArgumentNullException("type");

            return Register(engine, type.FullName, path);
        }

        /// <summary>
        /// 使用 Xml 字符串创建一个 XSql 文档。
        /// </summary>
        public static XSql.IXSqlDocument Create(this QueryEngineBase engine, string xml)
        {
            if (engine == null) throw new ArgumentNullException("engine");
            if (string.IsNullOrEmpty(xml)) throw new ArgumentNullException("xml");

            var document = new XSql.XSqlDocument(engine);
            // Not added to the cache, so Find cannot return it and Clear does not affect it.
            document.LoadXml(xml);

            return document;
        }

        /// <summary>
        /// 从查询引擎工厂中移除模型的 XSql 文档，并清除该模型的静态文档。
        /// </summary>
        public static void Remove<TModel>() where TModel : class, IModelLoadable, new()
        {
            Remove(typeof(TModel));
            // Clearing the static field makes the next read of Db<TModel>.Document call Find
            // again. That reloads the file from its configured path while XSqlPackage still maps
            // the type.
            Db<TModel>.Document = null;
        }

        public static void Remove(Type type)
        {
            Remove(type.FullName);
        }

        /// <summary>
        /// 从查询引擎工厂中移除一个 XSql 文档。
        /// </summary>
        public static void Remove(string fullName)
        {
            lock (SyncObject)
            {
                _Documents.Remove(fullName);
            }
        }

        public static XSql.IXSqlDocument Find(string fullName)
        {
            lock (SyncObject)
            {
                XSql.IXSqlDocument document;
                if (_Documents.TryGetValue(fullName, out document))
                {
                    return document;
                }
            }

            // Looked up outside the lock. If another thread registers the same name meanwhile,
            // Register sees it under its own lock and returns that document instead of loading a
            // second copy.
            string path = Garberex.Data.XSqlPackage.Get(fullName);

            // A name with no configured path gives null rather than an exception.
            if (path == null) return null;

            return Register(My.Engine, fullName, path);
        }

        /// <summary>
        /// 查找模型的 XSql 文档，找到时设置为该模型的静态文档。
        /// </summary>
        public static XSql.IXSqlDocument Find<TModel>() where TModel : class, IModelLoadable, new()
        {
            var document = Find(typeof(TModel).FullName);
            if (document != null)
            {
                // The setter compares references, so a document that is already the static one is
                // not assigned again.
                Db<TModel>.Document = document;
            }

            return document;
        }

        public static Data.XSql.IXSqlDocument Find(Type type)
        {
            return Find(type.FullName);
        }

        public static void Clear()
        {
            lock (SyncObject)
            {
                // Db<TModel>.Document fields that are already filled keep their documents; only
                // later Find and Register calls see the empty cache.
                _Documents.Clear();
            }
        }

    }
}
