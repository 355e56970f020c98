#region Using Directives

using System.Net;
using System.Collections.Generic;

using Garberex.DataComm.vRemoting.Server.Settings;

#endregion

namespace Garberex.DataComm.vRemoting.Server
{
	/// <summary>
	/// Defines the interface of proxy server
	/// </summary>
	public interface IServer: ICommunicationState
	{
		#region Properties

		/// <summary>
		/// 
		/// </summary>
		HostSetting Host { get; }

		/// <summary>
		/// 
		/// </summary>
		EndPoint EndPoint { get; }

		/// <summary>
		/// 
		/// </summary>
		IEnumerable<ServiceSetting> Services { get; }
		#endregion

		#region Methods

		/// <summary>
		/// 
		/// </summary>
		/// <returns></returns>
		IEnumerable<RemotingContext> GetActivingClients();
		#endregion
	}
}
