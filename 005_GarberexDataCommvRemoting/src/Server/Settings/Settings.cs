/*
 * Turns XML configuration into setting objects for a remoting server: an application holding named
 * hosts, and services that tie a contract interface to an implementing type. Each setting's
 * Initialization reads the shared Name and ReturnsError before its own attributes, and may run
 * only once. Assigning a service's Contract validates it against Type, numbers the contract's
 * methods and serializes a description of them to bytes. At call time FindInstance picks the
 * object that serves a request according to InstanceMode. Errors are raised as SettingException
 * objects tagged with the application, host or service where they arose.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Xml;
using System.Linq;
using System.IO;

namespace Garberex.DataComm.vRemoting.Server.Settings
{
    /// <summary>
    /// 包含设置的基础属性。
    /// </summary>
    public abstract class SettingBase
    {
        /// <summary>
        /// Attribute and element names looked up in the configuration XML; the same names are
        /// passed as the property name when a setting exception is created.
        /// </summary>
        internal const string NameAttribute = "Name";
        internal const string ReturnsErrorAttribute = "ReturnsError";
        internal const string InstanceModeAttribute = "InstanceMode";
        internal const string PortAttribute = "Port";
        internal const string TypeAttribute = "Type";
        internal const string ContractAttribute = "Contract";
        internal const string AddressAttribute = "Address";
        internal const string ApplicationElement = "Application";
        internal const string HostElement = "Host";
        internal const string ServiceElement = "Service";

        private string _Name;
        /// <summary>
        /// 名称。
        /// </summary>
        public string Name
        {
            get { return _Name; }
            internal set { _Name = value; }
        }

        /// <summary>
        /// Defaults to true; Initialization changes it only when the ReturnsError attribute is
        /// present and non-empty.
        /// </summary>
        private bool _ReturnsError = true;
        /// <summary>
        /// 有错误时是否返回，默认为 true。
        /// </summary>
        public bool ReturnsError
        {
            get { return _ReturnsError; }
            internal set { _ReturnsError = value; }
        }

        /// <summary>
        /// Each subclass attaches its own context to the exception; the shorter overloads below
        /// pass null for the missing property name and value.
        /// </summary>
        internal abstract SettingException CreateException(ServerErrorCode errorCode, string propertyName, string propertyValue);
        internal SettingException CreateException(ServerErrorCode errorCode, string propertyName)
        {
            return CreateException(errorCode, propertyName, null);
        }
        internal SettingException CreateException(ServerErrorCode errorCode)
        {
            return CreateException(errorCode, null, null);
        }

        /// <summary>
        /// Reads the required Name and the optional ReturnsError; overrides call this first and
        /// then read their own attributes and child elements.
        /// </summary>
        internal virtual void Initialization(XmlElement element)
        {
            // A non-null name means Initialization already ran or Name was set some other way, so
            // a second call throws SettingInitialized instead of overwriting the name.
            if (_Name != null) throw CreateException(ServerErrorCode.SettingInitialized);

            string value = element.TryGetAttribute(NameAttribute);
            if (string.IsNullOrEmpty(value)) throw CreateException(ServerErrorCode.EmptyAttribute, NameAttribute);
            _Name = value;

            value = element.TryGetAttribute(ReturnsErrorAttribute);
            if (string.IsNullOrEmpty(value)) return;
            // Any value other than "true" in some letter case, e.g. "yes" or "1", turns
            // ReturnsError off.
            _ReturnsError = (value.ToLower() == "true");
        }
    }

    /// <summary>
    /// 表示应用程序设置。
    /// </summary>
    public class ApplicationSetting : SettingBase, IEnumerable<HostSetting>
    {
        /// <summary>
        /// Keyed by host name ignoring case, so "Main" and "MAIN" collide; stays null until AddHost
        /// or Initialization creates it.
        /// </summary>
        private Dictionary<string, HostSetting> _Hosts;
        /// <summary>
        /// 检索具有指定名称的主机设置。
        /// </summary>
        /// <param name="hostName"></param>
        /// <returns></returns>
        public HostSetting this[string hostName]
        {
            // Returns null both for an unknown name and when no host exists yet; once the
            // dictionary exists, a null hostName makes TryGetValue throw ArgumentNullException.
            get
            {
                HostSetting result;
                if (_Hosts != null && _Hosts.TryGetValue(hostName, out result)) return result;
                return null;
            }
        }

        /// <summary>
        /// 已定义和添加的主机设置集合。
        /// </summary>
        public IEnumerable<HostSetting> Hosts
        {
            get
            {
                // Returns a new empty list instead of null so callers can enumerate without a
                // check; otherwise returns the live Values view, which reflects later additions.
                if (_Hosts == null) return new List<HostSetting>(0);
                return _Hosts.Values;
            }
        }

        /// <summary>
        /// 主机设置数量。
        /// </summary>
        public int Count
        {
            get { return _Hosts == null ? 0 : _Hosts.Count; }
        }

        /// <summary>
        /// 向此应用程序添加主机，返回增加的主机设置对象。
        /// </summary>
        /// <param name="hostName">主机名称。</param>
        /// <param name="port">端口。</param>
        /// <returns></returns>
        public HostSetting AddHost(string hostName, int port)
        {
            // Hosts added through this overload take the application's ReturnsError value as it
            // stands at the time of the call.
            return AddHost(hostName, port, ReturnsError);
        }

        /// <summary>
        /// 向此应用程序添加主机，返回增加的主机设置对象。
        /// </summary>
        /// <param name="hostName">主机名称</param>
        /// <param name="port">端口</param>
        /// <param name="returnsError">是否返回错误消息</param>
        /// <returns></returns>
        public HostSetting AddHost(string hostName, int port, bool returnsError)
        {
            // Runs RemotingApplication.CheckState before anything changes, so an exception thrown
            // there leaves the host table untouched.
            RemotingApplication.CheckState();

            if (_Hosts == null) _Hosts = new Dictionary<string, HostSetting>(StringComparer.OrdinalIgnoreCase);
            if (string.IsNullOrEmpty(hostName)) throw new ArgumentException("添加的主机名称不能为空！");
            // The check ignores case, e.g. adding "web" after "Web" throws.
            if (_Hosts.ContainsKey(hostName)) throw new ArgumentException("添加的主机名称“" + hostName + "”已存在。");

            HostSetting result = new HostSetting();
            // The back-reference to this application is later read by
            // ServiceSetting.CreateException through _Host._Application.
            result._Application = this;
            result.Name = hostName;
            result.Port = port;
            result.ReturnsError = returnsError;
            _Hosts.Add(hostName, result);
            return result;
        }

        internal override void Initialization(XmlElement element)
        {
            // The base call reads Name and ReturnsError, and throws if this application was
            // already initialized, before the host table is replaced.
            base.Initialization(element);

            XmlNodeList hostNodes = element.SelectNodes(HostElement);
            // Replaces any hosts added earlier through AddHost; each Host child element becomes
            // one HostSetting, and a repeated name in any case makes Dictionary.Add throw
            // ArgumentException.
            _Hosts = new Dictionary<string, HostSetting>(hostNodes.Count, StringComparer.OrdinalIgnoreCase);
            HostSetting host = null;
            foreach (XmlElement hostNode in hostNodes)
            {
                host = new HostSetting();
                // _Application is set before the host's own Initialization so that code run during
                // that call can already reach this application.
                host._Application = this;
                host.Initialization(hostNode);
                _Hosts.Add(host.Name, host);
            }
        }

        internal override SettingException CreateException(ServerErrorCode errorCode, string propertyName, string propertyValue)
        {
            // Tags the exception with this application only; service exceptions also carry their
            // host and service.
            return new SettingException(errorCode, propertyName, propertyValue) { _Application = this };
        }

        #region IEnumerable<HostSetting> 成员

        /// <summary>
        /// Both enumerators delegate to Hosts, so enumerating an application without hosts yields
        /// nothing instead of failing on a null dictionary.
        /// </summary>
        IEnumerator<HostSetting> IEnumerable<HostSetting>.GetEnumerator()
        {
            return Hosts.GetEnumerator();
        }

        #endregion

        #region IEnumerable 成员

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return Hosts.GetEnumerator();
        }

        #endregion
    }

    /// <summary>
    /// 表示服务的设置。
    /// </summary>
    public class ServiceSetting : SettingBase
    {
        /// <summary>
        /// FullName and CreateException both read this back-reference.
        /// </summary>
        internal HostSetting _Host;

        /// <summary>
        /// 主机对象。
        /// </summary>
        public HostSetting Host
        {
            get { return _Host; }
        }

        private Type _Contract;
        /// <summary>
        /// 服务协议对应的类型。
        /// </summary>
        public Type Contract
        {
            get { return _Contract; }
            // Assigning a different type validates it against Type and rebuilds the method table
            // and its serialized bytes; assigning the same type does nothing.
            internal set
            {
                if (_Contract != value)
                {
                    _Contract = value;
                    CheckServiceType();
                    RegisterContract();
                }
            }
        }

        private Type _Type;
        /// <summary>
        /// 服务对应的类型。
        /// </summary>
        public Type Type
        {
            get { return _Type; }
            // Changing the type validates it against Contract but does not rebuild the method
            // table, which depends only on Contract.
            internal set
            {
                if (_Type != value)
                {
                    _Type = value;
                    CheckServiceType();
                }
            }
        }

        /// <summary>
        /// When set, NewInstance returns this object instead of constructing one; it is used in
        /// Global and Default modes but not in Call or Custom.
        /// </summary>
        private object _Instance;
        /// <summary>
        /// 固定不变的实例
        /// </summary>
        public object Instance
        {
            get { return _Instance; }
            internal set { _Instance = value; }
        }

        private string _FullName;
        /// <summary>
        /// 完整名称。
        /// </summary>
        public string FullName
        {
            // Built once as host name, slash, service name and ".v", e.g. host "Main" and service
            // "Orders" give "Main/Orders.v"; it stays empty while no host is attached, and once
            // built it is cached, so later name changes do not alter it.
            get
            {
                if (_Host == null) return string.Empty;
                if (_FullName == null)
                {
                    _FullName = _Host.Name + "/" + Name + ".v";
                }
                return _FullName;
            }
        }

        private InstanceRegisterMode _InstanceMode = InstanceRegisterMode.Default;
        /// <summary>
        /// 服务实例的创建方式，默认为<see cref="Garberex.DataComm.vRemoting.Server.Settings.InstanceRegisterMode.Default"/>。
        /// </summary>
        public InstanceRegisterMode InstanceMode
        {
            get { return _InstanceMode; }
            internal set { _InstanceMode = value; }
        }

        /// <summary>
        /// 在服务实例被创建时发生。
        /// </summary>
        public event InstanceCreatingEventHandler InstanceCreating;

        /// <summary>
        /// Only code in this assembly can create a service; its values come from Initialization and
        /// the internal setters.
        /// </summary>
        internal ServiceSetting() { }

        internal override void Initialization(XmlElement element)
        {
            base.Initialization(element);

            string typeValue = element.TryGetAttribute("Type");
            if (string.IsNullOrEmpty(typeValue)) throw CreateException(ServerErrorCode.EmptyAttribute, TypeAttribute);
            // _Type is assigned through the field and must be set before Contract, because the
            // Contract setter then checks that Type implements the interface and builds the method
            // table.
            _Type = ConvertToType(typeValue);

            typeValue = element.TryGetAttribute("Contract");
            if (string.IsNullOrEmpty(typeValue)) throw CreateException(ServerErrorCode.EmptyAttribute, ContractAttribute);
            Contract = ConvertToType(typeValue);

            typeValue = element.TryGetAttribute(InstanceModeAttribute);
            // Parsed ignoring case, so "call" or "GLOBAL" both work; an unknown name makes
            // Enum.Parse throw ArgumentException rather than a SettingException.
            if (!string.IsNullOrEmpty(typeValue)) 
                _InstanceMode = (InstanceRegisterMode)Enum.Parse(typeof(InstanceRegisterMode), typeValue, true);

            // Call mode constructs a new object for every request with Activator.CreateInstance,
            // which needs a public parameterless constructor, so the check here fails while
            // loading instead of on the first call.
            if (_InstanceMode == InstanceRegisterMode.Call)
            {
                //如果是 Call 模式，则要判断是否有无参构造
                if (_Type.GetConstructor(new Type[0]) == null)
                {
                    throw CreateException(ServerErrorCode.InvalidConstructorWithCallMode, InstanceModeAttribute, _Type.FullName);
                }
            }
        }

        /// <summary>
        /// Requires Contract to be an interface that Type implements; the check is skipped until
        /// both are known, so whichever of the two is assigned second triggers it.
        /// </summary>
        private void CheckServiceType()
        {
            if (_Type == null || _Contract == null) return;
            if (!_Contract.IsInterface || !_Contract.IsAssignableFrom(_Type))
                throw CreateException(ServerErrorCode.InvalidContract, ContractAttribute, _Contract.FullName + "\r\n" + _Type.FullName);
        }

        /// <summary>
        /// Tries Type.GetType first, which resolves assembly-qualified names and types in the
        /// calling assembly or the core library, then searches each assembly already loaded in the
        /// current AppDomain and returns the first match; on failure it passes the type text as the
        /// property-name argument.
        /// </summary>
        private Type ConvertToType(string value)
        {
            Type result = Type.GetType(value, false);
            if (result != null) return result;

            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                result = assembly.GetType(value);
                if (result != null) return result;
            }
            throw CreateException(ServerErrorCode.InvalidType, value);
        }

        private readonly object serverSyncObject = new object();
        /// <summary>
        /// Cache for Default mode holding one object per IServer for this service, kept until
        /// ResetInstances clears it.
        /// </summary>
        private Dictionary<IServer, object> serverInstances = new Dictionary<IServer, object>();

        /// <summary>
        /// Returns the fixed Instance if one is set, otherwise constructs Type through its public
        /// parameterless constructor.
        /// </summary>
        private object NewInstance(IServer server)
        {
            if (_Instance != null) return _Instance;
            return Activator.CreateInstance(_Type);
        }

        /// <summary>
        /// Picks the object that serves a request from server according to InstanceMode.
        /// </summary>
        internal object FindInstance(IServer server)
        {
            object result;
            InstanceRegisterMode mode = _InstanceMode;
            // Default mode with an InstanceCreating handler behaves as Custom, so subscribing is
            // enough to take over creation without changing InstanceMode.
            if (mode == InstanceRegisterMode.Default && InstanceCreating != null) mode = InstanceRegisterMode.Custom;
            switch (mode)
            {
                // Global keeps one object per service Type in a static table shared by every
                // ServiceSetting, so two services with the same Type share an object, built by
                // whichever asks first (its Instance, if set, is the one stored).
                case InstanceRegisterMode.Global:
                    lock (globalSyncObject)
                    {
                        if (!globalInstances.TryGetValue(_Type, out result))
                        {
                            result = NewInstance(server);
                            globalInstances.Add(_Type, result);
                        }
                    }
                    return result;
                // Call returns a fresh object every time and ignores Instance and both caches.
                case InstanceRegisterMode.Call:
                    return Activator.CreateInstance(_Type);
                case InstanceRegisterMode.Custom:
                    // Custom needs a handler that sets e.Instance; a missing handler or a null
                    // result throws.
                    if (InstanceCreating == null) throw CreateException(ServerErrorCode.UnregisteredInstanceCreating);
                    InstanceCreatingEventArgs e = new InstanceCreatingEventArgs(server);
                    InstanceCreating(this, e);
                    if (e.Instance == null) throw CreateException(ServerErrorCode.NullInstanceCreating);
                    return e.Instance;
            }

            // Any mode not handled above, including Default without a handler, uses the per-server
            // cache.
            lock (serverSyncObject)
            {
                if (!serverInstances.TryGetValue(server, out result))
                {
                    result = NewInstance(server);
                    serverInstances.Add(server, result);
                }
            }
            return result;
        }

        /// <summary>
        /// Maps each method number assigned by RegisterContract to the method and to flags marking
        /// its by-ref parameters.
        /// </summary>
        private Dictionary<Int32, ContractMethodInfo> _ContractMethods;
        internal Dictionary<Int32, ContractMethodInfo> ContractMethods
        {
            get { return _ContractMethods; }
        }

        /// <summary>
        /// Serialized list of MethodSyncInfo entries (number, name and parameter type names) built
        /// by RegisterContract.
        /// </summary>
        private byte[] _methodSyncInfosBytes;
        internal byte[] MethodSyncInfosBytes
        {
            get { return _methodSyncInfosBytes; }
        }

        /// <summary>
        /// Drops only this service's cached Default-mode objects; Global objects live in the static
        /// table and are cleared by ResetGlobalInstances.
        /// </summary>
        internal void ResetInstances()
        {
            lock (serverSyncObject) serverInstances.Clear();
        }

        private static readonly object globalSyncObject = new object();
        private static readonly Dictionary<Type, object> globalInstances = new Dictionary<Type, object>();
        internal static void ResetGlobalInstances()
        {
            lock (globalSyncObject) globalInstances.Clear();
        }

        /// <summary>
        /// Numbers the public methods of Contract, then those of each interface it inherits, from 0
        /// upward in the order reflection returns them; e.g. a contract declaring Get and Set that
        /// extends an interface with Ping gives Get and Set the numbers 0 and 1, and Ping 2.
        /// </summary>
        private void RegisterContract()
        {
            Type[] extInterfaces = _Contract.GetInterfaces();
            int currentMethodIdent = 0;
            // Rebuilt from scratch on every Contract change, so numbering always starts at 0.
            _ContractMethods = new Dictionary<Int32, ContractMethodInfo>();
            RegisterInterface(_Contract, ref currentMethodIdent);
            foreach (var interfaceType in extInterfaces)
            {
                RegisterInterface(interfaceType, ref currentMethodIdent);
            }

            List<MethodSyncInfo> methodSyncInfos = new List<MethodSyncInfo>();
            // Each MethodSyncInfo carries its own number, so the list order does not need to match
            // the numbering.
            foreach (var contractMethodInfo in _ContractMethods)
            {
                var method = contractMethodInfo.Value.Method;
                var @params = method.GetParameters();
                var args = new string[@params.Length];
                for (int i = 0; i < @params.Length; i++)
                {
                    var paramterType = @params[i].ParameterType;
                    // Each parameter is described as its full type name, a comma and space, and
                    // the simple name of the assembly that defines the type; by-ref types keep
                    // their trailing &.
                    args[i] = paramterType.FullName + ", " + paramterType.Assembly.GetName().Name;
                }
                methodSyncInfos.Add(new MethodSyncInfo(contractMethodInfo.Key, method.Name, args));
            }
            using (MemoryStream ms = new MemoryStream())
            {
                // Serialized once here, so MethodSyncInfosBytes can hand out the same bytes
                // without serializing again.
                RemotingShare.Formatter.Serialize(ms, methodSyncInfos);
                ms.Seek(0, SeekOrigin.Begin);
                _methodSyncInfosBytes = ms.ToArray();
            }
        }

        private void RegisterInterface(Type interfaceType, ref int currentMethodIdent)
        {
            var methods = interfaceType.GetMethods();
            foreach (var method in methods) RegisterMethod(method, ref currentMethodIdent);
        }

        private void RegisterMethod(MethodInfo method, ref int currentMethodIdent)
        {
            if (method == null) return;
            var @params = method.GetParameters();
            var paramRefs = new bool[@params.Length];
            // Records for each parameter whether it is ref or out, since both appear as by-ref
            // types.
            for (int i = 0; i < paramRefs.Length; i++) paramRefs[i] = @params[i].ParameterType.IsByRef;
            // The counter only increases, so every method gets a new key and Add cannot collide.
            _ContractMethods.Add(currentMethodIdent, new ContractMethodInfo(currentMethodIdent, method, paramRefs));
            currentMethodIdent += 1;
        }

        /// <summary>
        /// Tags the exception with application, host and this service; it reads _Host._Application,
        /// so _Host must be set before any error is raised, including errors raised during
        /// Initialization.
        /// </summary>
        internal override SettingException CreateException(ServerErrorCode errorCode, string propertyName, string propertyValue)
        {
            return new SettingException(errorCode, propertyName, propertyValue) { _Application = _Host._Application, _Host = _Host, _Service = this };
        }
    }
}
