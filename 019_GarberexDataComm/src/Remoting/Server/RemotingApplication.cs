/*
 * Hosts a TCP remoting service. A static application reads host settings, builds one
 * RemotingServer per host, opens or closes them together, and passes their events on to static
 * handlers. Each RemotingServer wraps an AsyncSocketServer. The first message on a connection is a
 * login that creates a RemotingContext bound to a service and a session. Later messages run the
 * requested contract method on a background thread and send a RemotingResult back. Contexts join
 * the application's endpoint-keyed table when created and leave it when disposed, but only while
 * the application is open. Initialization must run before Open and cannot run while open.
 */
namespace Garberex.DataComm.Remoting.Server {
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Linq;

	using Garberex;
	using Garberex.DataComm;
	using Garberex.DataComm.Net;
	using Garberex.DataComm.Net.Async;
	using System.Xml;
	using System.Net;
	using System.Net.Sockets;
	using System.Threading;
    using Garberex.DataComm.Remoting.Server.Settings;
    using System.Reflection;

	public static class RemotingApplication {

		/// <summary>
		/// Guards every add, remove and lookup on _Contexts, since contexts are registered from
		/// receive threads and method worker threads.
		/// </summary>
		static readonly Object ContextsSyncObject = new Object();

		#region ApplicationStateChanged 应用程序已启动和已关闭的事件。
		/// <summary>
		///  应用程序已启动和已关闭的事件。
		/// </summary>
		public static event CommunicationStateEventHandler ApplicationStateChanged;
		#endregion

		#region ServerStateChanged 主机的状态已发生更改的事件。
		/// <summary>
		///  主机的状态已发生更改的事件。
		/// </summary>
		public static event CommunicationStateEventHandler ServerStateChanged;
		#endregion

		#region ClientJoined 客户端已经加入远程终端。
		/// <summary>
		///   客户端已经加入远程终端。
		/// </summary>
		public static event RemotingContextEventHandler ClientJoined;
		#endregion

		#region ClientFilad 客户端调用失败的接口
		/// <summary>
		/// 客户端调用失败的接口
		/// </summary>
		public static event ClientFailedEventHandler ClientFailed;

		#endregion

		#region ClientInvoking 客户端开始调用的接口
		/// <summary>
		/// 客户端开始调用的接口
		/// </summary>
		public static event EventHandler ClientInvoking;

		#endregion

		#region ClientCompleted 客户端调用成功后的接口
		/// <summary>
		/// 客户端调用成功后的接口
		/// </summary>
		public static event ClientInvokedEventHandler ClientInvoked;

		#endregion

		#region ClientQuitted 客户端退出
		/// <summary>
		/// 客户端退出
		/// </summary>
		public static event RemotingContextEventHandler ClientQuitted;
		#endregion

		private static ApplicationSetting _Setting;
		private static List<_IServer> _Servers;

        /// <summary>
        /// Open creates this table and Close sets it to null. Keys are client endpoint strings,
        /// compared without regard to case.
        /// </summary>
        private static Dictionary<string, RemotingContext> _Contexts;

		/// <summary>
		/// Set only after every server has opened without throwing, and cleared at the start of
		/// Close; registration and the Contexts list depend on it.
		/// </summary>
		private static bool _IsOpen;	

		/// <summary>
		/// Null until an Initialization overload completes, and Open refuses to start while it is
		/// null.
		/// </summary>
		public static ApplicationSetting Setting {
			get {
				return _Setting;
			}
		}

		/// <summary>
		/// Loads the XML file and requires its root element to be named Application, otherwise
		/// throws SettingException with UnfoundApplication. The element is then parsed into an
		/// ApplicationSetting and passed to the other overload.
		/// </summary>
		public static void Initialization(String settingPath) {
			XmlDocument document = new XmlDocument();
			document.Load(settingPath);
			XmlElement applicationElement = document.DocumentElement;
			if (applicationElement == null || applicationElement.Name != "Application") {
                throw new SettingException(ServerErrorCode.UnfoundApplication);
			}
			ApplicationSetting applicationSetting = new ApplicationSetting();
			applicationSetting.Initialization(applicationElement);

			Initialization(applicationSetting);
		}

