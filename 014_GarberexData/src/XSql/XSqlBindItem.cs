/*
 * Parses one parameter binding expression and applies its declared type and size to a command
 * parameter. A plain name such as "id" is kept whole with no type. "#{id}" yields the name only,
 * "#{id,int}" adds a type, and "#{id,int,4}" adds a size as well. ConvertParameter then converts
 * the parameter's value through XSqlBindType and sets its DbType and size.
 */
using System;
using System.Data;
using System.My;

namespace Garberex.Data.XSql
{
    internal class XSqlBindItem
    {
        private string _Name;
        private int _Size;
        private readonly string _Type;

        public string Name
        {
            get { return _Name; }
            internal set { _Name = value; }
        }

        public string Type
        {
            get { return _Type; }
        }

        public int Size
        {
            get { return _Size; }
        }

        public bool IsBind
        {
            // Only an explicit "none" type gives false. A missing type leaves _Type null, and that
            // still counts as bound.
            get { return _Type != XSqlBindType.None; }
        }

        internal XSqlBindItem(string expression)
        {
            if (expression == null) throw new ArgumentNullException("expression");

            if (expression.StartsWith("#{") && expression.EndsWith("}"))
            {
                // For "#{id}" there is one part, and Substring(2, 5 - 3) strips "#{" and "}" to
                // give "id". For "#{id,int}" the first part is "#{id", and Substring(2) gives
                // "id".
                var values = expression.Split(',');
                this._Name = values[0].Trim();
                if (values.Length == 1)
                {
                    this._Name = this._Name.Substring(2, this._Name.Length - 3);
                }
                else
                {
                    this._Name = this._Name.Substring(2);
                    // With a type, the closing brace ends the last part; RemoveEnd is applied to
                    // the last part.
                    this._Type = values.Length > 2 ? values[1].Trim() : values[1].Trim().RemoveEnd();
                    if (values.Length > 2)
                    {
                        // Parts after the third are ignored. A non-numeric size makes int.Parse
                        // throw FormatException.
                        this._Size = int.Parse(values[2].Trim().RemoveEnd());
                    }
                }
            }
            else
            {
                this._Name = expression;
            }
        }

        /// <summary>
        /// 根据指定的参数集合，转换指定的参数。
        /// </summary>
        public void ConvertParameter(XSqlParameterCollection parameters)
        {
            // When no type was declared, nothing is converted and the collection is not read at
            // all.
            if (string.IsNullOrEmpty(this._Type)) return;

            ConvertParameter(parameters[this._Name]);
        }

        /// <summary>
        /// 转换指定的参数。
        /// </summary>
        public void ConvertParameter(ExecuteParameter parameter)
        {
            if (string.IsNullOrEmpty(this._Type) || parameter == null) return;

            System.Data.DbType dbType;
            parameter.Value = ConvertValue(parameter.Value, this._Type, out dbType);
            parameter.Type = dbType;
            // A size of zero, the default when none was given, leaves the parameter's existing
            // Size untouched.
            if (this._Size > 0) parameter.Size = this._Size;
        }

        public static object ConvertValue(object value, string type, out DbType dbType)
        {
            // ConvertParameter never gets here with a null type. Other callers get the value back
            // unchanged, reported as DbType.String.
            if (type == null)
            {
                dbType = System.Data.DbType.String;
                return value;
            }

            return XSqlBindType.ChangedType(value, type, out dbType);
        }
    }
}
