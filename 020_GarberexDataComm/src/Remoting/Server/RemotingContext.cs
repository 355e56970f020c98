/*
 * Holds the per-connection state of a remote client: its socket, owning server, certificate,
 * service setting, session entry, timestamps and the method being invoked right now. Constructing
 * a context makes it the calling thread's Current, which also registers it with
 * RemotingApplication under its client end point. Disposing through IDisposable removes it from
 * that registry once and drops the socket and server references. Session members fall back to null
 * or no-op behaviour when no session entry is attached.
 */
using Garberex.DataComm.Remoting.Server.Settings;
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Remoting;

namespace Garberex.DataComm.Remoting.Server
{
    /// <summary>
    /// 远程调用上下文。
    /// </summary>
    public sealed class RemotingContext : IDisposable
    {
        #region Class
        /// <summary>
        /// 描述当前上下文正在执行的方法。
        /// </summary>
        public class InvokingInfo
        {
            internal InvokingInfo() { }
            /// <summary>
            /// Weak references keep the info from holding the method and the argument array alive;
            /// the properties return null once the target has been collected.
            /// </summary>
            internal WeakReference _Method;
            internal WeakReference _MethodParameters;
            /// <summary>
            /// 获取当前上下文正在执行的方法。
            /// </summary>
            public MethodInfo Method
            {
                get
                {
                    if (_Method == null || !_Method.IsAlive) return null;
                    return _Method.Target as MethodInfo;
                }
            }
            /// <summary>
            /// 获取当前上下文正在执行的方法的参数。
            /// </summary>
            public Object[] MethodParameters
            {
                get
                {
                    if (_MethodParameters == null || !_MethodParameters.IsAlive) return null;
                    return _MethodParameters.Target as Object[];
                }
            }
        }
        #endregion

        #region Field
        /// <summary>
        /// Each thread has its own value, so Current refers to the context that thread is serving.
        /// </summary>
        [ThreadStatic]
        /// <summary>
        /// 线程范围内的客户端上下文。
        /// </summary>
        internal static RemotingContext _Current;
        /// <summary>
        /// 获取或设置线程范围内的客户端上下文。
        /// </summary>
        public static RemotingContext Current
        {
            get { return _Current; }
            // Assigning also registers the context in RemotingApplication's dictionary; that
            // registration is skipped while the application is closed.
            internal set
            {
                _Current = value;
                RemotingApplication.ActivingContext(value);
            }
        }
        #endregion

        #region Field
        internal Socket _Client;
        IServer _Server;
        /// <summary>
        /// 获取服务端类。
        /// </summary>
        public IServer Server
        {
            get { return _Server; }
        }
        String _ClientEndPoint;
        /// <summary>
        /// 客户端的终结结点。
        /// </summary>
        public string ClientEndPoint
        {
            get
            {
                // The end point is cached on the first successful read; if reading it throws (for
                // example, after Dispose has nulled _Client), the exception is swallowed, null is
                // returned and the next call tries again.
                if (_ClientEndPoint == null)
                {
                    try
                    {
                        _ClientEndPoint = _Client.RemoteEndPoint.ToString();
                    }
                    catch (Exception)
                    { }
                }
                return _ClientEndPoint;
            }
        }

        InvokingInfo _Invoking;
        /// <summary>
        /// 指示当前上下文的对象是否正处于激活状态。
        /// </summary>
        private bool _IsActived = true;
        /// <summary>
        /// 获取当前上下文正在执行的方法。
        /// </summary>
        public InvokingInfo Invoking
        {
            get { return _Invoking; }
        }


        internal RemotingCertificate _Certificate;
        /// <summary>
        /// 获取客户端的安全证书。
        /// </summary>
        public RemotingCertificate Certificate
        {
            get { return _Certificate; }
        }

