/*
 * Holds the endpoint, protocol and socket options for one connection or listener, and turns them
 * into configured Socket instances. CreateSocket picks the address family from the endpoint and
 * the socket type from the protocol mode. It then applies keep-alive (TCP only) and any nonzero
 * timeouts. Keep-alive option bytes are built lazily and cached until KeepAliveSeconds changes.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;

namespace Garberex.DataComm.Net
{
    /// <summary>
    /// Socket连接信息
    /// </summary>
    public class SocketInfo
    {
        /// <summary>
        /// 是否支持IPv6
        /// </summary>
        private bool _IsSupportsIPv6;
        /// <summary>
        /// 是否支持IPv6
        /// </summary>
        public bool IsSupportsIPv6
        {
            get
            {
                return _IsSupportsIPv6;
            }
        }

        /// <summary>
        /// 被监听的终端
        /// </summary>
        private EndPoint _EndPoint;
        /// <summary>
        /// 被监听的终端
        /// </summary>
        public EndPoint EndPoint
        {
            get
            {
                return _EndPoint;
            }
        }

        /// <summary>
        /// 协议层模式
        /// </summary>
        private ProtocolMode _ProtocolMode = ProtocolMode.Tcp;
        /// <summary>
        /// 协议层模式
        /// </summary>
        public ProtocolMode ProtocolMode
        {
            get
            {
                return _ProtocolMode;
            }
        }

        /// <summary>
        /// 原始的KeepAlive毫秒数，用于IOControl
        /// </summary>
        private uint _KeepAliveMilliseconds = 20 * 60 * 1000;
        /// <summary>
        /// Socket接收超时的时限
        /// </summary>
        public int ReceiveTimeout { get; set; }
        /// <summary>
        /// Socket发送超时的时限
        /// </summary>
        public int SendTimeout { get; set; }

        /// <summary>
        /// 构造
        /// </summary>
        public SocketInfo(ProtocolMode mode, string ip, int port)
            : this(mode, new IPEndPoint(NetExts.ParseAddress(ip), port))
        {
        }

        /// <summary>
        /// 构造
        /// </summary>
        public SocketInfo(ProtocolMode mode, IPEndPoint endPoint)
        {
            _EndPoint = endPoint;
            _ProtocolMode = mode;
        }
        /// <summary>
        /// 构造
        /// </summary>
        public SocketInfo(ProtocolMode mode, int port)
            : this(mode, port, false)
        {
        }
        /// <summary>
        /// 构造
        /// </summary>
        public SocketInfo(ProtocolMode mode, int port, bool isSupportsIPv6)
            : this(mode, new IPEndPoint(IPAddress.Any, port))
        {
            // Only this constructor sets the IPv6 flag; the others leave it false.
            _IsSupportsIPv6 = isSupportsIPv6;
        }

        /// <summary>
        /// KeepAlive保持时间（单位秒）
        /// </summary>
        public uint KeepAliveSeconds
        {
            get
            {
                // The default of 1200000 milliseconds reads back as 1200 seconds.
                return _KeepAliveMilliseconds / 1000;
            }
            set
            {
                // Seconds are stored as milliseconds, so 60 becomes 60000; the uint product wraps
                // in the default unchecked context for values above 4294967. Clearing the cached
                // bytes on change makes the next CreateSocket rebuild them, and 0 turns keep-alive
                // off.
                value = value * 1000;
                if (_KeepAliveMilliseconds != value)
                {
                    _KeepAliveMilliseconds = value;
                    KeepAliveOptionValues = null;
                }
            }
        }

        /// <summary>
        /// Cached IOControl input for the keep-alive option; null means it must be rebuilt from
        /// _KeepAliveMilliseconds.
        /// </summary>
        private byte[] KeepAliveOptionValues;
        /// <summary>
        /// 使用IOControl设置KeepAlive属性
        /// </summary>
        /// <param name="scoket">希望设置的Socket对象</param>
        private void SetKeepAlive(Socket scoket)
        {
            if (KeepAliveOptionValues == null)
            {
                uint uintValue = 0;

                // Holds three 4-byte unsigned values: the enable flag, the idle time before
                // probing and the interval between probes. Both times use the same millisecond
                // value, written in the machine's byte order by BitConverter.
                KeepAliveOptionValues = new byte[Marshal.SizeOf(uintValue) * 3];

                //是否启用Keep-Alive
                BitConverter.GetBytes((uint)1).CopyTo(KeepAliveOptionValues, 0);

                //多长时间没有数据通讯开始执行（以毫秒为单位）
                BitConverter.GetBytes(_KeepAliveMilliseconds).CopyTo(KeepAliveOptionValues, Marshal.SizeOf(uintValue));

                //每次执行侦测时间间隔（以毫秒为单位）
                BitConverter.GetBytes(_KeepAliveMilliseconds).CopyTo(KeepAliveOptionValues, Marshal.SizeOf(uintValue) * 2);
            }

            // Applied on every call, including when the cached bytes are reused.
            scoket.IOControl(IOControlCode.KeepAliveValues, KeepAliveOptionValues, null);
        }

        /// <summary>
        /// 创建Socket实例
        /// </summary>
        /// <returns>Socket实例</returns>
        public Socket CreateSocket()
        {
            // An IPv6 socket is made only when the OS supports IPv6 and the endpoint is IPv6;
            // every other case yields an IPv4 socket.
            AddressFamily family = (Socket.OSSupportsIPv6 && _EndPoint.AddressFamily == AddressFamily.InterNetworkV6) ? AddressFamily.InterNetworkV6 : AddressFamily.InterNetwork;

            Socket result;
            if (_ProtocolMode == ProtocolMode.Tcp)
            {
                result = new Socket(family, SocketType.Stream, ProtocolType.Tcp);
            }
            else
            {
                result = new Socket(family, SocketType.Dgram, ProtocolType.Udp);
            }

            // Zero timeouts leave the Socket defaults in place. Keep-alive is skipped for UDP and
            // when the interval is 0.
            if (_KeepAliveMilliseconds != 0 && _ProtocolMode == ProtocolMode.Tcp) SetKeepAlive(result);
            if (ReceiveTimeout != 0) result.ReceiveTimeout = this.ReceiveTimeout;
            if (SendTimeout != 0) result.SendTimeout = this.SendTimeout;

            return result;
        }
    }
}
