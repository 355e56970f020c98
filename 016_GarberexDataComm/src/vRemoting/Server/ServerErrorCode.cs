#region Using Directives


#endregion

namespace Garberex.DataComm.vRemoting.Server
{
	/// <summary>
	/// 
	/// </summary>
	public enum ServerErrorCode
	{
		/// <summary>
		/// 
		/// </summary>
		UnfoundApplication = 0,

		/// <summary>
		/// 
		/// </summary>
		SettingInitialized = 1,

		/// <summary>
		/// 
		/// </summary>
		EmptyAttribute = 2,

		/// <summary>
		/// 
		/// </summary>
		InvalidPort = 3,

		/// <summary>
		/// 
		/// </summary>
		InvalidAddress = 4,

		/// <summary>
		/// 
		/// </summary>
		MaxConnectionCount = 5,

		/// <summary>
		/// 
		/// </summary>
		MaxReceiveBufferSize = 6,

		/// <summary>
		/// 
		/// </summary>
		ListenBacklog = 7,

		/// <summary>
		/// 
		/// </summary>
		InvalidType = 8,

		/// <summary>
		/// 
		/// </summary>
		InvalidContract = 9,

		/// <summary>
		/// 
		/// </summary>
		InvalidConstructorWithCallMode = 10,

		/// <summary>
		/// 
		/// </summary>
		UnregisteredInstanceCreating = 11,

		/// <summary>
		/// 
		/// </summary>
		NullInstanceCreating = 12
	}
}
