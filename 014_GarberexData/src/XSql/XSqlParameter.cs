/*
 * Holds one named SQL parameter value with a bind flag and an ADO.NET direction that defaults to
 * Input. The constructor and the Value setter both turn DBNull into null, so readers of Value see
 * null for missing data.
 */
using System;
using System.Data;

namespace Garberex.Data.XSql
{
    public class XSqlParameter
    {
        private string _Name;
        public string Name
        {
            get { return _Name; }
            set { _Name = value; }
        }

        private object _Value;
        public object Value
        {
            get { return _Value; }
            set { _Value = Convert.IsDBNull(value) ? null : value; }
        }

        private bool _IsBind;
        public bool IsBind
        {
            get { return _IsBind; }
            set { _IsBind = value; }
        }

        private ParameterDirection _Direction = ParameterDirection.Input;
        public ParameterDirection Direction
        {
            get { return _Direction; }
            set { _Direction = value; }
        }

        /// <summary>
        /// A parameter built this way is bound: isBind is true.
        /// </summary>
        public XSqlParameter(string name, object value) : this(name, value, true)
        {
        }

        public XSqlParameter(string name, object value, bool isBind)
        {
            _Name = name;
            if (!Convert.IsDBNull(value)) _Value = value;
            _IsBind = isBind;
        }

        public override string ToString()
        {
            // For example, name Id with value 5 gives "#{Id} : 5 <Int32>". A null value prints "
            // null ", keeping its spaces.
            return string.Format("#{{{0}}} : {1}", _Name, _Value == null ? " null " : _Value + " <" + _Value.GetType().Name + ">");
        }
    }
}
