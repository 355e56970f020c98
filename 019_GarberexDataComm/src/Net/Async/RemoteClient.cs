/*
 * Holds the per-connection identity and send entry point that the server's events expose as
 * ClientInfo. Each instance is bound to one SocketAsyncEventArgsServer for its life. AcceptClient
 * gives it a new Guid and accept time when a connection is raised, and RejectClient wipes them
 * when the args go back to the pool. Every Send, OnceSend and NoneSend overload funnels into
 * Send(mode, ...), which checks the accept and shutdown flags and then passes the connection's
 * paired send args to the server's SendTo.
 */
using System;
using System.Net.Sockets;
using Garberex;

namespace Garberex.DataComm.Net.Async
{
	internal class RemoteClient : IRemote
	{
		/// <summary>
		/// Set true by RaiseDisconnected, Shutdown and RejectClient and false by AcceptClient;
		/// while it is true, sends throw ObjectDisposedException.
		/// </summary>
		internal bool IsShutdown;
		/// <summary>
		/// True only between AcceptClient and RejectClient; while it is false, Send and Shutdown
		/// throw NotImplementedException.
		/// </summary>
		private bool IsAccepted; 

		private Guid _Guid;
		public Guid Guid
		{
			get	{ return _Guid; }
		}

		private DateTime _AcceptTime;
		public DateTime AcceptTime
		{
			get { return _AcceptTime; }
		}

		private object _Tag;
		public object UserToken
		{
			get { return _Tag; }
			set { _Tag = value; }
		}

		/// <summary>
		/// The args object this client belongs to; its SendAsyncEventArgs carries every send made
		/// through this client.
		/// </summary>
		private readonly SocketAsyncEventArgsServer ReceiveAsyncArgs;
		private readonly AsyncSocketServer OwnerAsyncSocket;
		public RemoteClient(SocketAsyncEventArgsServer receiveAsyncArgs, AsyncSocketServer ownerAsyncSocket)
		{
			ReceiveAsyncArgs = receiveAsyncArgs;
			OwnerAsyncSocket = ownerAsyncSocket;
		}

		/// <summary>
		/// A pooled args object serves many connections in turn, so each accept draws a new Guid to
		/// tell them apart.
		/// </summary>
		internal void AcceptClient()
		{
			_Guid = Guid.NewGuid();
			_AcceptTime = DateTime.Now;
			IsShutdown = false;
			IsAccepted = true;

			// Creates the send gate only on the first accept, initially signaled; later accepts
			// keep the existing event.
			ReceiveAsyncArgs.SendAsyncEventArgs.InitSendMode();
		}

		internal void RejectClient()
		{
			_Guid = Guid.Empty;
			_AcceptTime = DateTime.MinValue;
			_Tag = null;
			IsAccepted = false;
			IsShutdown = true;

			// Signals the send gate, which either releases one waiting thread or leaves it open
			// for the next connection.
			ReceiveAsyncArgs.SendAsyncEventArgs.Set();
		}

		/// <summary>
		/// 异步发送数据，发送完毕触发SocketSend事件（用于自定义可靠的应用层协议）
		/// </summary>
		/// <param name="intValue">整数</param>
		/// <param name="stringValue"></param>
		public void Send(int intValue, string stringValue)
		{
			Send(intValue, stringValue, null);
		}

		/// <summary>
		/// 异步发送数据，发送完毕触发SocketSend事件（用于自定义可靠的应用层协议）
		/// </summary>
		/// <param name="intValue">整数</param>
		/// <param name="stringValue"></param>
		public void Send(int intValue, string stringValue, object userToken)
		{
			// Same layout as the server's SendTo: the int's 4 bytes, then the string encoded with
			// the owner's DefaultEncoding.
			var bufferString = OwnerAsyncSocket.DefaultEncoding.GetBytes(stringValue);

			int count = bufferString.Length;
			byte[] buffer = new byte[count + 4];

			int index = 0;
			BufferConvert.WriteInt32(intValue, buffer, ref index);
			Buffer.BlockCopy(bufferString, 0, buffer, index, count);

			Send(ReceiveMode.Full, buffer, 0, buffer.Length, userToken);
		}

		/// <summary>
		/// 异步发送数据，发送完毕触发SocketSend事件（用于自定义可靠的应用层协议）
		/// </summary>
		/// <param name="value">字符串</param>
		public void Send(string value)
		{
			Send(value, null);
		}

		/// <summary>
		/// 异步发送数据，发送完毕触发SocketSend事件（用于自定义可靠的应用层协议）
		/// </summary>
		/// <param name="value">字符串</param>
		public void Send(string value, object userToken)
		{
			var buffer = OwnerAsyncSocket.DefaultEncoding.GetBytes(value);
			Send(ReceiveMode.Full, buffer, 0, buffer.Length, userToken);
		}

		/// <summary>
		/// 异步发送数据，发送完毕触发SocketSend事件（用于自定义可靠的应用层协议）
		/// </summary>
		/// <param name="buffer">数据字节数组</param>
		public void Send(byte[] buffer)
		{
			Send(ReceiveMode.Full, buffer, 0, buffer.Length, null);
		}

