#region Using Directives

using System.Net.Sockets;

#endregion

namespace Garberex.DataComm.Net.Async
{
	/// <summary>
	/// 
	/// </summary>
	public enum SocketOperation: int
	{
		/// <summary>
		/// 
		/// </summary>
		Error = 0,

		/// <summary>
		/// 
		/// </summary>
		Accept = 1,

		/// <summary>
		/// 
		/// </summary>
		Connect = 2,

		/// <summary>
		/// 
		/// </summary>
		Receive = 3,

		/// <summary>
		/// 
		/// </summary>
		Send = 4,
	}
}
