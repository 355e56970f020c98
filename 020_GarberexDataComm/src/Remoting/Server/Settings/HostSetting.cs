/*
 * Describes one listening host: its port, optional bind address, connection and buffer limits, and
 * a case-insensitive set of service settings, loaded from a Host XML element or built in code.
 * Initialization validates each attribute in turn and throws a SettingException tagged with this
 * host and its application on the first bad one. It then builds a ServiceSetting for each Service
 * child. The AddService overloads register services in code, and they, like the Port and Address
 * setters, first call RemotingApplication.ThorwEceptionWithIsOpen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Xml;

namespace Garberex.DataComm.Remoting.Server.Settings
{
    /// <summary>
    /// 主机设置
    /// </summary>
    public class HostSetting : SettingBase, IEnumerable<ServiceSetting>
    {
        /// <summary>
        /// Set by ApplicationSetting before Initialization so CreateException can attach the owning
        /// application.
        /// </summary>
        internal ApplicationSetting _Application;

        int _Port;
        Dictionary<string, ServiceSetting> _Services;

        /// <summary>
        /// Defaults used when the XML omits the attribute: 102400 connections, a 2048-byte receive
        /// buffer and a backlog of 10240. Only Initialization can change them.
        /// </summary>
        int _MaxConnectionCount = 10 * 1024 * 10;
        int _MaxReceiveBufferSize = 2 * 1024;
        int _ListenBacklog = 10 * 1024;
        IPAddress _Address;

        internal HostSetting()
        { }

        /// <summary>
        /// 应用程序设置堆栈
        /// </summary>
        public ApplicationSetting Application { get { return _Application; } }

        /// <summary>
        /// The setter stores any int; the range 1 to 65535 is enforced only when the port comes
        /// from XML.
        /// </summary>
        public int Port
        {
            get { return _Port; }
            set
            {
                RemotingApplication.ThorwEceptionWithIsOpen();
                _Port = value;
            }
        }

        public IPAddress Address
        {
            get { return _Address; }
            set
            {
                RemotingApplication.ThorwEceptionWithIsOpen();
                _Address = value;
            }
        }

        public int MaxConnectionCount
        {
            get { return _MaxConnectionCount; }
        }

        public int MaxReceiveBufferSize
        {
            get { return _MaxReceiveBufferSize; }
        }

        public int ListenBacklog
        {
            get { return _ListenBacklog; }
        }

        /// <summary>
        /// Yields an empty list rather than null before any service exists.
        /// </summary>
        public IEnumerable<ServiceSetting> Services
        {
            get
            {
                if (_Services == null) return new List<ServiceSetting>(0);
                return _Services.Values;
            }
        }

        /// <summary>
        /// 所属宿主的服务总数
        /// </summary>
        public int Count { get { return _Services == null ? 0 : _Services.Count; } }

        /// <summary>
        /// 获取所属宿主的服务设置
        /// </summary>
        /// <param name="serviceName">服务名称</param>
        /// <returns>如果不存在，返回NULL</returns>
        public ServiceSetting this[string serviceName]
        {
            get
            {
                ServiceSetting value;
                // Matching ignores case because of the dictionary comparer.
                if (_Services != null && _Services.TryGetValue(serviceName, out value))
                    return value;
                return null;
            }
        }

        internal override void Initialization(XmlElement element)
        {
            base.Initialization(element);

            // Port is mandatory: a missing or empty attribute gives EmptyAttribute. A value that
            // does not parse or lies outside 1..65535, such as "0" or "70000", gives InvalidPort.
            string value = element.TryGetAttribute(PortAttribute);
            if (string.IsNullOrEmpty(value)) throw CreateException(ServerErrorCode.EmptyAttribute, PortAttribute);

            int number;
            if (int.TryParse(value, out number) && number > 0 && number < 65536)
               _Port = number;
            else throw CreateException(ServerErrorCode.InvalidPort, PortAttribute, value);


            value = element.TryGetAttribute(MaxConnectionCountAttribute);
            // When present, each optional limit must parse as an int of at least 1. For example
            // "0" or "abc" throws with that attribute's own error code, while an absent or empty
            // attribute keeps the default.
            if (!string.IsNullOrEmpty(value))
            {
                if (!int.TryParse(value, out number) || number < 1) throw CreateException(ServerErrorCode.MaxConnectionCount, MaxConnectionCountAttribute, value);
                _MaxConnectionCount = number;
            }

            value = element.TryGetAttribute(MaxReceiveBufferSizeAttribute);
            if (!string.IsNullOrEmpty(value))
            {
                if (!int.TryParse(value, out number) || number < 1) throw CreateException(ServerErrorCode.MaxReceiveBufferSize, MaxReceiveBufferSizeAttribute, value);
                _MaxReceiveBufferSize = number;
            }

            value = element.TryGetAttribute(ListenBacklogAttribute);
            if (!string.IsNullOrEmpty(value))
            {
                if (!int.TryParse(value, out number) || number < 1) throw CreateException(ServerErrorCode.ListenBacklog, ListenBacklogAttribute, value);
                _ListenBacklog = number;
            }

            var serviceNodes = element.SelectNodes(ServiceElement);
            // Sized to the number of Service children found.
            _Services = new Dictionary<string, ServiceSetting>(serviceNodes.Count, StringComparer.OrdinalIgnoreCase);

            value = element.TryGetAttribute(AddressAttribute);
            try
            {
                // Whatever exception ParseAddress throws is rethrown as InvalidAddress carrying
                // the raw attribute text.
                _Address = value.ParseAddress();
            }
            catch (Exception)
            {
                throw CreateException(ServerErrorCode.InvalidAddress, AddressAttribute, value);
            }


            ServiceSetting service;
            foreach (XmlElement serviceNode in serviceNodes)
            {
                service = new ServiceSetting();
                // Linked before Initialization so service errors carry this host and its
                // application. Two service names differing only in case make Add throw
                // ArgumentException.
                service._Host = this;
                service.Initialization(serviceNode);
                _Services.Add(service.Name, service);
            }
        }

        public ServiceSetting AddService<TContract, TService>(string serviceName, TService serviceInstance) where TService : class, TContract
        {
            // Falls back to this host's ReturnsError, which SettingBase may have inherited from an
            // enclosing XML element.
            return AddService<TContract, TService>(serviceName, serviceInstance, ReturnsError);
        }

        public ServiceSetting AddService<TContract, TService>(string serviceName, TService serviceInstance, bool returnsError) where TService : class, TContract
        {
            RemotingApplication.ThorwEceptionWithIsOpen();

            // The dictionary is created before the name checks, so a host built in code with no
            // services can still gain them.
            if (_Services == null) _Services = new Dictionary<string, ServiceSetting>(StringComparer.OrdinalIgnoreCase);
            if (string.IsNullOrEmpty(serviceName)) throw new ArgumentException("添加的服务名称不能为空！");

            if (_Services.ContainsKey(serviceName)) throw new ArgumentException("添加的服务名称“" + serviceName + "”已存在。");
            if (serviceInstance == null) throw new ArgumentNullException("serviceInstance");

            var contractType = typeof(TContract);

            // The where clause already guarantees at compile time that TService implements
            // TContract, so only the interface check is left to run time.
            if (!contractType.IsInterface) throw new ArgumentException("添加的服务“" + serviceName + "”契约不是一个接口类型“" + contractType.FullName + "”。");

            // _Host comes first so any exception raised later in the initializer can reference the
            // host. Type is assigned before Contract because the Contract setter validates the
            // pair and registers the contract's methods against the service type.
            var service = new ServiceSetting()
            {
                _Host = this,
                Name = serviceName,
                Instance = serviceInstance,
                Type = typeof(TService),
                Contract = contractType,
                InstanceMode = InstanceRegisterMode.Custom,
                ReturnsError = returnsError
            };
            _Services.Add(serviceName, service);
            return service;
        }

        public ServiceSetting AddService<TContract>(string serviceName, Type serviceType)
        {
            // These convenience overloads fill in InstanceRegisterMode.Default and this host's
            // ReturnsError where omitted, and all end in the full non-generic overload.
            return AddService(serviceName, serviceType, typeof(TContract), InstanceRegisterMode.Default, ReturnsError);
        }

        public ServiceSetting AddService<TContract>(string serviceName, Type serviceType, InstanceRegisterMode instanceMode)
        {
            return AddService(serviceName, serviceType, typeof(TContract), instanceMode, ReturnsError);
        }

        public ServiceSetting AddService<TContract>(string serviceName, Type serviceType, InstanceRegisterMode instanceMode, bool returnsError)
        {
            return AddService(serviceName, serviceType, typeof(TContract), instanceMode, returnsError);
        }

        public ServiceSetting AddService(string serviceName, Type serviceType, Type contractType)
        {
            return AddService(serviceName, serviceType, contractType, InstanceRegisterMode.Default, ReturnsError);
        }

        public ServiceSetting AddService(string serviceName, Type serviceType, Type contractType, InstanceRegisterMode instanceMode)
        {
            return AddService(serviceName, serviceType, contractType, instanceMode, ReturnsError);
        }

        public ServiceSetting AddService(string serviceName, Type serviceType, Type contractType, InstanceRegisterMode instanceMode, bool returnsError)
        {
            // Unlike the instance overload, nothing checks serviceType or contractType up front.
            // The Contract setter throws InvalidContract when contractType is not an interface or
            // serviceType does not implement it, and that check is skipped if either type is null.
            RemotingApplication.ThorwEceptionWithIsOpen();

            if (_Services == null) _Services = new Dictionary<string, ServiceSetting>(StringComparer.OrdinalIgnoreCase);
            if (string.IsNullOrEmpty(serviceName)) throw new ArgumentException("添加的服务名称不能为空！");

            if (_Services.ContainsKey(serviceName)) throw new ArgumentException("添加的服务名称“" + serviceName + "”已存在。");

            var service = new ServiceSetting()
            {
                _Host = this,
                Name = serviceName,
                Type = serviceType,
                Contract = contractType,
                InstanceMode = instanceMode,
                ReturnsError = returnsError
            };
            _Services.Add(serviceName, service);
            return service;
        }

        IEnumerator<ServiceSetting> IEnumerable<ServiceSetting>.GetEnumerator()
        {
            return Services.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return Services.GetEnumerator();
        }

        internal override SettingException CreateException(ServerErrorCode errorCode, string propertyName, string propertyValue)
        {
            // Tags the exception with both this host and its owning application.
            return new SettingException(errorCode, propertyName, propertyValue) { _Application = _Application, _Host = this };
        }
    }
}
