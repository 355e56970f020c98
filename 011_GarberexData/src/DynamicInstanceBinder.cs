/*
 * Maps between DataRow cells and entity properties. Each entity type gets one binder, built once
 * by reflection and cached, holding a case-insensitive map from column name to
 * DynamicPropertyBinder. Rows can be bound by looking up each column by name, or through a binder
 * array aligned to column positions, which CreatePropertyBinders builds and can cache under a
 * caller-chosen key. Row-to-instance copying uses each binder's setter and puts the property
 * default in place of DBNull. Instance-to-row copying uses getters and writes only the cells whose
 * value differs.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;

namespace Garberex.Data
{
    /// <summary>
    /// 用于ADO与Entity之间的映射绑定
    /// </summary>
    public class DynamicInstanceBinder
    {
        /// <summary>数据绑定类型标签</summary>
        private static readonly Type BindPropertyAttributeType = typeof(BindPropertyAttribute);

        /// <summary>实体属性列绑定器缓存（仅缓存构建后的实体属性类型——列定义）</summary>
        private static readonly Dictionary<Type, DynamicInstanceBinder> InstanceBinderCacher = new Dictionary<Type, DynamicInstanceBinder>();

        /// <summary>Table的属性绑定器缓存</summary>
        private static readonly Dictionary<string, DynamicPropertyBinder[]> TablePropertyBinderCacher = new Dictionary<string, DynamicPropertyBinder[]>(StringComparer.OrdinalIgnoreCase);

        /// <summary />
        private readonly Dictionary<string, DynamicPropertyBinder> _PropertyBinders;

        /// <summary />
        private Type _InstanceType;
        
        /// <summary />
        private readonly string _Name;

        /// <summary />
        public static DynamicInstanceBinder Create<TInstace>()
        {
            return Create(typeof(TInstace));
        }

        /// <summary />
        public static DynamicInstanceBinder Create(Type instanceType)
        {
            if (instanceType == null) throw new ArgumentNullException("instanceType");
            DynamicInstanceBinder dib;
            // Lookup and insertion happen under one lock, so concurrent callers for the same type
            // share one binder and never both reach Add, which would throw on the duplicate key.
            lock (InstanceBinderCacher)
            {
                if (!InstanceBinderCacher.TryGetValue(instanceType, out dib))
                {
                    dib = new DynamicInstanceBinder(instanceType);
                    InstanceBinderCacher.Add(instanceType, dib);
                }
            }
            return dib;
        }

        /// <summary />
        public Type InstanceType
        {
            get { return _InstanceType; }
        }

        /// <summary />
        public string Name
        {
            get { return _Name; }
        }

        /// <summary />
        public Dictionary<string, DynamicPropertyBinder> PropertyBinders
        {
            get { return _PropertyBinders; }
        }

        /// <summary />
        private DynamicInstanceBinder(Type instanceType)
        {
            _InstanceType = instanceType;
            _Name = instanceType.FullName;
            PropertyInfo[] properties = instanceType.GetProperties();
            _PropertyBinders = new Dictionary<string, DynamicPropertyBinder>(properties.Length, StringComparer.OrdinalIgnoreCase);

            foreach (PropertyInfo property in properties)
            {
                object[] atts = property.GetCustomAttributes(BindPropertyAttributeType, true);

                string columnName = property.Name;

                // Only atts[0] is read, since AllowMultiple is false. A hidden property gets no
                // binder and is ignored in both directions. An empty ColumnName keeps the property
                // name, and a key such as user_name also matches a column USER_NAME.
                if (atts.Length > 0)
                {
                    var binderProperty = atts[0] as BindPropertyAttribute;
                    if (binderProperty.Hidden) continue;
                    if (!string.IsNullOrEmpty(binderProperty.ColumnName)) columnName = binderProperty.ColumnName;
                }

                // Add throws ArgumentException if two properties resolve to the same column name,
                // even one that differs only in case, so such a type cannot get a binder.
                _PropertyBinders.Add(columnName, new DynamicPropertyBinder(this, columnName, property));
            }
        }

        /// <summary>
        /// 将DataRow数据用绑定属性赋值 
        /// </summary>
        public void BindToInstance<TInstace>(ref TInstace instance, DataRow row)
        {
            // Boxing into a local and unboxing it back afterwards lets the setter change a
            // value-type instance rather than a discarded copy.
            object ins = (object)instance;
            foreach (DataColumn column in row.Table.Columns)
            {
                this.SetInstanceProperty(ref ins, row, column);
            }
            instance = (TInstace)ins;
        }

        /// <summary>
        ///  将DataRow数据用绑定属性赋值 
        /// </summary>
        private void SetInstanceProperty(ref object instance, DataRow row, DataColumn column)
        {
            DynamicPropertyBinder propertyBinder;
            // Columns with no matching binder are skipped. Non-null cell values are passed without
            // any type conversion, unlike the indexed overload.
            if (_PropertyBinders.TryGetValue(column.ColumnName, out propertyBinder))
            {
                object colValue = row[column];
                if (Convert.IsDBNull(colValue))
                    propertyBinder.SetValue(instance, propertyBinder.DefaultValue);
                else
                    propertyBinder.SetValue(ref instance, colValue);
            }
        }

        /// <summary>
        /// 将对象的设定值赋值给DataRow
        /// </summary>
        public void BindToRow<TInstace>(TInstace instance, DataRow row)
        {
            foreach (DataColumn column in row.Table.Columns)
            {
                this.SetRowCell(instance, row, column);
            }
        }

        /// <summary>
        /// 将对象的设定值赋值给DataRow
        /// </summary>
        private void SetRowCell(object instance, DataRow row, DataColumn column)
        {
            DynamicPropertyBinder propertyBinder;
            if (!_PropertyBinders.TryGetValue(column.ColumnName, out propertyBinder)) return;

            // A null property value becomes DBNull.Value, so a null property against a DBNull cell
            // compares equal and is not rewritten. A boxed int 5 against a cell holding long 5 is
            // not equal under object.Equals, so that cell is written.
            object value = propertyBinder.GetValue(instance) ?? DBNull.Value;
            if (!object.Equals(value, row[column]))
                row[column] = value;

        }

        #region 返回DynamicPropertyBinder类型参数构建,不需要Reflection操作

        /// <summary>
        /// 返回DynamicPropertyBinder类型参数构建,不需要Reflection操作
        /// </summary>
        public DynamicPropertyBinder[] CreatePropertyBinders(DataTable table)
        {
            return CreatePropertyBinders(table, null);
        }

        /// <summary>
        /// Fills one slot per column in table order with the binder found by column name, or null.
        /// Columns [Id, Extra, Name] against properties Id and Name give [Id binder, null, Name
        /// binder].
        /// </summary>
        private DynamicPropertyBinder[] InnerCreatePropertyBinders(DataTable table)
        {
            DataColumnCollection columns = table.Columns;
            Dictionary<string, DynamicPropertyBinder> propertyBinders = this.PropertyBinders;

            DynamicPropertyBinder[] result = new DynamicPropertyBinder[columns.Count];
            DynamicPropertyBinder fieldBinder;

            for (int i = 0; i < columns.Count; i++)
            {
                DataColumn column = columns[i];
                if (propertyBinders.TryGetValue(column.ColumnName, out fieldBinder))
                {
                    result[i] = fieldBinder;
                }
                else
                {
                    result[i] = null;
                }
            }
            return result;
        }

        /// <summary>
        /// 返回DynamicPropertyBinder类型的参数，key值需自定
        /// </summary>
        public DynamicPropertyBinder[] CreatePropertyBinders(DataTable table, string key)
        {
            if (table == null) throw new ArgumentNullException("table");

            //不使用缓存
            if (string.IsNullOrEmpty(key)) return this.InnerCreatePropertyBinders(table);

            DynamicPropertyBinder[] result;
            lock (TablePropertyBinderCacher)
            {
                if (!TablePropertyBinderCacher.TryGetValue(key, out result))
                {
                    result = this.InnerCreatePropertyBinders(table);
                    TablePropertyBinderCacher.Add(key, result);
                }
            }
            return result;
        }

        #endregion 返回DynamicPropertyBinder类型参数构建,不需要Reflection操作

        #region 两个方向值的设定

        /// <summary>
        /// DataRow--->Instace
        /// </summary>
        public void BindToInstance<TInstace>(ref TInstace instance, DataRow row, DynamicPropertyBinder[] pBinders)
        {
            object ins = (object)instance;
            var columns = row.Table.Columns;
            // pBinders is indexed by column position, so it must come from a table with the same
            // column order. A shorter array throws IndexOutOfRangeException, and an array in a
            // different order binds the wrong columns.
            for (int i = 0; i < columns.Count; i++)
            {
                DynamicPropertyBinder binder = pBinders[i];
                if (binder == null) continue;

                var column = columns[i];
                object value = row[column];

                // A DBNull cell becomes the property type's default. A value whose column DataType
                // differs from the property type goes through ChangeType with the property type
                // before it is set.
                if (Convert.IsDBNull(value))
                    value = binder.DefaultValue;
                else if (column.DataType != binder.Property.PropertyType)
                    value = value.ChangeType(binder.Property.PropertyType);

                binder.SetValue(ref ins, value);
            }
            instance = (TInstace)ins;
        }

        /// <summary>
        /// Instance--->DataRow
        /// </summary>
        public void BindToRow<TInstace>(TInstace instance, DataRow row, DynamicPropertyBinder[] pBinders)
        {
            object ins = (object)instance;
            var columns = row.Table.Columns;
            // BeginEdit and EndEdit wrap the loop, so the changed cells are committed to the row
            // as one edit.
            row.BeginEdit();
            for (int i = 0; i < columns.Count; i++)
            {
                DynamicPropertyBinder binder = pBinders[i];
                if (binder == null) continue;

                var column = columns[i];
                object value = row[column];

                object binderValue = binder.GetValue(instance) ?? DBNull.Value;

                // As in SetRowCell, a null getter result becomes DBNull.Value, and a cell is
                // assigned only when it differs under object.Equals.
                if (!object.Equals(value, binderValue))
                {
                    row[column] = binderValue;
                }
            }
            row.EndEdit();
            instance = (TInstace)ins;
        } 
        #endregion
    }
}
