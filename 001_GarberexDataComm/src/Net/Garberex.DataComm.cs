using Garberex.Serialization;
using Garberex.DataComm.Net;
using Garberex.DataComm.Net.Async;
using System;
using System.Net;
using System.Net.Sockets;
using System.Collections.Generic;
using System.Threading;

namespace Garberex.DataComm.Net
{
	//
	// 摘要:
	//     该对象用于提供数据收发模型的接口。
	public class SocketServer : SocketBase
	{
		/// <summary>
		/// Created once in the constructor and handed to every Socket.BeginAccept, so each
		/// completed accept comes back to OnBeginAccept.
		/// </summary>
		private AsyncCallback BeginAcceptCallback;
		/// <summary>
		/// Read only in OnOpen when Listen is called, so a new value takes effect at the next open.
		/// </summary>
		private int _ListenBacklog = 10240;

		//
		// 概要:
		//     获取或设置挂起连接队列的最大长度。
		public int ListenBacklog
		{
			get
			{
				return _ListenBacklog;
			}
			set
			{
				_ListenBacklog = value;
			}
		}

		//
		// 摘要:
		//     初始化一个指定的协议模式、本地 IP 和端口号的环境。
		//
		// 参数:
		//   port:
		//     指定要绑定的端口号, 0 表示由底层服务提供程序指定端口。
		//
		//   mode:
		//     指定数据传输协议模式。
		public SocketServer(ProtocolMode mode, int port)
			: this(new SocketInfo(mode, port))
		{ }

		//
		// 摘要:
		//     初始化一个指定的协议模式、本地 IP 和端口号的环境。
		//
		// 参数:
		//   ip:
		//     指定的本地 IP 地址。
		//
		//   mode:
		//     指定数据传输协议模式。
		//
		//   port:
		//     指定要绑定的端口号, 0 表示由底层服务提供程序指定端口。
		public SocketServer(ProtocolMode mode, string ip, int port)
			: this(new SocketInfo(mode, ip, port))
		{ }

		//
		// 概要:
		//     初始化使用指定的模式和本地 IP 地址的实例。
		//
		// 参数:
		//   socketInfo:
		//     指定的数据传输协议信息。
		public SocketServer(SocketInfo socketInfo) : base(socketInfo)
		{
			BeginAcceptCallback = OnBeginAccept;
		}

		//
		// 概要:
		//     处理 Socket 发生异常时的代码分支，并触发 Rejected 事件。
		//
		// 参数:
		//   fromSocket:
		//     发生错误的连接实例对象。
		//
		//   exception:
		//     指定引发异常的失败原因。
		protected override void OnSocketFaild(Socket fromSocket, Exception exception)
		{
			// The base handling runs first, then Rejected passes the failing socket to
			// subscribers.
			base.OnSocketFaild(fromSocket, exception);
			if (Rejected != null)
				Rejected(this, new SocketEventArgs(fromSocket));
		}

		//
		// 摘要:
		//     打开宿主，侦听器开始监听。
		protected override void OnOpen()
		{
			// A fresh socket is made on every open; OnClose closes it and sets the field to null.
			_Socket = _SocketInfo.CreateSocket();
			_Socket.Bind(_SocketInfo.EndPoint);
			// A datagram socket accepts no connections: it receives on the bound socket itself.
			if (_SocketInfo.ProtocolMode == ProtocolMode.Udp) { BeginReceive(_Socket); return; }
			_Socket.Listen(_ListenBacklog);
			BeginAccept();
		}

		//
		// 摘要:
		//     关闭宿主，侦听器停止监听。
		protected override void OnClose()
		{
			_Socket.Close();
			_Socket = null;
		}

		/// <summary>
		/// Receiving starts on the new socket before Accepted fires, so handlers get a socket that
		/// is already receiving. A failed EndAccept is reported through AcceptedFaild, and
		/// BeginAccept is still called afterwards, so one bad accept does not end the loop.
		/// </summary>
		private void OnBeginAccept(IAsyncResult ar)
		{
			if (!IsRunning) return;
			Socket sk = null;
			try
			{
				sk = _Socket.EndAccept(ar);
			}
			catch (Exception err)
			{
				if (AcceptedFaild != null)
					AcceptedFaild(this, new ExceptionEventArgs(err));
			}
			if (sk != null)
			{
				BeginReceive(sk);
				RaiseAccepted(sk);
			}
			BeginAccept();
		}

		//
		// 摘要:
		//     开始异步逐一接受传入的连接尝试。
		public virtual void BeginAccept()
		{
			// This check is what ends the accept chain once the host has stopped running.
			if (!IsRunning) return;
			try
			{
				_Socket.BeginAccept(BeginAcceptCallback, _Socket);
			}
			catch (Exception err)
			{
				// A failure to start an accept goes to SwitchState instead of reaching the caller.
				SwitchState(err);
			}
		}

		//
		// 摘要:
		//     当 Socket 接受一个新的客户端连接后触发该事件。
		public event SocketEventHandler Accepted;
		//
		// 摘要:
		//     当操作遇到异常引发该事件。
		public event ExceptionEventHandler AcceptedFaild;
		//
		// 摘要:
		//     当 Socket 拒绝一个新的客户端连接时触发该事件。
		public event SocketEventHandler Rejected;

