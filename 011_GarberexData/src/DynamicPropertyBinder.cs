/*
 * Wraps one entity property for binding. The constructor records the column name, builds setter
 * and getter delegates only where the property is writable or readable, and stores the default
 * value of the property's type. The instance binder calls SetValue and GetValue for each matched
 * column, and uses DefaultValue in place of DBNull cells.
 */
using System;
using Garberex.Dynamic.Factories;
using System.Reflection;

namespace Garberex.Data
{
    /// <summary>
    /// 动态属性绑定器
    /// </summary>
    public class DynamicPropertyBinder
    {
        /// <summary>绑定的属性信息</summary>
        private readonly PropertyInfo _Property;
        /// <summary>绑定的属性名称</summary>
        private readonly string _Name;
        
        /// <summary>绑定属性设置器</summary>
        private readonly DynamicSetMemberHandler _Setter;
        /// <summary> 绑定属性获取器</summary>
        private readonly DynamicGetMemberHandler _Getter;
        
        /// <summary> 绑定属性对应类型的默认值</summary>
        private readonly object _DefaultValue;

        /// <summary>动态实体属性绑定器</summary>
        private readonly DynamicInstanceBinder _InstanceBinder;

        /// <summary>动态实体属性绑定器</summary>
        public DynamicInstanceBinder InstanceBinder
        {
            get { return _InstanceBinder; }
        }

        /// <summary>绑定的属性名称</summary>
        public string Name
        {
            get { return _Name; }
        }

        /// <summary>绑定属性设置器</summary>
        public DynamicSetMemberHandler Setter
        {
            get { return _Setter; }
        }

        /// <summary> 绑定属性获取器</summary>
        public DynamicGetMemberHandler Getter
        {
            get { return _Getter; }
        }

        /// <summary> 绑定的属性信息</summary>
        public PropertyInfo Property
        {
            get { return _Property; }
        }

        /// <summary>是否可以写</summary>
        public bool CanWrite
        {
            get { return _Setter != null; }
        }

        /// <summary>是否可以读</summary>
        public bool CanRead
        {
            get { return _Getter != null; }
        }

        /// <summary> 绑定属性对应类型的默认值</summary>
        public object DefaultValue
        {
            get { return _DefaultValue; }
        }

        /// <summary> 动态数据绑定器内部使用构造函数</summary>
        internal DynamicPropertyBinder(DynamicInstanceBinder instanceBinder, string name, PropertyInfo propertyInfo)
        {
            _InstanceBinder = instanceBinder;
            _Name = name;
            _Property = propertyInfo;
            // A read-only property gets no setter, so CanWrite is false and both SetValue
            // overloads do nothing. A write-only property gets no getter, and GetValue returns
            // DefaultValue.
            if (propertyInfo.CanWrite) _Setter = DynamicSetPropertyFactory.Instance.Create(propertyInfo);
            if (propertyInfo.CanRead) _Getter = DynamicGetPropertyFactory.Instance.Create(propertyInfo);
            _DefaultValue = propertyInfo.PropertyType.GetDefaultValue();
        }
        
        /// <summary> 调用动态方式赋值,传值赋值,在方法需要返回对象时使用 </summary>
        public void SetValue(object instance, object value)
        {
            // This by-value overload hands the setter its own copy of the reference, so if the
            // setter reassigns instance, the caller does not see the change.
            if (_Setter == null) return;
            _Setter(ref instance, value);
        }
        
        /// <summary> 调用动态方式赋值,引用赋值，可以用在DataTable之间的数据赋值 </summary>
        public void SetValue(ref object instance, object value)
        {
            // Passing the caller's variable by ref lets any reassignment of instance made by the
            // setter reach the caller, as the row-to-instance methods rely on for boxed values.
            if (_Setter == null) return;
            _Setter(ref instance, value);
        }
        
        /// <summary> 调用动态方式取值,不可读时返回默认值 </summary>
        public object GetValue(object instance)
        {
            if (_Getter == null) return _DefaultValue;
            return _Getter(instance);
        }
    }
}
