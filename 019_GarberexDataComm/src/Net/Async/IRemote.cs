using System;
using System.Net.Sockets;

namespace Garberex.DataComm.Net.Async
{
    /// <summary>
    /// 异步套接字远程客户端接口
    /// </summary>
    public interface IRemote
    {
        /// <summary>
        /// 获取一个唯一的标识符。
        /// </summary>
        Guid Guid { get; }

        /// <summary>
        /// 获取客户端的连接时间。
        /// </summary>
        DateTime AcceptTime { get; }

        /// <summary>
        /// 扩展参数。
        /// </summary>
        Object UserToken { get; set; }


        /// <summary>
        /// 发送 int 类型 和 string 类型数据到远程客户端。
        /// </summary>
        /// <param name="intValue">要发送的 int 类型数。</param>
        /// <param name="stringValue">要发送的 string 类型数。</param>
        void Send(Int32 intValue, String stringValue);


        /// <summary>
        /// 发送 int 类型 和 string 类型数据到远程客户端。
        /// </summary>
        /// <param name="intValue">要发送的 int 类型数。</param>
        /// <param name="stringValue">要发送的 string 类型数。</param>
        void Send(Int32 intValue, String stringValue, Object userToken);

        /// <summary>
        /// 发送 string 类型数据到远程客户端。
        /// </summary>
        /// <param name="value">要发送的 string 类型数。</param>
        void Send(String value);


        /// <summary>
        /// 发送 string 类型数据到远程客户端。
        /// </summary>
        /// <param name="value">要发送的 string 类型数。</param>
        void Send(String value, Object userToken);


        /// <summary>
        /// 发送字节数组到远程客户端。
        /// </summary>
        /// <param name="buffer">要发送的字节数组。</param>
        void Send(Byte[] buffer);


        /// <summary>
        /// 发送字节数组到远程客户端。
        /// </summary>
        /// <param name="buffer">要发送的字节数组。</param>
        void Send(Byte[] buffer, Object userToken);

        /// <summary>
        /// 发送字节数组到远程客户端。
        /// </summary>
        /// <param name="buffer">要发送的字节数组。</param>
        /// <param name="offset">从 0 开始的偏移位置，该位置是从数组中开始发送的位置。</param>
        /// <param name="count">要从数据缓冲区发送的字符数。</param>
        void Send(Byte[] buffer, Int32 offset, Int32 count);

        /// <summary>
        /// 发送字节数组到远程客户端。
        /// </summary>
        /// <param name="buffer">要发送的字节数组。</param>
        /// <param name="offset">从 0 开始的偏移位置，该位置是从数组中开始发送的位置。</param>
        /// <param name="count">要从数据缓冲区发送的字符数。</param>
        void Send(Byte[] buffer, Int32 offset, Int32 count, Object userToken);


        /// <summary>
        /// 一次性发送字节数组到远程客户端（包发送）。
        /// </summary>
        /// <param name="buffer">要发送的字节数组。</param>
        void OnceSend(Byte[] buffer);

        /// <summary>
        /// 一次性发送字节数组到远程客户端（包发送）。
        /// </summary>
        /// <param name="buffer">要发送的字节数组。</param>
        void OnceSend(Byte[] buffer, Object userToken);


        /// <summary>
        /// 一次性发送字节数组到远程客户端（包发送）。
        /// </summary>
        /// <param name="buffer">要发送的字节数组。</param>
        /// <param name="offset">从 0 开始的偏移位置，该位置是从数组中开始发送的位置。</param>
        /// <param name="count">要从数据缓冲区发送的字符数。</param>
        void OnceSend(Byte[] buffer, Int32 offset, Int32 count);

        /// <summary>
        /// 一次性发送字节数组到远程客户端（包发送）。
        /// </summary>
        /// <param name="buffer">要发送的字节数组。</param>
        /// <param name="offset">从 0 开始的偏移位置，该位置是从数组中开始发送的位置。</param>
        /// <param name="count">要从数据缓冲区发送的字符数。</param>
        void OnceSend(Byte[] buffer, Int32 offset, Int32 count, Object userToken);


        /// <summary>
        /// 非解析的方式发送字节数组到远程客户端（包发送）。
        /// </summary>
        /// <param name="buffer">要发送的字节数组。</param>
        void NoneSend(Byte[] buffer);

        /// <summary>
        /// 非解析的方式发送字节数组到远程客户端（包发送）。
        /// </summary>
        /// <param name="buffer">要发送的字节数组。</param>
        void NoneSend(Byte[] buffer, Object userToken);


        /// <summary>
        /// 非解析的方式发送字节数组到远程客户端（包发送）。
        /// </summary>
        /// <param name="buffer">要发送的字节数组。</param>
        /// <param name="offset">从 0 开始的偏移位置，该位置是从数组中开始发送的位置。</param>
        /// <param name="count">要从数据缓冲区发送的字符数。</param>
        void NoneSend(Byte[] buffer, Int32 offset, Int32 count);

        /// <summary>
        /// 非解析的方式发送字节数组到远程客户端（包发送）。
        /// </summary>
        /// <param name="buffer">要发送的字节数组。</param>
        /// <param name="offset">从 0 开始的偏移位置，该位置是从数组中开始发送的位置。</param>
        /// <param name="count">要从数据缓冲区发送的字符数。</param>
        void NoneSend(Byte[] buffer, Int32 offset, Int32 count, Object userToken);


        /// <summary>
        /// 关闭当前的客户端连接。
        /// </summary>
        void Shutdown();
    }
}
