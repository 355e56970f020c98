using System.Net;
using System.Net.Sockets;
using System.Collections.Generic;
using Garberex.DataComm.vRemoting.Server.Settings;

namespace Garberex.DataComm.vRemoting.Server
{
	#region Implementation of _IServer
	/// <summary> 处理服务端相关的方法。</summary>
	/// <seealso cref="TcpServer"/>
	public interface IServer : ICommunicationState
	{
		/// <summary> 服务侦听的结点。</summary>
		IPEndPoint EndPoint { get; }

		/// <summary> 获取当前可用的远程服务列表。</summary>
		IEnumerable<ServiceSetting> Services { get; }

		/// <summary> 获取当前活动的客户列表。</summary>
		IEnumerable<string> GetActivingClients();
	}
	#endregion
}
