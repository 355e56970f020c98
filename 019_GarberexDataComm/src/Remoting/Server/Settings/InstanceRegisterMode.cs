namespace Garberex.DataComm.Remoting.Server.Settings
{
    /// <summary>
    /// 指示服务对象注册的模式
    /// </summary>
    public enum InstanceRegisterMode
    {
        /// <summary>
        /// 默认方案: 实例在同一会话中单例, 但在不同会话中多例
        /// </summary>
        Default,
        /// <summary>
        /// 一次调用: 每调用一次, 创建一个新实例
        /// </summary>
        Call,
        /// <summary>
        /// 全局单例
        /// </summary>
        Global,
        /// <summary>
        /// 自定义
        /// </summary>
        Custom,
    }
}
