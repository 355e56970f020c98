/*
 * Represents one remote client held by the async socket server. It pairs a receive args object,
 * whose SendAsyncEventArgs is used for outgoing data, with the owning server, whose
 * DefaultEncoding turns strings into bytes. Every public Send, OnceSend and NoneSend overload ends
 * in the protected Send, differing only in the ReceiveMode passed (Full, Once or None) and in
 * defaulting offset, count and userToken. That Send hands the bytes to
 * ReceiveAsyncArgs.AsyncServerSocket.SendTo. AcceptClient must run before any send or Shutdown,
 * otherwise those calls throw NotImplementedException; after Shutdown or RejectClient, sends throw
 * ObjectDisposedException.
 */
namespace Garberex.DataComm.Net{
	using System;
	using System.Net.Sockets;
	using System.Text;
	using System.Runtime.InteropServices;

	using Garberex;

	namespace Async{
		/// <summary>
		/// 表示异步Socket通讯的服务器端一个远程客户端对象
		/// </summary>
		internal class RemoteClient : IRemote
		{
			/// <summary>
			/// Supplies both the server socket used by Send and the send args whose event
			/// AcceptClient initialises and RejectClient sets.
			/// </summary>
			private readonly SocketAsyncEventArgsServer ReceiveAsyncArgs;
			private readonly AsyncSocketServer OwnerAsyncSocket;

			/// <summary>
			/// 是否已经被手动释放
			/// </summary>
			internal bool IsShutdown = false;
			/// <summary>
			/// 是否已经被接受并分配Guid
			/// </summary>
			private bool IsAccepted = false;

			private Guid _Guid;
			/// <summary>
			/// 获取值，该远程客户程序的Guid
			/// </summary>
			public Guid Guid
			{
				get { return _Guid; }
			}

			private DateTime _AcceptTime;
			/// <summary>
			/// 获取值，获取该远程客户端接收Socket连接请求的时间
			/// </summary>
			public DateTime AcceptTime
			{
				get { return _AcceptTime; }
			}


			private object _Tag = null;
			/// <summary>
			/// 获取或设置值，标记该远程客户端的信息附加对象
			/// </summary>
			public object UserToken
			{
				get
				{
					return _Tag;
				}
				set
				{
					_Tag = value;
				}
			}

			public RemoteClient(SocketAsyncEventArgsServer receiveAsyncArgs, AsyncSocketServer ownerAsyncSocket)
			{
				ReceiveAsyncArgs = receiveAsyncArgs;
				OwnerAsyncSocket = ownerAsyncSocket;
			}

			/// <summary>
			/// 绑定到AsyncSocket服务器端，AsyncSocket通知可以接收该客户端
			/// </summary>
			internal void AcceptClient()
			{
				// Each acceptance assigns a fresh Guid and accept time and clears IsShutdown, so a
				// client object can be accepted again after a shutdown.
				_Guid = Guid.NewGuid();
				_AcceptTime = DateTime.Now;
				IsShutdown = false;
				IsAccepted = true;
				// Creates the send event in the signalled state on the first acceptance only;
				// later acceptances reuse the existing event.
				ReceiveAsyncArgs.SendAsyncEventArgs.InitSendMode();
			}

			/// <summary>
			/// 绑定到AsyncSocket服务器端，AsyncSocket通知不接收该客户端
			/// </summary>
			internal void RejectClient()
			{
				// Resets the identity to Guid.Empty and DateTime.MinValue and drops the user
				// token. Marking the client both not accepted and shut down makes any later Send
				// throw.
				_Guid = Guid.Empty;
				_AcceptTime = DateTime.MinValue;
				_Tag = null;
				IsAccepted = false;
				IsShutdown = true;
				// Signals the send event, letting one thread blocked in WaitOne continue; this
				// does nothing if the event was never created.
				ReceiveAsyncArgs.SendAsyncEventArgs.Set();
			}
			
			#region ClientSendMethord

			public void Send(int intValue, string stringValue)
			{
				this.Send(intValue, stringValue, null);
			}

			public void Send(int intValue, string stringValue, object userToken)
			{
				// A null stringValue makes GetBytes throw before anything is sent.
				byte[] value = OwnerAsyncSocket.DefaultEncoding.GetBytes(stringValue);
				int length = value.Length;
				// Reserves four bytes ahead of the text for the int. For example, "ab" in a
				// one-byte-per-char encoding gives a 6-byte frame: the int written by
				// BufferConvert.WriteInt32, then the two text bytes copied at the position it
				// returns.
				byte[] destinationArray = new byte[length + 4];
				int position = 0;
				BufferConvert.WriteInt32(intValue, destinationArray, ref position);
				System.Buffer.BlockCopy(value, 0, destinationArray, position, length);

				this.Send(ReceiveMode.Full, destinationArray, 0, destinationArray.Length, userToken);
			}

