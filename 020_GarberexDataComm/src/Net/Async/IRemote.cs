using System;
using System.Net.Sockets;

namespace Garberex.DataComm.Net.Async
{
    /// <summary>
    /// 远程连接信息
    /// </summary>
    public interface IRemote
    {
        /// <summary>
        /// 远程连接唯一标识
        /// </summary>
        Guid Guid { get; }

        /// <summary>
        /// 接受连接的时间
        /// </summary>
        DateTime AcceptTime { get; }

        /// <summary>
        /// 用户自定义标记
        /// </summary>
        object UserToken { get; set; }

        /// <summary>
        /// Sends an integer together with a string. The optional userToken is an extra object
        /// attached to the send.
        /// </summary>
        void Send(int intValue, string stringValue);

        void Send(int intValue, string stringValue, object userToken);

        /// <summary>
        /// Continuous sends. The OnceSend and NoneSend variants below are marked as receive once
        /// and close all communication.
        /// </summary>
        void Send(string value);

        void Send(string value, object userToken);

        void Send(byte[] buffer);

        void Send(byte[] buffer, object userToken);

        /// <summary>
        /// Sends count bytes of buffer starting at offset.
        /// </summary>
        void Send(byte[] buffer, int offset, int count);

        void Send(byte[] buffer, int offset, int count, object userToken);

        ///<summary>
        /// 只接受一次
        ///</summary>
        ///<param name="buffer"></param>
        void OnceSend(byte[] buffer);

        /// <summary>
        /// 只接受一次
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="userToken"></param>
        void OnceSend(byte[] buffer, object userToken);

        /// <summary>
        /// 只接受一次
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="offset"></param>
        /// <param name="count"></param>
        void OnceSend(byte[] buffer, int offset, int count);


        /// <summary>
        /// 只接受一次
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="offset"></param>
        /// <param name="count"></param>
        /// <param name="userToken"></param>
        void OnceSend(byte[] buffer, int offset, int count, object userToken);

        ///<summary>
        /// 关闭所有通信
        ///</summary>
        ///<param name="buffer"></param>
        void NoneSend(byte[] buffer);

        /// <summary>
        /// 关闭所有通信
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="userToken"></param>
        void NoneSend(byte[] buffer, object userToken);

        /// <summary>
        /// 关闭所有通信
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="offset"></param>
        /// <param name="count"></param>
        void NoneSend(byte[] buffer, int offset, int count);


        /// <summary>
        /// 关闭所有通信
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="offset"></param>
        /// <param name="count"></param>
        /// <param name="userToken"></param>
        void NoneSend(byte[] buffer, int offset, int count, object userToken);

        /// <summary>
        /// Closes the connection.
        /// </summary>
        void Shutdown();
    }
}
