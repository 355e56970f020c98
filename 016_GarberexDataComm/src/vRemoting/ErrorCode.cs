#region Using Directives


#endregion

namespace Garberex.DataComm.vRemoting
{
	/// <summary>
	/// 
	/// </summary>
	public enum ErrorCode: int
	{
		/// <summary>
		/// Default 
		/// </summary>
		Default = 0,

		/// <summary>
		/// 
		/// </summary>
		InvalidAddress = 1,

		/// <summary>
		/// 
		/// </summary>
		UnfoundContract = 2,

		/// <summary>
		/// 
		/// </summary>
		InvalidUser = 3,

		/// <summary>
		/// 
		/// </summary>
		UnfoundMethod = 4,
	}
}
