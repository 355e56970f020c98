#region Using Directives


#endregion

namespace Garberex.DataComm.Net
{
	/// <summary>
	/// 
	/// </summary>
	public enum ProtocolMode: int
	{
		/// <summary>
		/// 
		/// </summary>
		Tcp = 6,

		/// <summary>
		/// 
		/// </summary>
		Udp = 17,
	}
}
