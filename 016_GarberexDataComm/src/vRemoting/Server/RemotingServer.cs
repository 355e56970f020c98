/*
 * Hosts remoting services over TCP on top of an AsyncSocketServer and tracks each connected socket
 * against its RemotingContext. A socket is added with a null context when it connects. Its first
 * received message is treated as a handshake that checks the certificate against the configured
 * services and, on success, stores the context both in the client table and on the event args'
 * Tag. Later messages from that socket invoke contract methods. Handshakes, invocations and
 * disconnect cleanup run on thread-pool threads, so the client table is only touched under
 * ClientSyncObject.
 */
namespace Garberex.DataComm.vRemoting.Server
{
    using Garberex.DataComm.vRemoting.Server.Settings;
    using Garberex.DataComm.Net;
    using Garberex.DataComm.Net.Async;
    using Garberex.Serialization;
    using System;
    using System.Collections.Generic;
    using System.Net;
    using System.Net.Sockets;
    using System.Reflection;
    using System.Threading;

    internal class RemotingServer : _IServer
    {
        /// <summary>
        /// The value stays null until a handshake succeeds, and GetActivingClients skips those
        /// nulls.
        /// </summary>
        private Dictionary<Socket, RemotingContext> _Clients;
        private HostSetting _Host;
        private AsyncSocketServer _innerServer;
        private readonly object ClientSyncObject;
        /// <summary>
        /// Keyed by each service's FullName, while CreateContext looks entries up by the
        /// certificate's Address, so the two must match for a client to join.
        /// </summary>
        private Dictionary<string, ServiceSetting> _ServiceSettings;

        public RemotingServer(HostSetting host)
        {
            this.ClientSyncObject = new object();
            this._Host = host;
            IPEndPoint listenPoint = new IPEndPoint(host.Address, host.Port);
            this._Clients = new Dictionary<Socket, RemotingContext>(host.MaxConnectionCount);
            this._ServiceSettings = new Dictionary<string, ServiceSetting>(host.Count);
            // Dictionary.Add throws if two services share a FullName, so duplicates fail
            // construction.
            foreach (ServiceSetting setting in host)
            {
                this._ServiceSettings.Add(setting.FullName, setting);
            }
            this._innerServer = new AsyncSocketServer(listenPoint.ToString(), new Garberex.DataComm.Net.SocketInfo(ProtocolMode.Tcp, listenPoint), host.MaxConnectionCount, host.MaxReceiveBufferSize, host.ListenBacklog);
            this._innerServer.StateChanged += new CommunicationStateEventHandler(this._innerServer_StateChanged);
            this._innerServer.SocketConnected += new AsyncSocketServerEventHandler(this._innerServer_SocketConnected);
            this._innerServer.AsyncReceive += new AsyncSocketReceiveEventHandler(this._innerServer_AsyncReceive);
            this._innerServer.SocketDisconnected += new AsyncSocketServerEventHandler(this._innerServer_SocketDisconnected);
        }

        /// <summary>
        /// The entity is deserialized on the receive callback, and all handshake and method work is
        /// queued to the thread pool.
        /// </summary>
        private void _innerServer_AsyncReceive(object sender, AsyncSocketReceiveEventArgs e)
        {
            RemotingArguments args = e.GetEntity<RemotingArguments>();
            this.StartThread(new WaitCallback(this.ThreadOnAsyncReceive), new ClientRemotingArguments(e.AsyncEventArgs.AcceptSocket, args, e));
        }

        private void _innerServer_SocketConnected(object sender, AsyncSocketServerEventArgs e)
        {
            lock (this.ClientSyncObject)
            {
                this._Clients.Add(e.AsyncEventArgs.AcceptSocket, null);
            }
        }

        /// <summary>
        /// Sockets that never completed a handshake are removed at once. Sockets with a context
        /// stay in the table until ClientQuitted removes them after raising the quit event.
        /// ClientQuitted is queued in both cases, possibly with a null context.
        /// </summary>
        private void _innerServer_SocketDisconnected(object sender, AsyncSocketServerEventArgs e)
        {
            RemotingContext context;
            lock (this.ClientSyncObject)
            {
                this._Clients.TryGetValue(e.AsyncEventArgs.AcceptSocket, out context);
                if (context == null)
                {
                    this._Clients.Remove(e.AsyncEventArgs.AcceptSocket);
                }
            }
            this.StartThread(new WaitCallback(this.ClientQuitted), context);
        }

