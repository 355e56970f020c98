/*
 * Event data for building a service instance: it carries the server through ServerEventArgs and
 * adds an Instance property that starts null and that any holder of the args can set and read
 * back.
 */
using Garberex.DataComm.Remoting.Server;

namespace Garberex.DataComm.Remoting.Server.Settings
{
    /// <summary>
    /// 表示服务器内构造服务实例事件的参数
    /// </summary>
    public class InstanceCreatingEventArgs : ServerEventArgs
    {
        private object _Instance;

        /// <summary>
        /// 实例
        /// </summary>
        public object Instance
        {
            get
            {
                return _Instance;
            }
            set
            {
                _Instance = value;
            }
        }

        /// <summary>
        /// 指定指定实例创建的进程
        /// </summary>
        /// <param name="server">实现通讯对象的服务器端</param>
        public InstanceCreatingEventArgs(IServer server)
            : base(server)
        {

        }
    }
}
