/*
 * Holds the shared serializer and the TCP keep-alive setting for remoting sockets. SetKeepAlive
 * applies the interval through a cached option buffer, and that buffer is rebuilt after the
 * interval changes.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net.Sockets;
using System.Timers;
using Timer = System.Timers.Timer;
using Garberex.Serialization;
using Garberex.DataComm;
using Garberex.DataComm.Net.Async;
namespace Garberex.DataComm.Remoting
{
    internal static class RemotingShare
    {
        public static readonly FastBinarySerializer Formatter = AsyncSocketBase.DefaultFormatter;

        /// <summary>
        /// 1200000 ms is 20 minutes.
        /// </summary>
        private static int _KeepAliveMilliseconds = 1200000;
        /// <summary>
        /// 长连接的保活时间
        /// </summary>
        public static int KeepAliveMilliseconds
        {
            get { return _KeepAliveMilliseconds; }
            set
            {
                // The cache is dropped only when the value really changes, so the next
                // SetKeepAlive rebuilds it. Sockets configured earlier keep their old interval.
                if (_KeepAliveMilliseconds != value)
                {
                    _KeepAliveMilliseconds = value;
                    KeepAliveOptionValues = null;
                }
            }
        }
        private static byte[] KeepAliveOptionValues;
        public static void SetKeepAlive(Socket scoket)
        {
            if (KeepAliveOptionValues == null)
            {
                uint dummy = 0;
                // The buffer holds three 4-byte unsigned ints (12 bytes) in the tcp_keepalive
                // layout: on flag, idle time, then retry interval. Both times use
                // KeepAliveMilliseconds, so the default gives 1, 1200000, 1200000.
                KeepAliveOptionValues = new byte[System.Runtime.InteropServices.Marshal.SizeOf(dummy) * 3];
                BitConverter.GetBytes((uint)(1)).CopyTo(KeepAliveOptionValues, 0);
                BitConverter.GetBytes((uint)KeepAliveMilliseconds).CopyTo(KeepAliveOptionValues, System.Runtime.InteropServices.Marshal.SizeOf(dummy));
                BitConverter.GetBytes((uint)KeepAliveMilliseconds).CopyTo(KeepAliveOptionValues, System.Runtime.InteropServices.Marshal.SizeOf(dummy) * 2);
            }
            scoket.IOControl(IOControlCode.KeepAliveValues, KeepAliveOptionValues, null);
        }
    }
}
