/*
 * A TCP or UDP socket server. Opening binds to the endpoint: UDP receives on that socket, while
 * TCP listens and keeps an asynchronous accept loop running until the server stops. Each accepted
 * socket starts receiving through the base class and then raises Accepted. A failed accept raises
 * AcceptedFaild but the loop keeps going, while a failure to start an accept is passed to
 * SwitchState.
 */
using System;
using System.Net.Sockets;

namespace Garberex.DataComm.Net
{
    /// <summary>
    /// Socket服务端
    /// </summary>
    public class SocketServer: SocketBase
    {
        #region Field
        /// <summary>
        /// 连接监听回调方法
        /// </summary>
        private AsyncCallback BeginAcceptCallback;

        /// <summary>
        /// 监听的Socket
        /// </summary>
        private Socket _Socket;

        /// <summary>
        /// 连接监听最大并发数
        /// </summary>
        private int _ListenBacklog = 10240;
        /// <summary>
        /// 连接监听最大并发数
        /// </summary>
        public int ListenBacklog
        {
            get
            {
                return _ListenBacklog;
            }
            set
            {
                // Read only when listening starts in OnOpen, so a change made while the server is
                // open takes effect on the next open.
                _ListenBacklog = value;
            }
        }
        #endregion
        #region Events
        /// <summary>
        /// 连接被接受后引发的事件
        /// </summary>
        public event SocketEventHandler Accepted;

        /// <summary>
        /// 连接被拒绝后引发的事件
        /// </summary>
        public event SocketEventHandler Rejected;

        /// <summary>
        /// 连接被接受失败后引发的事件
        /// </summary>
        public event ExceptionEventHandler AcceptedFaild;
        #endregion
        #region Method

        public SocketServer(ProtocolMode mode, string ip, int port) : this(new SocketInfo(mode, ip, port)) { }
        /// <summary>
        /// IPAddress.Any binds the port on every local interface.
        /// </summary>
        public SocketServer(ProtocolMode mode, int port) : this(new SocketInfo(mode, new System.Net.IPEndPoint(System.Net.IPAddress.Any, port))) { }
        /// <summary>
        /// 构造
        /// </summary>
        /// <param name="socketInfo">Socket连接信息</param>
        public SocketServer(SocketInfo socketInfo)
            : base(socketInfo)
        {
            // Built once and reused for every BeginAccept, so the accept loop does not create a
            // new delegate on each pass.
            BeginAcceptCallback = new AsyncCallback(OnBeginAccept);
        }

        /// <summary>
        /// 引发连接失效事件
        /// </summary>
        /// <param name="fromSocket">从哪个Socket收到的数据</param>
        /// <param name="exception">异常</param>
        protected override void OnSocketFaild(System.Net.Sockets.Socket fromSocket, System.Exception exception)
        {
            base.OnSocketFaild(fromSocket, exception);
            // Every socket failure also counts as a rejection, raised after the base handling.
            if (Rejected != null) Rejected(this, new SocketEventArgs(fromSocket));            
        }
        #endregion


        protected override void OnOpen()
        {
            //创建Socket
            _Socket = _SocketInfo.CreateSocket();

            //为Socket连接指定本地地址并监听
            _Socket.Bind(_SocketInfo.EndPoint);
            // A datagram socket accepts no connections: it receives on the bound socket itself.
            if (_SocketInfo.ProtocolMode == ProtocolMode.Udp) { BeginReceive(_Socket); return; }
            // The backlog limits how many connections the OS may queue before they are accepted.
            _Socket.Listen(_ListenBacklog);

            //开始监听
            BeginAccept();
        }

        protected override void OnClose()
        {
            //关闭Socket连接
            _Socket.Close();
            _Socket = null;
        }

        private void OnBeginAccept(IAsyncResult ar)
        {
            // The callback can still fire after the server stops, and returning here ends the
            // accept loop.
            if (!IsRunning) return;
            Socket acceptSocket = null;

            try
            {
                // EndAccept can throw, for example once the listener is closed, so the socket
                // stays null and is not used.
                acceptSocket = _Socket.EndAccept(ar);
            }
            catch (Exception e)
            {
                if (AcceptedFaild != null) AcceptedFaild(this, new ExceptionEventArgs(e));
            }

            if (acceptSocket != null)
            {
                // Receiving starts before Accepted is raised.
                BeginReceive(acceptSocket);
                RaiseAccepted(acceptSocket);
            }
            // Another accept is started even after a failed one, so a single error does not stop
            // listening.
            BeginAccept();
        }

        public virtual void BeginAccept()
        {
            if (!IsRunning) return;
            try
            {
                _Socket.BeginAccept(BeginAcceptCallback, _Socket);
            }
            catch (Exception ex)
            {
                // Errors from starting an accept go to the base state switch, not to
                // AcceptedFaild.
                base.SwitchState(ex);
            }
        }

        protected virtual void RaiseAccepted(Socket acceptSocket)
        {
            if (Accepted != null) Accepted(this, new SocketEventArgs(acceptSocket));
        }

    }
}
