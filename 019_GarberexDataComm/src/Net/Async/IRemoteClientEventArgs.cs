using System;
using System.Net.Sockets;

namespace Garberex.DataComm.Net.Async
{
    /// <summary>
    /// 异步套接字远程客户端事件接口。
    /// </summary>
    public interface IRemoteClientEventArgs
    {
        /// <summary>
        /// 返回一个值，该值指示 Socket 是否基于上次操作而连接到远程资源。
        /// </summary>
        Boolean IsConnected { get; }

        /// <summary>
        /// 获取客户端IP地址。
        /// </summary>
        IRemote ClientInfo { get; }

        /// <summary>
        /// 获取指定当前的客户端连接。
        /// </summary>
        System.Net.Sockets.Socket AcceptSocket { get; }

        /// <summary>
        /// 获取或设置一个扩展对象参数。
        /// </summary>
        Object UserToken { get; set; }
    }
}
