using System;
using System.Runtime.Serialization.Formatters.Binary;
using System.Net.Sockets;

namespace Garberex.DataComm.vRemoting
{
	internal static class RemotingShare
	{
		/// <summary> [Formatter] 二进制序列化程序。</summary>
		public static readonly BinaryFormatter Formatter = new BinaryFormatter() { AssemblyFormat = System.Runtime.Serialization.Formatters.FormatterAssemblyStyle.Simple };

		/// <summary>
		/// Keep-alive idle time and probe interval in milliseconds; 1200000 ms is 20 minutes.
		/// </summary>
		private static int _KeepAliveMilliseconds = 1200000;
		private static byte[] KeepAliveOptionValues;

		public static int KeepAliveMilliseconds
		{
			get { return _KeepAliveMilliseconds; }
			set
			{
				if (_KeepAliveMilliseconds != value)
				{
					_KeepAliveMilliseconds = value;
					// Drops the cached option buffer so the next SetKeepAlive rebuilds it with the
					// new time.
					KeepAliveOptionValues = null;
				}
			}
		}

		public static void SetKeepAlive(Socket scoket)
		{
			if (KeepAliveOptionValues == null)
			{
				uint dummy = 0;
				// Three uints of 4 bytes each, 12 bytes in all: the on flag (1), the idle time,
				// then the interval between probes.
				KeepAliveOptionValues = new byte[System.Runtime.InteropServices.Marshal.SizeOf(dummy) * 3];
				BitConverter.GetBytes((uint)1).CopyTo(KeepAliveOptionValues, 0);
				BitConverter.GetBytes((uint)_KeepAliveMilliseconds).CopyTo(KeepAliveOptionValues, System.Runtime.InteropServices.Marshal.SizeOf(dummy));
				BitConverter.GetBytes((uint)_KeepAliveMilliseconds).CopyTo(KeepAliveOptionValues, System.Runtime.InteropServices.Marshal.SizeOf(dummy) * 2);
			}

			scoket.IOControl(IOControlCode.KeepAliveValues, KeepAliveOptionValues, null);
		}
	}
}
