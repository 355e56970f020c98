namespace Garberex.DataComm.vRemoting.Server.Settings {
    /// <summary>
    /// 用于承载 InstanceCreating 事件数据的类。
    /// </summary>
    public class InstanceCreatingEventArgs : ServerEventArgs {
        object _Instance;
        /// <summary>
        /// 获取或设置服务实例。
        /// </summary>
        public object Instance { get { return _Instance; } set { _Instance = value; } }
        /// <summary>
        /// 初始化 InstanceCreatingEventArgs 类的新实例。
        /// </summary>
        /// <param name="server">服务实例。</param>
        public InstanceCreatingEventArgs(IServer server) : base(server) { }
    }
}
