/*
 * Provides a collection of nodes keyed by their Name, backed by a dictionary that compares names
 * case-insensitively under the current culture. Adding a node whose name is already present
 * replaces the old node. A lookup that misses returns null. The indexer, Add and Remove lock on
 * the inner dictionary; Clear, Contains, Count and enumeration read it without that lock.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Garberex.Data.XSql
{
    public abstract class XSqlNameNodeCollection<TNameNode> : ICollection<TNameNode>, IEnumerable<TNameNode> where TNameNode : class, IXSqlName
    {
        /// <summary>
        /// The key is the node's Name at the time it was added; renaming the node later does not
        /// change its key.
        /// </summary>
        private readonly Dictionary<string, TNameNode> Inner;
        public TNameNode this[string name]
        {
            get
            {
                // An empty name also throws ArgumentNullException, not only null.
                if (string.IsNullOrEmpty(name))
                    throw new ArgumentNullException("name");

                TNameNode node;
                lock (this.Inner)
                {
                    if (this.Inner.TryGetValue(name, out node))
                        return node;
                }
                return default(TNameNode);
            }
        }
        public XSqlNameNodeCollection(int capacity)
        {
            // With this comparer, "Users" and "USERS" are the same key, and the result can depend
            // on the thread's current culture.
            this.Inner = new Dictionary<string, TNameNode>(capacity, StringComparer.CurrentCultureIgnoreCase);
        }
        public void Add(TNameNode node)
        {
            if (node == null)
                throw new ArgumentNullException("node");

            if (string.IsNullOrEmpty(node.Name))
                throw new ArgumentNullException("node.Name");

            lock (this.Inner)
            {
                // Assigning through the indexer replaces any node with the same name instead of
                // throwing, so Count stays the same in that case.
                Inner[node.Name] = node;
            }
        }
        public bool Remove(TNameNode node)
        {
            if (node == null)
                throw new ArgumentNullException("node");

            // Removal goes by name, so whatever node is stored under that name is removed, even if
            // it is not this instance.
            return this.Remove(node.Name);
        }
        public bool Remove(string name)
        {
            if (string.IsNullOrEmpty(name))
                throw new ArgumentNullException("name");

            lock (this.Inner)
            {
                return Inner.Remove(name);
            }
        }
        public void Clear()
        {
            this.Inner.Clear();
        }
        public bool Contains(TNameNode node)
        {
            // ContainsValue checks every stored node in turn, unlike the name lookup below.
            return this.Inner.ContainsValue(node);
        }
        public bool Contains(string name)
        {
            return this.Inner.ContainsKey(name);
        }
        public int Count
        {
            get { return this.Inner.Count; }
        }

        IEnumerator<TNameNode> IEnumerable<TNameNode>.GetEnumerator()
        {
            return this.Inner.Values.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.Inner.Values.GetEnumerator();
        }

        void ICollection<TNameNode>.CopyTo(TNameNode[] array, int arrayIndex)
        {
            this.Inner.Values.CopyTo(array, arrayIndex);
        }

        bool ICollection<TNameNode>.IsReadOnly
        {
            get { return false; }
        }
    }

    /// <summary>
    /// The concrete collection used for IXSqlNode items.
    /// </summary>
    public class XSqlCollection : XSqlNameNodeCollection<IXSqlNode>, IXSqlNodeCollection
    {
        public XSqlCollection(int capacity) : base(capacity) { }
    }
}
