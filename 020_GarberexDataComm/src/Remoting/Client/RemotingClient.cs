/*
 * Connects to a remoting server over TCP, runs a contract handshake, then sends method calls and
 * blocks each caller until the reply carrying its token arrives. The constructor parses the
 * address and connects. OpenConnection builds a fresh AsyncSocketClient and runs SyncContract,
 * which sends the credentials plus any cached session ID and service version. SyncContract stores
 * the server's method list in the static ServicesMethods cache, which every client of the same
 * contract type shares. InvokeMethod maps a local ident to the server's index in that list,
 * registers an AutoResetEvent under a new token, sends and waits; _innerClient_AsyncReceive files
 * the reply and sets the event, while a Closed state sets every event.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;

using Garberex.DataComm.Remoting;
using Garberex.DataComm.Net;
using Garberex.DataComm.Net.Async;

namespace Garberex.DataComm.Remoting.Client
{
    /// <summary>
    /// Remoting 客户端。
    /// </summary>
    public class RemotingClient : IChannel
    {
        /// <summary>
        /// Replaced by a new instance on each reconnect; every send and state query goes through
        /// the current one.
        /// </summary>
        AsyncSocketClient _innerClient;

        /// <summary>
        /// Subscribers of the public StateChanged event, kept so they can be moved from an old
        /// inner client to the new one when the connection is reopened.
        /// </summary>
        CommunicationStateEventHandler _stateChanged;

        IPEndPoint _serverIPEndPoint;

        /// <summary>
        /// Server method list from the latest handshake; InvokeMethod looks up server-side indexes
        /// in it.
        /// </summary>
        List<MethodSyncInfo> _syncInfos;

        /// <summary>
        /// The part of the address after the first slash, sent in the handshake certificate.
        /// </summary>
        string _shortAddress;
        RegisterInfo _Info;

        event CommunicationStateEventHandler ICommunicationState.StateChanged
        {
            add { _stateChanged += value; _innerClient.StateChanged += value; }
            remove { _stateChanged -= value; _innerClient.StateChanged -= value; }
        }

        CommunicationState ICommunicationState.State => _innerClient.State;

        RegisterInfo IChannel.Info => _Info;

        string IChannel.SessionID
        {
            get
            {
                RemotingLoginResultValue rlrv;

                // Session IDs live in the shared per-contract cache, so every client of the same
                // contract type reports the same one; null until a handshake for that type has
                // succeeded.
                lock(ServicesMethods)
                    if(!ServicesMethods.TryGetValue(_Info.ChannelType, out rlrv))
                        return null;

                lock(rlrv)
                    return rlrv.SessionID;
            }
        }

        bool IChannel.AsynInvokMethod
        {
            // Inverse view of _SyncInvokMethod: true lets calls on this client overlap instead of
            // running one at a time.
            get => !_SyncInvokMethod;
            set => _SyncInvokMethod = !value;
        }

        object[] IChannel.DynamicInvoke(System.Reflection.MethodInfo methodInfo, params object[] parameters)
        {
            int ident = _Info.FindMethodIdent(methodInfo);

            // -1 means the method is not part of the registered contract.
            if(ident == -1) throw new ArgumentException("非法的契约方法！", "methodInfo");

            return InvokeMethod(ident, parameters);
        }

        /// <summary>
        /// Calls currently awaiting a reply, changed only through Interlocked; CloseConnection
        /// waits for it to reach zero.
        /// </summary>
        long InvokingCount = 0;
        long TokenSeed = 0;
        bool _SyncInvokMethod = true;
        readonly object InvokingSyncObject = new object();

        /// <summary>
        /// Both dictionaries are keyed by token and guarded by the lock on WaitingList.
        /// </summary>
        readonly Dictionary<long, AutoResetEvent> WaitingList = new Dictionary<long, AutoResetEvent>(33);
        readonly Dictionary<long, RemotingResult> ResultList = new Dictionary<long, RemotingResult>(33);

        public RemotingClient(RegisterInfo registerInfo)
        {
            _Info = registerInfo;

            string addr = _Info.Address;

            if(!addr.StartsWith("tcp://", StringComparison.OrdinalIgnoreCase))
                throw new ArgumentException("连接地址起始必须是“tcp://”。");

            addr = addr.Remove(0, 6);

            if(!addr.EndsWith(".v", StringComparison.OrdinalIgnoreCase))
                throw new ArgumentException("连接地址结束必须是“.v”。");

            IPEndPoint serverIPEndPoint;

            try
            {
                int slashIndex = addr.IndexOf('/');
                string[] hostAndPort = addr.Substring(0, slashIndex).Split(':');

                serverIPEndPoint = new IPEndPoint(System.Net.NetExts.ParseAddress(hostAndPort[0]), int.Parse(hostAndPort[1]));

                _shortAddress = addr.Substring(slashIndex + 1);
            }
            catch(Exception)
            {
                throw new ArgumentException("错误的连接地址，无法分析 IP 地址和端口。");
            }

            _serverIPEndPoint = serverIPEndPoint;

            // Constructing a client already connects and handshakes, so the constructor throws if
            // the server cannot be reached or rejects the login.
            this.OpenConnection();
        }

        void SwitchFailedState(Exception e)
        {
            _innerClient.OnSwitchState(CommunicationState.Failed, e);
        }

        void ICommunication.Open()
        {
            this.OpenConnection();
        }

        void OpenConnection()
        {
            // Already connected: no new socket and no repeated handshake.
            if(_innerClient != null && _innerClient.IsRunning)
                return;

            try
            {
                // Move the public subscribers off the old inner client so they are not notified
                // twice.
                if(_innerClient != null)
                    _innerClient.StateChanged -= _stateChanged;

                _innerClient = new AsyncSocketClient(_serverIPEndPoint.ToString(),
                    new SocketInfo(ProtocolMode.Tcp, _serverIPEndPoint));

                _innerClient.StateChanged += _stateChanged;
                _innerClient.StateChanged += _innerClient_StateChanged;

                _innerClient.Open();

                if(_innerClient.IsRunning)
                {
                    // The receive handler is attached before the handshake sends, so the handshake
                    // reply is caught.
                    _innerClient.AsyncReceive += _innerClient_AsyncReceive;

                    // Locking on the contract type serializes handshakes of clients that share the
                    // same cache entry.
                    lock(_Info.ChannelType)
                        this.SyncContract();
                }
            }
            catch(Exception e)
            {
                // On any failure the connection is closed, subscribers see Failed, and the
                // exception reaches the caller of the constructor or Open.
                CloseConnection();

                SwitchFailedState(e);

                throw e;
            }
            // A failed connect has already closed the inner client and reported Failed.
            if(!_innerClient.IsRunning)
                throw new TerminateException("连接已关闭。");
        }

        private void _innerClient_AsyncReceive(object sender, AsyncSocketReceiveEventArgs e)
        {
            RemotingResult back = e.GetEntity<RemotingResult>();

            long token = back.Token;

            lock(WaitingList)
            {
                // The result is stored before the event is set, under the same lock, so the woken
                // caller finds it.
                ResultList.Add(back.Token, back);
                WaitingList[token].Set();
            }
        }

        private void _innerClient_StateChanged(object sender, CommunicationStateEventArgs e)
        {
            // A closed connection brings no more replies: every waiting call wakes, finds no
            // result and fails.
            if(e.State == CommunicationState.Closed)
                lock(WaitingList)
                    foreach(AutoResetEvent waiting in WaitingList.Values)
                        waiting.Set();
        }

        void CloseConnection()
        {
            if(_innerClient != null && _innerClient.IsRunning)
            {
                // Polls every 100 ms; a call decrements the count in its finally before it may
                // close, so it never waits on itself.
                while(Interlocked.CompareExchange(ref InvokingCount, 0, 0) != 0)
                {
                    Thread.Sleep(100);
                }

                _innerClient.Close();
            }
        }

        void ICommunication.Close()
        {
            this.CloseConnection();
        }

        void IDisposable.Dispose()
        {
            CloseConnection();
        }

        void SendServer(RemotingArguments args)
        {
            var data = RemotingShare.Formatter.FastWriteBytes(args);

            _innerClient.Send(data);
        }

        void SyncContract()
        {
            using(AutoResetEvent waiting = new AutoResetEvent(false))
            {
                // The call counts toward the in-flight calls that CloseConnection waits for. The
                // token, from a seed that never goes back, matches the reply to this request.
                Interlocked.Increment(ref InvokingCount);
                long token = Interlocked.Increment(ref TokenSeed);
                lock(WaitingList)
                    WaitingList[token] = waiting;

                try
                {
                    Type channelType = _Info.ChannelType;
                    RemotingLoginResultValue rlrv = null;
                    string sessionID = null;
                    // Without a cached entry for this contract type the handshake sends a null
                    // session ID and version -1.
                    int serviceVersion = -1;

                    lock(ServicesMethods)
                    {
                        if(ServicesMethods.TryGetValue(channelType, out rlrv))
                        {
                            _syncInfos = rlrv.Methods;
                        }
                    }
                    if(rlrv != null)
                    {
                        lock(rlrv)
                        {
                            sessionID = rlrv.SessionID;
                            serviceVersion = rlrv.ServiceVersion;
                        }
                    }
                    var args = new RemotingArguments(token,
                        new RemotingCertificate(_shortAddress, _Info.ChannelType.FullName, _Info.Username, _Info.Password, sessionID),
                        serviceVersion);

                    SendServer(args);

                    // Released either by the reply for this token or by the Closed handler;
                    // finding no result means the latter.
                    waiting.WaitOne();

                    RemotingResult back;
                    lock(WaitingList)
                        if(!ResultList.TryGetValue(token, out back))
                            throw new TerminateException("连接已关闭。");
                    var err = back.Exception;

                    if(err == null)
                    {
                        var ret = back.Value as RemotingLoginResultValue;

                        // A reply without a method list keeps the cached list and only refreshes
                        // the session ID of the existing entry; a reply with one replaces the
                        // entry for every client of this contract type.
                        if(ret.Methods == null)
                        {
                            lock(rlrv)
                            {
                                if(rlrv.SessionID != ret.SessionID)
                                {
                                    rlrv.SessionID = ret.SessionID;
                                }
                            }
                        }
                        else
                        {
                            _syncInfos = ret.Methods;
                            lock(ServicesMethods)
                                ServicesMethods[channelType] = ret;
                        }
                    }
                    else throw err;
                }
                finally
                {
                    // Runs on success and failure alike so tokens and results never accumulate.
                    lock(WaitingList)
                    {
                        WaitingList.Remove(token);
                        ResultList.Remove(token);
                    }
                    Interlocked.Decrement(ref InvokingCount);
                }
            }
        }

        protected object[] InvokeMethod(int localIdent, params object[] parameters)
        {
            // In synchronous mode this lock allows only one outstanding call per client; it is
            // released in the finally.
            if(_SyncInvokMethod)
                Monitor.Enter(this.InvokingSyncObject);

            using(AutoResetEvent waiting = new AutoResetEvent(false))
            {
                Interlocked.Increment(ref InvokingCount);
                long token = Interlocked.Increment(ref TokenSeed);
                lock(WaitingList)
                    WaitingList[token] = waiting;

                bool needClose = false;

                try
                {
                    if(_innerClient.IsRunning)
                    {
                        MethodImpl method = _Info.GetMethod(localIdent);

                        // A negative index means the server's list from the handshake has no match
                        // for this local method.
                        int serviceIndex = method.GetMethodIndex(_syncInfos);

                        if(serviceIndex < 0)
                            throw new Exception(string.Format("无法找到与服务器匹配的 '{0}' 方法。", method.Name));

                        var args = new RemotingArguments(token, serviceIndex, parameters);

                        SendServer(args);

                        waiting.WaitOne();

                        RemotingResult back;
                        lock(WaitingList)
                            if(!ResultList.TryGetValue(token, out back))
                                throw new TerminateException("连接已关闭。");
                        var err = back.Exception;

                        if(err != null)
                        {
                            // An error reply marked IsTerminated makes the client close the
                            // connection after cleanup.
                            needClose = back.IsTerminated;
                            throw err;
                        }

                        return back.Value as object[];
                    }
                    else throw new TerminateException("连接已关闭。");
                }
                finally
                {
                    lock(WaitingList)
                    {
                        WaitingList.Remove(token);
                        ResultList.Remove(token);
                    }
                    Interlocked.Decrement(ref InvokingCount);

                    // The count is decremented and the lock released before CloseConnection, which
                    // waits for InvokingCount to reach zero and would otherwise spin on this very
                    // call.
                    if(_SyncInvokMethod)
                        Monitor.Exit(this.InvokingSyncObject);

                    if(needClose)
                        CloseConnection();
                }
            }
        }

        /// <summary>
        /// Shared by all clients in the process, keyed by contract type; the dictionary is locked
        /// for lookup and each entry is locked for its session ID.
        /// </summary>
        static readonly Dictionary<Type, RemotingLoginResultValue> ServicesMethods = new Dictionary<Type, RemotingLoginResultValue>();
    }
}