		/// <summary>
		/// Throws if the application is open, then replaces the server list with one RemotingServer
		/// per host. The nested grouping only sets the order. For example, hosts A:80, B:81, A:81,
		/// A:80 are built as A:80, A:80, A:81, B:81, and the duplicate A:80 still gets its own
		/// server.
		/// </summary>
		public static void Initialization(ApplicationSetting applicationSetting) {
			ThorwEceptionWithIsOpen();

			_Servers = new List<_IServer>();
						
			var ipGroups = applicationSetting.GroupBy(host => host.Address);

			foreach (var ips in ipGroups) {
				var portGroups = ips.GroupBy(host => host.Port);
				foreach (var ports in portGroups) {
					foreach (var host in ports) {
						_IServer server = new RemotingServer(host);
						_Servers.Add(server);
					}
				}
			}

			// Assigned only after every server is constructed, so a constructor that throws leaves
			// the previous setting in place.
			RemotingApplication._Setting = applicationSetting;
		}

		#region public 事件引发

		/// <summary>
		/// Reports an application failure by wrapping the exception in failed-state args, with the
		/// current setting as sender.
		/// </summary>
		private static void RaiseApplicationStateChanged(Exception ex) {
			if (ApplicationStateChanged != null) {
				ApplicationStateChanged(_Setting, new CommunicationFailedStateEventArgs(ex));
			}
		}

		#region Server 触发事件。

		private static void RaiseApplicationEvent(CommunicationState state) {
			if (ApplicationStateChanged != null) {
				ApplicationStateChanged(_Setting, new CommunicationStateEventArgs(state));
			}
		}	

		#region RaiseServerStateChanged 主机的状态已发生更改的事件。
		/// <summary>
		/// Copies the delegate to a local before the null check, so a handler removed in between
		/// does not cause a null call.
		/// </summary>
		internal static void RaiseServerStateChanged(IServer server, CommunicationStateEventArgs e) {
			CommunicationStateEventHandler serverStateChanged = RemotingApplication.ServerStateChanged;
			if (serverStateChanged != null) {
				serverStateChanged(server, e);
			}
		}
		#endregion

		#region RaiseClientJoined 客户端已经加入远程终端。
		internal static void RaiseClientJoined(IServer server, RemotingContext context) {
			if (RemotingApplication.ClientJoined != null) {
				RemotingApplication.ClientJoined(server, new RemotingContextEventArgs(context));
			}
		}
		#endregion

		#region 客户端调用
		#region RaiseClientInvoking
		internal static void RaiseClientInvoking(IServer server) {
			if (ClientInvoking != null) {
				ClientInvoking(server, EventArgs.Empty);
			}
		}
		#endregion
		#region RaiseClientCompleted
		internal static void RaiseClientInvoked(IServer server, RemotingResult result) {
			if (ClientInvoked != null) {
				ClientInvoked(server, new ClientInvokedEventArgs(result));
			}
		}

		/// <summary>
		/// Returns the TerminateConnection flag a handler may set on the args. With no handlers it
		/// returns false, so the connection is not marked terminated.
		/// </summary>
		public static bool RaiseClientFailed(IServer server, Exception ex) {
			if (RemotingApplication.ClientFailed != null) {
				ClientFailedEventArgs e = new ClientFailedEventArgs(ex);
				RemotingApplication.ClientFailed(server, e);
				return e.TerminateConnection;
			}
			return false;
		}
		#endregion
		#endregion

        #region RaiseClientQuitted 客户端退出
        internal static void RaiseClientQuitted(IServer server, RemotingContext context) {
			if (RemotingApplication.ClientQuitted != null) {
				RemotingApplication.ClientQuitted(server, new RemotingContextEventArgs(context));
			}
		}
        #endregion

		#endregion

		#endregion	

	

		/// <summary>
		/// True only when the application is open, initialized and every server reports Actived; an
		/// open application with no hosts counts as active.
		/// </summary>
		public static Boolean Actived {
			get {
				if (!_IsOpen || _Setting == null) {
					return false;
				}
				foreach(_IServer server in _Servers){
					if (server.State != CommunicationState.Actived) {
						return false;
					}
				}
				return true;
			}
		}

        /// <summary>
        /// Returns an empty list while closed. While open it returns the dictionary's Values view,
        /// which reflects later additions and removals.
        /// </summary>
        public static IEnumerable<RemotingContext> Contexts {
            get {
                if (_Contexts == null || !_IsOpen) {
                    return new List<RemotingContext>(0);
                }
                return _Contexts.Values;
            }
        }

