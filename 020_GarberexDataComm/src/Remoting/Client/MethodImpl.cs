/*
 * Pairs one interface method of a generated client proxy with its position in that proxy's method
 * list, and works out which method number it has in a list of MethodSyncInfo entries. The lookup
 * matches by method name, parameter count and each parameter type's FullName in order, and caches
 * the number it finds, or -1 when nothing matches.
 */
using System.Collections.Generic;
using System.Reflection;

namespace Garberex.DataComm.Remoting.Client
{
    /// <summary> 服务器端远程方法 </summary>
    public class MethodImpl
    {
        /// <summary> 方法序号 </summary>
        public readonly int Ident;

        /// <summary> 方法的反射信息 </summary>
        public readonly MethodInfo MethodInfo;

        /// <summary> 方法名标识 </summary>
        public readonly string Name;

        /// <summary> 内部状态,被编译时才可以知道Method在当前的Sync String的序号 </summary>
        private int _syncMethodIdent = -1;

        /// <summary> 创建远程方法的描述 </summary>
        /// <param name="ident">序号惟一标识了该方法</param>
        /// <param name="methodInfo"></param>
        internal MethodImpl(int ident, MethodInfo methodInfo)
        {
            Ident = ident;
            MethodInfo = methodInfo;
            Name = methodInfo.Name;
        }

        /// <summary> 获得方法的索引 </summary>
        /// <param name="syncMethods"> 方法签名 </param>
        /// <returns></returns>
        internal int GetMethodIndex(List<MethodSyncInfo> syncMethods)
        {
            // 是否未查询方法索引
            if (_syncMethodIdent == -1)
            {
                // 得到参数列表
                ParameterInfo[] parameterInfos = MethodInfo.GetParameters();
                // 假设未找到方法
                int methodIndex = -1;
                // The return type takes no part in the match, so two entries that differ only in
                // return type cannot be told apart.
                bool isThisMethodSync;
                // 遍历每个同步方法
                foreach (MethodSyncInfo methodSyncKey in syncMethods)
                {
                    // 方法名相等
                    if (methodSyncKey.MethodName == Name // 服务器端方法名等于本地方法名
                        && (parameterInfos.Length == methodSyncKey.ParameterTypes.Length)) // 参数个数相等
                    {
                        // 验证参数类型相等
                        isThisMethodSync = true;
                        for (int keyIdent = 0; keyIdent < parameterInfos.Length; keyIdent++)
                        {
                            // FullName keeps the by-ref marker (System.Int32& for ref int), so a
                            // ref parameter only matches a ref parameter of the same element type.
                            if (!parameterInfos[keyIdent].ParameterType.FullName.Equals(methodSyncKey.ParameterTypes[keyIdent].FullName)) // 参数类型相等
                            {
                                isThisMethodSync = false;
                                break;
                            }
                        }
                        if (isThisMethodSync)
                        {
                            // The first matching entry in list order wins, and the search stops
                            // there.
                            methodIndex = methodSyncKey.MethodIdent;
                            break;
                        }
                    }
                }
                // The result, including -1, is cached, so later calls return it without looking at
                // the syncMethods argument, even when a different list is passed.
                _syncMethodIdent = methodIndex;
            }
            return _syncMethodIdent;
        }
    }
}
