/*
 * Maps parameter names to values for commands. It can be built empty, from a dictionary, from
 * alternating name/value pairs, or from an anonymous object's properties. Keys compare ordinally
 * and ignore case, so "@Id" and "@id" name one parameter, and adding both throws.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;
using Garberex.Dynamic;

namespace Garberex.Data
{
    [Serializable]
    public class ParameterCollection : Dictionary<string, object>
    {

        #region Fields

        static readonly Type AnonymousParameterType = typeof(AnonymousParameter);

        #endregion

        #region Constructor

        public ParameterCollection()
            : base(StringComparer.OrdinalIgnoreCase)
        {
        }

        public ParameterCollection(int capacity)
            : base(capacity, StringComparer.OrdinalIgnoreCase)
        {
        }

        public ParameterCollection(object[] keysAndValues)
            : this(keysAndValues == null ? 0 : keysAndValues.Length)
        {
            if (keysAndValues == null) return;
            // Pairs alternate name then value: {"@id", 5, "@name", "x"} gives two entries. An odd
            // length is rejected before anything is added.
            if (keysAndValues.Length % 2 != 0) throw new ArgumentException(" keysAndValues 参数无效！长度必须为 2 的倍数。");
            int index = 0;
            while (index < keysAndValues.Length)
            {
                // The two index++ run left to right, so the key reads element i and the value
                // reads element i+1. Names go through ToString, so a null name throws
                // NullReferenceException, and a repeated name throws from Dictionary.Add.
                Add(keysAndValues[index++].ToString(), keysAndValues[index++]);
            }
        }

        public ParameterCollection(IDictionary<string, object> dictionary)
            : base(dictionary, StringComparer.OrdinalIgnoreCase)
        {
        }

        /// <summary>
        /// 初始化参数集合，自动将传入的匿名实例转换为参数。
        /// </summary>
        /// <param name="anonymousInsatnce">匿名实例</param>
        public ParameterCollection(object anonymousInsatnce)
            : this()
        {
            if (anonymousInsatnce == null) return;
            DynamicPropertyHelper<object> helper = new DynamicPropertyHelper<object>(anonymousInsatnce);
            PropertyInfo[] pis = helper.GetProperties();
            foreach (var propertyInfo in pis)
            {
                // Only readable properties are used. For example, new { Id = 5 } gives the entry
                // "@Id" = 5.
                if (propertyInfo.CanRead)
                {
                    var propertyValue = helper[propertyInfo];
                    if (propertyInfo.PropertyType == AnonymousParameterType)
                    {
                        //如果是命名参数类型，就用命名参数初始化
                        var namedParam = propertyValue as AnonymousParameter;
                        // The key is the AnonymousParameter's ToString of the property name, and
                        // its Value is stored in place of the wrapper object.
                        Add(namedParam.ToString(propertyInfo.Name), namedParam.Value);
                    }
                    else
                    {
                        //使用原始的方式
                        Add("@" + propertyInfo.Name, propertyValue);
                    }
                }
            }
        }

        /// <summary>
        /// Deserialization constructor for this [Serializable] Dictionary subclass.
        /// </summary>
        protected ParameterCollection(SerializationInfo info, StreamingContext context) : base(info, context) { }
        #endregion

    }
}