        /// <summary>
        /// Does nothing while closed. Otherwise stores the context under its endpoint string,
        /// replacing any earlier context with the same endpoint.
        /// </summary>
        internal static void ActivingContext(RemotingContext context) {
            if (_Contexts == null || !_IsOpen) {
                return;
            }
            lock (ContextsSyncObject) {
                _Contexts[context.ClientEndPoint] = context;
            }
        }

        internal static void InactivingContext(RemotingContext context) {
            if (_Contexts == null || !_IsOpen) {
                return;
            }
            lock (ContextsSyncObject) {
                _Contexts.Remove(context.ClientEndPoint);
            }
        }

        /// <summary>
        /// Looks up by endpoint string without regard to case and returns null when no context is
        /// registered for that address.
        /// </summary>
        internal static RemotingContext FindContext(String address) {
            RemotingContext channelContext;
            lock (ContextsSyncObject) {
                _Contexts.TryGetValue(address, out channelContext);
            }
            return channelContext;
        }


		/// <summary>
		/// Called by Initialization so that hosts cannot be rebuilt while servers are running.
		/// </summary>
		internal static void ThorwEceptionWithIsOpen() {
			if (_IsOpen) {
				throw new Exception("无法在应用程序启动时添加主机。");
			}
		}

		/// <summary>
		/// The two guard messages are returned as a Result through conversion from a string, so
		/// callers can see the reason without an exception.
		/// </summary>
		public static Result Open() {
			if (_Setting == null) {
				return "远程配置尚未初始化！";
			}
			if (_IsOpen) {
				return "应用程序已启动。";
			}
			RaiseApplicationEvent(CommunicationState.Opening);
			try {
                // The table is created fresh on each open, so contexts from an earlier run do not
                // carry over.
                _Contexts = new Dictionary<String, RemotingContext>(11, StringComparer.OrdinalIgnoreCase);
				foreach (_IServer server in _Servers) {
					server.Open();
				}
				RemotingApplication._IsOpen = true;

				return Result.Successfully;
			} catch (Exception ex) {
				RaiseApplicationStateChanged(ex);
				// Close also shuts down the servers that opened before the failing one; because it
				// clears _IsOpen, the finally block then raises no Actived event.
				Close();
				return ex;
			} finally {
				if (RemotingApplication._IsOpen) {
					RaiseApplicationEvent(CommunicationState.Actived);
				}
			}
		}

		/// <summary>
		/// Clears the table and the open flag before raising Closing. From then on, contexts
		/// disposed while the servers shut down skip unregistering.
		/// </summary>
		public static void Close() {
			if (_Setting == null) {
				return;
			}
			RemotingApplication._Contexts = null;
			RemotingApplication._IsOpen = false;
			RaiseApplicationEvent(CommunicationState.Closing);

			foreach (_IServer server in _Servers) {
				try {
					// A server that fails to close is reported through ServerStateChanged with
					// failed-state args, and the loop goes on to close the others.
					server.Close();
				} catch (Exception ex) {
					RaiseServerStateChanged(server, new CommunicationFailedStateEventArgs(ex));
				}
			}
            ServiceSetting.ResetGlobalInstances();

			RaiseApplicationEvent(CommunicationState.Closed);
		}


	}

	/// <summary>
	/// Per-connection state: the socket, the service and session chosen at login, the last method
	/// invoked, and times of joining and last activity. Dispose unregisters it and drops the socket
	/// and server references.
	/// </summary>
	public sealed class RemotingContext : IDisposable{

        /// <summary>
        /// Thread-static, so each thread sees the context it is serving. The constructor sets it on
        /// the receiving thread, and InvokeMethod sets it on each worker thread.
        /// </summary>
        [ThreadStatic]
        internal static RemotingContext _Current;
        internal Socket _Client;
		private IServer _Server;
		private String _ClientEndPoint;     
        private InvokingInfo _Invoking;					
        internal RemotingCertificate _Certificate;
        internal ServiceSetting _ServiceSetting;
        internal String _SessionID;
        internal SessionEntry _SessionEntry;
        private DateTime _LastActivedTime;
        private DateTime _JoinedTime;
        private Boolean _IsActived = true;
        private Boolean _IsValidUser = true;
        private Object _Tag;
        
