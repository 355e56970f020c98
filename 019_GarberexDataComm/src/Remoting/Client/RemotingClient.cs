using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using Garberex.DataComm.Remoting;
using Garberex.DataComm.Net.Async;
using Garberex.DataComm.Net;
using Garberex.DataComm.Remoting.Server;

namespace Garberex.DataComm.Remoting.Client
{
    /// <summary>
    /// 提供用于连接远程服务的功能。
    /// </summary>
    public class RemotingClient : IChannel
    {
        /// <summary>
        /// A new socket client is created by each OpenConnection that is not skipped; StateChanged
        /// is attached to each new one, and AsyncReceive only when it is running.
        /// </summary>
        private AsyncSocketClient _innerClient;
        private IPEndPoint _serverIPEndPoint;
        /// <summary>
        /// Server method list used to map a local contract method to the server's method index;
        /// taken from the shared cache or from the latest login reply.
        /// </summary>
        private List<MethodSyncInfo> _syncInfos;
        /// <summary>
        /// Shared by every client in the process and keyed by contract type, it holds the last
        /// login result: methods, service version and session ID. The dictionary is guarded by
        /// locking itself, and each value's session ID by locking that value.
        /// </summary>
        private static readonly Dictionary<Type, RemotingLoginResultValue> ServicesMethods = new Dictionary<Type, RemotingLoginResultValue>();
        /// <summary>
        /// Part of the address after "host:port/", sent in the login certificate.
        /// </summary>
        private string _shortAddress;
        /// <summary>
        /// Handlers added through the interface event, kept here so OpenConnection can re-attach
        /// them to the socket client it creates.
        /// </summary>
        private CommunicationStateEventHandler _stateChanged;
        //-------------------------------------------------------
        /// <summary>
        /// 通信状态发生改变时触发的事件。
        /// </summary>
        event CommunicationStateEventHandler ICommunicationState.StateChanged
        {
            // Added both to the stored list and to the current socket client, so the handler fires
            // now and is carried over to a client created by a later open.
            add { _stateChanged += value; _innerClient.StateChanged += value; }
            remove { _stateChanged -= value; _innerClient.StateChanged -= value; }
        }

        CommunicationState ICommunicationState.State
        {
            get { return _innerClient.State; }
        }
        //---------------------------------------------------------
        /// <summary>
        /// 获取注册的通道契约信息。
        /// </summary>
        RegisterInfo IChannel.Info
        {
            get { return _Info; }
        }
        /// <summary>
        /// 获取会话 ID。
        /// </summary>
        string IChannel.SessionID
        {
            get
            {
                RemotingLoginResultValue r;
                lock (ServicesMethods)
                {
                    // No cached login for this contract type yet, so there is no session ID to
                    // report.
                    if (!ServicesMethods.TryGetValue(_Info.ChannelType, out r))
                        return null;
                }
                // SyncContract updates the cached SessionID under a lock on the same value, so it
                // is read under that lock.
                lock (r)
                    return r.SessionID;
            }
        }
        /// <summary>
        /// 获取或设置一个值，指示当前是否使用异步形式调用服务器方法。
        /// </summary>
        bool IChannel.AsynInvokMethod
        {
            // Stored inverted: AsynInvokMethod = true sets _SyncInvokMethod to false, and calls
            // are then not serialised by InvokingSyncObject.
            get { return !_SyncInvokMethod; }
            set { _SyncInvokMethod = !value; }
        }
        object[] IChannel.DynamicInvoke(MethodInfo methodInfo, params object[] parameters)
        {
            // -1 marks a method that is not part of the registered contract.
            int ident = _Info.FindMethodIdent(methodInfo);
            if (ident == -1)
                throw new ArgumentException("非法的契约方法！", "methodInfo");
            else
                return InvokeMethod(ident, parameters);
        }