		//
		// 摘要:
		//     发现一个新的连接后触发 Accepted 事件，用此方法通知。派生类可以覆盖此方法。
		//
		// 参数:
		//   acceptSocket:
		//     发现一个新的连接实例对象。
		protected virtual void RaiseAccepted(Socket acceptSocket)
		{
			if (Accepted != null)
				Accepted(this, new SocketEventArgs(acceptSocket));
		}

		private Socket _Socket;
	}
}

namespace Garberex.DataComm.Remoting.Client
{
	#region 角色
	/// <summary>
	/// Turns contract method calls into token-tagged requests on one TCP connection and matches
	/// each reply to its waiting caller by token.
	/// </summary>
	public class RemotingClient : IChannel, ICommunication, ICommunicationState, IDisposable
	{
		private AsyncSocketClient _innerClient;
		private IPEndPoint _serverIPEndPoint;
		private List<MethodSyncInfo> _syncInfos;
		private string _shortAddress;
		private RegisterInfo _Info;

		event CommunicationStateEventHandler ICommunicationState.StateChanged
		{
			add
			{
				_innerClient.StateChanged += value;
			}
			remove
			{
				_innerClient.StateChanged -= value;
			}
		}

		CommunicationState ICommunicationState.State
		{
			get
			{
				return _innerClient.State;
			}
		}

		RegisterInfo IChannel.Info
		{
			get
			{
				return _Info;
			}
		}

		bool IChannel.AsynInvokMethod
		{
			get
			{
				// The inverse of _SyncInvokMethod; when calls are synchronous, every call holds
				// InvokingSyncObject, so only one request is outstanding at a time.
				return !_SyncInvokMethod;
			}
			set
			{
				_SyncInvokMethod = !value;
			}
		}

		object[] IChannel.DynamicInvoke(System.Reflection.MethodInfo methodInfo, params object[] parameters)
		{
			// -1 means methodInfo is not one of the registered contract's methods.
			int localIdent = _Info.FindMethodIdent(methodInfo);
			if (localIdent == -1)
				throw new ArgumentException("非法契约方法！", "methodInfo");
			return InvokeMethod(localIdent, parameters);
		}

		/// <summary>
		/// InvokingCount counts calls between sending and cleanup, and CloseConnection waits for it
		/// to reach zero. TokenSeed gives each call a distinct token, starting at 1.
		/// </summary>
		private long InvokingCount = 0;
		private long TokenSeed = 0;
		private bool _SyncInvokMethod = true;
		private readonly object InvokingSyncObject = new object();
		private readonly Dictionary<long, AutoResetEvent> WaitingList = new Dictionary<long, AutoResetEvent>(1024);
		private readonly Dictionary<long, RemotingResult> ResultList = new Dictionary<long, RemotingResult>(1024);

		public RemotingClient(RegisterInfo registerInfo)
		{
			_Info = registerInfo;
			string address = _Info.Address;
			if (!address.StartsWith("tcp://", StringComparison.OrdinalIgnoreCase))
				throw new ArgumentException("连接地址起始必须是“tcp://”。");
			address = address.Remove(0, 6);
			if (!address.EndsWith(".v", StringComparison.OrdinalIgnoreCase))
				throw new ArgumentException("连接地址结束必须是“.v”。");
			IPEndPoint ipEndPoint;
			try
			{
				int index = address.IndexOf('/');
				var ipts = address.Substring(0, index).Split(':');
				ipEndPoint = new IPEndPoint(NetExts.ParseAddress(ipts[0]), int.Parse(ipts[1]));
				_shortAddress = address.Substring(index + 1);
			}
			catch (Exception)
			{
				throw new ArgumentException("错误的连接地址，无法分析 IP 地址和端口。");
			}
			_serverIPEndPoint = ipEndPoint;
			// Connecting and syncing the contract happen here, so a bad server or rejected
			// certificate throws from the constructor.
			OpenConnection();
		}

		private void SwitchFailedState(Exception err)
		{
			_innerClient.OnSwitchState(CommunicationState.Failed, err);
		}

		void ICommunication.Open()
		{
			OpenConnection();
		}

		private void OpenConnection()
		{
			// A running connection is kept; otherwise a new AsyncSocketClient replaces the old
			// one.
			if (_innerClient != null && _innerClient.IsRunning)
				return;
			try
			{
				_innerClient = new AsyncSocketClient(_serverIPEndPoint.ToString(), new SocketInfo(ProtocolMode.Tcp, _serverIPEndPoint));
				// Subscribed before Open so a close during or after opening still wakes waiting
				// calls.
				_innerClient.StateChanged += _innerClient_StateChanged;
				_innerClient.Open();
				if (_innerClient.IsRunning)
				{
					_innerClient.AsyncReceive += _innerClient_AsyncReceive;
					// The method list must be fetched before InvokeMethod can map local methods to
					// server indexes.
					SyncContract();
				}
			}
			catch (Exception err)
			{
				// On failure the connection is closed and the state set to Failed with the error
				// before it is rethrown.
				CloseConnection();
				SwitchFailedState(err);
				throw err;
			}
		}

