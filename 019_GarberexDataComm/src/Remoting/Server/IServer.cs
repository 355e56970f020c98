/*
 * Describes a remoting server's read-only view: its host setting, bound endpoint and registered
 * service settings, plus a query returning client contexts, with shared state members inherited
 * from ICommunicationState.
 */
using System.Collections.Generic;
using System.Net;
using Settings = Garberex.DataComm.Remoting.Server.Settings;

namespace Garberex.DataComm.Remoting.Server
{
    public interface IServer : ICommunicationState
    {
        #region Properties

        Settings.HostSetting Host
        {
            get;
        }

        EndPoint EndPoint
        {
            get;

        }

        IEnumerable<Settings.ServiceSetting> Services
        {
            get;
        }

        #endregion Properties

        #region Methords

        IEnumerable<RemotingContext> GetActivingClients();

        #endregion Methords
    }
}
