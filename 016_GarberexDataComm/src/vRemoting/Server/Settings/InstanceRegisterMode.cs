#region Using Directives

using System;

#endregion

namespace Garberex.DataComm.vRemoting.Server.Settings
{
	/// <summary>
	/// 
	/// </summary>
	public enum InstanceRegisterMode: int
	{
		/// <summary>
		/// 
		/// </summary>
		Default = 0,

		/// <summary>
		/// Call per method of MarshalByRefObject derived class is instancing 
		/// </summary>
		Call = 1,

		/// <summary>
		/// The server is using the same instance for every call(invoke/read/write, etc...) of that object.
		/// </summary>
		Global = 2,

		/// <summary>
		/// Custom this instancing type
		/// </summary>
		Custom = 3,
	}
}
