/*
 * Holds the protocol, endpoint, keep-alive interval and send and receive timeouts for one socket
 * channel, and turns them into a configured Socket through CreateSocket. The keep-alive interval
 * is stored in milliseconds but read and written in seconds. The 12-byte option buffer built from
 * it is cached and cleared whenever the interval changes, so the next socket created rebuilds it.
 * Timeouts are applied only when they are non-zero.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net.Sockets;
using System.Net;
using System.Runtime.InteropServices;

namespace Garberex.DataComm.Net
{
    public class SocketInfo
    {
        private bool _IsSupportsIPv6;
        /// <summary>
        /// 获取一个值，该值指示在当前环境中是否允许使用 IPv6 协议套节字协议。
        /// </summary>
        public bool IsSupportsIPv6 { get { return _IsSupportsIPv6; } }

        private EndPoint _EndPoint;
        /// <summary>
        /// 获取套节字通道使用的套节字。
        /// </summary>
        public EndPoint EndPoint { get { return _EndPoint; } }

        private ProtocolMode _ProtocolMode = ProtocolMode.Tcp;
        public ProtocolMode ProtocolMode { get { return _ProtocolMode; } }

        /// <summary>
        /// Stored in milliseconds: the default of 1200000 ms reads back through KeepAliveSeconds as
        /// 1200, which is 20 minutes.
        /// </summary>
        private uint _KeepAliveMilliseconds = 1200000;
        /// <summary>
        /// 获取或设置每一个保持连接激活的时间间隔（小于顺势链接断开检测的时间）。
        /// </summary>
        public uint KeepAliveSeconds
        {
            // Integer division would drop a sub-second remainder, but the field only ever holds
            // whole multiples of 1000.
            get { return _KeepAliveMilliseconds / 1000; }
            set
            {
                // The value is converted to milliseconds before the comparison, so setting 30
                // stores 30000, and setting the same value again keeps the cached option bytes.
                value *= 1000;
                if (_KeepAliveMilliseconds != value)
                {
                    _KeepAliveMilliseconds = value;
                    // Clearing the cache makes SetKeepAlive rebuild the option bytes with the new
                    // interval on the next socket created.
                    KeepAliveOptionValues = null;
                }
            }
        }
        /// <summary>
        /// Lazily built cache of the three unsigned values passed to the keep-alive IOControl call;
        /// null means it must be rebuilt before use.
        /// </summary>
        private byte[] KeepAliveOptionValues;

        private int _ReceiveTimeout;
        /// <summary>
        /// 获取或设置数据的接收超时时间。
        /// </summary>
        public int ReceiveTimeout { get => _ReceiveTimeout; set => _ReceiveTimeout = value; }

        private int _SendTimeout;
        /// <summary>
        /// 获取或设置数据的发送超时时间。
        /// </summary>
        public int SendTimeout { get => _SendTimeout; set => _SendTimeout = value; }

        public SocketInfo(ProtocolMode mode, string ip, int port)
            : this(mode, new IPEndPoint(NetExts.ParseAddress(ip), port))
        {
        }
        public SocketInfo(ProtocolMode mode, IPEndPoint endPoint)
        {
            _EndPoint = endPoint;
            _ProtocolMode = mode;
        }

        public SocketInfo(ProtocolMode mode, int port)
            : this(mode, port, false)
        {
        }
        /// <summary>
        /// The endpoint is always the loopback address on the given port; the IPv6 flag is only
        /// recorded.
        /// </summary>
        public SocketInfo(ProtocolMode mode, int port, bool isSupportsIPv6)
            : this(mode, new IPEndPoint(IPAddress.Loopback, port))
        {
            _IsSupportsIPv6 = isSupportsIPv6;
        }

        private void SetKeepAlive(Socket scoket)
        {
            if (KeepAliveOptionValues == null)
            {
                UInt32 dummy = 0;
                // The buffer holds three 4-byte unsigned values, 12 bytes in all. The first is an
                // enable flag of 1, and the next two are both set to the same millisecond
                // interval.
                KeepAliveOptionValues = new byte[System.Runtime.InteropServices.Marshal.SizeOf(dummy) * 3];
                BitConverter.GetBytes((uint)1).CopyTo(KeepAliveOptionValues, 0);
                BitConverter.GetBytes(_KeepAliveMilliseconds).CopyTo(KeepAliveOptionValues, System.Runtime.InteropServices.Marshal.SizeOf(dummy));       // 发送keep-alive探测包的间隔时间。
                BitConverter.GetBytes(_KeepAliveMilliseconds).CopyTo(KeepAliveOptionValues, System.Runtime.InteropServices.Marshal.SizeOf(dummy) * 2);       // 超时发送探测包的间隔时间。
            }
            // Applies the cached bytes through the keep-alive control code, with no output buffer
            // requested.
            scoket.IOControl(IOControlCode.KeepAliveValues, KeepAliveOptionValues, null);
        }
        /// <summary>
        /// 创建和初始化为当前环境的 Socket 对象。
        /// </summary>
        public Socket CreateSocket()
        {
            Socket server;
            // IPv6 is chosen when the OS supports it and the endpoint is IPv6; otherwise the
            // socket is IPv4.
            AddressFamily mode = Socket.OSSupportsIPv6 && _EndPoint.AddressFamily == AddressFamily.InterNetworkV6 ? AddressFamily.InterNetworkV6 : AddressFamily.InterNetwork;

            // Any mode other than Tcp falls through to a UDP datagram socket.
            if (_ProtocolMode == ProtocolMode.Tcp)
            {
                server = new Socket(mode, SocketType.Stream, ProtocolType.Tcp);
            }
            else
            {
                server = new Socket(mode, SocketType.Dgram, ProtocolType.Udp);
            }

            // A value of zero, or a UDP socket, skips keep-alive setup, leaving the OS default.
            if (_KeepAliveMilliseconds != 0 && _ProtocolMode == ProtocolMode.Tcp)
            {
                SetKeepAlive(server);
            }

            // Zero leaves the setting untouched, so the socket keeps its default timeout.
            if (ReceiveTimeout != 0) server.ReceiveTimeout = ReceiveTimeout;
            if (SendTimeout != 0) server.SendTimeout = SendTimeout;

            return server;
        }
    }
}
