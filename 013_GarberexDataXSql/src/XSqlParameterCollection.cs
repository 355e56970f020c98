/*
 * Stores query parameters by exact, case-sensitive name and layers a case-insensitive table of
 * temporary name redirections on top, so that lookups and placeholders for a loop variable reach
 * the parameter of the current element. It also keeps a stack of expression argument arrays, which
 * expression nodes pop one per evaluation.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Garberex.Data.XSql
{
    /// <summary>
    /// 定义查询参数集合。
    /// </summary>
    public class XSqlParameterCollection : ICollection<XSqlParameter>
    {
        /// <summary>
        /// Keys use the default comparer, so names here are case-sensitive while the redirection
        /// table is not.
        /// </summary>
        private readonly Dictionary<string, XSqlParameter> Inner;

        /// <summary>
        /// 初始化 <see cref="Garberex.Data.XSql.XSqlParameterCollection"/> 类的新实例。
        /// </summary>
        public XSqlParameterCollection()
            : this(4)
        {
            
        }

        /// <summary>
        /// 使用指定的初始容量，初始化 <see cref="Garberex.Data.XSql.XSqlParameterCollection"/> 类的新实例。
        /// </summary>
        /// <param name="capacity">集合的初始容量。</param>
        public XSqlParameterCollection(int capacity)
        {
            Inner = new Dictionary<string, XSqlParameter>(capacity);
        }

        /// <summary>
        /// Maps a name as written in the SQL to the name actually stored; while any entry exists
        /// the collection counts as dynamically bound.
        /// </summary>
        private Dictionary<string, string> _bindNames = new Dictionary<string, string>(StringComparer.CurrentCultureIgnoreCase);
        /// <summary>
        /// 使用指定参数名称，获取参数。
        /// </summary>
        /// <param name="name">参数的名称。</param>
        /// <returns>要获取的参数。</returns>
        public XSqlParameter this[string name]
        {
            get
            {
                string bindName = null;
                // With a redirection from id to id_0, both this["id"] and this["ID"] return the
                // id_0 parameter; if id_0 is absent the result is null, with no fallback to a
                // parameter called id.
                if (_bindNames.Count > 0)
                    _bindNames.TryGetValue(name, out bindName);
                XSqlParameter param;
                if (Inner.TryGetValue(bindName ?? name, out param))
                    return param;
                return null;
            }
        }
        /// <summary>
        /// Resolves names the same way as the indexer and returns the value, or null when nothing
        /// matches, so a missing parameter and a null value look the same.
        /// </summary>
        public object GetValue(string name)
        {
            string bindName = null;
            if (_bindNames.Count > 0)
                _bindNames.TryGetValue(name, out bindName);
            XSqlParameter param;
            if (Inner.TryGetValue(bindName ?? name, out param))
                return param.Value;
            return null;
        }

        public bool IsDynamicBind
        {
            get { return _bindNames.Count > 0; }
        }
        /// <summary>
        /// Replaces any earlier redirection for the same name; RemoveBind deletes the entry
        /// outright rather than restoring a previous target.
        /// </summary>
        public void AddBind(string name, string newName)
        {
            _bindNames[name] = newName;
        }

        public void RemoveBind(string name)
        {
            _bindNames.Remove(name);
        }

        public XSqlBindItem CreateBindItem(string expression)
        {
            XSqlBindItem item = new XSqlBindItem(expression);
            string dvName;
            // The parsed name is swapped for its redirection target, so the emitted placeholder
            // names the element parameter, such as id_0.
            if (_bindNames.TryGetValue(item.Name, out dvName))
            {
                item.Name = dvName;
            }
            return item;
        }

        #region ICollection<XSqlParameter> 成员
        /// <summary>
        /// 使用指定参数名称和值，创建查询参数并将其加入集合。
        /// </summary>
        /// <param name="name">参数的名称。</param>
        /// <param name="value">参数的值。</param>
        /// <returns>要添加到集合中的查询参数。</returns>
        public XSqlParameter Add(string name, object value)
        {
            // Parameters added this way are marked as bound.
            XSqlParameter param = new XSqlParameter(name, value);
            Add(param);
            return param;
        }

        /// <summary>
        /// 使用指定参数名称和值，创建查询参数并将其加入集合。
        /// </summary>
        /// <param name="name">参数的名称。</param>
        /// <param name="value">参数的值。</param>
        /// <param name="isBind">是否绑定值。</param>
        /// <returns>要添加到集合中的查询参数。</returns>
        public XSqlParameter Add(string name, object value,bool isBind)
        {
            XSqlParameter param = new XSqlParameter(name, value,isBind);
            Add(param);
            return param;
        }

        /// <summary>
        /// 将指定的查询参数加入集合。
        /// </summary>
        /// <param name="item">要添加到集合中的查询参数。</param>
        public void Add(XSqlParameter item)
        {
            if (item == null) throw new ArgumentNullException("item");
            // An empty or null name throws ArgumentNullException as well.
            if (string.IsNullOrEmpty(item.Name)) throw new ArgumentNullException("item.Name");

            // A second parameter with the same name replaces the first instead of throwing.
            Inner[item.Name] = item;
        }

        /// <summary>
        /// 移除集合中指定的查询参数。
        /// </summary>
        /// <param name="item">要从集合中移除的查询参数。</param>
        public bool Remove(XSqlParameter item)
        {
            if (item == null) throw new ArgumentNullException("item");

            // Removal is by name, so whatever parameter holds that name is removed, not only this
            // instance.
            return Inner.Remove(item.Name);
        }

        /// <summary>
        /// 使用指定参数名称，移除集合中指定的参数。
        /// </summary>
        /// <param name="name">参数的名称。</param>
        public bool Remove(string name)
        {
            return Inner.Remove(name);
        }

        /// <summary>
        /// 移除集合中的所有参数。
        /// </summary>
        public void Clear()
        {
            // Only the parameters are cleared; redirections and pushed expression arrays remain.
            Inner.Clear();
        }

        /// <summary>
        /// 使用指定参数名称，指定的查询参数是否在集合中。
        /// </summary>
        /// <param name="name">参数的名称。</param>
        /// <returns> 指定的查询参数在集合中，则为 true；否则为 false。</returns>
        public bool Contains(string name)
        {
            // Checks stored names directly, ignoring redirections.
            return Inner.ContainsKey(name);
        }

        /// <summary>
        /// 指定的查询参数是否在集合中。
        /// </summary>
        /// <param name="item">要在集合中定位的查询参数。</param>
        /// <returns> 指定的查询参数在集合中，则为 true；否则为 false。</returns>
        public bool Contains(XSqlParameter item)
        {
            if (item == null) throw new ArgumentNullException("item");

            // Like Remove, matching is by name only.
            return Inner.ContainsKey(item.Name);
        }

        /// <summary>
        /// 获取参数个数。
        /// </summary>
        public int Count
        {
            get { return Inner.Count; }
        }

        void ICollection<XSqlParameter>.CopyTo(XSqlParameter[] array, int arrayIndex)
        {
            Inner.Values.CopyTo(array, arrayIndex);
        }

        bool ICollection<XSqlParameter>.IsReadOnly
        {
            get { return false; }
        }
        #endregion

        #region IEnumerable<XSqlParameter> 成员

        IEnumerator<XSqlParameter> IEnumerable<XSqlParameter>.GetEnumerator()
        {
            // Enumeration covers stored parameters only, not redirections.
            return Inner.Values.GetEnumerator();
        }

        #endregion

        #region IEnumerable 成员

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return Inner.Values.GetEnumerator();
        }

        #endregion

        private Stack<object[]> _expressionParrameters;
        private readonly object ExpressionParrametersSyncObject = new object();
        public void PushExpressionParrameters(object[] parameters)
        {
            // Only the creation of the stack is locked; pushes and pops themselves are not.
            if (_expressionParrameters == null)
            {
                lock (ExpressionParrametersSyncObject)
                {
                    _expressionParrameters = new Stack<object[]>();
                }
            }
            _expressionParrameters.Push(parameters);
        }
        public object[] PopExpressionParrameters()
        {
            if (_expressionParrameters == null)
                throw new ArgumentException("未定义的表达式参数！", "expression");
            return _expressionParrameters.Pop();
        }

        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            // One line per parameter, such as #{id} : 5 <Int32>.
            foreach (XSqlParameter param in Inner.Values)
            {
                builder.AppendLine(param.ToString());
            }
            return builder.ToString();
        }
    }
}
