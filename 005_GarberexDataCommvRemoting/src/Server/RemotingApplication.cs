/*
 * Runs the process-wide remoting application: it builds TCP servers from an application setting,
 * opens and closes them together, and relays their lifecycle and client activity as static events.
 * Initialization must run before Open, and it throws once the application is open. Servers report
 * back through the internal Raise methods. Server lifecycle and failure events go through
 * SyncContext when one is available, while client events run on the calling thread. After Close,
 * Initialization may run again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Threading;
using System.Linq.Expressions;
using System.Net;

namespace Garberex.DataComm.vRemoting.Server
{
    public static class RemotingApplication
    {
        /// <summary>
        /// One server per distinct address and port pair, rebuilt by every Initialization and
        /// iterated by Open, Close and Actived.
        /// </summary>
        private static List<_IServer> _Servers;

        public static event EventHandler ApplicationOpening;
        public static event EventHandler ApplicationOpened;
        public static event EventHandler ApplicationClosing;
        public static event EventHandler ApplicationClosed;

        public static event EventHandler ServerOpening;
        public static event EventHandler ServerOpened;
        public static event EventHandler ServerClosing;
        public static event EventHandler ServerClosed;
        public static event ExceptionEventHandler ServerFailed;

        public static event EventHandler ClientJoined;
        public static event ClientFailedEventHandler ClientFailed;

        public static event EventHandler ClientInvoking;
        public static event ClientInvokedEventHandler ClientInvoked;

        public static event EventHandler ClientQuitted;

        private static Settings.ApplicationSetting _Setting;
        /// <summary>
        /// Context current on the thread that first touched the class; it may be null, and then
        /// handlers are called directly.
        /// </summary>
        private readonly static SynchronizationContext _DefaultContext;
        private static SynchronizationContext _SyncContext;
        /// <summary>
        /// Set only after every server opened and ApplicationOpened was raised; cleared at the
        /// start of Close.
        /// </summary>
        private static bool _IsOpen;

        public static Settings.ApplicationSetting Setting
        {
            get { return _Setting; }
        }

        public static SynchronizationContext SyncContext
        {
            get
            {
                // An assigned context wins; assigning null falls back to the captured default.
                return _SyncContext == null ? _DefaultContext : _SyncContext;
            }
            set
            {
                _SyncContext = value;
            }
        }

        static RemotingApplication()
        {
            _DefaultContext = SynchronizationContext.Current;
        }

        public static void Initialization(string settingPath)
        {
            XmlDocument document = new XmlDocument();
            document.Load(settingPath);
            XmlElement root = document.DocumentElement;
            // A missing or differently named root element is rejected before any setting is
            // parsed.
            if (root == null || root.Name != "Application")
                throw new Settings.SettingException(ServerErrorCode.UnfoundApplication);
            Settings.ApplicationSetting appSetting = new Garberex.DataComm.vRemoting.Server.Settings.ApplicationSetting();
            appSetting.Initialization(root);
            Initialization(appSetting);
        }

        public static void Initialization(Settings.ApplicationSetting applicationSetting)
        {
            CheckState();
            _Servers = new List<_IServer>();

            // Hosts are grouped by address, then by port, so hosts sharing both feed one
            // TcpServer; for example, two hosts on the same address and port 9000 yield a single
            // server carrying both hosts' services.
            IEnumerable<IGrouping<IPAddress, Settings.HostSetting>> iterator_Host1 = applicationSetting.GroupBy(host => host.Address);
            foreach (IGrouping<IPAddress, Settings.HostSetting> host1 in iterator_Host1)
            {
                IEnumerable<IGrouping<int, Settings.HostSetting>> iterator_Host2 = host1.GroupBy(host => host.Port);
                foreach (IGrouping<int, Settings.HostSetting> host2 in iterator_Host2)
                {
                    Dictionary<string, Settings.ServiceSetting> contractInfos = new Dictionary<string, Settings.ServiceSetting>();
                    foreach (Settings.HostSetting Host in host2)
                    {
                        //一个IP下面所有的服务
                        foreach (Settings.ServiceSetting item in Host)
                        {
                            // Add throws on a service full name already declared by another host
                            // in the same address and port group, which aborts Initialization.
                            contractInfos.Add(item.FullName, item);
                        }
                    }
                    _IServer server = new TcpServer(host1.Key, host2.Key, contractInfos);
                    _Servers.Add(server);
                }
            }
            // Assigned only after every server was built, so an exception above leaves _Setting
            // unchanged.
            _Setting = applicationSetting;
        }

        #region 监视

        internal static void RaiseServerFailedEvent(IServer server, Exception ex)
        {
            if (ServerFailed != null)
            {
                ExceptionEventArgs args = new ExceptionEventArgs(ex);
                // Send blocks until the handler has run on the context; without a context the
                // handler runs on the calling thread.
                if (SyncContext == null)
                    ServerFailed(server, args);
                else
                    SyncContext.Send((o) => ServerFailed(server, args), null);
            }
        }

        internal static void RaiseServerEvent(IServer server)
        {
            EventHandler handler = null;
            // States other than these four raise nothing.
            switch (server.State)
            {
                case CommunicationState.Opening: handler = ServerOpening; break;
                case CommunicationState.Opened: handler = ServerOpened; break;
                case CommunicationState.Closing: handler = ServerClosing; break;
                case CommunicationState.Closed: handler = ServerClosed; break;
            }
            if (handler != null)
                if (SyncContext == null)
                    handler(server, EventArgs.Empty);
                else
                    SyncContext.Send((o) => handler(server, EventArgs.Empty), null);
        }

        internal static void RaiseClientJoined(IServer server)
        {
            // Unlike server events, client events are not marshalled and run on the calling
            // thread.
            if (ClientJoined != null)
                ClientJoined(server, EventArgs.Empty);
        }

        internal static void RaiseClientInvoking(IServer server)
        {
            if (ClientInvoking != null)
                ClientInvoking(server, EventArgs.Empty);
        }

        internal static void RaiseClientInvoked(IServer server, object[] returnParameters)
        {
            if (ClientInvoked != null)
                ClientInvoked(server, new ClientInvokedEventArgs(returnParameters));
        }

        internal static bool RaiseClientFailed(IServer server, Exception ex)
        {
            if (ClientFailed != null)
            {
                ClientFailedEventArgs args = new ClientFailedEventArgs(ex);
                ClientFailed(server, args);
                // Subscribers may set TerminateConnection on the args and the caller receives that
                // choice; with no subscriber the result is false.
                return args.TerminateConnection;
            }
            return false;
        }

        internal static void RaiseClientQuitted(IServer server)
        {
            if (ClientQuitted != null)
                ClientQuitted(server, EventArgs.Empty);
        }

        #endregion

        public static bool Actived
        {
            get
            {
                if (!_IsOpen)
                    return false;
                if (_Setting == null)
                    return false;
                // Once open, an empty server list counts as active.
                foreach (_IServer sever in _Servers)
                    if (sever.State != CommunicationState.Opened)
                        return false;
                return true;
            }

        }

        internal static void CheckState()
        {
            if (_IsOpen)
                throw new Exception("无法在应用程序启动时添加主机。");
        }

        public static Result Open()
        {
            // Strings and the caught exception become Result through its conversions from those
            // types.
            if (_Setting == null)
                return "远程配置尚未初始化！";
            if (_IsOpen)
                return "应用程序已启动。";
            if (ApplicationOpening != null)
            {
                // Raised outside the try, so an exception from a subscriber propagates to the
                // caller of Open instead of being returned.
                ApplicationOpening(_Setting, EventArgs.Empty);
            }
            try
            {
                foreach (_IServer Server in _Servers)
                {
                    Server.Open();
                }
                if (ApplicationOpened != null)
                {
                    ApplicationOpened(_Setting, EventArgs.Empty);
                }
                // Set last, so any failure above leaves the application not open.
                _IsOpen = true;
                return Result.Successfully;
            }
            catch (Exception e)
            {
                // Close shuts down the servers that opened before the failure, and the exception
                // is then returned rather than thrown.
                Close();
                return e;
            }
        }

        public static void Close()
        {
            if (_Setting == null)
                return;
            // Cleared first, so CheckState admits a new Initialization even if a later step
            // throws.
            _IsOpen = false;
            if (ApplicationClosing != null)
            {
                ApplicationClosing(_Setting, EventArgs.Empty);
            }
            foreach (_IServer Server in _Servers)
            {
                // Errors from one server are swallowed so that the remaining servers still get
                // closed.
                try
                {
                    Server.Close();
                }
                catch (Exception)
                {

                }
            }
            // Runs only after every server has been asked to close, just before ApplicationClosed
            // is raised.
            Settings.ServiceSetting.ResetGlobalInstances();
            if (ApplicationClosed != null)
            {
                ApplicationClosed(_Setting, EventArgs.Empty);
            }
        }
    }
}
