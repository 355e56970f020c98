namespace Garberex.DataComm.Remoting.Server.Settings
{
    /// <summary>
    /// 服务对象注册创建事件。
    /// </summary>
    public delegate void InstanceCreatingEventHandler(object sender, InstanceCreatingEventArgs e);

    /// <summary>
    /// 服务对象注册方式。
    /// </summary>
    public enum InstanceRegisterMode
    {
        /// <summary>
        /// 默认对象创建方式，类型实例在被调用时创建。
        /// </summary>
        Default,
        /// <summary>
        /// 类型实例只被创建一次。
        /// </summary>
        Call,
        /// <summary>
        /// 类型实例被全局使用。
        /// </summary>
        Global,
        /// <summary>
        /// 由外部定义创建时机。
        /// </summary>
        Custom
    }
}
