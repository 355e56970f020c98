using System;


namespace Garberex.DataComm.vRemoting.Server {
    /// <summary>
    /// 用于承载服务事件数据的类。
    /// </summary>
    public class ServerEventArgs : EventArgs {
        IServer _Server;
        /// <summary>
        /// 获取当前服务器实例。
        /// </summary>
        public IServer Server { get { return _Server; } }
        /// <summary>
        /// 初始化服务事件参数的新实例。
        /// </summary>
        /// <param name="server">服务实例。</param>
        public ServerEventArgs(IServer server) {
            // Any IServer, including null, is accepted as given.
            _Server = server;
        }
    }
}