			/// <summary>
			/// 从 RemoteClient 向远程计算机点发送数据
			/// </summary>
			/// <param name="value">发送数据</param>
			public void Send(string value)
			{
				this.Send(value, null);
			}
			/// <summary>
			/// 从 RemoteClient 向远程计算机点发送数据
			/// </summary>
			/// <param name="value">发送数据</param>
			/// <param name="userToken">用户对象</param>
			public void Send(string value, object userToken)
			{
				Byte[] valueByte = OwnerAsyncSocket.DefaultEncoding.GetBytes(value);
				this.Send(ReceiveMode.Full, valueByte, 0, valueByte.Length, userToken);
			}
			/// <summary>
			/// 从 RemoteClient 向远程计算机点发送数据
			/// </summary>
			/// <param name="buffer">发送数据</param>
			public void Send(byte[] buffer)
			{
				this.Send(ReceiveMode.Full, buffer, 0, buffer.Length, null);
			}

			public void Send(byte[] buffer, int offset, int count)
			{
				this.Send(ReceiveMode.Full, buffer, offset, count, null);
			}
			/// <summary>
			/// 从 RemoteClient 向远程计算机点发送数据
			/// </summary>
			/// <param name="buffer">发送数据</param>
			/// <param name="userToken">用户对象</param>
			public void Send(byte[] buffer, object userToken)
			{
				this.Send(ReceiveMode.Full, buffer, 0, buffer.Length, userToken);
			}

			public void Send(byte[] buffer, int offset, int count, object userToken)
			{
				this.Send(ReceiveMode.Full, buffer, offset, count, userToken);
			}

			#endregion

			#region SendMethord

			/// <summary>
			/// 值一个包
			/// 从 RemoteClient 向远程计算机点发送数据
			/// </summary>
			/// <param name="buffer">发送数据</param>
			public void OnceSend(byte[] buffer)
			{
				this.Send(ReceiveMode.Once, buffer, 0, buffer.Length, null);
			}
			/// <summary>
			/// 值一个包
			/// 从 RemoteClient 向远程计算机点发送数据
			/// </summary>
			/// <param name="buffer">发送数据</param>
			/// <param name="userToken">用户对象</param>
			public void OnceSend(byte[] buffer, object userToken)
			{
				this.Send(ReceiveMode.Once, buffer, 0, buffer.Length, userToken);
			}

			public void OnceSend(byte[] buffer, int offset, int count)
			{
				this.Send(ReceiveMode.Once, buffer, offset, count, null);
			}

			public void OnceSend(byte[] buffer, int offset, int count, object userToken)
			{
				this.Send(ReceiveMode.Once, buffer, offset, count, userToken);
			}
			/// <summary>
			/// 从 RemoteClient 向远程计算机点发送数据,不解包
			/// </summary>
			/// <param name="buffer">发送数据</param>
			public void NoneSend(byte[] buffer)
			{
				this.Send(ReceiveMode.None, buffer, 0, buffer.Length, null);
			}
			/// <summary>
			/// 从 RemoteClient 向远程计算机点发送数据,不解包
			/// </summary>
			/// <param name="buffer">发送数据</param>
			/// <param name="userToken">用户对象</param>
			public void NoneSend(byte[] buffer, object userToken)
			{
				this.Send(ReceiveMode.None, buffer, 0, buffer.Length, userToken);
			}

			public void NoneSend(byte[] buffer, int offset, int count)
			{
				this.Send(ReceiveMode.None, buffer, offset, count, null);
			}

			public void NoneSend(byte[] buffer, int offset, int count, object userToken)
			{
				this.Send(ReceiveMode.None, buffer, offset, count, userToken);
			}
			/// <summary>
			/// 从 RemoteClient 向远程计算机点发送数据
			/// </summary>
			protected void Send(ReceiveMode mode, byte[] buffer, int offset, int count, object userToken)
			{
				// The accepted check comes before the shutdown check, so a client that was never
				// accepted throws NotImplementedException rather than ObjectDisposedException.
				if (!IsAccepted) throw new NotImplementedException();
				if (IsShutdown) throw new ObjectDisposedException(typeof(Socket).FullName);
				ReceiveAsyncArgs.AsyncServerSocket.SendTo(
					ReceiveAsyncArgs.SendAsyncEventArgs,
					mode,
					buffer, offset, count,
					userToken
					);
			}

			#endregion

			/// <summary>
			/// 禁用发送模式
			/// </summary>
			public void Shutdown()
			{
				if (!IsAccepted) throw new NotImplementedException();
				// Only sets the flag, which later Send calls check; the socket itself is left as
				// it is.
				IsShutdown = true;
			}
		}
	}
}
