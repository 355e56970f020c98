/*
 * Runs an asynchronous socket server on SocketAsyncEventArgs. OnOpen binds and listens, and
 * StartAccept posts one accept at a time. ProcessAccept gives each new connection a pooled args
 * object, a segment of the global buffer and a first receive, then raises SocketConnected and
 * posts the next accept. A semaphore sized to the connection limit gates each accept, and
 * RaiseDisconnected gives back what the connection held: list entry, buffer, pool object and
 * semaphore slot. _AcceptClients records live connections and is guarded by locking the list
 * itself. OnClose waits until clients are idle, disconnects each of them, and closes the listener.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net.Sockets;
using System.Threading;
using Garberex;

namespace Garberex.DataComm.Net.Async
{
	/// <summary>
	/// 异步Socket服务器
	/// </summary>
	public class AsyncSocketServer : AsyncSocketBase
	{
		/// <summary>
		/// Shared by all instances; Interlocked.Increment gives each unnamed server a distinct
		/// suffix, e.g. the first two become AsyncSocketServer1 and AsyncSocketServer2.
		/// </summary>
		private static int UnknownNameIndex = 0;

		/// <summary>
		/// 最大连接请求信道
		/// </summary>
		private readonly Semaphore _ConnectionSemaphore;

		/// <summary>
		/// 最大接收字节数据长度
		/// </summary>
		private readonly int _MaxReceiveBufferSize;

		/// <summary>
		/// 最大接收字节数据长度2
		/// </summary>
		private readonly int _MaxReceiveBufferSize2;

		/// <summary>
		/// 客户端最大连接数量
		/// </summary>
		private readonly int _MaxConnectionCount;

		/// <summary>
		/// 全局缓冲管理器
		/// </summary>
		private readonly GlobalBufferManager _BufferManager;

		/// <summary>
		/// Socket服务器异步参数池
		/// </summary>
		private readonly SocketAsyncEventArgsPool _ClientAsyncEventArgsPool;

		/// <summary>
		/// 已接受的客户端列表
		/// </summary>
		private List<IRemoteClientEventArgs> _AcceptClients = new List<IRemoteClientEventArgs>();
		/// <summary>
		/// Counts entries under the same lock that RaiseConnected and RaiseDisconnected take to add
		/// and remove them.
		/// </summary>
		public int ConnectedCount
		{
			get
			{
				lock (_AcceptClients)
				{
					return _AcceptClients.Count;
				}
			}
		}

		/// <summary>
		/// 获取本地终结点连接队列最大值
		/// </summary>
		private int _ListenBacklog;

		/// <summary>
		/// 获取最大接收字节数据长度
		/// </summary>
		public int MaxReceiveBufferSize
		{
			get { return _MaxReceiveBufferSize; }
		}

		/// <summary>
		/// 获取客户端最大连接数量
		/// </summary>
		public int MaxConnectionCount
		{
			get { return _MaxConnectionCount; }
		}

		/// <summary>
		/// 获取本地终结点连接队列最大值
		/// </summary>
		public int ListenBacklog
		{
			get { return _ListenBacklog; }
		}

		/// <summary>
		/// 服务器Socket
		/// </summary>
		private Socket _ServerSocket;

		/// <summary>
		/// 已接受的链接
		/// </summary>
		private ReadOnlyCollection<IRemoteClientEventArgs> _ReadOnlyAcceptClients;
		/// <summary>
		/// Wraps the live list lazily, so the view shows later adds and removes rather than a
		/// snapshot; OnOpen clears the wrapper so the next read wraps the list it creates.
		/// </summary>
		public ReadOnlyCollection<IRemoteClientEventArgs> AcceptClients
		{
			get
			{
				lock (_AcceptClients)
				{
					if (_ReadOnlyAcceptClients == null)
						_ReadOnlyAcceptClients = new ReadOnlyCollection<IRemoteClientEventArgs>(_AcceptClients);
				}
				return _ReadOnlyAcceptClients;
			}
		}

		/// <summary>
		/// 接收客户端连接服务
		/// </summary>
		public event AsyncSocketServerEventHandler SocketConnected;

		/// <summary>
		/// 关闭客户端连接服务
		/// </summary>
		public event AsyncSocketServerEventHandler SocketDisconnected;

		/// <summary>
		/// Defaults are 102400 connections, a 2048-byte receive size and a backlog of 10240.
		/// </summary>
		public AsyncSocketServer(string name, SocketInfo socketInfo)
			: this(name, socketInfo, 1024 * 100, 2048, 10 * 1024)
		{
		}

		/// <summary>
		/// The backlog is derived before the main constructor clamps the count, e.g.
		/// maxConnectionCount 5 passes backlog 0, which is then replaced with 1024 / 10 = 102.
		/// </summary>
		public AsyncSocketServer(string name, SocketInfo socketInfo, int maxConnectionCount, int maxReceiveBufferSize)
			: this(name, socketInfo, maxConnectionCount, maxReceiveBufferSize, maxConnectionCount / 10)
		{
		}

		public AsyncSocketServer(string name, SocketInfo socketInfo, int maxConnectionCount, int maxReceiveBufferSize, int listenBacklog)
			: base(string.IsNullOrEmpty(name) ? "AsyncSocketServer" + Interlocked.Increment(ref UnknownNameIndex) : name, socketInfo)
		{
			// Raises limits to floors: fewer than 1024 connections becomes 1024 and fewer than 128
			// receive bytes becomes 128; a backlog below 1 is recomputed from the clamped count.
			if (maxConnectionCount < 1024)
				maxConnectionCount = 1024;

			if (maxReceiveBufferSize < 128)
				maxReceiveBufferSize = 128;

			if (listenBacklog < 1)
				listenBacklog = maxConnectionCount / 10;

			_MaxReceiveBufferSize = maxReceiveBufferSize;
			// Every socket buffer and buffer-manager segment uses this size, 5 bytes above the
			// requested maximum, e.g. 2048 gives 2053.
			_MaxReceiveBufferSize2 = maxReceiveBufferSize + 5;

			_MaxConnectionCount = maxConnectionCount;
			// Starts with all maxConnectionCount slots free; StartAccept takes one per accept and
			// RaiseDisconnected gives one back.
			_ConnectionSemaphore = new Semaphore(maxConnectionCount, maxConnectionCount, Name + ".ConnectionSemaphore");
			// Passes a total of segment × count × 2 and the segment size; with the defaults the
			// total is 2053 × 102400 × 2 = 420,454,400.
			_BufferManager = new GlobalBufferManager(_MaxReceiveBufferSize2 * maxConnectionCount * 2, _MaxReceiveBufferSize2);
			// Pre-creates one args object per allowed connection, each wired to
			// SocketAsyncCompleted.
			_ClientAsyncEventArgsPool = new SocketAsyncEventArgsPool(this, maxConnectionCount, SocketAsyncCompleted);

			_ListenBacklog = listenBacklog;
		}

		/// <summary>
		/// The socket must be bound before Listen, and the client list must be replaced before
		/// StartAccept, because a completed accept adds to it.
		/// </summary>
		protected override void OnOpen()
		{
			_ServerSocket = SocketInfo.CreateSocket();
			_ServerSocket.SendBufferSize = _MaxReceiveBufferSize2;
			_ServerSocket.ReceiveBufferSize = _MaxReceiveBufferSize2;
			_ServerSocket.Bind(SocketInfo.EndPoint);
			_ServerSocket.Listen(_ListenBacklog);

			// Sets the initial capacity only, e.g. 102400 connections reserves 1024 slots; the
			// list grows as needed.
			_AcceptClients = new List<IRemoteClientEventArgs>(MaxConnectionCount / 100);
			_ReadOnlyAcceptClients = null;
			StartAccept();
		}

		protected override void OnClose()
		{
			// Loops until no accepted client remains: each pass waits for IsBusy to clear,
			// disconnects each client whose args are not busy, and sleeps 333 ms if any are left,
			// so busy clients are retried on later passes.
			bool isBusyShutdown = true;
			while (isBusyShutdown)
			{
				if (!IsBusy)
				{
					lock (_AcceptClients)
					{
						SocketAsyncEventArgsServer receiveAsyncArgs;
						for (int i = 0; i < _AcceptClients.Count; i++)
						{
							receiveAsyncArgs = _AcceptClients[i] as SocketAsyncEventArgsServer;
							if (!receiveAsyncArgs.IsBusy)
							{
								// Captured before RaiseDisconnected, because returning the args to
								// the pool sets AcceptSocket to null.
								Socket remoteSocket = receiveAsyncArgs.AcceptSocket;
								// Runs inside this lock; RaiseDisconnected locks the same list
								// again, which Monitor allows on the same thread, and removes this
								// entry.
								RaiseDisconnected(receiveAsyncArgs);

								// Repeats the shutdown and close until they finish without an
								// exception; a socket that is no longer connected is left as it
								// is.
								while (true)
								{
									try
									{
										if (remoteSocket.Connected)
										{
											//关闭从服务器 Socket 接收与发送数据的功能
											remoteSocket.Shutdown(SocketShutdown.Both);
											//关闭从服务器 Socket 关闭并释放所有资源
											remoteSocket.Close();
										}

										break;
									}
									catch (Exception) { }
								}
								// The removal shifted later entries down one slot, so the index
								// steps back to visit the entry now at i.
								i--;
							}
						}
					}
					lock (_AcceptClients)
					{
						isBusyShutdown = (_AcceptClients.Count > 0);
					}
				}

				//AcceptClients.Count > 0 说明有连接，如果IsBusy也有时,系统只温柔的排队继续等，比较契合NS微软的eap组件
				if (isBusyShutdown) Thread.Sleep(333);
			}

			//关闭服务器主 Socket 关闭并释放所有资源
			_ServerSocket.Close();
			_ServerSocket = null;
			_AcceptClients = new List<IRemoteClientEventArgs>();
		}

		/// <summary>
		/// Hands out a pooled args object, or a new one when the pool is empty.
		/// </summary>
		protected SocketAsyncEventArgs CreateSocketAsyncEventArgs()
		{
			return _ClientAsyncEventArgsPool.Pop();
		}

		/// <summary>
		/// A failure reported through this overload also tears the connection down via
		/// RaiseDisconnected, which returns its buffer, pool object and semaphore slot.
		/// </summary>
		protected override void RaiseSocketFaild(SocketAsyncEventArgs asyncEventArgs, SocketOperation operation, Exception exception)
		{
			base.RaiseSocketFaild(asyncEventArgs, operation, exception);
			RaiseDisconnected(asyncEventArgs);
		}

		/// <summary>
		/// 开始接受新连接
		/// </summary>
		protected void StartAccept()
		{
			if (IsRunning)
			{
				// Blocks the calling thread while all maxConnectionCount slots are held, until a
				// RaiseDisconnected releases one.
				_ConnectionSemaphore.WaitOne();
				SocketAsyncEventArgsServer eventArgs = _ClientAsyncEventArgsPool.Pop();
				bool willRaiseEvent = false;
				try
				{
					willRaiseEvent = _ServerSocket.AcceptAsync(eventArgs);
				}
				catch (Exception ex)
				{
					// Passes the exception to SwitchState and posts no further accept.
					SwitchState(ex); return;
				}
				// When AcceptAsync returns false, no Completed event is raised, so the result is
				// handed to a pool thread here.
				if (!willRaiseEvent)
					ThreadPool.QueueUserWorkItem(state => ProcessAccept(eventArgs));
			}
		}

		/// <summary>
		/// 处理Socket监听
		/// </summary>
		/// <param name="e">与完成的接受操作相关联的 SocketAsyncEventArg 对象</param>
		protected override void ProcessAccept(SocketAsyncEventArgs e)
		{
			// Completions that arrive after the server stopped are dropped here.
			if (!IsRunning)
				return;

			Socket remoteSocket = e.AcceptSocket;
			// A failed accept is reported with its SocketError, and a new accept is posted.
			if (e.SocketError != SocketError.Success)
			{
				RaiseSocketFaild(e, SocketOperation.Accept, e.SocketError);
				StartAccept();
				return;
			}

			remoteSocket.ReceiveBufferSize = _MaxReceiveBufferSize2;
			remoteSocket.SendBufferSize = _MaxReceiveBufferSize2;

			SocketAsyncEventArgsServer receiveAsyncArgs = e as SocketAsyncEventArgsServer;
			// Pairs the send args with the same socket, so RemoteClient.Send on this connection
			// writes to it.
			receiveAsyncArgs.SendAsyncEventArgs.AcceptSocket = remoteSocket;
            
			// Attaches one segment of the global buffer as the receive buffer; if no segment is
			// free, an exception is thrown.
			if (!_BufferManager.SetBuffer(e))
				throw new Exception("全局缓冲区空间不足。");

			bool willRaiseEvent = false;
			try
			{
				//开始监听接受客户端发送
				willRaiseEvent = remoteSocket.ReceiveAsync(e);
			}
			catch (Exception ex)
			{
				// Goes through the override above, so the connection is also disconnected and its
				// resources are returned.
				RaiseSocketFaild(e, SocketOperation.Receive, ex);
				return;
			}
			if (!willRaiseEvent)
			{
				// A receive that completed synchronously is processed on this thread, before
				// RaiseConnected has added the client to the list.
				ProcessReceive(e);
			}

			// The next accept is posted only after the connect event. A synchronous completion in
			// StartAccept is handed to a pool thread, so this path does not recurse.
			RaiseConnected(e);
			//继续监听新的连接
			StartAccept();
		}

		/// <summary>
		/// 触发客户端连接事件
		/// </summary>
		/// <param name="e"></param>
		protected virtual void RaiseConnected(SocketAsyncEventArgs e)
		{
			// The client is added to the list before AcceptClient runs and the event fires, so
			// handlers already find it in AcceptClients with a fresh Guid and AcceptTime.
			var eventArgs = e as SocketAsyncEventArgsServer;

			lock (_AcceptClients)
				_AcceptClients.Add(eventArgs);

			eventArgs.ClientInfo.AcceptClient();

			if (SocketConnected != null)
			{
				SocketConnected(this, new AsyncSocketServerEventArgs(eventArgs));
			}
		}

		/// <summary>
		/// 触发客户端连接关闭事件
		/// </summary>
		/// <param name="e">对象</param>
		protected virtual void RaiseDisconnected(SocketAsyncEventArgs e)
		{
			var eventArgs = e as SocketAsyncEventArgsServer;
			// Marked first, so sends through ClientInfo throw from this point on.
			eventArgs.ClientInfo.IsShutdown = true;

			// Raised while the client is still listed and before the pool resets it, so handlers
			// can still read its Guid, AcceptTime and UserToken.
			if (SocketDisconnected != null)
			{
				SocketDisconnected(this, new AsyncSocketServerEventArgs(eventArgs));
			}

			lock (_AcceptClients)
			{
				_AcceptClients.Remove(eventArgs);
			}

			//释放缓冲区资源
			_BufferManager.FreeBuffer(e);

			//释放当前异步对象到对象池
			_ClientAsyncEventArgsPool.Push(eventArgs);

			//唯一检测当前允许连接数量信号  
			_ConnectionSemaphore.Release();
		}

		/// <summary>
		/// 异步发送数据，发送完毕触发SocketSend事件（用于自定义可靠的应用层协议）
		/// </summary>
		/// <param name="intValue">整数</param>
		/// <param name="stringValue"></param>
		public void SendTo(Socket remoteSocket, int intValue, string stringValue)
		{
			SendTo(remoteSocket, intValue, stringValue, null);
		}

		/// <summary>
		/// 异步发送数据，发送完毕触发SocketSend事件（用于自定义可靠的应用层协议）
		/// </summary>
		/// <param name="intValue">整数</param>
		/// <param name="stringValue"></param>
		public void SendTo(Socket remoteSocket, int intValue, string stringValue, object userToken)
		{
			// Builds the 4 bytes written by WriteInt32 followed by the encoded string, e.g. a
			// string that encodes to 10 bytes gives a 14-byte buffer.
			var bufferString = DefaultEncoding.GetBytes(stringValue);

			int count = bufferString.Length;
			byte[] buffer = new byte[count + 4];

			int index = 0;
			BufferConvert.WriteInt32(intValue, buffer, ref index);
			Buffer.BlockCopy(bufferString, 0, buffer, index, count);

			SendTo(ReceiveMode.Full, remoteSocket, buffer, 0, buffer.Length, userToken);
		}

		/// <summary>
		/// 异步发送数据，发送完毕触发SocketSend事件（用于自定义可靠的应用层协议）
		/// </summary>
		/// <param name="value">字符串</param>
		public void SendTo(Socket remoteSocket, string value)
		{
			SendTo(remoteSocket, value, null);
		}

		/// <summary>
		/// 异步发送数据，发送完毕触发SocketSend事件（用于自定义可靠的应用层协议）
		/// </summary>
		/// <param name="value">字符串</param>
		public void SendTo(Socket remoteSocket, string value, object userToken)
		{
			var buffer = DefaultEncoding.GetBytes(value);
			SendTo(ReceiveMode.Full, remoteSocket, buffer, 0, buffer.Length, userToken);
		}

		/// <summary>
		/// 异步发送数据，发送完毕触发SocketSend事件（用于自定义可靠的应用层协议）
		/// </summary>
		/// <param name="buffer">数据字节数组</param>
		public void SendTo(Socket remoteSocket, byte[] buffer)
		{
			SendTo(ReceiveMode.Full, remoteSocket, buffer, 0, buffer.Length, null);
		}

		/// <summary>
		/// 异步发送数据，发送完毕触发SocketSend事件（用于自定义可靠的应用层协议）
		/// </summary>
		/// <param name="buffer">数据字节数组</param>
		/// <param name="offset">起始偏移量</param>
		/// <param name="count">字节数组长度</param>
		public void SendTo(Socket remoteSocket, byte[] buffer, int offset, int count)
		{
			SendTo(ReceiveMode.Full, remoteSocket, buffer, offset, count, null);
		}

		/// <summary>
		/// 异步发送数据，发送完毕触发SocketSend事件（用于自定义可靠的应用层协议）
		/// </summary>
		/// <param name="buffer">数据字节数组</param>
		public void SendTo(Socket remoteSocket, byte[] buffer, object userToken)
		{
			SendTo(ReceiveMode.Full, remoteSocket, buffer, 0, buffer.Length, userToken);
		}

		/// <summary>
		/// 异步发送数据，发送完毕触发SocketSend事件（用于自定义可靠的应用层协议）
		/// </summary>
		/// <param name="buffer">数据字节数组</param>
		/// <param name="offset">起始偏移量</param>
		/// <param name="count">字节数组长度</param>
		public void SendTo(Socket remoteSocket, byte[] buffer, int offset, int count, object userToken)
		{
			SendTo(ReceiveMode.Full, remoteSocket, buffer, offset, count, userToken);
		}

		/// <summary>
		/// 异步发送数据，发送完毕触发SocketSend事件（用于自定义可靠的应用层协议）
		/// </summary>
		/// <param name="buffer">数据字节数组</param>
		public void OnceSendTo(Socket remoteSocket, byte[] buffer)
		{
			SendTo(ReceiveMode.Once, remoteSocket, buffer, 0, buffer.Length, null);
		}

		/// <summary>
		/// 异步发送数据，发送完毕触发SocketSend事件（用于自定义可靠的应用层协议）
		/// </summary>
		/// <param name="buffer">数据字节数组</param>
		public void OnceSendTo(Socket remoteSocket, byte[] buffer, object userToken)
		{
			SendTo(ReceiveMode.Once, remoteSocket, buffer, 0, buffer.Length, userToken);
		}

		/// <summary>
		/// 异步发送数据，发送完毕触发SocketSend事件（用于自定义可靠的应用层协议）
		/// </summary>
		/// <param name="buffer">数据字节数组</param>
		/// <param name="offset">起始偏移量</param>
		/// <param name="count">字节数组长度</param>
		public void OnceSendTo(Socket remoteSocket, byte[] buffer, int offset, int count)
		{
			SendTo(ReceiveMode.Once, remoteSocket, buffer, offset, count, null);
		}

		/// <summary>
		/// 异步发送数据，发送完毕触发SocketSend事件（用于自定义可靠的应用层协议）
		/// </summary>
		/// <param name="buffer">数据字节数组</param>
		/// <param name="offset">起始偏移量</param>
		/// <param name="count">字节数组长度</param>
		public void OnceSendTo(Socket remoteSocket, byte[] buffer, int offset, int count, object userToken)
		{
			SendTo(ReceiveMode.Once, remoteSocket, buffer, offset, count, userToken);
		}

		/// <summary>
		/// 异步发送数据，发送完毕触发SocketSend事件（用于自定义可靠的应用层协议）
		/// </summary>
		/// <param name="buffer">数据字节数组</param>
		public void NoneSendTo(Socket remoteSocket, byte[] buffer)
		{
			SendTo(ReceiveMode.None, remoteSocket, buffer, 0, buffer.Length, null);
		}

		/// <summary>
		/// 异步发送数据，发送完毕触发SocketSend事件（用于自定义可靠的应用层协议）
		/// </summary>
		/// <param name="buffer">数据字节数组</param>
		public void NoneSendTo(Socket remoteSocket, byte[] buffer, object userToken)
		{
			SendTo(ReceiveMode.None, remoteSocket, buffer, 0, buffer.Length, userToken);
		}

		/// <summary>
		/// 异步发送数据，发送完毕触发SocketSend事件（用于自定义可靠的应用层协议）
		/// </summary>
		/// <param name="buffer">数据字节数组</param>
		/// <param name="offset">起始偏移量</param>
		/// <param name="count">字节数组长度</param>
		public void NoneSendTo(Socket remoteSocket, byte[] buffer, int offset, int count)
		{
			SendTo(ReceiveMode.None, remoteSocket, buffer, offset, count, null);
		}

		/// <summary>
		/// 异步发送数据，发送完毕触发SocketSend事件（用于自定义可靠的应用层协议）
		/// </summary>
		/// <param name="buffer">数据字节数组</param>
		/// <param name="offset">起始偏移量</param>
		/// <param name="count">字节数组长度</param>
		public void NoneSendTo(Socket remoteSocket, byte[] buffer, int offset, int count, object userToken)
		{
			SendTo(ReceiveMode.None, remoteSocket, buffer, offset, count, userToken);
		}

		/// <summary>
		/// Unlike RemoteClient.Send, which reuses the connection's own send args, each call here
		/// pops a separate args object from the pool, points it at remoteSocket and readies its
		/// send gate before the base SendTo runs.
		/// </summary>
		protected internal void SendTo(ReceiveMode mode, Socket remoteSocket, byte[] buffer, int offset, int count, object userToken)
		{
			var clientSendAsyncEventArgs = _ClientAsyncEventArgsPool.Pop();
			clientSendAsyncEventArgs.AcceptSocket = remoteSocket;
			clientSendAsyncEventArgs.InitSendMode();
			SendTo(clientSendAsyncEventArgs, mode, buffer, offset, count, userToken);
		}

		protected override void RaiseSend(SocketAsyncEventArgs e, int sendLength)
		{
			base.RaiseSend(e, sendLength);
		}
	}
}