        private void _innerServer_StateChanged(object sender, CommunicationStateEventArgs e)
        {
            RemotingApplication.RaiseServerEvent(this, e);
        }

        private void ClientQuitted(object state)
        {
            // A null state gives a null context, so the using block disposes nothing and the quit
            // event is still raised with _Current set to null.
            using (RemotingContext context = state as RemotingContext)
            {
                RemotingContext._Current = context;
                RemotingApplication.RaiseClientQuitted(this);
                lock (this.ClientSyncObject)
                {
                    if (context != null)
                    {
                        this._Clients.Remove(context._Client);
                    }
                }
            }
        }

        /// <summary>
        /// The certificate's Address selects the service, its ContractName must equal the
        /// contract's full name, and the user must be valid. Each failure sends a terminating
        /// InvalidAddress, UnfoundContract or InvalidUser result, raises the quit event and returns
        /// null. Success replies with the service's method sync bytes.
        /// </summary>
        private RemotingContext CreateContext(ClientRemotingArguments args)
        {
            RemotingContext context = new RemotingContext(this, args.Client);
            context._Certificate = args.Arguments.Certificate;
            long token = args.Arguments.Token;
            ServiceSetting setting = null;
            if ((context._Certificate != null) && this._ServiceSettings.TryGetValue(args.Arguments.Certificate.Address, out setting))
            {
                if (context._Certificate.ContractName == setting.Contract.FullName)
                {
                    RemotingApplication.RaiseClientJoined(this);
                    // ClientJoined is raised before the user check, so a rejected user produces
                    // both a joined and a quit event.
                    if (context.IsValidUser)
                    {
                        context._ServiceSetting = setting;
                        // Setting Tag routes this socket's next message to InvokeMethod instead of
                        // another handshake.
                        args.EventArgs.Tag = context;
                        this.SendClient(args.Client, new RemotingResult(token, (object)setting.MethodSyncInfosBytes));
                        return context;
                    }
                    this.SendClient(args.Client, new RemotingResult(token, ErrorCode.InvalidUser, true));
                }
                else
                {
                    this.SendClient(args.Client, new RemotingResult(token, ErrorCode.UnfoundContract, true));
                }
            }
            else
            {
                this.SendClient(args.Client, new RemotingResult(token, ErrorCode.InvalidAddress, true));
            }
            RemotingApplication.RaiseClientQuitted(this);
            return null;
        }

        /// <summary>
        /// The method is looked up by MethodIdent, and the parameter count must equal the
        /// contract's RefParameters length. Otherwise UnfoundMethod is returned without invoking
        /// anything.
        /// </summary>
        private void InvokeMethod(ClientRemotingArguments args, RemotingContext context)
        {
            RemotingContext._Current = context;
            int methodIdent = args.Arguments.MethodIdent;
            ContractMethodInfo info;
            ServiceSetting setting = context.ServiceSetting;
            try
            {
                RemotingResult result = new RemotingResult(args.Arguments.Token);
                if (setting.ContractMethods.TryGetValue(methodIdent, out info) && (args.Arguments.Parameters != null) && (args.Arguments.Parameters.Length == info.RefParameters.Length))
                {
                    MethodInfo method = info.Method;
                    bool[] refParameters = info.RefParameters;
                    object[] parameters = args.Arguments.Parameters;
                    context.SetLastInvoke(method, parameters);
                    RemotingApplication.RaiseClientInvoking(this);
                    try
                    {
                        if (!context.IsValidUser)
                        {
                            result.ErrorCode = ErrorCode.InvalidUser;
                        }
                        else
                        {
                            // In the reply, slot 0 holds the return value and slot i+1 holds
                            // parameter i only when it is passed by reference, else null. For two
                            // parameters where only the second is ref, the reply is {return, null,
                            // p2}.
                            object result_ = info.Handler.Invoke(setting.FindInstance(this), parameters);
                            object[] result__ = new object[1 + parameters.Length];
                            result__[0] = result_;
                            for (int i = 0; i < parameters.Length; i++)
                            {
                                result__[i + 1] = refParameters[i] ? parameters[i] : null;
                            }
                            result.Value = result__;
                            RemotingApplication.RaiseClientInvoked(this, result);
                        }
                    }
                    catch (Exception exception)
                    {
                        // The exception is sent back to the client, and the result is also marked
                        // terminated when the ClientFailed handlers return true.
                        if (RemotingApplication.RaiseClientFailed(this, exception))
                        {
                            result.IsTerminated = true;
                        }
                        result.Exception = exception;
                    }
                }
                else
                {
                    result.ErrorCode = ErrorCode.UnfoundMethod;
                }
                this.SendClient(args.Client, result);
            }
            finally
            {
                // Runs whether or not the reply was sent.
                context.CleatActivingInvoke();
            }
        }

