using System.Collections.Generic;
using System.Net;
using Garberex.DataComm.Remoting.Server.Settings;

namespace Garberex.DataComm.Remoting.Server
{
    /// <summary>
    /// 客户端连接事件。
    /// </summary>
    public delegate void ServerEventHandler(object sender, ServerEventArgs e);
    /// <summary>
    /// 提供远程通讯服务器。
    /// </summary>
    public interface IServer : ICommunicationState
    {
        /// <summary>
        /// 获取服务宿主信息。
        /// </summary>
        HostSetting Host { get; }
        /// <summary>
        /// 获取当前服务终结点。
        /// </summary>
        EndPoint EndPoint { get; }
        /// <summary>
        /// 获取当前服务的服务对象信息。
        /// </summary>
        IEnumerable<ServiceSetting> Services { get; }
        /// <summary>
        /// 获取当前的连接客户端。
        /// </summary>
        /// <returns>一组 <see cref="RemotingContext"/>。</returns>
        IEnumerable<RemotingContext> GetActivingClients();
    }
}