        /// <summary>
        /// The internal setter also registers the context in the application's table, which happens
        /// only while the application is open.
        /// </summary>
        public static RemotingContext Current {
            get { return _Current; }
            internal set { 
                _Current = value;
                RemotingApplication.ActivingContext(value);
            }
        }      
        public IServer Server {
			get { return _Server; }
		}		
		/// <summary>
		/// Reads the socket's remote endpoint once and caches the string. If that read throws, the
		/// property returns null and tries again on the next read.
		/// </summary>
		public String ClientEndPoint {
			get {
				if (_ClientEndPoint == null) {
					try {
						_ClientEndPoint = _Client.RemoteEndPoint.ToString();
					} catch (Exception) {
					}
				}
				return _ClientEndPoint;
			}
		}
        public InvokingInfo Invoking {
            get { return _Invoking; }
        }		
        public RemotingCertificate Certificate {
            get { return _Certificate; }
        }
        public ServiceSetting ServiceSetting {
			get { return _ServiceSetting; }
		}
        public String SessionID {
            get { return _SessionID; }
        }

        /// <summary>
        /// Reads and writes go to the session entry chosen at login. With no session both do
        /// nothing and reads give null, and assigning null removes the key.
        /// </summary>
        public Object this[String key] {
            get {
                if (_SessionEntry == null) {
                    return null;
                }
                Object result;
                _SessionEntry.TryGetValue(key, out result);
                return result;
            }
            set {
                if (_SessionEntry == null) {
                    return;
                }
                if (value == null) {
                    _SessionEntry.Remove(key);
                    return;
                }
                _SessionEntry[key] = value;
            }
        }

        public void SessionClear() {
            if (_SessionEntry == null) {
                return;
            }
            _SessionEntry.Clear();
        }

        /// <summary>
        /// Removes the session id from the service setting's cache; the entry object this context
        /// holds is left as it is.
        /// </summary>
        public void SessionReset() {
            if (_SessionEntry == null) {
                return;
            }
            ServiceSetting.Cache.Remove(_SessionID);
        }

        /// <summary>
        /// Falls back to the context itself when there is no session, so callers always get an
        /// object to lock on.
        /// </summary>
        public Object SessionSyncRoot {
            get {
                if (_SessionEntry == null) {
                    return this;
                }
                return _SessionEntry.SyncRoot;
            }
        }

		public DateTime LastActivedTime {
			get { return _LastActivedTime; }
		}	
        public DateTime JoinedTime {
			get { return _JoinedTime; }
		}
        public Boolean IsActived {
			get { return _IsActived; }
		}

		public Boolean IsValidUser {
			get { return _IsValidUser; }
			set { _IsValidUser = value; }
		}

        public Object Tag {
			get { return _Tag; }
			set { _Tag = value; }
		}

		/// <summary>
		/// Setting Current here registers the context under its endpoint as soon as it is built,
		/// before login checks finish.
		/// </summary>
		internal RemotingContext(IServer server, Socket clent)
		{
			this._JoinedTime = DateTime.Now;
			this._Server = server;
			this._Client = clent;
            Current = this;
		}

        internal void Activing() {
            _LastActivedTime = DateTime.Now;
        }

        /// <summary>
        /// Holds the method and parameters only through weak references, so InvokingInfo may report
        /// null for them once they have been collected.
        /// </summary>
        internal void SetLastInvoke(MethodInfo methodInfo, Object[] parameters) {
            Activing();
            _Invoking = new InvokingInfo() { 
                _Method = new WeakReference(methodInfo), 
                _MethodParameters = parameters == null ? null : new WeakReference(parameters), 
            };
        }

        internal void CleatActivingInvoke() {
            _Invoking = null;
        }		
		#region IDisposable 成员

		/// <summary>
		/// Acts only on the first call: it marks the context inactive, unregisters it, and drops
		/// the socket and server references so later calls do nothing.
		/// </summary>
		void IDisposable.Dispose() {
			if (_IsActived) {
				_IsActived = false;
                RemotingApplication.InactivingContext(this);
				_Client = null;
				_Server = null;
			}
		}

		#endregion

