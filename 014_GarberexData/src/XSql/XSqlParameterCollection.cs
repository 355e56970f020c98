/*
 * Keeps XSqlParameter objects in a dictionary keyed by name, ignoring case under the current
 * culture, and offers Add and AddArray helpers that return the collection for chaining. An
 * optional internal NameConverter rewrites names for indexer lookups and bind-item creation, and
 * its presence marks the collection as dynamic-bind. Add, Remove and Contains use names as given,
 * without the converter. A separate stack lets callers push expression argument arrays and pop
 * them in last-in, first-out order.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Text;

namespace Garberex.Data.XSql
{
    public class XSqlParameterCollection : ICollection<XSqlParameter>
    {
        internal event Func<string, string> NameConverter;

        #region
        /// <summary>
        /// Keys are parameter names, so one name, ignoring case, maps to at most one parameter.
        /// </summary>
        readonly Dictionary<string, XSqlParameter> Inner;

        public XSqlParameterCollection() : this(4) { }
        readonly object ExpressionParrametersSyncObject = new object();

        public XSqlParameterCollection(int capacity)
        {
            // With this comparer, "Id" and "ID" address the same entry.
            Inner = new Dictionary<string, XSqlParameter>(capacity, StringComparer.CurrentCultureIgnoreCase);
        }

        string GetName(string name)
        {
            if (NameConverter != null)
            {
                name = NameConverter(name);
                // A converter that returns null or empty stops the lookup with
                // ArgumentNullException instead of searching for an empty key.
                if (string.IsNullOrEmpty(name)) throw new ArgumentNullException("NameConvert");
            }
            return name;
        }


        /// <summary>
        /// A miss returns null rather than throwing. The indexer is virtual so a subclass can
        /// supply missing parameters.
        /// </summary>
        public virtual XSqlParameter this[string name]
        {
            get
            {
                XSqlParameter p;
                if (Inner.TryGetValue(GetName(name), out p))
                    return p;
                return null;
            }
        }
        
        /// <summary>
        /// Null comes back both when no parameter matches and when the match holds a null Value.
        /// </summary>
        public object GetValue(string name)
        {
            XSqlParameter p = this[name];
            if (p != null) return p.Value;
            return null;
        }

        internal bool IsDynamicBind { get { return NameConverter != null; } }

        internal XSqlBindItem CreateBindItem(string expression)
        {
            XSqlBindItem item = new XSqlBindItem(expression);
            if (NameConverter != null)
            {
                // The converter renames the parsed bind-item name only when a converter is
                // attached.
                item.Name = NameConverter(item.Name);
            }
            return item;
        }

        /// <summary>
        /// Each typed overload casts its array to IEnumerable so that all of them share the general
        /// AddArray.
        /// </summary>
        public XSqlParameterCollection AddArray(string name, params string[] values)
        {
            return AddArray(name, (IEnumerable)values);
        }

        public XSqlParameterCollection AddArray(string name, params int[] values)
        {
            return AddArray(name, (IEnumerable)values);
        }

        public XSqlParameterCollection AddArray(string name, params double[] values)
        {
            return AddArray(name, (IEnumerable)values);
        }

        public XSqlParameterCollection AddArray(string name, params decimal[] values)
        {
            return AddArray(name, (IEnumerable)values);
        }

        public XSqlParameterCollection AddArray(string name, params object[] values)
        {
            return AddArray(name, (IEnumerable)values);
        }

        public XSqlParameterCollection AddArray<T>(string name, params T[] values)
        {
            return AddArray(name, (IEnumerable)values);
        }

        /// <summary>
        /// For example, AddArray("ids", 1, 2, 3) adds "ids" holding the whole array, plus
        /// "ids_0"=1, "ids_1"=2 and "ids_2"=3. An empty sequence adds only "ids". A null sequence
        /// adds "ids" with a null Value, after which the foreach throws NullReferenceException.
        /// </summary>
        public XSqlParameterCollection AddArray(string name, IEnumerable values)
        {
            int index = 0;
            XSqlParameter p = new XSqlParameter(name, values);
            Add(p);
            foreach (var item in values)
            {
                // Element parameters use the default bind setting, and a DBNull element is stored
                // as null.
                p = new XSqlParameter(name + "_" + index++, item);
                Add(p);
            }
            return this;
        }

        public XSqlParameterCollection Add(string name, object value)
        {
            Add(new XSqlParameter(name, value));
            return this;
        }

        public XSqlParameterCollection Add(string name, object value, bool isBind)
        {
            Add(new XSqlParameter(name, value, isBind));
            return this;
        }

        public void Add(XSqlParameter item)
        {
            if (item == null) throw new ArgumentNullException("item");
            if (string.IsNullOrEmpty(item.Name)) throw new ArgumentNullException("item.Name");
            // Indexer assignment replaces an existing entry with the same name, ignoring case,
            // instead of throwing.
            Inner[item.Name] = item;
        }

        public bool Remove(XSqlParameter item)
        {
            if (item == null) throw new ArgumentNullException("item");
            // Removal goes by name only, so a different instance that shares the name, ignoring
            // case, is also removed.
            return Inner.Remove(item.Name);
        }

        public bool Remove(string name)
        {
            // A null name makes the dictionary throw ArgumentNullException.
            return Inner.Remove(name);
        }

        public void Clear()
        {
            Inner.Clear();
        }

        public bool Contains(string name)
        {
            return Inner.ContainsKey(name);
        }

        public bool Contains(XSqlParameter item)
        {
            if (item == null) throw new ArgumentNullException("item");
            // Like Remove, this matches by name only, not by instance.
            return Inner.ContainsKey(item.Name);
        }

        public int Count
        {
            get { return Inner.Count; }
        }

        void ICollection<XSqlParameter>.CopyTo(XSqlParameter[] array, int arrayIndex)
        {
            // Copies parameters in the dictionary's enumeration order.
            Inner.Values.CopyTo(array, arrayIndex);
        }

        bool ICollection<XSqlParameter>.IsReadOnly
        {
            get { return false; }
        }
        #endregion

        #region IEnumerable
        IEnumerator<XSqlParameter> IEnumerable<XSqlParameter>.GetEnumerator()
        {
            // The enumeration order is the dictionary's, which is not guaranteed to be insertion
            // order.
            return Inner.Values.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return Inner.Values.GetEnumerator();
        }
        #endregion

        /// <summary>
        /// This stays null until the first push, and PopExpressionParrameters treats null
        /// differently from an empty stack.
        /// </summary>
        Stack<object[]> _expressionParrameters;

        internal void PushExpressionParrameters(object[] parameters)
        {
            if (_expressionParrameters == null)
            {
                lock (ExpressionParrametersSyncObject)
                {
                    _expressionParrameters = new Stack<object[]>();
                }
            }
            _expressionParrameters.Push(parameters);
        }

        internal object[] PopExpressionParrameters()
        {
            // If nothing was ever pushed, this throws ArgumentException. If every pushed array has
            // already been popped, it returns null. Otherwise it returns the most recently pushed
            // array.
            if (_expressionParrameters == null) throw new ArgumentException("未定义的表达式参数！", "expression");
            if (_expressionParrameters.Count == 0) return null;
            return _expressionParrameters.Pop();
        }

        public override string ToString()
        {
            var s = new System.Text.StringBuilder();
            // Writes one line per parameter, each in the XSqlParameter.ToString format.
            foreach (var p in Inner.Values)
            {
                s.AppendLine(p.ToString());
            }
            return s.ToString();
        }
    }


}
