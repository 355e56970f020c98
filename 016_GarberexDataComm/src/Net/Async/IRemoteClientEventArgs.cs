#region Using Directives

using System;
using System.Net.Sockets;

#endregion

namespace Garberex.DataComm.Net.Async
{
	/// <summary>
	/// Defines an interface for event arguments on connection
	/// </summary>
	public interface IRemoteClientEventArgs
	{
		#region Properties
		/// <summary>
		/// 
		/// </summary>
		Boolean IsConnected { get; }

		/// <summary>
		/// 
		/// </summary>
		IRemoteClient ClientInfo { get; }

		/// <summary>
		/// 
		/// </summary>
		Socket AcceptSocket { get; }

		/// <summary>
		/// 
		/// </summary>
		Object UserToken { get; set; }


		#endregion
	}
}
