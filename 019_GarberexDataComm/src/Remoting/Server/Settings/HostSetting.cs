/*
 * Describes one listening host: its port, its optional address, its connection and buffer limits,
 * and the services it exposes, keyed by name without regard to case. It is filled either from a
 * Host XML element through Initialization, which validates each attribute and then builds a
 * ServiceSetting per Service child, or in code through the AddService overloads. Every
 * ServiceSetting gets this host as its parent before any of its own checks run. Errors raised here
 * name both the application and this host.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Xml;
using Garberex.Utils;

namespace Garberex.DataComm.Remoting.Server.Settings
{
    public class HostSetting : SettingBase, IEnumerable<ServiceSetting>
    {
        /// <summary>
        /// Set by ApplicationSetting before Initialization. CreateException reads it, so it must be
        /// assigned before anything here can throw.
        /// </summary>
        internal ApplicationSetting _Application;
        private int _Port;
        /// <summary>
        /// These defaults apply when the XML leaves out MaxConnectionCount, MaxReceiveBufferSize or
        /// ListenBacklog. An attribute that is present must parse to 1 or more.
        /// </summary>
        private int _MaxConnectionCount = 102400;
        private int _MaxReceiveBufferSize = 2048;
        private int _ListenBacklog = 10240;
        private Dictionary<String, ServiceSetting> _Services;
        private IPAddress _Address;

        internal HostSetting() { }

        public ApplicationSetting Application
        {
            get { return _Application; }
        }

        /// <summary>
        /// The setter calls RemotingApplication.ThorwEceptionWithIsOpen before storing and does no
        /// range check. Initialization, by contrast, accepts only 1 to 65535.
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

        public IEnumerable<ServiceSetting> Services
        {
            get
            {
                if (_Services == null) { return new List<ServiceSetting>(0); }
                return _Services.Values;
            }
        }

        /// <summary>
        /// Count and the indexer need _Services to exist, which Initialization or the first
        /// AddService call ensures. The indexer returns null for an unknown name.
        /// </summary>
        public int Count
        {
            get { return _Services.Count; }
        }

        public ServiceSetting this[string serviceName]
        {
            get
            {
                ServiceSetting result;
                if (_Services.TryGetValue(serviceName, out result)) { return result; }
                return null;
            }
        }

        internal override void Initialization(XmlElement element)
        {
            base.Initialization(element);

            // Port is required: a missing or empty attribute raises EmptyAttribute. The value must
            // parse to a number from 1 to 65535, so "8080" is accepted, while "0", "65536" or
            // "http" raise InvalidPort.
            String value = element.TryGetAttribute(PortAttribute);
            if (String.IsNullOrEmpty(value)) { throw CreateException(ServerErrorCode.EmptyAttribute, PortAttribute); }
            int i;
            if (int.TryParse(value, out i) && (i > 0) && (i < 65536))
            {
                _Port = i;
            }
            else
            {
                throw CreateException(ServerErrorCode.InvalidPort, PortAttribute, value);
            }

            // An empty attribute counts as absent and keeps the default. "0", a negative number or
            // non-numeric text raises MaxConnectionCount with the raw value, and the next two
            // limits follow the same rule.
            value = element.TryGetAttribute(MaxConnectionCountAttribute);
            if (!String.IsNullOrEmpty(value))
            {
                if (!int.TryParse(value, out i) || (i < 1)) { throw CreateException(ServerErrorCode.MaxConnectionCount, MaxConnectionCountAttribute, value); }
                _MaxConnectionCount = i;
            }

            value = element.TryGetAttribute(MaxReceiveBufferSizeAttribute);
            if (!String.IsNullOrEmpty(value))
            {
                if (!int.TryParse(value, out i) || (i < 1)) { throw CreateException(ServerErrorCode.MaxReceiveBufferSize, MaxReceiveBufferSizeAttribute, value); }
                _MaxReceiveBufferSize = i;
            }

            value = element.TryGetAttribute(ListenBacklogAttribute);
            if (!String.IsNullOrEmpty(value))
            {
                if (!int.TryParse(value, out i) || (i < 1)) { throw CreateException(ServerErrorCode.ListenBacklog, ListenBacklogAttribute, value); }
                _ListenBacklog = i;
            }

            XmlNodeList services = element.SelectNodes(ServiceElement);
            _Services = new Dictionary<string, ServiceSetting>(services.Count, StringComparer.OrdinalIgnoreCase);
            // Address is optional in the XML, so value may be null here. Whatever ParseAddress
            // throws is replaced by an InvalidAddress SettingException carrying the raw value.
            value = element.TryGetAttribute(AddressAttribute);
            try
            {
                _Address = value.ParseAddress();
            }
            catch (Exception)
            {
                throw CreateException(ServerErrorCode.InvalidAddress, AddressAttribute, value);
            }
            ServiceSetting service;
            foreach (XmlElement serviceNode in services)
            {
                // _Host is set before Initialization because ServiceSetting.CreateException reads
                // _Host._Application. A service name repeated within this host, compared without
                // case, makes Add throw.
                service = new ServiceSetting();
                service._Host = this;
                service.Initialization(serviceNode);
                _Services.Add(service.Name, service);
            }
        }

        /// <summary>
        /// Registers a ready-made instance, taking ReturnsError from this host when none is given.
        /// </summary>
        public ServiceSetting AddService<TContract, TService>(String serviceName, TService serviceInstance)
            where TService : class, TContract
        {
            return AddService<TContract, TService>(serviceName, serviceInstance, this.ReturnsError);
        }

        /// <summary>
        /// The contract must be an interface. Type is assigned before Contract because assigning
        /// Contract checks the pair and builds the method table from the service type. InstanceMode
        /// is fixed to Custom here.
        /// </summary>
        public ServiceSetting AddService<TContract, TService>(String serviceName, TService serviceInstance, Boolean returnsError)
            where TService : class, TContract
        {
            RemotingApplication.ThorwEceptionWithIsOpen();
            if (_Services == null) { _Services = new Dictionary<String, ServiceSetting>(StringComparer.OrdinalIgnoreCase); }
            if (String.IsNullOrEmpty(serviceName)) { throw new ArgumentException("添加的服务名称不能为空！"); }
            if (_Services.ContainsKey(serviceName)) { throw new ArgumentException("添加的服务名称“" + serviceName + "”已存在。"); }
            if (serviceInstance == null) { throw new ArgumentNullException("serviceInstance"); }

            Type _contractType = typeof(TContract);
            if (!_contractType.IsInterface) { throw new ArgumentException("添加的服务“" + serviceName + "”契约不是一个接口类型“" + _contractType.FullName + "”。"); }
            ServiceSetting result = new ServiceSetting();
            result._Host = this;
            result.Instance = serviceInstance;
            result.Type = typeof(TService);
            result.Contract = _contractType;
            result.InstanceMode = InstanceRegisterMode.Custom;
            result.ReturnsError = returnsError;
            result.Name = serviceName;
            _Services.Add(serviceName, result);

            return result;
        }

        /// <summary>
        /// The generic and shorter overloads all lead to the five-argument AddService. When
        /// omitted, they fill in InstanceRegisterMode.Default and this host's ReturnsError.
        /// </summary>
        public ServiceSetting AddService<TContract>(String serviceName, Type serviceType)
        {
            return AddService(serviceName, serviceType, typeof(TContract), InstanceRegisterMode.Default, this.ReturnsError);
        }
        
        public ServiceSetting AddService<TContract>(String serviceName, Type serviceType, InstanceRegisterMode instanceMode)
        {
            return AddService(serviceName, serviceType, typeof(TContract), instanceMode, this.ReturnsError);
        }

        public ServiceSetting AddService<TContract>(String serviceName, Type serviceType, InstanceRegisterMode instanceMode, Boolean returnsError)
        {
            return AddService(serviceName, serviceType, typeof(TContract), instanceMode, returnsError);
        }

        public ServiceSetting AddService(String serviceName, Type serviceType, Type contractType)
        {
            return AddService(serviceName, serviceType, contractType, InstanceRegisterMode.Default, this.ReturnsError);
        }
        
        public ServiceSetting AddService(String serviceName, Type serviceType, Type contractType, InstanceRegisterMode instanceMode)
        {
            return AddService(serviceName, serviceType, contractType, instanceMode, this.ReturnsError);
        }

        /// <summary>
        /// The contract check happens when Contract is assigned. ServiceSetting.CheckServiceType
        /// raises InvalidContract unless the contract is an interface that serviceType implements,
        /// so Type is assigned first.
        /// </summary>
        public ServiceSetting AddService(String serviceName, Type serviceType, Type contractType, InstanceRegisterMode instanceMode, Boolean returnsError)
        {
            RemotingApplication.ThorwEceptionWithIsOpen();
            if (_Services == null) { _Services = new Dictionary<String, ServiceSetting>(StringComparer.OrdinalIgnoreCase); }
            if (String.IsNullOrEmpty(serviceName)) { throw new ArgumentException("添加的服务名称不能为空！"); }
            if (_Services.ContainsKey(serviceName)) { throw new ArgumentException("添加的服务名称“" + serviceName + "”已存在。"); }
            
            ServiceSetting result = new ServiceSetting();
            result._Host = this;
            result.Type = serviceType;
            result.Contract = contractType;
            result.InstanceMode = instanceMode;
            result.ReturnsError = returnsError;
            result.Name = serviceName;
            _Services.Add(serviceName, result);

            return result;
        }

        IEnumerator<ServiceSetting> IEnumerable<ServiceSetting>.GetEnumerator()
        {
            return _Services.Values.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _Services.Values.GetEnumerator();
        }

        /// <summary>
        /// Errors from a host carry both the host and its application, so FullMessage can name
        /// them.
        /// </summary>
        internal override SettingException CreateException(ServerErrorCode errorCode, string propertyName, string propertyValue)
        {
            return new SettingException(errorCode, propertyName, propertyValue) { _Application = _Application, _Host = this };
        }
    }
}
