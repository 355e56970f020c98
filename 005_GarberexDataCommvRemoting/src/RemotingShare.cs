/*
 * Holds the shared binary serializers and TCP keep-alive setup. The general formatter writes
 * simple assembly names, while the method-list formatter also rejects any type other than the
 * method sync list through KnownTypesBinder. Keep-alive option bytes are built once and cached,
 * and changing the interval clears the cache so the next SetKeepAlive rebuilds it.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Net.Sockets;
using System.Text.RegularExpressions;

namespace Garberex.DataComm.vRemoting
{
	internal static class RemotingShare
	{
		/// <summary> [Formatter] 二进制序列化程序。</summary>
		public static readonly BinaryFormatter Formatter = new BinaryFormatter() { AssemblyFormat = System.Runtime.Serialization.Formatters.FormatterAssemblyStyle.Simple };

		/// <summary> [SyncFormatter] 读取契约方法列表的二进制序列化程序，只接受方法列表的类型。</summary>
		public static readonly BinaryFormatter SyncFormatter = new BinaryFormatter() { AssemblyFormat = System.Runtime.Serialization.Formatters.FormatterAssemblyStyle.Simple, Binder = new KnownTypesBinder(typeof(List<MethodSyncInfo>), typeof(MethodSyncInfo)) };

		/// <summary>
		/// Default of 1200000 ms, which is 20 minutes.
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
					// Drop the cached bytes so the next SetKeepAlive encodes the new interval.
					KeepAliveOptionValues = null;
				}
			}
		}

		public static void SetKeepAlive(Socket scoket)
		{
			if (KeepAliveOptionValues == null)
			{
				uint dummy = 0;
				// Three uint fields of 4 bytes each, 12 bytes in all: the on flag (1), the idle
				// time before the first probe, and the probe interval, both set to the same value.
				KeepAliveOptionValues = new byte[System.Runtime.InteropServices.Marshal.SizeOf(dummy) * 3];
				BitConverter.GetBytes((uint)1).CopyTo(KeepAliveOptionValues, 0);
				BitConverter.GetBytes((uint)_KeepAliveMilliseconds).CopyTo(KeepAliveOptionValues, System.Runtime.InteropServices.Marshal.SizeOf(dummy));
				BitConverter.GetBytes((uint)_KeepAliveMilliseconds).CopyTo(KeepAliveOptionValues, System.Runtime.InteropServices.Marshal.SizeOf(dummy) * 2);
			}

			scoket.IOControl(IOControlCode.KeepAliveValues, KeepAliveOptionValues, null);
		}
	}

	/// <summary> Binds only the given types, by name without assembly versions; any other type in the stream is refused
	/// before an object of it is made.</summary>
	internal sealed class KnownTypesBinder : SerializationBinder
	{
		private readonly Type[] _Types;

		public KnownTypesBinder(params Type[] types)
		{
			_Types = types;
		}

		public override Type BindToType(string assemblyName, string typeName)
		{
			// The assembly name is ignored; only names stripped of assembly and version parts are
			// compared.
			foreach (Type type in _Types)
				if (WithoutAssemblies(type.FullName) == WithoutAssemblies(typeName)) return type;
			throw new SerializationException("不允许的类型：" + typeName);
		}

		private static string WithoutAssemblies(string typeName)
		{
			// Removes each comma up to the next bracket, so "List`1[[Ns.MethodSyncInfo, Asm,
			// Version=1.0]]" becomes "List`1[[Ns.MethodSyncInfo]]".
			return Regex.Replace(typeName, @",[^\[\]]*", string.Empty);
		}
	}
}
