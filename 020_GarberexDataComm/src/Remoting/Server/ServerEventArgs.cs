using System;
using System.Net.Sockets;

namespace Garberex.DataComm.Remoting.Server
{
    /// <summary>
    /// 表示远程应用程序的通信环境的事件数据。
    /// </summary>
    public class ServerEventArgs:EventArgs
    {
        private IServer _Server;
        /// <summary>
        /// 获取远程应用程序的远程服务。
        /// </summary>
        public IServer Server
        {
            get { return _Server; }
        }

        /// <summary>
        /// 由指定的远程服务实例化 Garberex.DataComm.Remoting.Server.ServerEventArgs 类的新实例。
        /// </summary>
        /// <param name="server">远程应用程序的远程服务</param>
        public ServerEventArgs(IServer server)
        {
            // The server is stored as given; a null is not rejected.
            _Server = server;
        }
    }
}
