/*
 * Reads an XML settings file that maps type full names to XSql file paths, which XSqlManager.Find
 * consults for names not yet cached. Load replaces the whole map under SyncObject. Get reads the
 * map and returns null before any load or for an unknown name. Refresh empties the map and the
 * XSqlManager cache before loading again, so later Find calls read documents from the new paths.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.IO;
using Garberex.Expressions;

namespace Garberex.Data
{
    /// <summary>
    /// 获取XSql文件路径组件。
    /// </summary>
    public static class XSqlPackage
    {
        private static Dictionary<string, string> TypePaths;
        private static readonly object SyncObject = new object();
        private static string _SettingPath;

        /// <summary>
        /// 配置文件的路径。
        /// </summary>
        public static string SettingPath
        {
            get { return _SettingPath; }
        }

        /// <summary>
        /// 获取类型对应的XSql文件路径。
        /// </summary>
        public static string Get(string fullName)
        {
            if (fullName == null) throw new ArgumentNullException("fullName");

            string path = null;
            lock (SyncObject)
            {
                // TypePaths stays null until Load has run.
                if (TypePaths != null) TypePaths.TryGetValue(fullName, out path);
            }

            return path;
        }

        /// <summary>
        /// 获取类型对应的XSql文件路径。
        /// </summary>
        public static string Get(Type type)
        {
            if (type == null) throw new ArgumentNullException("type");

            return Get(type.FullName);
        }

        /// <summary>
        /// 获取类型对应的模型XSql文件路径。
        /// </summary>
        public static string Get<TModel>()
        {
            return Get(typeof(TModel));
        }

        /// <summary>
        /// 加载并解析 XSql 语句配置文件。
        /// </summary>
        public static void Load(string path)
        {
            if (path == null) throw new ArgumentNullException("path");
            if (!Path.IsPathRooted(path)) path = Path.GetFullPath(path);

            // Recorded before the file is parsed, so a load that throws still changes the path
            // Refresh() will use.
            _SettingPath = path;

            lock (SyncObject)
            {
                var doc = new XmlDocument();
                doc.Load(path);

                // The capacity comes from the root's child count. Keys compare case-insensitively
                // under the current culture.
                TypePaths = new Dictionary<string, string>(doc.DocumentElement.ChildNodes.Count, StringComparer.CurrentCultureIgnoreCase);
                string dir = Path.GetDirectoryName(path);
                foreach (XmlNode node in doc.DocumentElement.ChildNodes)
                {
                    // Each child of the root element needs both a path and a type attribute. When
                    // one is missing, the attribute indexer returns null and reading Value throws
                    // NullReferenceException.
                    string pth = node.Attributes["path"].Value;
                    // Only relative paths on elements named xsql are joined to the settings file's
                    // folder. With settings in /app/conf and path sql/User.xml, the result is
                    // /app/conf/sql/User.xml. Other element names keep their path unchanged.
                    if (node.Name == "xsql" && !Path.IsPathRooted(pth))
                    {
                        pth = Path.Combine(dir, pth);
                    }

                    // A type listed twice makes Add throw ArgumentException, and the partly filled
                    // map stays in place.
                    TypePaths.Add(node.Attributes["type"].Value, pth);
                }
            }
        }

        /// <summary>
        /// 重新加载和解析 XSql 语句配置文件。
        /// </summary>
        public static void Refresh()
        {
            // Uses the last path given to Load. Before any Load it is null, and the overload below
            // throws ArgumentNullException.
            Refresh(_SettingPath);
        }

        /// <summary>
        /// 重新加载和解析 XSql 语句配置文件。
        /// </summary>
        public static void Refresh(string path)
        {
            if (path == null) throw new ArgumentNullException("path");

            if (TypePaths != null)
            {
                lock (SyncObject)
                {
                    if (TypePaths != null) TypePaths.Clear();
                }
            }

            // Clearing the cache stops Find from returning documents registered from the old
            // paths; they are loaded again on demand.
            XSqlManager.Clear();
            Load(path);
        }
    }
}
