using System.Net.Sockets;

namespace Garberex.DataComm.Net.Async
{
    /// <summary>
    /// 远程连接信息接口
    /// </summary>
   public interface IRemoteClientEventArgs
    {
        /// <summary>
        /// 指示连接是否可用
        /// </summary>
        bool IsConnected { get; }

        /// <summary>
        /// 远程连接信息
        /// </summary>
        IRemote ClientInfo { get; }

        /// <summary>
        /// 连接套接字
        /// </summary>
        Socket AcceptSocket { get; }

        /// <summary>
        /// 用户自定义标记
        /// *对于接受连接时，可以在此字段给指定的Socket定义一个依附的标记对象。
        /// </summary>
        object UserToken { get; set; }
    }
}
