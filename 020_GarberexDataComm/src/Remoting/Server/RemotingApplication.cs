/*
 * Builds one RemotingServer per configured host entry, opens and closes all of them together, and
 * passes their lifecycle and client events on to static subscribers. Initialization, either from
 * an XML file whose root must be "Application" or from a ready setting object, must run while the
 * application is closed. Open then creates the shared context dictionary and opens each server; if
 * any server throws, it closes everything again. While the application is open, contexts add and
 * remove themselves through ActivingContext and InactivingContext, keyed case-insensitively by
 * client end point, and entries are read and written under ContextsSyncObject. Close drops the
 * dictionary, marks the application closed, closes every server and resets the global service
 * instances.
 */
using Garberex.DataComm.Remoting.Server.Settings;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace Garberex.DataComm.Remoting.Server
{
    /// <summary>
    /// 远程调用应用程序。
    /// </summary>
    public static class RemotingApplication
    {
        #region 声明
        #region Fields

        /// <summary>
        /// Holds the servers built by the latest Initialization call; each call replaces the list,
        /// and it stays null until the first call.
        /// </summary>
        static List<_IServer> _Servers;
        #endregion

        /// <summary>
        /// Lock object for reading and changing the entries of _Contexts, which are shared by every
        /// server's client threads.
        /// </summary>
        private readonly static object ContextsSyncObject = new object();
        #endregion

        #region 事件
        #region Event
        #region ApplicationStateChanged
        /// <summary>
        /// 服务主机状态更改事件。
        /// </summary>
        public static event CommunicationStateEventHandler ApplicationStateChanged;
        #endregion

        #region ServerStateChanged
        /// <summary>
        /// 服务主机状态更改事件。
        /// </summary>
        public static event CommunicationStateEventHandler ServerStateChanged;
        #endregion

        #region ClientJoined
        /// <summary>
        /// 有客户端申请连接到已添加的主机上时发生。
        /// </summary>
        public static event RemotingContextEventHandler ClientJoined;
        #endregion

        #region ClientFailed
        /// <summary>
        /// 客户端连接失败事件。
        /// </summary>
        public static event ClientFailedEventHandler ClientFailed;
        #endregion

        #region ClientInvoking
        /// <summary>
        /// 开始调用某个方法。
        /// </summary>
        public static event EventHandler ClientInvoking;
        #endregion

        #region ClientInvoked
        /// <summary>
        /// 完成某个方法调用（不论该方法调用的结果如何）。
        /// </summary>
        public static event ClientInvokedEventHandler ClientInvoked;
        #endregion

        #region ClientQuitted
        /// <summary>
        /// 客户端关闭连接事件
        /// </summary>
        public static event RemotingContextEventHandler ClientQuitted;
        #endregion
        #endregion

        #region Method
        #region Raise
        /// <summary>
        /// 引发<see cref="ApplicationStateChanged"/>事件。
        /// </summary>
        /// <param name="ex"></param>
        private static void RaiseApplicationStateChanged(Exception ex)
        {
            // Copies the delegate to a local first, so a subscriber that unsubscribes between the
            // null check and the call cannot cause a null invocation.
            CommunicationStateEventHandler e = ApplicationStateChanged;
            if (e != null) e(_Setting, new CommunicationFailedStateEventArgs(ex));
        }
        /// <summary>
        /// 引发<see cref="ApplicationStateChanged"/>事件。
        /// </summary>
        /// <param name="state"></param>
        private static void RaiseApplicationEvent(CommunicationState state)
        {
            CommunicationStateEventHandler e = ApplicationStateChanged;
            if (e != null)
            {
                e(_Setting, new CommunicationStateEventArgs(state));
            }
        }
        /// <summary>
        /// 引发<see cref="ServerStateChanged"/>事件。
        /// </summary>
        /// <param name="server"></param>
        /// <param name="e"></param>
        internal static void RaiseServerStateChanged(IServer server, CommunicationStateEventArgs e)
        {
            if (ServerStateChanged != null)
            {
                ServerStateChanged(server, e);
            }
        }

        internal static void RaiseClientJoined(IServer server, RemotingContext context)
        {
            if (ClientJoined != null) ClientJoined(server, new RemotingContextEventArgs(context));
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
        /// Returns the TerminateConnection flag that handlers may set; all handlers share one args
        /// object, so the value left by the last handler wins, and with no subscribers the result
        /// is false.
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
        internal static void RaiseClientQuitted(IServer server, RemotingContext context)
        {
            if (ClientQuitted != null) ClientQuitted(server, new RemotingContextEventArgs(context));
        }
        #endregion

        #region Properties
        /// <summary>
        /// 获取本程序是否已打开并且处于活动状态。
        /// </summary>
        public static Boolean Actived
        {
            get
            {
                // True only once the application is open, set up and every server reports Opened;
                // with zero servers, being open is enough.
                if (!_IsOpen || _Setting == null) return false;
                foreach (_IServer server in _Servers)
                {
                    if (server.State != CommunicationState.Opened) return false;
                }
                return true;
            }
        }
        /// <summary>
        /// 获取客户端上下文列表。
        /// </summary>
        public static IEnumerable<RemotingContext> Contexts
        {
            get
            {
                // Reads the field into a local once, so a concurrent Close that nulls _Contexts
                // cannot make the code dereference null after the check.
                Dictionary<string, RemotingContext> contexts = _Contexts;
                if (contexts == null || !_IsOpen) return new List<RemotingContext>(0);
                lock (ContextsSyncObject)
                {
                    // Returns a snapshot copy taken under the lock, so callers can enumerate it
                    // while contexts are added or removed.
                    return contexts.Values.ToList();
                }
            }
        }
        #endregion
        #endregion
        #endregion

        #region Private
        #region Context
        /// <summary>
        /// Called from the RemotingContext.Current setter; assigning by index replaces any earlier
        /// context with the same end point, and the call is ignored while the application is
        /// closed.
        /// </summary>
        internal static void ActivingContext(RemotingContext context)
        {
            if (_Contexts == null || !_IsOpen) return;
            lock (ContextsSyncObject)
            {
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
        /// <summary>
        /// Returns null when no context matches the address; it expects _Contexts to exist, which
        /// means the application must be open.
        /// </summary>
        internal static RemotingContext FindContext(string address)
        {
            RemotingContext context;
            lock (ContextsSyncObject)
            {
                _Contexts.TryGetValue(address, out context);
            }
            return context;
        }
        /// <summary>
        /// 如果应用程序已经打开，则抛出异常。
        /// </summary>
        internal static void ThorwEceptionWithIsOpen()
        {
            // Stops the server list from being rebuilt while servers are running; Initialization
            // calls this first.
            if (_IsOpen) throw new Exception("无法在应用程序启动时添加主机。");
        }
        #endregion

        #region Methods
        #endregion
        #endregion

        #region Properties
        public static Settings.ApplicationSetting Setting
        {
            get { return _Setting; }
        }

        #region Argument
        #region Static

        static Settings.ApplicationSetting _Setting;
        static Dictionary<string, RemotingContext> _Contexts;
        static bool _IsOpen;
        #endregion
        #endregion
        #endregion

        #region Open-Close
        public static void Initialization(String settingPath)
        {
            XmlDocument xmlDocument = new XmlDocument();
            xmlDocument.Load(settingPath);
            XmlElement element = xmlDocument.DocumentElement;
            // The document's root element must be named "Application"; otherwise a
            // SettingException with UnfoundApplication is thrown before any server is built.
            if (element == null || element.Name != "Application") throw new SettingException(ServerErrorCode.UnfoundApplication);
            ApplicationSetting applicationSetting = new ApplicationSetting();
            applicationSetting.Initialization(element);
            Initialization(applicationSetting);
        }
        public static void Initialization(ApplicationSetting applicationSetting)
        {
            ThorwEceptionWithIsOpen();
            _Servers = new List<_IServer>();
            // Grouping by address and then port only changes the order of creation, placing
            // servers that share an address and port next to each other; every host still gets its
            // own RemotingServer. For example, hosts A:80, B:81, A:80 are created as A:80, A:80,
            // B:81.
            var ipGroup = applicationSetting.GroupBy(host => host.Address);
            foreach (var hostsbyIp in ipGroup)
            {
                var portGroup = hostsbyIp.GroupBy(host => host.Port);
                foreach (var hostsbyPort in portGroup)
                {
                    foreach (var host in hostsbyPort)
                    {
                        _IServer server = new RemotingServer(host);
                        _Servers.Add(server);
                    }
                }
            }
            // _Setting is assigned last, so Open's null check keeps failing until the server list
            // is complete.
            _Setting = applicationSetting;
        }

        /// <summary>
        /// 使用已设置的程序设置来运行应用程序。
        /// </summary>
        public static Result Open()
        {
            // These messages become failed Results; nothing is opened and no event is raised.
            if (_Setting == null) return "远程配置尚未初始化！";
            if (_IsOpen) return "应用程序已启动。";

            RaiseApplicationEvent(CommunicationState.Opening);
            try
            {
                // A fresh case-insensitive dictionary is created for each Open; contexts activated
                // before _IsOpen becomes true are not recorded, because ActivingContext checks
                // that flag.
                _Contexts = new Dictionary<string, RemotingContext>(11, StringComparer.OrdinalIgnoreCase);
                foreach (var server in _Servers)
                {
                    server.Open();
                }
                // Set only after every server has opened without throwing.
                _IsOpen = true;
                return Result.Successfully;
            }
            catch (Exception ex)
            {
                // Subscribers first get the failure, then Close rolls back any servers already
                // opened, and the exception is returned as the Result.
                RaiseApplicationStateChanged(ex);
                Close();
                return ex;
            }
            finally
            {
                // Opened is raised only on success; after a failure, subscribers see Opening, the
                // failed state, and then Closing and Closed from Close.
                if (_IsOpen) RaiseApplicationEvent(CommunicationState.Opened);
            }
        }
        /// <summary>
        /// 关闭应用程序。
        /// </summary>
        public static void Close()
        {
            // Does nothing before Initialization, because there are no servers to close.
            if (_Setting == null)
            {
                return;
            }

            // Dropping the dictionary first makes Contexts return an empty list and makes context
            // registration calls no-ops while the servers shut down.
            _Contexts = null;

            _IsOpen = false;
            RaiseApplicationEvent(CommunicationState.Closing);
            foreach (var server in _Servers)
            {
                try
                {
                    server.Close();
                }
                catch (Exception ex)
                {
                    // A server that fails to close is reported through ServerStateChanged, and the
                    // loop goes on to close the rest.
                    RaiseServerStateChanged(server, new CommunicationFailedStateEventArgs(ex));
                }
            }
            ServiceSetting.ResetGlobalInstances();
            RaiseApplicationEvent(CommunicationState.Closed);
        }
        #endregion
    }
}