        /// <summary>
        /// Each getter returns null when its weak reference was never set or its target is no
        /// longer alive.
        /// </summary>
        public class InvokingInfo {
            internal WeakReference _Method;
            internal WeakReference _MethodParameters;
            internal InvokingInfo() {
            }
            public MethodInfo Method {
                get {
                    if (_Method == null || !_Method.IsAlive) {
                        return null;
                    }
                    return _Method.Target as MethodInfo;
                }
            }
            public Object[] MethodParameters {
                get {
                    if (_MethodParameters == null || !_MethodParameters.IsAlive) {
                        return null;
                    }
                    return _MethodParameters.Target as Object[];
                }
            }
        }
	}

	/// <summary>
	/// Carries the context of a client that joined or quit to the application's ClientJoined and
	/// ClientQuitted handlers.
	/// </summary>
	public class RemotingContextEventArgs : EventArgs {

		private RemotingContext _Context;
		public RemotingContext Context {
			get { return _Context; }
		}

		public RemotingContextEventArgs(RemotingContext context)
		{
			_Context = context;
		}
	}

    /// <summary>
    /// Serves one host. It maps each connected socket to its context, and maps each service's full
    /// name to its setting, which is how login addresses are resolved.
    /// </summary>
    internal class RemotingServer : _IServer {

		private readonly Object ClientSyncObject = new Object();

		private Dictionary<Socket, RemotingContext> _Clients;


		private HostSetting _Host;

		private AsyncSocketServer _innerServer;

        private Dictionary<String, ServiceSetting> _ServiceSettings;

        public RemotingServer(HostSetting host) {
			this._Host = host;
            IPEndPoint localEndPoint = new IPEndPoint(host.Address, host.Port);
			// Sized from the host's maximum connection count. The service map below throws on two
			// services with the same FullName.
			this._Clients = new Dictionary<Socket, RemotingContext>(host.MaxConnectionCount);
            
			this._ServiceSettings = new Dictionary<String, ServiceSetting>(host.Count);

            foreach (ServiceSetting setting in host) {
                _ServiceSettings.Add(setting.FullName, setting);
            }
            // The inner server is named by its local endpoint string and configured with the
            // host's connection, buffer and backlog limits.
            this._innerServer = new AsyncSocketServer(localEndPoint.ToString(),
                    new SocketInfo(ProtocolMode.Tcp, localEndPoint), host.MaxConnectionCount, host.MaxReceiveBufferSize, host.ListenBacklog);
			_innerServer.StateChanged += new CommunicationStateEventHandler(_innerServer_StateChanged);
			_innerServer.SocketConnected += new AsyncSocketServerEventHandler(InnerServer_SocketConnected);
			_innerServer.AsyncReceive += new AsyncSocketReceiveEventHandler(InnerServer_AsyncReceive);
			_innerServer.SocketDisconnected += new AsyncSocketServerEventHandler(InnerServer_SocketDisconnected);
		}

		private void _innerServer_StateChanged(object sender, CommunicationStateEventArgs e) {
			RemotingApplication.RaiseServerStateChanged(this, e);
		}

        /// <summary>
        /// Serializes the result with the shared formatter and sends it on the given client socket.
        /// </summary>
        private void SendClient(Socket client, RemotingResult result) {
            _innerServer.SendTo(client,
                RemotingShare.Formatter.FastWriteBytes<RemotingResult>(result));
        }

        /// <summary>
        /// Each call starts a new background thread, so method calls do not keep the process alive.
        /// </summary>
        private void StartThread(System.Threading.ParameterizedThreadStart ev, Object state) {
			new System.Threading.Thread(ev) {
				IsBackground = true,
			}.Start(state);
		}

		public HostSetting Host {
			get { return this._Host; }
		}
		public EndPoint EndPoint {
            get { return this._innerServer.SocketInfo.EndPoint; }
		}
		public IEnumerable<ServiceSetting> Services {
			get { return _ServiceSettings.Values; }
		}

		/// <summary>
		/// Returns the dictionary's live Values view; the lock covers only fetching it, not later
		/// enumeration.
		/// </summary>
		public IEnumerable<RemotingContext> GetActivingClients() {
			IEnumerable<RemotingContext> contexts;
			lock (ClientSyncObject) {
				contexts = this._Clients.Values;
			}
			return contexts;
		}

		public CommunicationState State {
			get { return this._innerServer.State; }
		}

