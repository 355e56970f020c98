/*
 * Keeps parameters in two structures that must stay in step: an ordered list for enumeration and a
 * case-insensitive name map for lookup. Every parameter enters through Add, which makes this
 * collection its owner. A later rename then reaches ChangedName here so the map follows. The
 * object-array and object constructors go through ParameterCollection, whose keys are parsed here
 * into name, direction and size.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;

namespace Garberex.Data
{
    /// <summary>
    /// 表示 SQL 语句执行时的参数集合。参数按加入的顺序保存，按名称查找时不区分大小写。
    /// </summary>
    [Serializable]
    public class ExecuteParameterCollection : IEnumerable<ExecuteParameter>
    {
        private readonly List<ExecuteParameter> _Items = new List<ExecuteParameter>();
        private readonly Dictionary<string, ExecuteParameter> _Names = new Dictionary<string, ExecuteParameter>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// 初始化空的 ExecuteParameterCollection。
        /// </summary>
        public ExecuteParameterCollection() { }

        /// <summary>
        /// 使用指定的参数初始化 ExecuteParameterCollection。
        /// </summary>
        public ExecuteParameterCollection(params ExecuteParameter[] parameters)
        {
            if (parameters != null) foreach (ExecuteParameter parameter in parameters) Add(parameter);
        }

        /// <summary>
        /// 使用“名称, 值, 名称, 值 ...”的序列初始化 ExecuteParameterCollection（名称的格式见 <see cref="ParameterCollection"/>）。
        /// </summary>
        public ExecuteParameterCollection(object[] keysAndValues) : this(new ParameterCollection(keysAndValues)) { }

        /// <summary>
        /// 将实例（通常是匿名实例）的每个可读属性转换为名为“@属性名”的参数；<see cref="AnonymousParameter"/> 类型的属性带有方向和大小。
        /// </summary>
        public ExecuteParameterCollection(object objectInstance) : this(new ParameterCollection(objectInstance)) { }

        private ExecuteParameterCollection(ParameterCollection parameters)
        {
            foreach (KeyValuePair<string, object> item in parameters) Add(CreateParameter(item.Key, item.Value));
        }

        /// <summary>
        /// 由“[i|io|o|rv]@name[@size]”或“name”形式的键创建参数（与 ParameterCollection 的键相同）。
        /// </summary>
        private static ExecuteParameter CreateParameter(string key, object value)
        {
            ExecuteParameter parameter = new ExecuteParameter();
            // Example: "io@count@4" splits into io, count and 4, giving the name @count,
            // InputOutput and size 4. "@id" splits into an empty prefix and id, giving @id with
            // the direction untouched. "id" has no @ and is used unchanged.
            string[] parts = key.Split('@');
            if (parts.Length == 1)
            {
                parameter.Name = key;
            }
            else if (parts.Length <= 3)
            {
                parameter.Name = "@" + parts[1];
                // Prefixes other than io, o and rv, including i and an empty prefix, leave
                // Direction as the new parameter already has it.
                switch (parts[0].ToLower())
                {
                    case "io": parameter.Direction = ParameterDirection.InputOutput; break;
                    case "o": parameter.Direction = ParameterDirection.Output; break;
                    case "rv": parameter.Direction = ParameterDirection.ReturnValue; break;
                }
                // When CastTo yields null for the size part, the size falls back to 50.
                if (parts.Length == 3) parameter.Size = parts[2].CastTo<int>() ?? 50;
            }
            else throw new ArgumentException("参数名" + key + "错误！请以\"[ I | IO | O | RV]@name@size\"作为格式。");
            parameter.Value = value;
            return parameter;
        }

        /// <summary>
        /// 获取参数的个数。
        /// </summary>
        public int Count { get { return _Items.Count; } }

        /// <summary>
        /// 获取指定名称的参数，不存在时返回 null。
        /// </summary>
        public ExecuteParameter this[string name]
        {
            get
            {
                ExecuteParameter parameter;
                // A null name returns null here instead of reaching the dictionary, which would
                // throw.
                return name != null && _Names.TryGetValue(name, out parameter) ? parameter : null;
            }
        }

        /// <summary>
        /// 添加一个参数；同名（不区分大小写）的参数已存在时引发 ArgumentException。
        /// </summary>
        public void Add(ExecuteParameter parameter)
        {
            if (parameter == null) throw new ArgumentNullException("parameter");
            // The name map is filled first, so a duplicate name throws before the list changes and
            // the two stay in step. A null Name also throws at this point.
            _Names.Add(parameter.Name, parameter);
            _Items.Add(parameter);
            // Owner lets the parameter report later renames through ChangedName.
            parameter.Owner = this;
        }

        /// <summary>
        /// 由 <see cref="ExecuteParameter.Name"/> 在改名之前调用，使集合按新名称找到该参数。
        /// </summary>
        internal void ChangedName(string oldName, string newName)
        {
            ExecuteParameter parameter;
            if (oldName == null || !_Names.TryGetValue(oldName, out parameter)) return;
            // A change only in letter case is allowed, since the map already holds that key
            // case-insensitively; the old entry is removed and added again under the new spelling.
            // The list needs no change because it holds the same object.
            if (!string.Equals(oldName, newName, StringComparison.OrdinalIgnoreCase) && _Names.ContainsKey(newName))
                throw new ArgumentException("已存在名为“" + newName + "”的参数。", "newName");
            _Names.Remove(oldName);
            _Names.Add(newName, parameter);
        }

        /// <summary>
        /// 创建一个含有每个参数副本的新集合。
        /// </summary>
        public ExecuteParameterCollection Clone()
        {
            ExecuteParameterCollection result = new ExecuteParameterCollection();
            // Adding the copies through Add makes the new collection their owner, so renaming a
            // copy does not touch this collection's map.
            foreach (ExecuteParameter parameter in _Items) result.Add((ExecuteParameter)parameter.Clone());
            return result;
        }

        public IEnumerator<ExecuteParameter> GetEnumerator() { return _Items.GetEnumerator(); }

        IEnumerator IEnumerable.GetEnumerator() { return _Items.GetEnumerator(); }
    }
}
