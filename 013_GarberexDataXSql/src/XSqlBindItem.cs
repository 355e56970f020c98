/*
 * Parses one placeholder such as #{id} or #{id,int} into a parameter name and an optional type
 * word, and converts the matching parameter's value in the collection to that type before the
 * query runs.
 */
using System;
using Garberex.Expressions;

namespace Garberex.Data.XSql
{
	public class XSqlBindItem
	{
        private string _Name;
        public string Name
        {
            get { return _Name; }
            internal set { _Name = value; } //必须由(XSqlParameterCollection)解析得到
        }

        private readonly string _Type;
        public string Type
        {
            get { return _Type; }
        }

        public bool IsBind
        {
            get { return _Type != XSqlBindType.NonBind; }
        }

        internal XSqlBindItem(string expression)
        {
            // Only the first two comma segments are read; #{id} keeps a null type and so counts as
            // bound, while a type of nonBind marks the item as unbound.
            string[] values = expression.Split(',');
            _Name = values[0].Trim();
            if (values.Length == 1)
                _Name = _Name.Substring(2, _Name.Length - 3);
            else
            {
                _Name = _Name.Substring(2);
                _Type = values[1].Trim().RemoveEnd();
            }
        }

        public void ConvertParameter(XSqlParameterCollection parameters)
        {
            XSqlParameter QueryParameter = parameters[_Name];
            if (QueryParameter == null) return;
            QueryParameter.Value = ConvertValue(QueryParameter.Value, _Type);
        }
        public static object ConvertValue(object value, string type)
        {
            // Null type, null value and DBNull all pass through untouched.
            if (type == null || value == null || Convert.IsDBNull(value))
                return value;
            return XSqlBindType.ChangedType(value, type);
        }
	}
}