        private bool _SyncInvokMethod = true;
        private readonly object InvokingSyncObject = new object();
        /// <summary>
        /// Token to the event its blocked caller waits on; locking this dictionary also guards
        /// ResultList.
        /// </summary>
        private readonly Dictionary<long, AutoResetEvent> WaitingList = new Dictionary<long, AutoResetEvent>(33);
        /// <summary>
        /// Token to the reply delivered by the receive handler; the waiting caller removes its
        /// entry in its finally block.
        /// </summary>
        private readonly Dictionary<long, RemotingResult> ResultList = new Dictionary<long, RemotingResult>(33);
        //--------------------------------------------------------------------------------------
        /// <summary>
        /// 使用连接服务器指定的地址实例化一个 RemotingClient 类的新实例。
        /// </summary>
        /// <param name="registerInfo">契约注册信息。</param>
        public RemotingClient(RegisterInfo registerInfo)
        {
            _Info = registerInfo;
            string address = _Info.Address;

            if (!address.StartsWith("tcp://", StringComparison.OrdinalIgnoreCase))
                throw new ArgumentException("连接地址起始必须是“tcp://”。");
            address = address.Remove(0, 6);

            if (!address.EndsWith(".v", StringComparison.OrdinalIgnoreCase))
                throw new ArgumentException("连接地址结束必须是“.v”。");

            IPEndPoint ipep;

            try
            {
                int index = address.IndexOf('/');
                String[] items = address.Substring(0, index).Split(':');
                ipep = new IPEndPoint(items[0].ParseAddress(), int.Parse(items[1]));
                _shortAddress = address.Substring(index + 1);
            }
            catch (Exception)
            {
                // Any parse failure, such as no '/', no ':', a bad IP or a bad port, is reported
                // as one argument error.
                throw new ArgumentException("错误的连接地址，无法分析 IP 地址和端口。");
            }

            _serverIPEndPoint = ipep;
            // Connects and logs in from the constructor, so a connection or login failure is
            // thrown to the code that creates the client.
            OpenConnection();
        }
        //---------------------------------------------------------
        private void SwitchFailedState(Exception e)
        {
            // Puts the socket client into the Failed state with the exception that caused it.
            _innerClient.OnSwitchState(CommunicationState.Failed, e);
        }
        /// <summary>
        /// 开启连接。
        /// </summary>
        /// <remarks>
        /// 重开前要先关闭已开启的连接，否则无效。
        /// </remarks>
        void ICommunication.Open()
        {
            OpenConnection();
        }
        private void OpenConnection()
        {
            // Opening a running connection does nothing, which is why a reopen needs a close
            // first.
            if (_innerClient != null && _innerClient.IsRunning)
                return;

            try
            {
                // Each open builds a new socket client, so handlers stored in _stateChanged are
                // added to it again here.
                _innerClient = new AsyncSocketClient(_serverIPEndPoint.ToString(), new SocketInfo(ProtocolMode.Tcp, _serverIPEndPoint));
                if (_stateChanged != null)
                    _innerClient.StateChanged += _stateChanged;
                _innerClient.StateChanged += _innerClient_StateChanged;
                _innerClient.Open();
                // The receive handler and the login run only if Open left the socket running;
                // otherwise the client stays without a method list.
                if (_innerClient.IsRunning)
                {
                    _innerClient.AsyncReceive += new AsyncSocketReceiveEventHandler(_innerClient_AsyncReceive);
                    // Locking the contract Type serialises logins for the same contract across
                    // instances, so concurrent updates of the shared cache entry do not
                    // interleave.
                    lock (_Info.ChannelType)
                        SyncContract();
                }
            }
            catch (Exception e)
            {
                // Closes, reports Failed to state subscribers, then rethrows to the caller of Open
                // or the constructor.
                CloseConnection();
                SwitchFailedState(e);
                throw e;
            }
        }

