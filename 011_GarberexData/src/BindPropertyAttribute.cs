/*
 * Marks an entity property for row binding: Hidden leaves it out of binding entirely, and a
 * non-empty ColumnName replaces the property name as the column key.
 */
using System;


namespace Garberex.Data
{
    /// <summary>
    /// 绑定属性
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public class BindPropertyAttribute : Attribute
    {
        private string columnName;
        private bool hidden;

        /// <summary> 列名称 </summary>
        public string ColumnName { get => this.columnName; set => this.columnName = value; }

        ///<summary>
        ///绑定列 true:不进行绑定;false:进行绑定
        ///</summary>
        public bool Hidden { get => this.hidden; set => this.hidden = value; }
    }
}
