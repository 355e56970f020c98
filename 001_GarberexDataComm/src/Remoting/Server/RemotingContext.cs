/*
 * Holds per-connection state for the remoting server: the client socket, its server, the last
 * invoked call, certificate, service setting, timestamps and a user Tag. Building a context makes
 * it the constructing thread's Current, and that setter also reports it to
 * RemotingApplication.ActivingContext. SetLastInvoke stamps the activity time and keeps the method
 * and arguments only through weak references, so Invoking may yield nulls once they are collected;
 * CleatActivingInvoke drops the record. Dispose works once: it reports the context inactive and
 * drops the socket and server references.
 */
using System;
using System.Net.Sockets;
using System.Reflection;

namespace Garberex.DataComm.Remoting.Server
{
    /// <summary>
    /// 服务端通过此来控制客户端通讯计算、相关变量
    /// </summary>
    public sealed class RemotingContext : IDisposable
    {
        /// <summary>
        /// 各线程下的请求
        /// </summary>
        [ThreadStatic]
        internal static RemotingContext _Current;

        internal Socket _Client;
        private IServer _Server;
        private string _ClientEndPoint;
        private InvokingInfo _Invoking;
        /// <summary>
        /// No member of this class assigns it, so Certificate stays null unless code in this
        /// assembly sets this internal field.
        /// </summary>
        internal RemotingCertificate _Certificate;
        internal Settings.ServiceSetting _ServiceSetting;
        /// <summary>
        /// Starts true; Dispose sets it false once and nothing here sets it back.
        /// </summary>
        private bool _IsActived = true;
        private bool _IsValidUser = true;
        /// <summary>
        /// Stays DateTime.MinValue until Activing runs, which SetLastInvoke does on every recorded
        /// call.
        /// </summary>
        private DateTime _LastActivedTime;
        private DateTime _JoinedTime;
        private object _Tag;

        /// <summary>
        /// 当前上下文
        /// </summary>
        public static RemotingContext Current
        {
            get
            {
                return _Current;
            }
            // Because of [ThreadStatic], each thread sees only the context it set; every
            // assignment, null included, is also passed to RemotingApplication.ActivingContext.
            internal set
            {
                _Current = value;
                RemotingApplication.ActivingContext(value);
            }
        }

        /// <summary>
        /// 获取 当前上下文的服务器端
        /// </summary>
        public IServer Server
        {
            get
            {
                return _Server;
            }
        }

        /// <summary>
        /// 客户终结点
        /// </summary>
        public string ClientEndPoint
        {
            get
            {
                // The endpoint text is cached on the first successful read; any exception,
                // including a null _Client after Dispose, is swallowed, so the property returns
                // null and the next read tries again.
                if (_ClientEndPoint == null)
                {
                    try
                    {
                        _ClientEndPoint = _Client.RemoteEndPoint.ToString();
                    }
                    catch (Exception)
                    {

                    }
                }
                return _ClientEndPoint;
            }
        }

        /// <summary>
        /// 当前客户端跟本Server端传送的调用上下文
        /// </summary>
        public InvokingInfo Invoking
        {
            get
            {
                return _Invoking;
            }
        }

        /// <summary>
        /// 客户端的示证书
        /// </summary>
        public RemotingCertificate Certificate
        {
            get
            {
                return _Certificate;
            }
        }

        /// <summary>
        /// 客户端访问的服务
        /// </summary>
        public Settings.ServiceSetting ServiceSetting
        {
            get
            {
                return _ServiceSetting;
            }
        }

        /// <summary>
        /// 最后活动时间
        /// </summary>
        public DateTime LastActivedTime
        {
            get
            {
                return _LastActivedTime;
            }
        }

        /// <summary>
        /// 客户端加入时间
        /// </summary>
        public DateTime JoinedTime
        {
            get
            {
                return _JoinedTime;
            }
        }

        /// <summary>
        /// 获取当前上下文活动状态
        /// </summary>
        public bool IsActived
        {
            get
            {
                return _IsActived;
            }
        }

        /// <summary>
        /// 设置或获取当前上下文是否有效
        /// </summary>
        public bool IsValidUser
        {
            get
            {
                return _IsValidUser;
            }
            set
            {
                _IsValidUser = value;
            }
        }

        /// <summary>
        /// 用户自定义变量，可用于识别用户身份等
        /// </summary>
        public object Tag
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

        internal RemotingContext(IServer server, Socket clent)
        {
            _JoinedTime = DateTime.Now;
            _Server = server;
            _Client = clent;
            // The constructor makes the new context Current on the thread that builds it.
            Current = this;
        }

        internal void Activing()
        {
            _LastActivedTime = DateTime.Now;
        }

        internal void SetLastInvoke(MethodInfo methodInfo, object[] parameters)
        {
            Activing();
            // Weak references keep this context from holding the method or the arguments alive;
            // null parameters are stored as null, not wrapped.
            _Invoking = new InvokingInfo
            {
                _Method = new WeakReference(methodInfo),
                _MethodParameters = parameters == null ? null : new WeakReference(parameters)
            };
        }

        internal void CleatActivingInvoke()
        {
            _Invoking = null;
        }

        /// <summary>
        /// Explicit implementation, so callers go through IDisposable; the _IsActived guard makes a
        /// second Dispose do nothing.
        /// </summary>
        void IDisposable.Dispose()
        {
            if (_IsActived)
            {
                _IsActived = false;
                RemotingApplication.InactivingContext(this);
                // After this, Server returns null and ClientEndPoint can only return a value
                // already cached.
                _Client = null;
                _Server = null;
            }
        }

        /// <summary>
        /// 活动调用信息
        /// </summary>
        public class InvokingInfo
        {
            internal WeakReference _Method;
            internal WeakReference _MethodParameters;

            internal InvokingInfo()
            {

            }

            /// <summary>
            /// 最近活动调用的方法
            /// </summary>
            public MethodInfo Method
            {
                get
                {
                    // Null when no call was recorded or the method has been collected; the as cast
                    // also yields null for any other target type.
                    if (_Method == null || !_Method.IsAlive) return null;
                    return _Method.Target as MethodInfo;
                }
            }

            /// <summary>
            /// 最近活动调用的参数
            /// </summary>
            public object[] MethodParameters
            {
                get
                {
                    if (_MethodParameters == null || !_MethodParameters.IsAlive) return null;
                    return _MethodParameters.Target as object[];
                }
            }
        }
    }
}
