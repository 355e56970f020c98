/*
 * Event arguments that let a handler supply the service object through the settable Instance
 * property. That property stays null until a handler assigns it.
 */
namespace Garberex.DataComm.vRemoting.Server.Settings
{
    /// <summary>
    /// 服务对象创建事件参数。
    /// </summary>
    public class InstanceCreatingEventArgs : ServerEventArgs
    {
        private object _Instance;

        /// <summary>
        /// 服务对象。
        /// </summary>
        public object Instance
        {
            get { return _Instance; }
            set { _Instance = value; }
        }

        /// <inheritdoc />
        public InstanceCreatingEventArgs(IServer server)
            : base(server)
        { }
    }
}