        private void SendClient(Socket client, RemotingResult result)
        {
            this._innerServer.SendTo(client, ((SerializerBase)RemotingShare.Formatter).FastWriteBytes<RemotingResult>(result));
        }

        private void StartThread(WaitCallback ev, object state)
        {
            ThreadPool.QueueUserWorkItem(ev, state);
        }

        private void ThreadOnAsyncReceive(object state)
        {
            ClientRemotingArguments args = state as ClientRemotingArguments;
            RemotingContext context = args.EventArgs.Tag as RemotingContext;
            // A missing context means this is the socket's first message or that an earlier
            // handshake failed, so the message is handled as a handshake.
            if (context == null)
            {
                context = this.CreateContext(args);
                lock (this.ClientSyncObject)
                {
                    // On failure null is stored, so the socket stays in the table and its next
                    // message is another handshake attempt.
                    this._Clients[args.Client] = context;
                }
                args.EventArgs.Tag = context;
            }
            else
            {
                this.InvokeMethod(args, context);
            }
        }

        public HostSetting Host
        {
            get
            {
                return this._Host;
            }
        }

        public EndPoint EndPoint
        {
            get
            {
                return this._innerServer.SocketInfo.EndPoint;
            }
        }

        public IEnumerable<ServiceSetting> Services
        {
            get
            {
                return this._ServiceSettings.Values;
            }
        }

        public CommunicationState State
        {
            get
            {
                return this._innerServer.State;
            }
        }

        /// <summary>
        /// Returns a copy built under the lock, so callers can enumerate it while clients connect
        /// and disconnect.
        /// </summary>
        public IEnumerable<RemotingContext> GetActivingClients()
        {
            lock (this.ClientSyncObject)
            {
                List<RemotingContext> list = new List<RemotingContext>(this._Clients.Count);
                foreach (RemotingContext client in this._Clients.Values)
                {
                    if (client != null)
                    {
                        list.Add(client);
                    }
                }
                return list;
            }
        }

        /// <summary>
        /// Handlers attach directly to the inner server, alongside the constructor's own
        /// subscription that forwards state changes to RemotingApplication.
        /// </summary>
        public event CommunicationStateEventHandler StateChanged
        {
            add
            {
                this._innerServer.StateChanged += value;
            }
            remove
            {
                this._innerServer.StateChanged -= value;
            }
        }

        /// <summary>
        /// Does nothing unless the inner server is running. Client sockets are snapshotted under
        /// the lock and closed outside it, then every service's instances are reset.
        /// </summary>
        public void Close()
        {
            if (this._innerServer.IsRunning)
            {
                this._innerServer.Close();
                List<Socket> sockets;
                lock (this.ClientSyncObject)
                {
                    sockets = new List<Socket>(this._Clients.Keys);
                }
                foreach (Socket socket in sockets)
                {
                    socket.Close();
                }
                foreach (ServiceSetting setting in this._ServiceSettings.Values)
                {
                    setting.ResetInstances();
                }
            }
        }

        public void Dispose()
        {
            this.Close();
        }

        /// <summary>
        /// Opens only when the inner server is not already running, so repeated calls have no
        /// further effect.
        /// </summary>
        public void Open()
        {
            if (!this._innerServer.IsRunning)
            {
                this._innerServer.Open();
            }
        }
    }
}
