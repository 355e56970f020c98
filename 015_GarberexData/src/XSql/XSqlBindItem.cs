using System;

namespace Garberex.Data.XSql
{
    /// <summary>
    /// XSql 绑定项信息
    /// </summary>
    class XSqlBindItem
    {
        string _Name;
        readonly string _Type;
        int _Size;

        /// <summary>
        /// 获取绑定的名称
        /// </summary>
        public string Name
        {
            get
            {
                return _Name;
            }
            internal set
            {
                _Name = value;
            }
        }

        /// <summary>
        /// 获取绑定的数据类型
        /// </summary>
        /// <remarks>
        /// 为空的时候，说明不需要绑定参数
        /// </remarks>
        public string Type
        {
            get
            {
                return _Type;
            }
        }

        /// <summary>
        /// 获取绑定参数的大小
        /// </summary>
        public int Size
        {
            get
            {
                return _Size;
            }
        }

        /// <summary>
        /// 获取是否绑定参数
        /// </summary>
        public bool IsBind
        {
            get
            {
                // A null type counts as bound here, since only the literal "none" switches binding
                // off.
                return _Type != "none";
            }
        }

        /// <summary>
        /// 初始化绑定项实例
        /// </summary>
        /// <exception cref="System.ArgumentNullException"><paramref name="expression"/> 参数为空.</exception>
        internal XSqlBindItem(string expression)
        {
            if (expression == null) throw new ArgumentNullException("expression");
            // Text not in the #{...} form is used whole as the name and leaves the type null, so
            // conversion is skipped.
            if (expression.StartsWith("#{") && expression.EndsWith("}"))
            {
                // Commas split name, type and size, so a name cannot contain a comma.
                string[] t = expression.Split(',');
                _Name = t[0].Trim();
                if (t.Length == 1)
                {
                    // "#{id}" has no comma, so the leading "#{" and trailing "}" are both cut,
                    // giving "id".
                    _Name = _Name.Substring(2, _Name.Length - 3);
                }
                else
                {
                    // With a type, only "#{" is cut here; "#{id, x}" gives the name "id".
                    // The closing "}" is cut from the last part: the type, or the size when one is given.
                    _Name = _Name.Substring(2);
                    _Type = t.Length > 2 ? t[1].Trim() : t[1].Trim().RemoveEnd();
                    if (t.Length > 2)
                    {
                        _Size = int.Parse(t[2].Trim().RemoveEnd());
                    }
                }
            }
            else
            {
                _Name = expression;
            }
        }

        /// <summary>
        /// 转换参数类型
        /// </summary>
        /// <param name="parameters">参数集合<seealso cref="XSqlParameterCollection"/></param>
        public void ConvertParameter(XSqlParameterCollection parameters)
        {
            // Returning before the lookup means untyped items never touch the collection.
            if (string.IsNullOrEmpty(_Type)) return;
            ConvertParameter(parameters[_Name]);
        }

        /// <summary>
        /// 转换参数类型
        /// </summary>
        /// <param name="parameter">参数<seealso cref="ExecuteParameter"/></param>
        public void ConvertParameter(ExecuteParameter parameter)
        {
            // A missing parameter is ignored rather than failing.
            if (string.IsNullOrEmpty(_Type) || parameter == null) return;
            System.Data.DbType type;
            parameter.Value = ConvertValue(parameter.Value, _Type, out type);
            parameter.Type = type;

            // A size of zero keeps whatever size the parameter already had.
            if (_Size > 0) parameter.Size = _Size;
        }

        public static object ConvertValue(object value, string type, out System.Data.DbType dbType)
        {
            // With no type, the value passes through unchanged and is treated as a string.
            if (type == null)
            {
                dbType = System.Data.DbType.String;
                return value;
            }
            else return XSqlBindType.ChangedType(value, type, out dbType);
        }
    }
}
