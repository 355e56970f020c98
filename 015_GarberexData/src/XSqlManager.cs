/*
 * Keeps a process-wide cache of loaded XSql documents, keyed case-insensitively by full name,
 * which is usually a model type's FullName. Register loads a file on an engine and stores the
 * result under that name, replacing any earlier entry. Find checks the cache first; on a miss it
 * falls back to the configured XSqlElement and registers that element's file. Create parses XML
 * text into a document without caching it. Remove and Clear only drop entries from the cache.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.IO;
using System.Xml.Linq;
using System.Xml.XPath;
using System.Linq.Expressions;
using Garberex.Data.XSql;
using Garberex.Expressions;

namespace Garberex.Data
{
    //XSqlManager
    //管理和缓存XSql文档
    public static class XSqlManager
    {
        /// <summary>
        /// Guards every access to _Documents made by this class.
        /// </summary>
        private static readonly object SyncObject = new object();

        internal static readonly Dictionary<string, IXSqlDocument> _Documents = new Dictionary<string, IXSqlDocument>(StringComparer.CurrentCultureIgnoreCase);

        /// <summary>
        /// Functions uses the default comparer, so its names are case-sensitive, unlike document
        /// names; the dictionary is handed out directly with no lock.
        /// </summary>
        private static readonly Dictionary<string, UserFunction> _Functions = new Dictionary<string, UserFunction>();
        /// <summary>
        /// 获取函数集
        /// </summary>
        public static Dictionary<string, UserFunction> Functions
        {
            get { return XSqlManager._Functions; }
        }
        /// <summary>
        /// 获取已加载的XSqlDocument对象集
        /// </summary>
        public static IEnumerable<IXSqlDocument> Documents
        {
            // Returns the dictionary's live Values view, not a copy.
            get { return _Documents.Values; }
        }
        /// <summary>
        /// 加载XSqlDocument对象集
        /// </summary>
        /// <param name="engine"></param>
        /// <param name="path"></param>
        /// <returns></returns>
        public static IXSqlDocument Register<TModel>(this QueryEngineBase engine, string path) where TModel : class, IModelLoadable, new()
        {
            // Keys the document by typeof(TModel).FullName through the Type overload.
            var doc= engine.Register(typeof(TModel), path);
            return doc;
        }

        public static IXSqlDocument Register(this QueryEngineBase engine, string fullName, string path)
        {
            if (engine == null)
                throw new ArgumentNullException("engine");
            if (string.IsNullOrEmpty(path))
                throw new ArgumentNullException("path");
            if (string.IsNullOrEmpty(fullName))
                throw new ArgumentNullException("fullName");
            // Arguments and the file are checked before the lock is taken.
            if (!File.Exists(path))
                throw new FileNotFoundException("未找到 XSql 文档。", path);

            XSqlDocument doc;

            // Loading happens inside the lock, so registrations run one at a time. If Load throws,
            // the dictionary is not changed and any earlier entry stays.
            lock (SyncObject)
            {
                doc = new XSqlDocument(engine);
                doc.Load(path);
                doc.Name = fullName;
                doc.Path = path;

                // Replaces an existing entry under the same name; code already holding the old
                // instance keeps using it.
                _Documents[fullName] = doc;

                return doc;
            }
        }

        public static IXSqlDocument Register(this QueryEngineBase engine, Type type, string path)
        {
            if (type == null)
                throw new ArgumentNullException("type");

            // The key is the type's FullName, which includes its namespace.
            return engine.Register(type.FullName, path);
        }

        /// <summary>
        /// 加载XSqlDocument对象
        /// </summary>
        /// <param name="engine"></param>
        /// <param name="xml"></param>
        /// <returns></returns>
        public static IXSqlDocument Create(this QueryEngineBase engine, string xml)
        {
            if (engine == null)
                throw new ArgumentNullException("engine");
            if (string.IsNullOrEmpty(xml))
                throw new ArgumentNullException("xml");

            // The document is not added to _Documents, so Find cannot return it.
            XSqlDocument doc = new XSqlDocument(engine);
            doc.LoadXml(xml);

            return doc;
        }


        public static void Remove<TModel>() where TModel : class, IModelLoadable, new()
        {
            XSqlManager.Remove(typeof(TModel));
        }

        public static void Remove(Type type)
        {
            XSqlManager.Remove(type.FullName);
        }

        public static void Remove(string fullName)
        {
            lock (SyncObject)
            {
                // Removing a name that is not present does nothing.
                _Documents.Remove(fullName);
            }
        }

        /// <summary>
        /// 根据全名获取对应的XSqlDocument,未找到则返回 null
        /// </summary>
        /// <param name="fullName"></param>
        /// <returns></returns>
        public static IXSqlDocument Find(string fullName)
        {
            IXSqlDocument doc;

            lock (SyncObject)
            {
                // The cache is checked under the lock; configuration is consulted only on a miss.
                if (_Documents.TryGetValue(fullName, out doc))
                    return doc;
            }

            // Returns null when no element is configured under this name.
            XSqlElement element = XSqlSetting.Get(fullName);
            if (element == null)
                return null;

            // Registers under the requested fullName, using the element's connection engine and
            // file path.
            var result = XSqlManager.Register(element.Connection.Engine, fullName, element.Path);
            return result;
        }

        public static IXSqlDocument Find<TModel>() where TModel : class, IModelLoadable, new()
        {
            return XSqlManager.Find(typeof(TModel).FullName);
        }

        public static IXSqlDocument Find(Type type)
        {
            return XSqlManager.Find(type.FullName);
        }

        /// <summary>
        /// 清空加载的XSqlDocument
        /// </summary>
        public static void Clear()
        {
            // Only this cache is cleared; an XSqlElement that already holds its own document keeps
            // it.
            lock (SyncObject)
            {
                _Documents.Clear();
            }
        }
    }

}
