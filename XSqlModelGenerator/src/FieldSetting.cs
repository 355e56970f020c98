/*
 * Holds the settings for one table column that becomes a property in a generated model: the column
 * name, property name and type, comment text, nullability and whether the column is included. The
 * System.ComponentModel attributes control how a property grid shows each setting. DisplayName
 * supplies the caption, and Browsable(false) hides Table and PropertyFullType from the grid. Each
 * instance links back to its TableSetting through Table, and its nullability default is read from
 * SolutionSetting.Current when the instance is created.
 */
using System.ComponentModel;

namespace XSqlModelGenerator
{
    public class FieldSetting
    {
        private TableSetting _Table;
        /// <summary>
        /// 获取或者设置字段对应的表
        /// </summary>
        [Browsable(false)]
        public TableSetting Table
        {
            get { return _Table; }
            set { _Table = value; }
        }
        private string _PropertyName;
        /// <summary>
        /// 获取或者设置对应的属性名称
        /// </summary>
        [DisplayName("属性名称")]
        public string PropertyName
        {
            get { return _PropertyName; }
            set { _PropertyName = value; }
        }
        private string _PropertyType;
        /// <summary>
        /// 获取或者设置对应的属性类型
        /// </summary>
        [DisplayName("属性类型")]
        public string PropertyType
        {
            get { return _PropertyType; }
            set { _PropertyType = value; }
        }

        private string _PropertyFullType;
        /// <summary>
        /// 获取或者设置对应的属性类型
        /// </summary>
        [Browsable(false)]
        public string PropertyFullType
        {
            get { return _PropertyFullType; }
            set { _PropertyFullType = value; }
        }
        private string _PropertyComments;
        /// <summary>
        /// 获取或设置对应的属性注释
        /// </summary>
        [DisplayName("注释说明")]
        public string PropertyComments
        {
            get { return _PropertyComments; }
            set { _PropertyComments = value; }
        }

        /// <summary>
        /// The solution-wide value is copied once at construction, so later changes to
        /// SolutionSetting.Current.AlwaysNullable do not reach fields that already exist.
        /// </summary>
        private bool _AlwaysNullable = SolutionSetting.Current.AlwaysNullable;
        [DisplayName("可空")]
        public bool AlwaysNullable
        {
            get { return _AlwaysNullable; }
            set { _AlwaysNullable = value; }
        }
        /// <summary>
        /// New columns start out included.
        /// </summary>
        private bool _Enabled = true;

        [DisplayName("包含")]
        public bool Enabled
        {
            get { return _Enabled; }
            set { _Enabled = value; }
        }

        private string _FieldName;
        [DisplayName("列名")]
        public string FieldName
        {
            get { return _FieldName; }
            set { _FieldName = value; }
        }

        /// <summary>
        /// Makes the column name the object's text, which is null while FieldName is unset.
        /// </summary>
        public override string ToString()
        {
            return FieldName;
        }
    }
}