		public event CommunicationStateEventHandler StateChanged {
			add { _innerServer.StateChanged += value; }
			remove { _innerServer.StateChanged -= value; }
		}

		public void Open() {
            if (_innerServer.IsRunning) {
				return;
			}
			
            this._innerServer.Open();
		}

		/// <summary>
		/// Does nothing if not running. Otherwise it stops the inner server, closes every client
		/// socket it knows and resets each service's instances.
		/// </summary>
		public void Close() {
			if (!_innerServer.IsRunning) {
				return;
			}

			this._innerServer.Close();
			// 释放所有连接

            foreach (var client in _Clients) {
                client.Key.Close();
            }

            foreach (ServiceSetting setting in _ServiceSettings.Values) {
                setting.ResetInstances();
            }

			
		}

		public void Dispose() {
			Close();
		}

		#region 底层服务端调用
		private void InnerServer_SocketConnected(object sender, AsyncSocketServerEventArgs e) {
            
        }

        /// <summary>
        /// A connection whose receive Tag does not yet hold a context is treated as a login. A
        /// context that is found means a method call, which runs on its own thread so the receive
        /// loop is not blocked.
        /// </summary>
        private void InnerServer_AsyncReceive(object sender, AsyncSocketReceiveEventArgs e) {
			var arguments = e.GetEntity<RemotingArguments>();
			Socket client = e.AsyncEventArgs.AcceptSocket;

			ClientRemotingArguments args = new ClientRemotingArguments(client, arguments, e);

            RemotingContext context  = args.EventArgs.Tag as RemotingContext
                ?? args.EventArgs.Tag as RemotingContext;
            
			
			#region 连接远程服务 第一次接收客户端请求
            if (context == null) {
                // CreateContext returns null when login fails. The socket is still recorded with a
                // null context, and the next message on it is treated as a login again.
                context = CreateContext(args);
                lock (ClientSyncObject) {
                    _Clients[client] = context;
                }
                args.EventArgs.Tag = context;
            #endregion
            } else {
                #region 普通请求
                StartThread((object o) => {
                    InvokeMethod(args, context);
                }, null);
                #endregion
            }
        }

        /// <summary>
        /// Resolves the certificate's address to a service by full name and requires its contract
        /// name to match. It then reuses the client's session if it still exists, or makes a new
        /// GUID session. On any failure it sends an error, disposes the context and returns null.
        /// </summary>
        private RemotingContext CreateContext(ClientRemotingArguments args) {
            RemotingContext context = new RemotingContext(this, args.Client);
            RemotingCertificate certificate = args.Arguments.Certificate; 
            context._Certificate = certificate;
            Int64 token = args.Arguments.Token;
            ServiceSetting setting = null;
            
            if (_ServiceSettings.TryGetValue(args.Arguments.Certificate.Address, out setting)) {
                if (certificate.ContractName == setting.Contract.FullName) {
                    var sessionID = certificate.SessionID;
                    var isNew = String.IsNullOrEmpty(sessionID) || !setting.SessionExists(sessionID);
                    if (isNew) {
                        sessionID = Guid.NewGuid().ToString();
                    }

                    context._ServiceSetting = setting;
                   
                    context._SessionID = sessionID;
                    context._SessionEntry = setting[sessionID];
                    // Raised only for new sessions. A handler may set IsValidUser to false to
                    // reject the login; a resumed session skips this check.
                    if (isNew) {
                        RemotingApplication.RaiseClientJoined(this, context);
                    }

                    if (!isNew || context.IsValidUser) {
                        Byte[] methodSyncInfosBytes = null;
                        // The first parameter holds the client's known service version. Method
                        // sync info is sent for new sessions or when that version differs, and
                        // otherwise it stays null.
                        if (isNew || (Int32)args.Arguments.Parameters[0] != setting.Version) {
                            methodSyncInfosBytes = setting.MethodSyncInfosBytes;
                        }

                        SendClient(args.Client, new RemotingResult(token, new RemotingLoginResultValue(setting.Version, sessionID, methodSyncInfosBytes)));
                        return context;
                    }
                    SendClient(args.Client, new RemotingResult(token, ErrorCode.InvalidCertificate, true));
                } else {
                    SendClient(args.Client, new RemotingResult(token, ErrorCode.UnfoundContract, true));
                }
            } else {
                SendClient(args.Client, new RemotingResult(token, ErrorCode.InvalidAddress, true));
            }
            ((IDisposable)context).Dispose();
            return null;
        }

