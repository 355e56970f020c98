/*
 * Holds one host's configuration: its port, its address and a case-insensitive table of
 * ServiceSetting entries keyed by service name. Initialization fills these from an XML element. It
 * validates the port, then uses the given address or the local host's first IPv4 address, then
 * builds one ServiceSetting per service child element. The AddService overloads add entries from
 * code instead. The Port and Address setters and the two AddService overloads that do the work
 * call RemotingApplication.CheckState before changing anything, and errors that Initialization
 * raises itself go through CreateException, which attaches this host and its application.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Xml;


namespace Garberex.DataComm.vRemoting.Server.Settings {
    /// <summary>
    /// 描述主机核心配置。
    /// </summary>
    public class HostSetting : SettingBase, IEnumerable<ServiceSetting> {
        /// <summary>
        /// Not set by this class. CreateException copies it onto each SettingException.
        /// </summary>
        internal ApplicationSetting _Application;
        int _Port = 0;
        Dictionary<string, ServiceSetting> _Services;
        IPAddress _Address;

        /// <summary>
        /// 获取父级配置节点实例。
        /// </summary>
        public ApplicationSetting Application {
            get { return _Application; }
        }

        /// <summary>
        /// 获取或设置主机端口号。
        /// </summary>
        public int Port {
            get { return _Port; }
            set {
                RemotingApplication.CheckState();
                _Port = value;
            }
        }
        /// <summary>
        /// 获取或设置主机地址。
        /// </summary>
        public IPAddress Address {
            get { return _Address; }
            set {
                RemotingApplication.CheckState();
                _Address = value;
            }
        }
        /// <summary>
        /// 获取远程服务名称集合。
        /// </summary>
        public IEnumerable<ServiceSetting> Services {
            // Returns an empty list before any service table exists. Count, the indexer and the
            // enumerators read _Services directly, so they need Initialization or an AddService
            // call first.
            get { if (_Services == null) return new List<ServiceSetting>(0); return _Services.Values; }
        }
        /// <summary>
        /// 获取远程服务数量。
        /// </summary>
        public int Count {
            get { return _Services.Count; }
        }
        /// <summary>
        /// 获取具有指定名称的服务节点。
        /// </summary>
        /// <param name="serviceName">搜索的服务名称。</param>
        public ServiceSetting this[string serviceName] {
            // Lookup ignores case, and an unknown name gives null rather than an exception.
            get { ServiceSetting srv; return _Services.TryGetValue(serviceName, out srv) ? srv : null; }
        }
        internal override void Initialization(XmlElement element) {
            base.Initialization(element);

            string portText = element.TryGetAttribute(PortAttribute);
            if (string.IsNullOrEmpty(portText)) throw CreateException(ServerErrorCode.EmptyAttribute, PortAttribute);
            int port;
            // Only whole numbers from 1 to 65535 are accepted: "0", "65536" or "abc" raise
            // InvalidPort, and a missing or empty attribute raises EmptyAttribute.
            if (int.TryParse(portText, out port) && port > 0 && port < 65536) _Port = port;
            else throw CreateException(ServerErrorCode.InvalidPort, PortAttribute, portText);

            XmlNodeList serviceNodes = element.SelectNodes(ServiceElement);
            // The table is sized to the number of service nodes and ignores case, so "Orders" and
            // "orders" count as the same name.
            _Services = new Dictionary<string, ServiceSetting>(serviceNodes.Count, StringComparer.OrdinalIgnoreCase);

            string addressText = element.TryGetAttribute(AddressAttribute);
            // An explicit address goes to IPAddress.Parse, which throws its own FormatException on
            // bad text rather than a SettingException.
            if (!string.IsNullOrEmpty(addressText)) _Address = IPAddress.Parse(addressText);
            else {
                try {
                    // Without an address attribute, the first IPv4 entry for the local host name
                    // is used and IPv6 entries are skipped. A DNS failure or no IPv4 entry raises
                    // InvalidAddress.
                    _Address = Dns.GetHostEntry(Dns.GetHostName()).AddressList.FirstOrDefault(d => d.AddressFamily == AddressFamily.InterNetwork);
                }
                catch (Exception) {
                    throw CreateException(ServerErrorCode.InvalidAddress, AddressAttribute, addressText);
                }
                if (_Address == null) throw CreateException(ServerErrorCode.InvalidAddress, AddressAttribute, addressText);
            }

            ServiceSetting srv;
            foreach (XmlElement e in serviceNodes) {
                // Each child is linked to this host before its own Initialization runs. A second
                // service whose name matches an earlier one, ignoring case, makes Dictionary.Add
                // throw ArgumentException.
                srv = new ServiceSetting();
                srv._Host = this;
                srv.Initialization(e);
                _Services.Add(srv.Name, srv);
            }
        }
        internal HostSetting() { }

        #region AddService
        /// <summary>
        /// 添加远程服务。
        /// </summary>
        /// <typeparam name="TContract">远程服务的契约，必须是一个接口类型。</typeparam>
        /// <typeparam name="TService">远程服务的服务类型，必须是实现重载契约的类型。</typeparam>
        /// <param name="serviceName">远程服务的名称。</param>
        /// <param name="serviceInstance">远程服务的实例。</param>
        public ServiceSetting AddService<TContract, TService>(string serviceName, TService serviceInstance) where TService : class, TContract {
            // Passes this setting's ReturnsError value as the default.
            return AddService<TContract, TService>(serviceName, serviceInstance, ReturnsError);
        }
        /// <summary>
        /// 添加远程服务。
        /// </summary>
        /// <typeparam name="TContract">远程服务的契约，必须是一个接口类型。</typeparam>
        /// <typeparam name="TService">远程服务的服务类型，必须是实现重载契约的类型。</typeparam>
        /// <param name="serviceName">远程服务的名称。</param>
        /// <param name="serviceInstance">远程服务的实例。</param>
        /// <param name="returnsError">指示该服务是否必须捕获异常，并转持久化日志输出。</param>
        public ServiceSetting AddService<TContract, TService>(string serviceName, TService serviceInstance, bool returnsError) where TService : class, TContract {
            RemotingApplication.CheckState();

            // Creates the table with the same case-insensitive comparer when the host was built in
            // code rather than from XML.
            if (_Services == null) _Services = new Dictionary<string, ServiceSetting>(StringComparer.OrdinalIgnoreCase);
            if (string.IsNullOrEmpty(serviceName))
                throw new ArgumentException("添加的服务名称不能为空！");
            if (_Services.ContainsKey(serviceName))
                throw new ArgumentException(string.Concat("添加的服务名称“", serviceName, "”已存在。"));
            // Checks run in a fixed order: a null or empty name fails first, then a duplicate
            // name, then a null instance, then a contract that is not an interface. The generic
            // constraint already guarantees that TService implements TContract.
            if (serviceInstance == null) throw new ArgumentNullException("serviceInstance");
            Type contractType = typeof(TContract);
            if (!contractType.IsInterface)
                throw new ArgumentException(string.Concat("添加的服务“", serviceName, "”契约不是一个接口类型“", contractType.FullName, "”。"));
            // The returned setting is linked to this host and inserted into _Services under the
            // given name, so the duplicate check above sees it.
            ServiceSetting srv = new ServiceSetting { _Host = this, Name = serviceName, Instance = serviceInstance, Type = typeof(TService), Contract = contractType, InstanceMode = InstanceRegisterMode.Custom, ReturnsError = returnsError };
            _Services.Add(serviceName, srv);
            return srv;
        }
        /// <summary>
        /// 添加远程服务。
        /// </summary>
        /// <typeparam name="TContract">远程服务的契约，必须是一个接口类型。</typeparam>
        /// <param name="serviceName">远程服务的名称。</param>
        /// <param name="serviceType">远程服务的服务类型，必须是实现重载契约的类型，支持 struct 和 class 类型。</param>
        public ServiceSetting AddService<TContract>(string serviceName, Type serviceType) {
            // These type-based overloads fill in the default mode and this setting's ReturnsError
            // value, then defer to the five-argument overload.
            return AddService(serviceName, serviceType, typeof(TContract), InstanceRegisterMode.Default, ReturnsError);
        }
        /// <summary>
        /// 添加远程服务。
        /// </summary>
        /// <typeparam name="TContract">远程服务的契约，必须是一个接口类型。</typeparam>
        /// <param name="serviceName">远程服务的名称。</param>
        /// <param name="serviceType">远程服务的服务类型，必须是实现重载契约的类型，支持 struct 和 class 类型。</param>
        /// <param name="instanceMode">远程服务对象实例化时，实例的注册模式。</param>
        public ServiceSetting AddService<TContract>(string serviceName, Type serviceType, InstanceRegisterMode instanceMode) {
            return AddService(serviceName, serviceType, typeof(TContract), instanceMode, ReturnsError);
        }
        /// <summary>
        /// 添加远程服务。
        /// </summary>
        /// <typeparam name="TContract">远程服务的契约，必须是一个接口类型。</typeparam>
        /// <param name="serviceName">远程服务的名称。</param>
        /// <param name="serviceType">远程服务的服务类型，必须是实现重载契约的类型，支持 struct 和 class 类型。</param>
        /// <param name="instanceMode">远程服务对象实例化时，实例的注册模式。</param>
        /// <param name="returnsError">指示该服务是否必须捕获异常，并转持久化日志输出。</param>
        public ServiceSetting AddService<TContract>(string serviceName, Type serviceType, InstanceRegisterMode instanceMode, bool returnsError) {
            return AddService(serviceName, serviceType, typeof(TContract), instanceMode, returnsError);
        }
        /// <summary>
        /// 添加远程服务。
        /// </summary>
        /// <param name="serviceName">远程服务的名称。</param>
        /// <param name="serviceType">远程服务的服务类型，必须是实现重载契约的类型，支持 struct 和 class 类型。</param>
        /// <param name="contractType">远程服务的契约，必须是一个接口类型。</param>
        public ServiceSetting AddService(string serviceName, Type serviceType, Type contractType) {
            return AddService(serviceName, serviceType, contractType, InstanceRegisterMode.Default, ReturnsError);
        }
        /// <summary>
        /// 添加远程服务。
        /// </summary>
        /// <param name="serviceName">远程服务的名称。</param>
        /// <param name="serviceType">远程服务的服务类型，必须是实现重载契约的类型，支持 struct 和 class 类型。</param>
        /// <param name="contractType">远程服务的契约，必须是一个接口类型。</param>
        /// <param name="instanceMode">远程服务对象实例化时，实例的注册模式。</param>
        public ServiceSetting AddService(string serviceName, Type serviceType, Type contractType, InstanceRegisterMode instanceMode) {
            return AddService(serviceName, serviceType, contractType, instanceMode, ReturnsError);
        }
        /// <summary>
        /// 添加远程服务。
        /// </summary>
        /// <param name="serviceName">远程服务的名称。</param>
        /// <param name="serviceType">远程服务的服务类型，必须是实现重载契约的类型，支持 struct 和 class 类型。</param>
        /// <param name="contractType">远程服务的契约，必须是一个接口类型。</param>
        /// <param name="instanceMode">远程服务对象实例化时，实例的注册模式。</param>
        /// <param name="returnsError">指示该服务是否必须捕获异常，并转持久化日志输出。</param>
        public ServiceSetting AddService(string serviceName, Type serviceType, Type contractType, InstanceRegisterMode instanceMode, bool returnsError) {
            // Applies the same name rules as the instance overload: the name must be non-empty and
            // unique, ignoring case.
            RemotingApplication.CheckState();

            if (_Services == null) _Services = new Dictionary<string, ServiceSetting>(StringComparer.OrdinalIgnoreCase);
            if (string.IsNullOrEmpty(serviceName))
                throw new ArgumentException("添加的服务名称不能为空！");
            if (_Services.ContainsKey(serviceName))
                throw new ArgumentException(string.Concat("添加的服务名称“", serviceName, "”已存在。"));
            // Also inserted into _Services; a second call with the same name fails the
            // duplicate check.
            ServiceSetting srv = new ServiceSetting { _Host = this, Name = serviceName, Type = serviceType, Contract = contractType, InstanceMode = instanceMode, ReturnsError = returnsError };
            _Services.Add(serviceName, srv);
            return srv;
        }
        #endregion

        #region Enumerator
        /// <summary>
        /// Enumeration yields the settings in the table's own order and assumes the table already
        /// exists.
        /// </summary>
        IEnumerator<ServiceSetting> IEnumerable<ServiceSetting>.GetEnumerator() {
            return _Services.Values.GetEnumerator();
        }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
            return _Services.Values.GetEnumerator();
        }
        #endregion

        /// <summary>
        /// Attaches the owning application and this host, so a failed setting can be traced to
        /// where it was read.
        /// </summary>
        internal override SettingException CreateException(ServerErrorCode errorCode, string propertyName, string propertyValue) {
            return new SettingException(errorCode, propertyName, propertyValue) { _Application = _Application, _Host = this };
        }
    }
}
