/*
 * Pairs a reflected .NET method with the identifier the server assigned to it. The identifier is
 * found by matching the method name and parameter type full names against a synchronized method
 * list, and the result is cached in the instance.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Garberex.DataComm.vRemoting.Client
{
	/// <summary> .Net 方法与 RCSharp 方法表描述的映射。</summary>
	/// <remarks> 注意：它的属性没有加锁，所以必须保证它的使用非线程安全。</remarks>
	internal class MethodImpl
	{
		public readonly MethodInfo MethodInfo;
		public readonly string Name;

		public MethodImpl(MethodInfo methodInfo)
		{
			this.MethodInfo = methodInfo;
			this.Name = methodInfo.Name;
		}

		private int _syncMethodIndex = -1;
		/// <summary>
		/// Returns -1 when nothing matches. Because -1 is also the "not yet looked up" marker, a
		/// miss is searched for again on the next call, while a hit is cached for good.
		/// </summary>
		public int GetMethodIndex(List<MethodSyncInfo> syncMethods)
		{
			if (_syncMethodIndex == -1)
			{
				ParameterInfo[] pis = MethodInfo.GetParameters();
				int result = -1;
				foreach (MethodSyncInfo sMethod in syncMethods)
				{
					// Name and parameter count are checked first, so the per-parameter comparison
					// only runs for overload candidates. The first full match in list order wins.
					if (sMethod.MethodName == Name && pis.Length == sMethod.ParameterTypes.Length)
					{
						bool isMatch = true;
						for (int j = 0; j < pis.Length; j++)
						{
							if (!pis[j].ParameterType.FullName.Equals(sMethod.ParameterTypes[j].FullName))
							{
								isMatch = false;
								break;
							}
						}
						if (isMatch)
						{
							result = sMethod.MethodIdent;
							break;
						}
					}
				}
				_syncMethodIndex = result;
			}
			return _syncMethodIndex;
		}
	}
}