        /// <summary>
        /// Runs one call on a worker thread and always sends a result carrying the request token.
        /// The result is a value, an UnfoundMethod or InvalidCertificate code, or the error from a
        /// failed call.
        /// </summary>
        private void InvokeMethod(ClientRemotingArguments args, RemotingContext context) {
            Socket socket = args.Client;

            RemotingContext._Current = context;
            Int32 methodIdent = args.Arguments.MethodIdent;
            ContractMethodInfo methodInfo;
            ServiceSetting setting = context.ServiceSetting;
                #region 执行调用异步方式
            try {
                RemotingResult result = new RemotingResult(args.Arguments.Token);
                if (setting.ContractMethods.TryGetValue(methodIdent, out methodInfo)) {
                    MethodInfo methodBase = methodInfo.Method;
                    Boolean[] refParameters = methodInfo.RefParameters;
                    Object[] parameters = args.Arguments.Parameters;
                    context.SetLastInvoke(methodBase, parameters);
                    RemotingApplication.RaiseClientInvoking(this);
                    try {
                        if (!context.IsValidUser) {
                            result.ErrorCode = ErrorCode.InvalidCertificate;
                        } else {
                            Object[] results;
                            // The result array holds the return value first, then one slot per
                            // parameter. Only ref parameters are copied back. For example, with
                            // two parameters where only the second is ref, it becomes [value,
                            // null, parameters[1]].
                            Object value = methodInfo.Handler(setting.FindInstance(this), parameters);
                            results = new Object[1 + parameters.Length];
                            results[0] = value;
                            for (Int32 i = 0; i < parameters.Length; i++) {
                                results[i + 1] = refParameters[i] ? parameters[i] : null;
                            }
                            result.Value = results;
                            RemotingApplication.RaiseClientInvoked(this, result);
                        }
                    } catch (Exception exc) {
                        // Failure handlers can ask for the connection to be marked terminated. The
                        // host's ReturnsError setting decides whether the exception itself or only
                        // DefaultError is sent.
                        if (RemotingApplication.RaiseClientFailed(this, exc)) {
                            result.IsTerminated = true;
                        }
                        if (_Host.ReturnsError) {
                            result.Exception = exc;
                        } else {
                            result.ErrorCode = ErrorCode.DefaultError;
                        }
                    }
                } else {
                    result.ErrorCode = ErrorCode.UnfoundMethod;
                }
                SendClient(socket, result);
            } finally {
                // Runs even when sending fails, so Invoking never keeps pointing at a finished
                // call.
                context.CleatActivingInvoke();
            }
            #endregion
        }

		/// <summary>
		/// Ignores sockets that were never recorded. The quit event and Dispose run outside the
		/// lock, and the entry is removed afterwards. A socket whose login failed holds a null
		/// context and is only removed.
		/// </summary>
		private void InnerServer_SocketDisconnected(object sender, AsyncSocketServerEventArgs e) {
			RemotingContext context;
			var socket = e.AsyncEventArgs.AcceptSocket;
			lock (ClientSyncObject) {
				if (!this._Clients.TryGetValue(socket, out context)) {
					return;
				}
			}
			if (context != null) {
                RemotingApplication.RaiseClientQuitted(this, context);
                ((IDisposable)context).Dispose();
			}
			lock (ClientSyncObject) {
				this._Clients.Remove(socket);
			}
		}
		#endregion
	}	
   
    /// <summary>
    /// Carries the server that raised an event.
    /// </summary>
    public class ServerEventArgs : EventArgs {

        private IServer _Server;
		public IServer Server {
            get { return this._Server; }
		}		

        public ServerEventArgs(IServer server)
		{
            this._Server = server;
		}
	}

	/// <summary>
	/// Session values are keyed by name, compared by the current culture without regard to case.
	/// IsExpired can be set only from within this assembly.
	/// </summary>
	public class SessionEntry : NameDictionary {
        private Boolean _IsExpired;
        public Boolean IsExpired {
            get { return _IsExpired; }
            internal set { _IsExpired = value; }
        }
		internal SessionEntry() : base(StringComparer.CurrentCultureIgnoreCase) { }
	}
}
