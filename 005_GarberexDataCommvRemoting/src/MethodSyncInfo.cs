/*
 * Carries one method's identifier, name and parameter type names between server and client. Only
 * the name strings are serialized; the Type array is rebuilt lazily on the first read of
 * ParameterTypes in each process.
 */
using System;

namespace Garberex.DataComm.vRemoting
{
	/// <summary> 服务端与客户端同步的方法描述。</summary>
	[Serializable]
	internal class MethodSyncInfo
	{
		/// <summary> 方法的标识。</summary>
		public readonly int MethodIdent;

		/// <summary> 方法的名称。</summary>
		public readonly string MethodName;

		private string[] ParameterTypeStrings;

		/// <summary>
		/// Excluded from serialization, so after deserialization it is null and gets resolved again
		/// from ParameterTypeStrings.
		/// </summary>
		[NonSerialized]
		private Type[] _ParameterTypes;

		private MethodSyncInfo()
		{ }

		/// <summary> 构造方法描述。</summary>
		/// <param name="ident"> 方法的标识。</param>
		/// <param name="name"> 方法的名称。</param>
		/// <param name="parameterTypeStrings"> 参数类型的名称列表。</param>
		public MethodSyncInfo(int ident, string name, string[] parameterTypeStrings)
		{
			MethodIdent = ident;
			MethodName = name;
			ParameterTypeStrings = parameterTypeStrings;
		}

		/// <summary> 获取参数类型列表。</summary>
		public Type[] ParameterTypes
		{
			get
			{
				if (_ParameterTypes == null)
				{
					_ParameterTypes = new Type[ParameterTypeStrings.Length];
					for (int i = 0; i < ParameterTypeStrings.Length; i++)
					{
						// Type.GetType looks each name up in the current process and leaves a null
						// element when a name cannot be resolved.
						_ParameterTypes[i] = Type.GetType(ParameterTypeStrings[i]);
					}
				}
				return _ParameterTypes;
			}
		}
	}
}
