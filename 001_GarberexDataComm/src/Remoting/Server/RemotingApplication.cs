/*
 * Static host that builds one RemotingServer per entry of an ApplicationSetting, opens and closes
 * those servers together, and tracks live client contexts by endpoint while running.
 * Initialization, from an XML file whose root element is Application or from a setting object,
 * must run before Open, and is refused while the application is open. Open creates the context
 * table, opens each server in order and marks the application open; a failure raises a
 * failed-state event and calls Close. Servers report state changes and client activity through the
 * internal Raise methods, which forward them to the static events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Garberex.DataComm.Remoting.Server.Settings;
using System.Xml;

namespace Garberex.DataComm.Remoting.Server
{
    public static class RemotingApplication
    {
        #region 内部字段

        /// <summary>
        /// Filled by Initialization and walked by Open, Close and Actived.
        /// </summary>
        private static List<_IServer> _Servers;

        #endregion

        #region 事件

        public static event CommunicationStateEventHandler ApplicationStateChanged;
        public static event CommunicationStateEventHandler ServerStateChanged;

        public static event EventHandler ClientJoined;
        public static event ClientFailedEventHandler ClientFailed;
        public static event EventHandler ClientInvoking;
        public static event ClientInvokedEventHandler ClientInvoked;
        public static event EventHandler ClientQuitted;

        #endregion

        #region 公共属性

        private static ApplicationSetting _Setting;
        /// <summary>
        /// 获取应用程序的配置信息。
        /// </summary>
        public static ApplicationSetting Setting
        {
            get { return _Setting; }
        }

        #endregion

        #region 初始化

        /// <summary>
        /// 将应用程序初始化为指定的配置文件。
        /// </summary>
        /// <param name="settingPath">配置文件名。</param>
        public static void Initialization(string settingPath)
        {
            XmlDocument xml = new XmlDocument();
            // Load throws for a missing or malformed file before any existing setting is touched.
            xml.Load(settingPath);
            XmlElement element = xml.DocumentElement;
            // The root element must be named exactly Application; anything else throws
            // SettingException.
            if (element == null || element.Name != "Application")
                throw new SettingException(ServerErrorCode.UnfoundApplication);
            ApplicationSetting setting = new ApplicationSetting();
            setting.Initialization(element);
            Initialization(setting);
        }
        /// <summary>
        /// 将应用程序初始化为指定的配置。
        /// </summary>
        /// <param name="applicationSetting">应用程序配置信息。</param>
        public static void Initialization(ApplicationSetting applicationSetting)
        {
            // Throws while open, so the application must be closed before it is initialized again.
            ThorwEceptionWithIsOpen();

            _Servers = new List<_IServer>();
            // Tcp
            var group = applicationSetting.GroupBy(host => host.Address);
            foreach (var address in group)
            {
                var group2 = address.GroupBy(host => host.Port);
                foreach (var port in group2)
                {
                    foreach (var info in port)
                    {
                        _IServer server = new RemotingServer(info);
                        _Servers.Add(server);
                    }
                }
            }

            // Assigned only after every server has been built, so a constructor that throws leaves
            // the previous setting in place.
            _Setting = applicationSetting;
        }

        #endregion

        #region 事件处理

        private static void RaiseApplicationEvent(Exception ex)
        {
            // Copying the delegate first means a handler removed on another thread cannot null it
            // between the check and the call.
            var handler = ApplicationStateChanged;
            if (handler != null)
            {
                // The sender is the current application setting, not a server.
                handler(_Setting, new CommunicationFailedStateEventArgs(ex));
            }
        }
        private static void RaiseApplicationEvent(CommunicationState state)
        {
            var handler = ApplicationStateChanged;
            if (handler != null)
            {
                handler(_Setting, new CommunicationStateEventArgs(state));
            }
        }
        internal static void RaiseServerEvent(IServer server, CommunicationStateEventArgs e)
        {
            var handler = ServerStateChanged;
            if (handler != null)
            {
                handler(server, e);
            }
        }
        internal static void RaiseClientJoined(IServer server)
        {
            if (ClientJoined != null) ClientJoined(server, EventArgs.Empty);
        }
        internal static void RaiseClientInvoking(IServer server)
        {
            if (ClientInvoking != null) ClientInvoking(server, EventArgs.Empty);
        }
        internal static void RaiseClientInvoked(IServer server, RemotingResult result)
        {
            if (ClientInvoked != null) ClientInvoked(server, new ClientInvokedEventArgs(result));
        }
        /// <summary>
        /// Returns the TerminateConnection value left on the shared args after all handlers have
        /// run. With no subscribers the result is false, so the connection is kept.
        /// </summary>
        public static bool RaiseClientFailed(IServer server, Exception ex)
        {
            if (ClientFailed != null)
            {
                ClientFailedEventArgs e = new ClientFailedEventArgs(ex);
                ClientFailed(server, e);
                return e.TerminateConnection;
            }

            return false;
        }
        internal static void RaiseClientQuitted(IServer server)
        {
            if (ClientQuitted != null) ClientQuitted(server, EventArgs.Empty);
        }
        #endregion

        #region 启动

        /// <summary>
        /// 获取一个值，该值指示应用程序是否正在运行。
        /// </summary>
        public static bool Actived
        {
            get
            {
                // Returns false before Initialization or while closed. Otherwise it returns true
                // only when every server reports Opened, which includes the case of no servers at
                // all.
                if (!_IsOpen || _Setting == null) return false;

                foreach (_IServer server in _Servers)
                {
                    if (server.State != CommunicationState.Opened)
                        return false;
                }

                return true;
            }
        }
        /// <summary>
        /// 获取应用程序衍生的远程通道对象集。
        /// </summary>
        public static IEnumerable<RemotingContext> Contexts
        {
            // Closed, callers get an empty list rather than null; open, they get a copy of the
            // values taken under the lock.
            get { 
                // While closed, callers get an empty list instead of null. While open, they get
                // a copy of the dictionary's values taken under the lock.
                if(_Contexts == null || !_IsOpen)
                    return new List<RemotingContext>(0);
                lock (ContextsSyncObject)
                {
                    return new List<RemotingContext>(_Contexts.Values);
                }
            }
        }


        private static readonly object ContextsSyncObject = new object();
        private static Dictionary<string, RemotingContext> _Contexts;
        private static bool _IsOpen;

        internal static void ActivingContext(RemotingContext context)
        {
            // Ignored while closed, so contexts reported before Open completes or after Close are
            // dropped.
            if (_Contexts == null || !_IsOpen) return;

            lock (ContextsSyncObject)
            {
                // Keys are client endpoints compared without case. A context for an endpoint that
                // is already present replaces the old one.
                _Contexts[context.ClientEndPoint] = context;
            }
        }
        internal static void InactivingContext(RemotingContext context)
        {
            if (_Contexts == null || !_IsOpen) return;

            lock (ContextsSyncObject)
            {
                _Contexts.Remove(context.ClientEndPoint);
            }
        }
        internal static RemotingContext FindContext(string address)
        {
            RemotingContext context;
            lock (ContextsSyncObject)
            {
                // Yields null when no context is registered for that endpoint.
                _Contexts.TryGetValue(address, out context);
            }
            return context;
        }

        internal static void ThorwEceptionWithIsOpen()
        {
            if (_IsOpen)
                throw new Exception("无法在应用程序启动时添加主机。");
        }

        /// <summary>
        /// 启动应用程序。
        /// </summary>
        public static Result Open()
        {
            // Result is built from a message string, an exception or Result.Successfully, so
            // failures are returned rather than thrown.
            if (_Setting == null)
                return "远程配置尚未初始化！";
            if (_IsOpen)
                return "应用程序已启动。";

            RaiseApplicationEvent(CommunicationState.Opening);
            try
            {
                // A new case-insensitive table is created on each open; 11 is only its initial
                // capacity.
                _Contexts = new Dictionary<string, RemotingContext>(11, StringComparer.OrdinalIgnoreCase);
                foreach (_IServer server in _Servers)
                {
                    server.Open();
                }
                // Set only after every server has opened. If any server throws, the catch runs
                // Close, which attempts to close all servers, including those not yet opened.
                _IsOpen = true;
                return Result.Successfully;
            }
            catch (Exception ex)
            {
                RaiseApplicationEvent(ex);
                Close();
                return ex;
            }
            finally
            {
                // The finally block sees _IsOpen as true only on success, so Opened is raised
                // after a successful open and never after a failure.
                if(_IsOpen) RaiseApplicationEvent(CommunicationState.Opened);
            }
        }
        /// <summary>
        /// 关闭应用程序。
        /// </summary>
        public static void Close()
        {
            // Does nothing before Initialization, since there are no servers to close.
            if (_Setting == null) return;

            // Cleared before the servers close, so contexts reported during shutdown are ignored
            // by ActivingContext and InactivingContext.
            _Contexts = null;
            _IsOpen = false;

            RaiseApplicationEvent(CommunicationState.Closing);
            foreach (_IServer server in _Servers)
            {
                try
                {
                    server.Close();
                }
                catch (Exception ex)
                {
                    // A server that fails to close is reported through ServerStateChanged, and the
                    // remaining servers still close.
                    RaiseServerEvent(server, new CommunicationFailedStateEventArgs(ex));
                }
            }
            // Shared service instances are reset before Closed is raised, so handlers of Closed
            // observe the reset state.
            ServiceSetting.ResetGlobalInstances();
            RaiseApplicationEvent(CommunicationState.Closed);
        }
        #endregion
    }
}