		private void _innerClient_AsyncReceive(object sender, AsyncSocketReceiveEventArgs e)
		{
			var remotingResult = e.GetEntity<RemotingResult>();
			var token = remotingResult.Token;
			// The result is stored before the handle is set, and both happen under the lock, so a
			// woken caller always finds its result.
			lock (WaitingList)
			{
				ResultList.Add(remotingResult.Token, remotingResult);
				WaitingList[token].Set();
			}
		}

		private void _innerClient_StateChanged(object sender, CommunicationStateEventArgs e)
		{
			// A closed connection brings no more replies: every waiting call wakes, finds no
			// result and fails.
			if (e.State == CommunicationState.Closed)
				lock (WaitingList)
					foreach (var waitHandle in WaitingList.Values)
						waitHandle.Set();
		}

		private void CloseConnection()
		{
			if (_innerClient != null && _innerClient.IsRunning)
			{
				// CompareExchange with 0 and 0 is an atomic read; the loop polls every 100 ms
				// until no call is in flight.
				while (Interlocked.CompareExchange(ref InvokingCount, 0, 0) != 0)
				{
					Thread.Sleep(100);
				}
				_innerClient.Close();
			}
		}

		void ICommunication.Close()
		{
			CloseConnection();
		}

		void IDisposable.Dispose()
		{
			CloseConnection();
		}

		private void SendServer(RemotingArguments args)
		{
			_innerClient.Send(RemotingShare.Formatter.FastWriteBytes(args));
		}

		private void SyncContract()
		{
			if (_SyncInvokMethod)
				Monitor.Enter(InvokingSyncObject);
			using (var waitHandle = new AutoResetEvent(false))
			{
				// The handle is registered under the token before sending, so a fast reply can
				// already find it.
				Interlocked.Increment(ref InvokingCount);
				var token = Interlocked.Increment(ref TokenSeed);
				lock (WaitingList)
					WaitingList[token] = waitHandle;
				try
				{
					// The certificate carries the short address, user name, password and the
					// channel type's full name; the reply's Value is the serialized method list.
					var args = new RemotingArguments(token, new RemotingCertificate(_shortAddress, _Info.Username, _Info.Password, _Info.ChannelType.FullName));
					SendServer(args);
					waitHandle.WaitOne();
					RemotingResult result;
					lock (WaitingList)
						if (!ResultList.TryGetValue(token, out result))
							throw new TerminateException("连接已关闭。");
					var ex = result.Exception;
					if (ex == null)
						_syncInfos = RemotingShare.Formatter.FastReadBytes<List<MethodSyncInfo>>(result.Value as Byte[]);
					else throw ex;
				}
				finally
				{
					lock (WaitingList)
					{
						WaitingList.Remove(token);
						ResultList.Remove(token);
					}
					// Cleanup always removes both entries and releases the count and monitor, even
					// when the wait ended by a close.
					Interlocked.Decrement(ref InvokingCount);
					if (_SyncInvokMethod)
						Monitor.Exit(InvokingSyncObject);
				}
			}
		}

		protected object[] InvokeMethod(int localIdent, params object[] parameters)
		{
			if (_SyncInvokMethod)
				Monitor.Enter(InvokingSyncObject);
			using (var waitHandle = new AutoResetEvent(false))
			{
				Interlocked.Increment(ref InvokingCount);
				var token = Interlocked.Increment(ref TokenSeed);
				lock (WaitingList)
					WaitingList[token] = waitHandle;
				bool isTerminate = false;
				try
				{
					if (_innerClient.IsRunning)
					{
						var m = _Info.GetMethod(localIdent);
						var index = m.GetMethodIndex(_syncInfos);
						if (index < 0)
							throw new Exception(string.Format("无法找到与服务器匹配的 '{0}' 方法。", m.Name));
						var args = new RemotingArguments(token, index, parameters);
						SendServer(args);
						waitHandle.WaitOne();
						RemotingResult result;
						lock (WaitingList)
							if (!ResultList.TryGetValue(token, out result))
								throw new TerminateException("连接已关闭。");
						var ex = result.Exception;
						if (ex != null)
						{
							// A server error marked as terminated closes the connection once this
							// call has cleaned up.
							isTerminate = result.IsTerminated;
							throw ex;
						}
						return result.Value as object[];
					}
					else
						throw new TerminateException("连接已关闭。");
				}
				finally
				{
					lock (WaitingList)
					{
						WaitingList.Remove(token);
						ResultList.Remove(token);
					}
					// The count drops and the monitor is released before CloseConnection runs;
					// otherwise CloseConnection would wait forever for this call's own count.
					Interlocked.Decrement(ref InvokingCount);
					if (_SyncInvokMethod)
						Monitor.Exit(InvokingSyncObject);
					if (isTerminate)
						CloseConnection();
				}
			}
		}

		~RemotingClient()
		{
			// Closes a still-running connection when the client is finalized without being closed.
			CloseConnection();
		}
	}
	#endregion
}
