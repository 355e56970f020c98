#region Using Directives


#endregion

namespace Garberex.DataComm.vRemoting
{
	/// <summary>
	/// 
	/// </summary>
	internal enum MessageType: int
	{
		/// <summary>
		/// 
		/// </summary>
		TerminateConnection = 0,

		/// <summary>
		/// 
		/// </summary>
		MethodInvocation = 1,

		/// <summary>
		/// 
		/// </summary>
		ReturnValues = 2,

		/// <summary>
		/// 
		/// </summary>
		UnknownMethod = 3,

		/// <summary>
		/// 
		/// </summary>
		ThrowException = 4,

		/// <summary>
		/// 
		/// </summary>
		SyncContract = 5
	}
}
