/*
 * Holds the server-side state of one client connection: the owning server, the TcpClient, join and
 * activity times, credentials and the most recent call. SetLastInvoke refreshes the activity time
 * and records the call through weak references. CleatActivingInvoke clears that call again.
 */
using System;
using System.Reflection;
using System.Net.Sockets;


namespace Garberex.DataComm.vRemoting.Server {
    /// <summary>
    /// 表示与一个客户端通信的上下文。
    /// </summary>
    public sealed class RemotingContext : IDisposable {
        /// <summary>
        /// Each thread sees its own value, which stays null on a thread where Current was never
        /// assigned.
        /// </summary>
        [ThreadStatic]
        static RemotingContext _Current;
        TcpClient _Client;
        IServer _Server;
        InvokingInfo _Invoking;
        internal string _Username;
        internal string _Password;
        DateTime _LastActivedTime;
        DateTime _JoinedTime;

        /// <summary>
        /// 获取当前线程的上下文实例。
        /// </summary>
        public static RemotingContext Current { get { return _Current; } internal set { _Current = value; } }
        /// <summary>
        /// 获取当前上下文所在的服务实例。
        /// </summary>
        public IServer Server { get { return _Server; } }
        /// <summary>
        /// 获取当前客户端的网络终结点。
        /// </summary>
        public string ClientEndPoint {
            get {
                // Any failure, including after Dispose has cleared _Client, makes the property
                // return null instead of throwing.
                try {
                    return _Client.Client.RemoteEndPoint.ToString();
                }
                catch (Exception ) {
                    return null;
                }
            }
        }
        /// <summary>
        /// 获取当前客户端的调用信息。
        /// </summary>
        public InvokingInfo Invoking { get { return _Invoking; } }
        /// <summary>
        /// 获取当前客户端的登录名。
        /// </summary>
        public string Username { get { return _Username; } }
        /// <summary>
        /// 获取当前客户端的登录验证码。
        /// </summary>
        public string Password { get { return _Password; } }
        /// <summary>
        /// 获取当前上下文最后一次访问时间。
        /// </summary>
        public DateTime LastActivedTime { get { return _LastActivedTime; } }
        /// <summary>
        /// 获取当前上下文连接远程主机的时间。
        /// </summary>
        public DateTime JoinedTime { get { return _JoinedTime; } }

        internal RemotingContext(IServer server, TcpClient clent) {
            // Records local time at construction. LastActivedTime stays default(DateTime) until
            // Activing or SetLastInvoke runs.
            _JoinedTime = DateTime.Now;
            _Server = server;
            _Client = clent;
        }
        internal void Activing() {
            _LastActivedTime = DateTime.Now;
        }
        internal void SetLastInvoke(string address, MethodInfo methodInfo, object[] parameters) {
            Activing();
            // Replaces the previous record each time. The weak references let the method and the
            // argument array be collected, and a null parameter array stays null.
            _Invoking = new InvokingInfo {
                _Address = address
                , _Method = new WeakReference(methodInfo)
                , _MethodParameters = parameters == null ? null : new WeakReference(parameters)
            };
        }
        internal void CleatActivingInvoke() {
            _Invoking = null;
        }

        /// <summary>
        /// Reachable only through IDisposable. Afterwards Server returns null and ClientEndPoint
        /// returns null.
        /// </summary>
        void IDisposable.Dispose() {
            _Client = null;
            _Server = null;
        }

        /// <summary>
        /// 描述上下文客户端最后的调用信息。
        /// </summary>
        public class InvokingInfo {
            internal WeakReference _Method;
            internal WeakReference _MethodParameters;
            internal string _Address;
            internal InvokingInfo() { }
            /// <summary>
            /// 获取客户端最后调用的方法。
            /// </summary>
            public MethodInfo Method {
                // Yields null when no method was recorded or the target has been collected.
                get { return _Method == null || !_Method.IsAlive ? null : _Method.Target as MethodInfo; }
            }
            /// <summary>
            /// 获取客户端最后调用的方法参数。
            /// </summary>
            public object[] MethodParameters {
                get { return _MethodParameters == null || !_MethodParameters.IsAlive ? null : _MethodParameters.Target as object[]; }
            }
            /// <summary>
            /// 获取客户端调用时的服务地址。
            /// </summary>
            public string Address {
                get { return _Address; }
            }
        }
    }
}
