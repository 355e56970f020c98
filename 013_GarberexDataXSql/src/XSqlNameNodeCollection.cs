using System;
using System.Collections.Generic;

namespace Garberex.Data.XSql
{
    /// <summary>
    /// 表示 xsql 节点的命名节点集合
    /// </summary>
    /// <typeparam name="TNameNode">节点类型</typeparam>
    /// <remarks>
    /// 实现此类可让其它节点根据命名设置参数
    /// </remarks>
    public abstract class XSqlNameNodeCollection<TNameNode> : ICollection<TNameNode>
        where TNameNode : class, IXSqlName
    {
        private readonly Dictionary<string, TNameNode> Inner;

        /// <summary>
        /// 以名称为索引检索节点
        /// </summary>
        /// <param name="name">节点名称</param>
        /// <returns>在集合中索引节点 TNameNode</returns>
        public TNameNode this[string name]
        {
            get
            {
                // An empty name is rejected like null, because Add never stores a node under an
                // empty name.
                if (string.IsNullOrEmpty(name))
                    throw new ArgumentNullException(nameof(name));

                // Reads take the same lock as Add and Remove, so a lookup never sees the
                // dictionary halfway through a change.
                lock (Inner)
                {
                    if (Inner.TryGetValue(name, out TNameNode node))
                        return node;
                }

                // A missing name gives null rather than KeyNotFoundException, so callers must
                // check the result.
                return null;
            }
        }

        /// <summary>
        /// 使用指定的初始容量初始化 XSqlNameNodeCollection 类的新实例
        /// </summary>
        /// <param name="capacity">此集合最初可存储的节点数</param>
        public XSqlNameNodeCollection(int capacity)
        {
            // Names are compared with the current culture and ignoring case, so "Id" and "ID"
            // share one slot, and the match can change with the thread's culture.
            Inner = new Dictionary<string, TNameNode>(capacity, StringComparer.CurrentCultureIgnoreCase);
        }

        /// <summary>
        /// 将一个节点添加进集合
        /// </summary>
        /// <param name="node">要添加的节点</param>
        /// <exception cref="System.ArgumentNullException">节点为null。</exception>
        /// <exception cref="System.ArgumentNullException">节点的名称为null。</exception>
        public void Add(TNameNode node)
        {
            if (node == null)
                throw new ArgumentNullException(nameof(node));
            if (string.IsNullOrEmpty(node.Name))
                throw new ArgumentNullException("node.Name");

            lock (Inner)
            {
                // Uses the indexer rather than Dictionary.Add, so a second node with the same name
                // replaces the first instead of throwing.
                Inner[node.Name] = node;
            }
        }

        /// <summary>
        /// 将节点从集合中移除
        /// </summary>
        /// <param name="node">要移除的节点</param>
        /// <returns>如果 node 删除成功则为 true，如果未在集合中找到 node 则为 false</returns>
        /// <exception cref="System.ArgumentNullException">节点为null。</exception>
        public bool Remove(TNameNode node)
        {
            if (node == null)
                throw new ArgumentNullException(nameof(node));

            // Removal goes by the node's name, so any node stored under that name is removed, even
            // if it is a different instance.
            return Remove(node.Name);
        }

        /// <summary>
        /// 将节点从集合中移除
        /// </summary>
        /// <param name="name">要移除的节点名称</param>
        /// <returns>如果 node 删除成功则为 true，如果未在集合中找到 node 则为 false</returns>
        /// <exception cref="System.ArgumentNullException">节点名称为null。</exception>
        public bool Remove(string name)
        {
            if (string.IsNullOrEmpty(name))
                throw new ArgumentNullException(nameof(name));

            lock (Inner)
            {
                return Inner.Remove(name);
            }
        }

        /// <summary>
        /// 从集合中移除所有节点
        /// </summary>
        public void Clear()
        {
            // Clear, Contains, Count, CopyTo and enumeration do not take the lock, so they can run
            // while another thread is changing the dictionary.
            Inner.Clear();
        }

        /// <summary>
        /// 确定集合中是否包含特定节点
        /// </summary>
        /// <param name="item">要检索的节点</param>
        /// <returns>如果节点包含在此集合中，则为 true，否则为 false</returns>
        public bool Contains(TNameNode item)
        {
            // Searches every value by equality, so the cost grows with the number of nodes, unlike
            // a lookup by name.
            return Inner.ContainsValue(item);
        }

        /// <summary>
        /// 确定集合中是否包含指定名称的节点
        /// </summary>
        /// <param name="name">要检索的节点名称</param>
        /// <returns>如果节点包含在此集合中，则为 true，否则为 false</returns>
        public bool Contains(string name)
        {
            // A null name makes the dictionary throw ArgumentNullException, and an empty name
            // returns false.
            return Inner.ContainsKey(name);
        }

        /// <summary>
        /// 获取集合中 Node 的节点数
        /// </summary>
        public int Count
        {
            get { return Inner.Count; }
        }

        /// <summary>
        /// 返回一个循环访问集合的枚举器
        /// </summary>
        /// <returns>可用于循环访问集合的 IEnumerator</returns>
        IEnumerator<TNameNode> IEnumerable<TNameNode>.GetEnumerator()
        {
            // The enumerator is bound to the live dictionary, so adding or removing nodes during a
            // loop makes the next step throw.
            return Inner.Values.GetEnumerator();
        }

        /// <summary>
        /// 返回一个循环访问集合的枚举器
        /// </summary>
        /// <returns>可用于循环访问集合的 IEnumerator</returns>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return Inner.Values.GetEnumerator();
        }

        /// <summary>
        /// 从指定的数组索引处开始，将将各项复制到 System.Array（System.Array） 
        /// </summary>
        /// <param name="array">作为从 System.Collections.Generic.ICollection`1 复制的元素的目标位置的一维 System.Array。System.Array 必须具有从零开始的索引。</param>
        /// <param name="arrayIndex">array 中从零开始的索引，在此处开始复制</param>
        /// <exception cref="System.ArgumentNullException">array 为 null。</exception>
        /// <exception cref="System.ArgumentOutOfRangeException">
        /// <para>arrayIndex 小于零。</para>
        /// </exception>
        /// <exception cref="System.ArgumentException"> 数组中从 arrayIndex 到目标 array 末尾的可用空间大于源 System.Collections.Generic.ICollection`1 中的元素数</exception>
        void ICollection<TNameNode>.CopyTo(TNameNode[] array, int arrayIndex)
        {
            // Values are copied in dictionary order, which is not guaranteed to match insertion
            // order.
            Inner.Values.CopyTo(array, arrayIndex);
        }

        /// <summary>
        /// 获取一个值，该值指示 System.Collections.Generic.ICollection`1 是否为只读。
        /// </summary>
        bool ICollection<TNameNode>.IsReadOnly
        {
            get { return false; }
        }
    }
}
