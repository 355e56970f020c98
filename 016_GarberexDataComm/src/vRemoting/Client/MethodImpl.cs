/*
 * Client-side description of a contract method. It finds, and caches, the identifier of the
 * matching server method from a list of method mappings. An entry matches when it has the same
 * name, the same number of parameters, and equal full type names at each position. The first
 * matching entry wins.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Garberex.DataComm.vRemoting.Client
{
    /// <summary>
    /// 方法信息对象（客户端）。
    /// </summary>
    public class MethodImpl
    {
        /// <summary>
        /// 方法索引。
        /// </summary>
        public readonly int Ident;

        /// <summary>
        /// 方法对应的类型信息。
        /// </summary>
        public readonly MethodInfo MethodInfo;

        /// <summary>
        /// 方法名称。
        /// </summary>
        public readonly String Name;

        /// <summary>
        /// The value -1 means "not resolved". A lookup that finds nothing also stores -1, so it is
        /// repeated on the next call.
        /// </summary>
        private int _syncMethodIdent = -1;

        internal MethodImpl(int ident, MethodInfo methodInfo)
        {
            Ident = ident;
            MethodInfo = methodInfo;
            Name = methodInfo.Name;
        }

        /// <summary>
        /// Example: for Add(int, string), an entry named Add whose types are System.Int32 and
        /// System.String returns its MethodIdent. An entry Add(int) is skipped by the count check.
        /// </summary>
        internal int GetMethodIndex(List<MethodSyncInfo> syncMethods)
        {
            if (_syncMethodIdent == -1)
            {
                var pis = MethodInfo.GetParameters();
                int intv = -1;
                foreach (var msinfo in syncMethods)
                {
                    if (msinfo.MethodName != Name || pis.Length != msinfo.ParameterTypes.Length) continue; //跳过非同名方法

                    bool svv = true;
                    for (int x = 0; x < pis.Length; x++)
                    {
                        if (!pis[x].ParameterType.FullName.Equals(msinfo.ParameterTypes[x].FullName))
                        {
                            svv = false;
                            break;
                        }
                    }
                    if (svv)
                    {
                        intv = msinfo.MethodIdent;
                        break;
                    }
                }
                _syncMethodIdent = intv;
            }
            return _syncMethodIdent;
        }
    }
}
