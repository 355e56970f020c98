/*
 * Event data for InstanceCreating handlers, which set Instance to supply the service object;
 * FindInstance rejects a null result.
 */
using Garberex.DataComm.Net.Async;

namespace Garberex.DataComm.Remoting.Server.Settings
{
    public class InstanceCreatingEventArgs : ServerEventArgs
    {
        private object _Instance;

        /// <summary>
        /// 服务实例
        /// </summary>
        public object Instance { get { return _Instance; } set { _Instance = value; } }

        public InstanceCreatingEventArgs(IServer server)
            : base(server)
        { }
    }
}