		/// <summary>
		/// 异步发送数据，发送完毕触发SocketSend事件（用于自定义可靠的应用层协议）
		/// </summary>
		/// <param name="buffer">数据字节数组</param>
		/// <param name="offset">起始偏移量</param>
		/// <param name="count">字节数组长度</param>
		public void Send(byte[] buffer, int offset, int count)
		{
			Send(ReceiveMode.Full, buffer, offset, count, null);
		}

		/// <summary>
		/// 异步发送数据，发送完毕触发SocketSend事件（用于自定义可靠的应用层协议）
		/// </summary>
		/// <param name="buffer">数据字节数组</param>
		public void Send(byte[] buffer, object userToken)
		{
			Send(ReceiveMode.Full, buffer, 0, buffer.Length, userToken);
		}

		/// <summary>
		/// 异步发送数据，发送完毕触发SocketSend事件（用于自定义可靠的应用层协议）
		/// </summary>
		/// <param name="buffer">数据字节数组</param>
		/// <param name="offset">起始偏移量</param>
		/// <param name="count">字节数组长度</param>
		public void Send(byte[] buffer, int offset, int count, object userToken)
		{
			Send(ReceiveMode.Full, buffer, offset, count, userToken);
		}

		/// <summary>
		/// 异步发送数据，发送完毕触发SocketSend事件（用于自定义可靠的应用层协议）
		/// </summary>
		/// <param name="buffer">数据字节数组</param>
		public void OnceSend(byte[] buffer)
		{
			Send(ReceiveMode.Once, buffer, 0, buffer.Length, null);
		}

		/// <summary>
		/// 异步发送数据，发送完毕触发SocketSend事件（用于自定义可靠的应用层协议）
		/// </summary>
		/// <param name="buffer">数据字节数组</param>
		public void OnceSend(byte[] buffer, object userToken)
		{
			Send(ReceiveMode.Once, buffer, 0, buffer.Length, userToken);
		}

		/// <summary>
		/// 异步发送数据，发送完毕触发SocketSend事件（用于自定义可靠的应用层协议）
		/// </summary>
		/// <param name="buffer">数据字节数组</param>
		/// <param name="offset">起始偏移量</param>
		/// <param name="count">字节数组长度</param>
		public void OnceSend(byte[] buffer, int offset, int count)
		{
			Send(ReceiveMode.Once, buffer, offset, count, null);
		}

		/// <summary>
		/// 异步发送数据，发送完毕触发SocketSend事件（用于自定义可靠的应用层协议）
		/// </summary>
		/// <param name="buffer">数据字节数组</param>
		/// <param name="offset">起始偏移量</param>
		/// <param name="count">字节数组长度</param>
		public void OnceSend(byte[] buffer, int offset, int count, object userToken)
		{
			Send(ReceiveMode.Once, buffer, offset, count, userToken);
		}

		/// <summary>
		/// 异步发送数据，发送完毕触发SocketSend事件（用于自定义可靠的应用层协议）
		/// </summary>
		/// <param name="buffer">数据字节数组</param>
		public void NoneSend(byte[] buffer)
		{
			Send(ReceiveMode.None, buffer, 0, buffer.Length, null);
		}

		/// <summary>
		/// 异步发送数据，发送完毕触发SocketSend事件（用于自定义可靠的应用层协议）
		/// </summary>
		/// <param name="buffer">数据字节数组</param>
		public void NoneSend(byte[] buffer, object userToken)
		{
			Send(ReceiveMode.None, buffer, 0, buffer.Length, userToken);
		}

		/// <summary>
		/// 异步发送数据，发送完毕触发SocketSend事件（用于自定义可靠的应用层协议）
		/// </summary>
		/// <param name="buffer">数据字节数组</param>
		/// <param name="offset">起始偏移量</param>
		/// <param name="count">字节数组长度</param>
		public void NoneSend(byte[] buffer, int offset, int count)
		{
			Send(ReceiveMode.None, buffer, offset, count, null);
		}

		/// <summary>
		/// 异步发送数据，发送完毕触发SocketSend事件（用于自定义可靠的应用层协议）
		/// </summary>
		/// <param name="buffer">数据字节数组</param>
		/// <param name="offset">起始偏移量</param>
		/// <param name="count">字节数组长度</param>
		public void NoneSend(byte[] buffer, int offset, int count, object userToken)
		{
			Send(ReceiveMode.None, buffer, offset, count, userToken);
		}

		protected void Send(ReceiveMode mode, byte[] buffer, int offset, int count, object userToken)
		{
			// The accept check comes first, so a client that was never accepted reports
			// NotImplementedException even if it is also shut down.
			if (!IsAccepted)
				throw new NotImplementedException();

			if (IsShutdown)
				throw new ObjectDisposedException("System.Net.Sockets.Socket");

			// Uses the server held by the args rather than OwnerAsyncSocket, and the connection's
			// single paired send args rather than a pooled one.
			ReceiveAsyncArgs.AsyncServerSocket.SendTo(ReceiveAsyncArgs.SendAsyncEventArgs, mode, buffer, offset, count, userToken);
		}

		/// <summary>
		/// 关闭客户端连接
		/// </summary>
		public void Shutdown()
		{
			// Only sets the flag, which makes later Send calls throw; the socket is not shut down
			// or closed here.
			if (!IsAccepted)
				throw new NotImplementedException();

			IsShutdown = true;
		}
	}
}
