using System;

namespace Garberex.DataComm.Remoting.Server
{
    /// <summary>
    /// 提供服务端客户端连接在通道操作中发生异常事件的数据。
    /// </summary>
    public class ClientFailedEventArgs : ExceptionEventArgs
    {
        /// <summary>
        /// 获取或设置一个值，指示是否需要标注连接出现终止。
        /// </summary>
        public Boolean TerminateConnection { get; set; }

        /// <summary>
        /// 初始化 ClientFailedEventArgs 类的新实例。
        /// </summary>
        /// <param name="e">发生的异常。</param>
        public ClientFailedEventArgs(Exception e) : base(e) { }
    }
}
