/*
 * Read-only server view exposing its host setting, endpoint, service settings and RemotingContext
 * list, on top of ICommunicationState.
 */
namespace Garberex.DataComm.Remoting.Server
{
    using Garberex.DataComm.Remoting.Server.Settings;
    using System.Collections.Generic;
    using System.Net;

    public interface IServer : ICommunicationState
    {
        HostSetting Host { get; }
        EndPoint EndPoint { get; }
        IEnumerable<ServiceSetting> Services { get; }

        IEnumerable<RemotingContext> GetActivingClients();
    }
}
