using System;

namespace Garberex.Data.XSql
{
    /// <summary>
    /// 定义查询参数。
    /// </summary>
    public class XSqlParameter
    {
        private string _Name;
        /// <summary>
        /// 获取或设置参数的名称。
        /// </summary>
        public string Name
        {
            get { return _Name; }
            set { _Name = value; }
        }

        private object _Value;
        /// <summary>
        /// 参数的当前值为 <see cref="DBNull"/> 等效。
        /// </summary>
        public object Value
        {
            get { return _Value; }
            set { _Value = value; }
        }

        /// <summary>
        /// True unless the three-argument constructor passes false.
        /// </summary>
        private bool _IsBind;
        /// <summary>
        /// 值是否为绑定类型。
        /// </summary>
        public bool IsBind
        {
            get { return _IsBind; }
            set { _IsBind = value; }
        }

        /// <summary>
        /// 使用指定参数名称和值初始化 <see cref="XSqlParameter"/> 类的新实例。
        /// </summary>
        /// <param name="name">参数的名称。</param>
        /// <param name="value">参数的值。</param>
        public XSqlParameter(string name, object value)
            : this(name, value, true)
        {

        }


        /// <summary>
        /// 使用指定参数名称和值初始化 <see cref="XSqlParameter"/> 类的新实例。
        /// </summary>
        /// <param name="name">参数的名称。</param>
        /// <param name="value">参数的值。</param>
        /// <param name="isBind">是否绑定值。</param>
        public XSqlParameter(string name, object value,bool isBind)
        {
            _Name = name;
            _Value = value;
            _IsBind = isBind;
        }

        public override string ToString()
        {
            // Formats as "#{id} : 5 <Int32>". A null value shows " null ". The doubled braces
            // produce literal braces.
            return string.Format("#{{{0}}} : {1}", _Name, _Value == null?" null ":_Value + " <" + _Value.GetType().Name + ">");
        }
    }
}
