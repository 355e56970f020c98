/*
 * Server-side record for one contract method. It holds the method's identifier, its reflection
 * info, a boolean flag for each parameter as supplied by the caller, and a handler for dynamic
 * invocation.
 */
using System;
using System.Reflection;

using Garberex.Dynamic.Factories;

namespace Garberex.DataComm.vRemoting.Server
{
    /// <summary>
    /// 方法映射对象（服务端）。
    /// </summary>
    internal class ContractMethodInfo
    {
        /// <summary>
        /// 方法索引。
        /// </summary>
        public readonly int Ident;

        /// <summary>
        /// 方法。
        /// </summary>
        public readonly MethodInfo Method;

        /// <summary>
        /// 引用参数。
        /// </summary>
        public readonly bool[] RefParameters;

        /// <summary>
        /// 动态调用方法。
        /// </summary>
        public readonly DynamicMethodHandler Handler;

        /// <inheritdoc />
        internal ContractMethodInfo(int ident, MethodInfo method, bool[] refParameters, Type serviceType)
        {
            Ident = ident;
            Method = method;
            RefParameters = refParameters;
            // The handler is created once, from the method and the service type, when the record
            // is built, so later calls reuse the same handler.
            Handler = DynamicMethodFactory.Instance.Create(method, serviceType);
        }
    }
}
