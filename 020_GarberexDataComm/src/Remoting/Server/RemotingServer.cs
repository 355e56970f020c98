/*
 * Hosts remote services over TCP on top of an asynchronous socket server. The first message on a
 * connection is treated as a login: it builds a context, picks a service by the certificate's
 * address, and starts or resumes a session. Each later message calls a contract method on its own
 * background thread and sends back the result. Sockets map to their contexts in a dictionary
 * guarded by one lock, and the same context also rides on the receive event's Tag. Close drops
 * every open connection and resets service instances; a disconnect raises a quit event and
 * disposes the context.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using Garberex.DataComm.Net;
using Garberex.DataComm.Net.Async;
using Garberex.DataComm.Remoting.Server.Settings;
using Garberex.Serialization;
using System.Threading;
using System.Reflection;

namespace Garberex.DataComm.Remoting.Server
{
    /// <summary>
    /// 通信类。
    /// </summary>
    internal class RemotingServer : _IServer
    {
        /// <summary>
        /// Guards _Clients, which is touched from receive, disconnect, close and snapshot callers.
        /// </summary>
        private readonly object ClientSyncObject = new object();
        /// <summary>
        /// Maps each connection to its context; a refused login stores null here, so values may be
        /// null.
        /// </summary>
        private Dictionary<Socket, RemotingContext> _Clients;
        private HostSetting _Host;
        private AsyncSocketServer _innerServer;
        /// <summary>
        /// Keyed by service FullName, and looked up with the certificate's Address at login.
        /// </summary>
        private Dictionary<string, ServiceSetting> _ServiceSettings;

        /// <summary>
        /// 获取主机设置。
        /// </summary>
        public HostSetting Host
        {
            get { return _Host; }
        }

        public EndPoint EndPoint
        {
            get { return _innerServer.SocketInfo.EndPoint; }
        }

        public IEnumerable<ServiceSetting> Services
        {
            get
            {
                // Returns the live value view rather than a copy.
                return _ServiceSettings.Values;
            }
        }

        /// <summary>
        /// 初始化 Garberex.DataComm.Remoting.Server.RemotingServer 类的新实例。
        /// </summary>
        /// <param name="host">主机设置。</param>
        public RemotingServer(HostSetting host)
        {
            _Host = host;
            IPEndPoint endPoint = new IPEndPoint(host.Address, host.Port);
            _Clients = new Dictionary<Socket, RemotingContext>(host.MaxConnectionCount);
            _ServiceSettings = new Dictionary<string, ServiceSetting>(host.Count);

            // Dictionary.Add throws if two services share a FullName, so names must be unique per
            // host.
            foreach (ServiceSetting oItem in host) _ServiceSettings.Add(oItem.FullName, oItem);

            _innerServer = new AsyncSocketServer(endPoint.ToString(), new SocketInfo(ProtocolMode.Tcp, endPoint),
                host.MaxConnectionCount, host.MaxReceiveBufferSize, host.ListenBacklog);
            _innerServer.StateChanged += _innerServer_StateChanged;
            _innerServer.SocketConnected += InnerServer_SocketConnected;
            _innerServer.AsyncReceive += InnerServer_AsyncReceive;
            _innerServer.SocketDisconnected += InnerServer_SocketDisconnected;
        }

        /// <summary>
        /// Passes the inner server's state changes on to the application-wide server event.
        /// </summary>
        private void _innerServer_StateChanged(object sender, CommunicationStateEventArgs e)
        {
            RemotingApplication.RaiseServerEvent(this, e);
        }

        private void SendClient(Socket client, RemotingResult result)
        {
            // The cast requires the shared formatter to be a SerializerBase, otherwise it throws
            // InvalidCastException.
            _innerServer.SendTo(client, ((SerializerBase)RemotingShare.Formatter).FastWriteBytes(result));
        }

        private void StartThread(ParameterizedThreadStart ev, object state)
        {
            // A new background thread per call, so pending calls do not keep the process alive.
            Thread thread = new Thread(ev);
            thread.IsBackground = true;
            thread.Start(state);
        }

        public IEnumerable<RemotingContext> GetActivingClients()
        {
            // Copies the values under the lock so callers can enumerate while clients join or
            // leave; entries may be null.
            lock (ClientSyncObject) return new List<RemotingContext>(_Clients.Values);
        }

        #region ICommunication 成员

        public CommunicationState State
        {
            get { return _innerServer.State; }
        }

        /// <summary>
        /// Subscribers attach straight to the inner server, alongside the handler wired in the
        /// constructor.
        /// </summary>
        public event CommunicationStateEventHandler StateChanged
        {
            add { _innerServer.StateChanged += value; }
            remove { _innerServer.StateChanged -= value; }
        }

        /// <summary>
        /// 开启相关处理模块。
        /// </summary>
        public void Open()
        {
            //先判断实例是否已经启动

            if (_innerServer.IsRunning) return;

            // Starting twice is avoided by the IsRunning check above.
            _innerServer.Open();
        }

        /// <summary>
        /// 关闭相关处理模块。
        /// </summary>
        public void Close()
        {
            //先判断实例是否已经停止
            if (!_innerServer.IsRunning) return;

            // The listener stops first, then the known sockets are closed.
            _innerServer.Close();

            List<Socket> clients;
            // Snapshot under the lock; the sockets are closed outside it, since closing may raise
            // disconnect handling that takes the same lock.
            lock (ClientSyncObject) clients = new List<Socket>(_Clients.Keys);

            foreach (Socket oItem in clients)
            {
                oItem.Close();
            }

            // Every service's instances are reset only after every connection is gone.
            foreach (var setting in _ServiceSettings.Values) setting.ResetInstances();
        }

        #endregion ICommunication 成员

        #region IDisposable 成员

        public void Dispose()
        {
            // Repeated Dispose calls return early once the server is no longer running.
            Close();
        }

        #endregion IDisposable 成员

        #region 内部server事件

        private void InnerServer_SocketConnected(object sender, AsyncSocketServerEventArgs e)
        {
        }

        private void InnerServer_AsyncReceive(object sender, AsyncSocketReceiveEventArgs e)
        {
            RemotingArguments oRemotingArguments = e.GetEntity<RemotingArguments>();
            Socket client = e.AsyncEventArgs.AcceptSocket;
            ClientRemotingArguments oClientRemotingArguments = new ClientRemotingArguments(client, oRemotingArguments, e);
            // No context on the Tag means this is the connection's first message, so it is handled
            // as a login and not dispatched.
            var context = oClientRemotingArguments.EventArgs.Tag as RemotingContext;
            if (context == null)
            {
                if ((context = oClientRemotingArguments.EventArgs.Tag as RemotingContext) == null)
                {
                    // Returns null when the login is refused; null is then stored and left on the
                    // Tag, so the next message is again treated as a login.
                    context = CreateContext(oClientRemotingArguments);

                    lock (ClientSyncObject)
                    {
                        _Clients[client] = context;
                    }

                    oClientRemotingArguments.EventArgs.Tag = context;
                    // The login message itself never reaches InvokeMethod.
                    return;
                }
            }
            // Calls run off the receive path so a slow method does not block further receives.
            StartThread(o => InvokeMethod(oClientRemotingArguments, context), null);
        }

        private RemotingContext CreateContext(ClientRemotingArguments args)
        {
            RemotingContext context = new RemotingContext(this, args.Client);
            RemotingCertificate certificate = args.Arguments.Certificate;
            context._Certificate = certificate;
            long token = args.Arguments.Token;
            ServiceSetting oServiceSetting = null;
            // The certificate's Address must name a hosted service, and its ContractName must
            // equal that service's contract FullName.
            if (certificate != null && _ServiceSettings.TryGetValue(certificate.Address, out oServiceSetting))
            {
                if (certificate.ContractName == oServiceSetting.Contract.FullName)
                {
                    string oSessionID = certificate.SessionID;
                    // An empty session id means a fresh session under a new GUID; a given id
                    // counts as new only if the service no longer holds it.
                    bool oNewSession = string.IsNullOrEmpty(oSessionID);
                    if (oNewSession) oSessionID = Guid.NewGuid().ToString();//创建会话。
                    else oNewSession = !oServiceSetting.SessionExists(oSessionID);
                    context._ServiceSetting = oServiceSetting;
                    context._SessionID = oSessionID;
                    // The indexer yields the session entry shared by every connection that
                    // presents this session id.
                    context._SessionEntry = oServiceSetting[oSessionID];
                    if (oNewSession) RemotingApplication.RaiseClientJoined(this);
                    // Resuming an existing session skips the IsValidUser check; a new session must
                    // pass it.
                    if (!oNewSession || context.IsValidUser)
                    {
                        byte[] bytes = null;
                        // For a resumed session, Parameters[0] must be a boxed int holding the
                        // client's cached version. For example, a client version of 3 against a
                        // service version of 4 sends the method sync bytes, while matching
                        // versions send null. A new session always gets the bytes, and the
                        // short-circuit means Parameters[0] is not read.
                        if (oNewSession || (int)args.Arguments.Parameters[0] != oServiceSetting.Version)
                        {
                            bytes = oServiceSetting.MethodSyncInfosBytes;
                        }
                        SendClient(args.Client, new RemotingResult(token, new RemotingLoginResultValue(oServiceSetting.Version, oSessionID, bytes)));

                        return context;
                    }

                    SendClient(args.Client, new RemotingResult(token, ErrorCode.InvalidCertificate, true));
                }
                else SendClient(args.Client, new RemotingResult(token, ErrorCode.UnfoundContract, true));
            }
            else SendClient(args.Client, new RemotingResult(token, ErrorCode.InvalidAddress, true));

            // The context registered itself when it was made; a refused one leaves the list.
            ((IDisposable)context).Dispose();
            // Every refusal path sends an error code to the client before returning null.
            return null;
        }

        private void InvokeMethod(ClientRemotingArguments args, RemotingContext context)
        {
            Socket client = args.Client;
            // Published before any event is raised for this call.
            RemotingContext._Current = context;
            int iMethodIdent = args.Arguments.MethodIdent;
            ContractMethodInfo oContractMethodInfo;

            ServiceSetting oServiceSetting = context.ServiceSetting;
            try
            {
                RemotingResult result = new RemotingResult(args.Arguments.Token);
                if (oServiceSetting.ContractMethods.TryGetValue(iMethodIdent, out oContractMethodInfo))
                {
                    //找到服务方法。
                    MethodInfo oMethodInfo = oContractMethodInfo.Method;
                    // One flag per parameter; it must be at least as long as the argument array or
                    // the copy loop throws.
                    bool[] bRefFlags = oContractMethodInfo.RefParameters;
                    object[] args2 = args.Arguments.Parameters;
                    // Records the method and arguments on the context before events are raised and
                    // before the call runs.
                    context.SetLastInvoke(oMethodInfo, args2);
                    //设置属性。
                    RemotingApplication.RaiseClientInvoking(this);
                    try
                    {
                        if (!context.IsValidUser)
                        {
                            result.ErrorCode = ErrorCode.InvalidCertificate;
                        }
                        else
                        {
                            // The handler may overwrite entries of args2, which is how ref and out
                            // values come back.
                            object returnValue = oContractMethodInfo.Handler.Invoke(oServiceSetting.FindInstance(this), args2);

                            object[] results = new object[1 + args2.Length];
                            results[0] = returnValue;
                            // The return value goes in slot 0, then one slot per parameter. For
                            // example, with (int a, ref int b) returning 7 and b set to 9, results
                            // is [7, null, 9].
                            for (int i = 0; i < args2.Length; i++) results[i + 1] = bRefFlags[i] ? args2[i] : null;

                            result.Value = results;
                            RemotingApplication.RaiseClientInvoked(this, result);
                        }
                    }
                    catch (Exception e)
                    {
                        // A true answer from the failure event marks the result as terminated.
                        if (RemotingApplication.RaiseClientFailed(this, e))
                        {
                            result.IsTerminated = true;
                        }

                        // ReturnsError decides whether the exception itself is sent to the client
                        // or only a generic error code.
                        if (_Host.ReturnsError) result.Exception = e;
                        else result.ErrorCode = ErrorCode.DefaultError;
                    }
                }
                else
                {
                    // An unknown method ident still produces a reply, so the client's token gets
                    // an answer.
                    result.ErrorCode = ErrorCode.UnfoundMethod;
                }

                SendClient(client, result);
            }
            finally
            {
                // Runs even when sending throws, so the active-invoke state on the context is
                // always cleared.
                context.CleatActivingInvoke();
            }
        }

        #endregion 内部server事件

        private void InnerServer_SocketDisconnected(object sender, AsyncSocketServerEventArgs e)
        {
            RemotingContext context;
            Socket client = e.AsyncEventArgs.AcceptSocket;

            lock (ClientSyncObject)
            {
                // A socket that never logged in has no entry and is ignored.
                if (!_Clients.TryGetValue(client, out context)) return;
            }

            // The quit event and Dispose run outside the lock; a null context from a refused login
            // skips both.
            if (context != null) { RemotingContext._Current = context; RemotingApplication.RaiseClientQuitted(this); ((IDisposable)context).Dispose(); }

            lock (ClientSyncObject)
            {
                // The entry is removed only after the quit handling has finished.
                _Clients.Remove(client);
            }
        }
    }
}