        internal ServiceSetting _ServiceSetting;
        /// <summary>
        /// 获取已评估特征的主机项。
        /// </summary>
        public ServiceSetting ServiceSetting
        {
            get { return _ServiceSetting; }
        }
        internal String _SessionID;
        internal SessionEntry _SessionEntry;
        /// <summary>
        /// 获取当前会话标识。
        /// </summary>
        public string SessionID
        {
            get { return _SessionID; }
        }
        /// <summary>
        /// 获取或设置当前会话中的变量值。当前会话不能为null。
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public Object this[String key]
        {
            get
            {
                if (_SessionEntry == null) return null;
                Object value;
                // A missing key leaves value at null, so the getter cannot tell an absent key from
                // a missing session.
                _SessionEntry.TryGetValue(key, out value);
                return value;
            }
            set
            {
                if (_SessionEntry == null) return;
                // Assigning null removes the key, so null is never stored as a session value.
                if (value == null)
                    _SessionEntry.Remove(key);
                else
                    _SessionEntry[key] = value;
            }
        }
        /// <summary>
        /// 清除当前会话所有存储的数据。
        /// </summary>
        public void SessionClear()
        {
            if (_SessionEntry == null) return;
            _SessionEntry.Clear();
        }
        /// <summary>
        /// 重置当前会话。
        /// </summary>
        public void SessionReset()
        {
            if (_SessionEntry == null) return;
            // Removes the entry for this session ID from ServiceSetting.Cache; this context still
            // keeps its own _SessionEntry reference.
            ServiceSetting.Cache.Remove(_SessionID);
        }
        /// <summary>
        /// 获取用于检索会话对象中值的对象。
        /// </summary>
        public object SessionSyncRoot
        {
            get
            {
                // Without a session, the context itself serves as the lock object.
                if (_SessionEntry == null) return this;
                return _SessionEntry.SyncRoot;
            }
        }
        DateTime _LastActivedTime;
        /// <summary>
        /// 客户端上次交互时间。
        /// </summary>
        public DateTime LastActivedTime
        {
            get { return _LastActivedTime; }
        }
        DateTime _JoinedTime;
        /// <summary>
        /// 客户端加入服务端的时间。
        /// </summary>
        public DateTime JoinedTime
        {
            get { return _JoinedTime; }
        }
        /// <summary>
        /// 获取当前上下文是否正在使用。
        /// </summary>
        public bool IsActived
        {
            get { return _IsActived; }
        }

        private bool _IsValidUser = true;
        /// <summary>
        /// 获取一个值，该值指示当前绑定到会话的用户是否有效。
        /// </summary>
        public bool IsValidUser
        {
            get { return _IsValidUser; }
            set { _IsValidUser = value; }
        }

        private object _Tag;
        /// <summary>
        /// 获取或设置附加到此上下文的标记对象。
        /// </summary>
        public object Tag
        {
            get { return _Tag; }
            set { _Tag = value; }
        }
        #endregion

        #region Constructor
        /// <summary>
        /// The fields are filled in before Current is assigned, so the registration that happens
        /// then can read the socket's end point.
        /// </summary>
        internal RemotingContext(IServer server, Socket clent)
        {
            _JoinedTime = DateTime.Now;
            _Server = server;
            _Client = clent;
            Current = this;
        }
        #endregion

        #region Method
        internal void Activing()
        {
            _LastActivedTime = DateTime.Now;
        }
        /// <summary>
        /// Marks the client as active, then records the method and arguments weakly; null
        /// parameters stay null, so MethodParameters then returns null.
        /// </summary>
        internal void SetLastInvoke(MethodInfo methodInfo, Object[] parameters)
        {
            Activing();
            _Invoking = new InvokingInfo()
            {
                _Method = new WeakReference(methodInfo),
                _MethodParameters = parameters == null ? null : new WeakReference(parameters),
            };
        }
        internal void CleatActivingInvoke()
        {
            _Invoking = null;
        }
        #endregion

        /// <summary>
        /// An explicit interface implementation, reachable only through IDisposable. The context is
        /// unregistered before _Client is nulled, so ClientEndPoint can still produce the
        /// dictionary key.
        /// </summary>
        void IDisposable.Dispose()
        {
            if (_IsActived)
            {
                _IsActived = false;
                RemotingApplication.InactivingContext(this);
                _Client = null;
                _Server = null;
            }
        }
    }
}
