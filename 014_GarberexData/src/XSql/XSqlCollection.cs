/*
 * Holds nodes keyed by their Name, in a dictionary whose keys compare case-insensitively under the
 * current culture. XSqlCollection is the concrete form for IXSqlNode. The indexer, Add and both
 * Remove methods lock on the dictionary itself, while Clear, Contains, Count and enumeration read
 * it directly.
 */
using System;
using System.Collections.Generic;
using System.My;

namespace Garberex.Data.XSql
{
    /// <summary>
    /// 一个保存节点的集合。
    /// </summary>
    public abstract class XSqlNameNodeCollection<TNameNode> : ICollection<TNameNode> where TNameNode : class, IXSqlName
    {
        /// <summary>
        /// 获取指定名称的节点。
        /// </summary>
        public TNameNode this[string name]
        {
            get
            {
                // A null or empty name throws. An unknown name returns null instead of throwing.
                if (string.IsNullOrEmpty(name)) throw new ArgumentNullException("name");

                TNameNode node;

                lock (Inner)
                {
                    if (Inner.TryGetValue(name, out node)) return node;
                }

                return default(TNameNode);
            }
        }

        private readonly Dictionary<string, TNameNode> Inner;

        /// <summary>
        /// 创建对象的新实例。
        /// </summary>
        public XSqlNameNodeCollection(int capacity)
        {
            Inner = new Dictionary<string, TNameNode>(capacity, StringComparer.CurrentCultureIgnoreCase);
        }

        /// <summary>
        /// 添加一个节点。
        /// </summary>
        public void Add(TNameNode node)
        {
            if (node == null) throw new ArgumentNullException("node");
            if (string.IsNullOrEmpty(node.Name)) throw new ArgumentNullException("node.Name");

            lock (Inner)
            {
                // Indexer assignment replaces an existing node whose name matches, ignoring case,
                // instead of throwing as Dictionary.Add would. In that case Count does not change.
                Inner[node.Name] = node;
            }
        }

        /// <summary>
        /// 从集合中移除指定的节点。
        /// </summary>
        public bool Remove(TNameNode node)
        {
            if (node == null) throw new ArgumentNullException("node");

            // Removal goes by name, so it removes whichever node currently holds that name, even a
            // different instance. A node with an empty name throws from Remove(string).
            return Remove(node.Name);
        }

        /// <summary>
        /// 从集合中移除指定名称的节点。
        /// </summary>
        public bool Remove(string name)
        {
            if (string.IsNullOrEmpty(name)) throw new ArgumentNullException("name");

            lock (Inner)
            {
                return Inner.Remove(name);
            }
        }

        /// <summary>
        /// 清空集合中的所有节点。
        /// </summary>
        public void Clear()
        {
            Inner.Clear();
        }

        /// <summary>
        /// 检查特定节点是否在集合内。
        /// </summary>
        public bool Contains(TNameNode node)
        {
            // Searches the values one by one, using the node type's default equality.
            return Inner.ContainsValue(node);
        }

        /// <summary>
        /// 检查名称为的name节点是否存在集合内。
        /// </summary>
        public bool Contains(string name)
        {
            // Uses the same case-insensitive comparison as the indexer. A null name makes the
            // dictionary throw.
            return Inner.ContainsKey(name);
        }

        /// <summary>
        /// 当前集合的数量。
        /// </summary>
        public int Count
        {
            get { return Inner.Count; }
        }

        IEnumerator<TNameNode> IEnumerable<TNameNode>.GetEnumerator()
        {
            // Yields the nodes only, in dictionary order, which is not guaranteed to match the
            // order they were added.
            return Inner.Values.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return Inner.Values.GetEnumerator();
        }

        void ICollection<TNameNode>.CopyTo(TNameNode[] array, int arrayIndex)
        {
            Inner.Values.CopyTo(array, arrayIndex);
        }

        bool ICollection<TNameNode>.IsReadOnly
        {
            get { return false; }
        }

    }

    /// <summary>
    /// 一个保存节点的集合。
    /// </summary>
    public class XSqlCollection : XSqlNameNodeCollection<IXSqlNode>, IXSqlNodeCollection
    {
        public XSqlCollection(int capacity)
            : base(capacity)
        {
        }
    }
}