        void _innerClient_AsyncReceive(object sender, AsyncSocketReceiveEventArgs e)
        {
            // Each reply carries the token of its request, which selects the waiting caller.
            RemotingResult result = e.GetEntity<RemotingResult>();
            long token = result.Token;
            lock (WaitingList)
            {
                // The result is stored before the event is set, so the woken caller finds it in
                // ResultList.
                ResultList.Add(result.Token, result);
                WaitingList[token].Set();
            }
        }

        void _innerClient_StateChanged(object sender, CommunicationStateEventArgs e)
        {
            // A closed connection brings no more replies: every waiting call wakes, finds no
            // result and fails.
            if (e.State == CommunicationState.Closed)
                lock (WaitingList)
                    foreach (AutoResetEvent waiter in WaitingList.Values)
                        waiter.Set();
        }

        /// <summary>
        /// Does nothing when there is no client or it is not running; called from Close, Dispose,
        /// the finaliser, a failed open and a call whose reply is flagged as terminating.
        /// </summary>
        private void CloseConnection()
        {
            if (_innerClient != null && _innerClient.IsRunning)
            {
                // 如果 this.InvokingCount <> 0，说明正有一个或多个异步调用正在进行，需要直接 Sleep(100)。
                while (Interlocked.CompareExchange(ref InvokingCount, 0, 0) != 0)
                    Thread.Sleep(100);
                _innerClient.Close();
            }
        }
        /// <summary>
        /// 关闭连接。
        /// </summary>
        void ICommunication.Close()
        {
            CloseConnection();
        }

        void IDisposable.Dispose()
        {
            CloseConnection();
        }

        /// <summary>
        /// Requests between registering a waiter and cleanup; CompareExchange with 0 and 0 serves
        /// as an atomic read.
        /// </summary>
        long InvokingCount;
        /// <summary>
        /// Last token issued; Interlocked.Increment yields 1, 2, 3 and so on, so requests from this
        /// instance never share a token.
        /// </summary>
        long _tokenSeed;
        //----------------------------------------------------------------------------------------
        private void SendServer(RemotingArguments args)
        {
            Byte[] args_bytes = RemotingShare.Formatter.FastWriteBytes(args);
            _innerClient.Send(args_bytes);
        }
        //---------------------------------------------------
        private RegisterInfo _Info;

