/*
 * Holds the shared serializer and the TCP keep-alive settings for remoting sockets. SetKeepAlive
 * builds the keep-alive option buffer once and applies it to a socket; changing
 * KeepAliveMilliseconds clears the buffer so that the next call rebuilds it with the new time.
 */
using System;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using Garberex.DataComm.Net.Async;
using Garberex.Serialization;

namespace Garberex.DataComm.Remoting
{
    static class RemotingShare
    {
        public static readonly FastBinarySerializer Formatter = AsyncSocketBase.DefaultFormatter;

        private static Int32 _KeepAliveMilliseconds = 20 * 60 * 1000; //20分钟保活一次通讯。
        public static Int32 KeepAliveMilliseconds
        {
            get { return _KeepAliveMilliseconds; }
            // Only a different value clears the cached buffer.
            set { if (_KeepAliveMilliseconds != value) { _KeepAliveMilliseconds = value; KeepAliveOptionValues = null; } }
        }

        private static Byte[] KeepAliveOptionValues;
        public static void SetKeepAlive(Socket scoket)
        {
            if (KeepAliveOptionValues == null)
            {
                uint dummy = 0;
                // Three 4-byte unsigned values: the on flag, the idle time before the first probe
                // and the interval between probes, both in milliseconds.
                KeepAliveOptionValues = new byte[Marshal.SizeOf(dummy) * 3];
                BitConverter.GetBytes((uint)1).CopyTo(KeepAliveOptionValues, 0);
                BitConverter.GetBytes((uint)_KeepAliveMilliseconds).CopyTo(KeepAliveOptionValues, Marshal.SizeOf(dummy));
                BitConverter.GetBytes((uint)_KeepAliveMilliseconds).CopyTo(KeepAliveOptionValues, Marshal.SizeOf(dummy) * 2);
            }
            // Applies the buffer through the socket's keep-alive I/O control.
            scoket.IOControl(IOControlCode.KeepAliveValues, KeepAliveOptionValues, null);
        }
    }
}
