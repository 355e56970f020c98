/*
 * Serializable mapping from a method identifier and name to its parameter types. The types are
 * kept as type-name strings for serialization. The Type objects are excluded from serialization
 * and rebuilt on first access.
 */
using System;

namespace Garberex.DataComm.vRemoting
{
    /// <summary>
    /// 方法映射对象（客户端）。
    /// </summary>
    [Serializable]
    internal class MethodSyncInfo
    {
        /// <summary>
        /// 方法索引。
        /// </summary>
        public int MethodIdent;

        /// <summary>
        /// 方法名称。
        /// </summary>
        public string MethodName;

        /// <summary>
        /// 方法参数类型。
        /// </summary>
        private string[] ParameterTypeStrings;

        /// <summary>
        /// 方法参数类型。
        /// </summary>
        [NonSerialized]
        private Type[] _ParameterTypes;

        /// <inheritdoc />
        public MethodSyncInfo()
        { }

        /// <inheritdoc />
        public MethodSyncInfo(int ident, string name, string[] parameterTypeStrings)
        {
            MethodIdent = ident;
            MethodName = name;
            ParameterTypeStrings = parameterTypeStrings;
        }

        /// <summary>
        /// 方法参数类型。
        /// </summary>
        public Type[] ParameterTypes
        {
            get
            {
                // After deserialization the non-serialized field starts out null. So the types are
                // resolved once per instance, the first time this property is read.
                if (_ParameterTypes == null)
                {
                    _ParameterTypes = new Type[ParameterTypeStrings.Length];
                    for (int x = 0; x < ParameterTypeStrings.Length; x++)
                    {
                        // Type.GetType returns null for a name it cannot resolve, and that null is
                        // then stored in this slot of the array.
                        _ParameterTypes[x] = Type.GetType(ParameterTypeStrings[x]);
                    }
                }
                return _ParameterTypes;
            }
        }
    }
}
