/*
 * Holds the reflection data of one contract method, its sequence ident and one flag per parameter
 * marking ref or out parameters, all fixed at construction and read-only afterwards.
 */
using System;
using System.Reflection;

namespace Garberex.DataComm.vRemoting.Server
{
    /// <summary>
    /// 记录协定方法信息
    /// </summary>
    internal class ContractMethodInfo
    {
        /// <summary>
        /// 顺序标识
        /// </summary>
        public readonly int Ident;
        public readonly MethodInfo Method;
        /// <summary>
        /// ref 或者 out参数信息，true表示引用
        /// </summary>
        public readonly Boolean[] RefParameters;

        public ContractMethodInfo(int ident, MethodInfo method, Boolean[] refParameters)
        {
            Ident = ident;
            Method = method;
            RefParameters = refParameters;
        }
    }
}