        /// <summary>
        /// Logs in for the contract: sends a certificate with the cached session ID and the cached
        /// service version, waits for the reply, then either refreshes the session ID or stores the
        /// new method list.
        /// </summary>
        private void SyncContract()
        {
            using (AutoResetEvent waiter = new AutoResetEvent(false))
            {
                // The in-flight counter counts this login as pending until the finally block; the
                // token comes from its own ever-increasing counter.
                Interlocked.Increment(ref InvokingCount);
                long token = Interlocked.Increment(ref _tokenSeed);
                lock (WaitingList)
                    WaitingList[token] = waiter;
                try
                {
                    Type serviceType = _Info.ChannelType;

                    RemotingLoginResultValue v;
                    lock (ServicesMethods)
                        if (ServicesMethods.TryGetValue(serviceType, out v))
                            _syncInfos = v.Methods;

                    String sessionID = null;
                    // Stays -1 when no earlier login for this contract type is cached.
                    int serviceVersion = -1;

                    if (v != null)
                        lock (v)
                        {
                            sessionID = v.SessionID;
                            serviceVersion = v.ServiceVersion;
                        }

                    RemotingArguments args = new RemotingArguments(token, new RemotingCertificate(_shortAddress, _Info.ChannelType.FullName, _Info.Username, _Info.Password, sessionID), serviceVersion);
                    SendServer(args);
                    // Woken either by the reply or by the Closed state handler; in the second case
                    // ResultList holds no entry for the token.
                    waiter.WaitOne();
                    RemotingResult result;
                    lock (WaitingList)
                        if (!ResultList.TryGetValue(token, out result))
                            throw new TerminateException("连接已关闭。");
                    Exception ex = result.Exception;
                    if (ex == null)
                    {
                        RemotingLoginResultValue rLoginResult = result.Value as RemotingLoginResultValue;
                        // A reply without a method list keeps the cached list and only refreshes
                        // the cached session ID.
                        if (rLoginResult.Methods == null)
                        {
                            lock (v)
                                if (v.SessionID != rLoginResult.SessionID)
                                    v.SessionID = rLoginResult.SessionID;
                            return;
                        }

                        // A new method list replaces this instance's list and the shared cache
                        // entry for the contract type.
                        _syncInfos = rLoginResult.Methods;

                        lock (ServicesMethods)
                            ServicesMethods[serviceType] = rLoginResult;
                    }
                    else
                        throw ex;
                }
                finally
                {
                    // Runs on every path, so a failed or closed login leaves no stale waiter or
                    // result behind.
                    lock (WaitingList)
                    {
                        WaitingList.Remove(token);
                        ResultList.Remove(token);
                    }
                    Interlocked.Decrement(ref InvokingCount);
                }
            }
        }
        //---------------------------------------------------------------------------------------
        /// <summary>
        /// 根据服务器通道方法的索引值，以指定的参数调用服务器的方法。
        /// </summary>
        /// <param name="localIdent">通道契约方法的索引值。</param>
        /// <param name="parameters">方法参数列表。如果方法参数包含返回值，则返回值不会在该参数列表中直接返回，而是会将原参数复制一个副本返回。</param>
        /// <returns>返回方法调用的结果。</returns>
        protected Object[] InvokeMethod(int localIdent, params Object[] parameters)
        {
            // In synchronous mode the monitor is held until the finally block, so calls from
            // different threads go out one at a time.
            if (_SyncInvokMethod)
                Monitor.Enter(InvokingSyncObject);

            using (AutoResetEvent waiter = new AutoResetEvent(false))
            {
                Interlocked.Increment(ref InvokingCount);
                long token = Interlocked.Increment(ref _tokenSeed);
                lock (WaitingList)
                    WaitingList[token] = waiter;
                bool disposing = false;
                try
                {
                    // Checked after the waiter is registered; a client that is not running ends in
                    // the TerminateException below.
                    if (_innerClient.IsRunning)
                    {
                        MethodImpl method = _Info.GetMethod(localIdent);
                        // Maps the local contract method to the server's index; a negative index
                        // means the server's list has no match.
                        int methodIndex = method.GetMethodIndex(_syncInfos);
                        if (methodIndex < 0)
                            throw new Exception(string.Format("无法找到与服务器匹配的 '{0}' 方法。", method.Name));

                        RemotingArguments args = new RemotingArguments(token, methodIndex, parameters);

                        SendServer(args);

                        // Woken by the reply or by the Closed state handler; after a close no
                        // result is found and TerminateException is thrown.
                        waiter.WaitOne();
                        RemotingResult result;
                        lock (WaitingList)
                            if (!ResultList.TryGetValue(token, out result))
                                throw new TerminateException("连接已关闭。");
                        Exception ex = result.Exception;
                        if (ex != null)
                        {
                            // A reply flagged as terminating closes the connection in finally,
                            // after the counter is decremented, so CloseConnection does not wait
                            // on this call.
                            disposing = result.IsTerminated;
                            throw ex;
                        }
                        // Returns the reply value as an object array, or null when it is not one.
                        return result.Value as Object[];
                    }
                    throw new TerminateException("连接已关闭。");
                }
                finally
                {
                    lock (WaitingList)
                    {
                        WaitingList.Remove(token);
                        ResultList.Remove(token);
                    }
                    Interlocked.Decrement(ref InvokingCount);
                    if (_SyncInvokMethod)
                        Monitor.Exit(InvokingSyncObject);
                    if (disposing)
                        CloseConnection();
                }
            }
        }
        //--------------------------------------------------------------------------
        /// <summary>
        /// 终结实例。
        /// </summary>
        ~RemotingClient()
        {
            // Closes a still-running connection when the client is collected without Close or
            // Dispose.
            CloseConnection();
        }
    }

}
