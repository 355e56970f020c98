/*
 * Describes one remote service: its contract interface, implementing type, optional preset
 * instance, version, session lifetime and how instances are created. Setting Contract validates
 * the type pair, numbers every contract method and serializes a summary of them. FindInstance then
 * picks or creates the object to call according to InstanceMode. It uses a static cache shared by
 * all services, a per-server cache, a fresh object, or the InstanceCreating event. Sessions live
 * in the process-wide HttpRuntime.Cache, keyed by session ID alone.
 */
using System;
using System.Collections.Generic;
using System.Web.Caching;
using System.Xml;
using Garberex.Serialization;
using System.Reflection;
using System.Web;

namespace Garberex.DataComm.Remoting.Server.Settings
{
    /// <summary>
    /// 远程服务设置
    /// </summary>
    public class ServiceSetting : SettingBase
    {
        internal HostSetting _Host;
        private Type _Contract;
        private Type _Type;
        private object _Instance;

        private static readonly HttpRuntime httpRuntime = new HttpRuntime();

        /// <summary>
        /// 远程服务缓存
        /// </summary>
        public static readonly Cache Cache = HttpRuntime.Cache;

        private static readonly object globalSyncObject = new object();
        /// <summary>
        /// Keyed by service Type alone, so Global-mode services with the same implementation type
        /// share one object across every host and server.
        /// </summary>
        private static readonly Dictionary<Type, object> globalInstances = new Dictionary<Type, object>();



        private string _FullName;

        /// <summary>
        /// FindInstance consults this event: in Custom mode a handler is required, and in Default
        /// mode subscribing one switches creation to the handler.
        /// </summary>
        public event InstanceCreatingEventHandler InstanceCreating;

        /// <summary>
        /// 服务所属的主机
        /// </summary>
        public HostSetting Host
        {
            get
            {
                return _Host;
            }
        }

        /// <summary>
        /// 远程服务接口
        /// </summary>
        public Type Contract
        {
            get { return _Contract; }
            internal set
            {
                // Reassigning the same type does nothing. A new contract is checked against Type
                // and its methods are renumbered from zero, replacing the previous table.
                if (_Contract != value)
                {
                    _Contract = value;
                    CheckServiceType();
                    RegisterContract();
                }
            }
        }

        /// <summary>
        /// 远程服务类型
        /// </summary>
        public Type Type
        {
            get
            {
                return _Type;
            }
            internal set
            {
                if (_Type != value)
                {
                    // Only checks the pair; methods are registered solely when Contract changes,
                    // so ContractMethodInfo entries keep the service type that was current at that
                    // time.
                    _Type = value;
                    CheckServiceType();
                }
            }
        }

        /// <summary>
        /// 远程服务实例
        /// </summary>
        public object Instance
        {
            get { return _Instance; }
            internal set { _Instance = value; }
        }

        /// <summary>
        /// 服务全称 Host/Service.V
        /// </summary>
        public string FullName
        {
            get
            {
                if (_Host == null) return string.Empty;
                // Built once, on the first read after a host is attached; for host "Main" and
                // service "Calc" it is "Main/Calc.v". The cached text is reused afterwards.
                if (_FullName == null)
                {
                    _FullName = _Host.Name + "/" + Name + ".v";
                }
                return _FullName;
            }
        }

        private int _Version = 1;
        /// <summary>
        /// 服务版本
        /// </summary>
        public int Version
        {
            get { return _Version; }
        }


        private int _SessionExpiration = 20;

        /// <summary>
        /// Session 过期时间，单位：分钟
        /// </summary>
        public int SessionExpiration
        {
            get { return _SessionExpiration; }
        }

        /// <summary>
        /// Cache removal callback; it marks the session entry expired for any removal reason, so
        /// code still holding the entry can tell it is no longer current.
        /// </summary>
        private static void SessionExpirationCallBack(string key, object value, CacheItemRemovedReason reason)
        {
            var entry = value as SessionEntry;
            if (entry != null) entry.IsExpired = true;
        }

        /// <summary>
        /// 获取捆绑于此契约的虚拟会话
        /// </summary>
        /// <param name="sessionID">SessionID</param>
        /// <returns></returns>
        public SessionEntry this[string sessionID]
        {
            get
            {
                // A negative expiration disables sessions and returns null. Zero stores the entry
                // with an absolute expiry of DateTime.MaxValue, so it does not lapse by time. A
                // positive value such as 20 gives a 20-minute sliding window renewed on each
                // access.
                if (_SessionExpiration < 0) return null;
                // The cache is shared by every service, so a given session ID returns the same
                // entry whichever service asks, with the lifetime set by whichever service created
                // it.
                object session = Cache.Get(sessionID);
                if (session == null)
                {
                    session = new SessionEntry();
                    if (_SessionExpiration == 0)
                    {
                        Cache.Add(sessionID, session, null, DateTime.MaxValue, System.Web.Caching.Cache.NoSlidingExpiration, CacheItemPriority.Normal, SessionExpirationCallBack);
                    }
                    else
                    {
                        Cache.Add(sessionID, session, null, System.Web.Caching.Cache.NoAbsoluteExpiration, TimeSpan.FromMinutes(_SessionExpiration), CacheItemPriority.Normal, SessionExpirationCallBack);
                    }
                }
                return session as SessionEntry;
            }
        }

        /// <summary>
        /// 检查会话是否存在
        /// </summary>
        /// <param name="sessionID"></param>
        /// <returns></returns>
        public bool SessionExists(string sessionID)
        {
            // Unlike the indexer, this never creates an entry.
            return Cache.Get(sessionID) != null;
        }

        private InstanceRegisterMode _InstanceMode = InstanceRegisterMode.Default;
        /// <summary>
        /// 服务实例创建模式
        /// </summary>
        public InstanceRegisterMode InstanceMode
        {
            get { return _InstanceMode; }
            internal set { _InstanceMode = value; }
        }



        private readonly object serverSyncObject = new object();
        /// <summary>
        /// Instances for Default mode, one per IServer, guarded by serverSyncObject.
        /// </summary>
        private Dictionary<IServer, object> serverInstances = new Dictionary<IServer, object>();

        internal ServiceSetting()
        { }

        internal override void Initialization(XmlElement element)
        {
            base.Initialization(element);

            // Type and Contract are both required and resolved by name. _Type is set directly so
            // the Contract setter below can validate the pair and register methods with the type
            // already known.
            string value = element.TryGetAttribute(TypeAttribute);
            if (string.IsNullOrEmpty(value)) throw CreateException(ServerErrorCode.EmptyAttribute, TypeAttribute);
            _Type = ConvertToType(value);

            value = element.TryGetAttribute(ContractAttribute);
            if (string.IsNullOrEmpty(value)) throw CreateException(ServerErrorCode.EmptyAttribute, ContractAttribute);
            Contract = ConvertToType(value);

            value = element.TryGetAttribute(InstanceModeAttribute);
            // Parsed by enum member name ignoring case; an unknown name makes Enum.Parse throw
            // ArgumentException rather than a SettingException.
            if (!string.IsNullOrEmpty(value)) _InstanceMode = (InstanceRegisterMode)Enum.Parse(typeof(InstanceRegisterMode), value, true);
            // Call mode creates an object per call, so the type must have a public parameterless
            // constructor.
            if (_InstanceMode == InstanceRegisterMode.Call && _Type.GetConstructor(Type.EmptyTypes) == null)
            {
                throw CreateException(ServerErrorCode.InvalidConstructorWithCallMode, InstanceModeAttribute, _Type.FullName);
            }

            value = element.TryGetAttribute(SessionExpirationAttribute);
            int n;
            if (!string.IsNullOrEmpty(value))
            {
                // Any integer is accepted, including a negative one, which disables sessions in
                // the indexer.
                if (int.TryParse(value, out n)) _SessionExpiration = n;
                else throw CreateException(ServerErrorCode.SessionExpiration, SessionExpirationAttribute, value);
            }

            value = element.TryGetAttribute(VersionAttribute);
            if (!string.IsNullOrEmpty(value))
            {
                if (int.TryParse(value, out n)) _Version = n;
                else throw CreateException(ServerErrorCode.VersionExpiration, VersionAttribute, value);
            }
        }

        private void CheckServiceType()
        {
            // Runs from both setters and does nothing until both types are known.
            if (_Type == null || _Contract == null) return;
            if (!_Contract.IsInterface || !_Contract.IsAssignableFrom(_Type)) throw CreateException(ServerErrorCode.InvalidContract, ContractAttribute, _Contract.FullName + "\r\n" + _Type.FullName);
        }

        private Type ConvertToType(string value)
        {
            // Type.GetType resolves assembly-qualified names and names in this assembly or
            // mscorlib. Otherwise every assembly already loaded into the AppDomain is searched in
            // order, and the first match wins.
            Type ret = Type.GetType(value, false);
            if (ret != null) return ret;
            Assembly assembly;
            Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
            for (int i = 0; i < assemblies.Length; i++)
            {
                assembly = assemblies[i];
                ret = assembly.GetType(value, false);
                if (ret != null) return ret;
            }
            // The unresolved name is passed as the property name of the InvalidType exception.
            throw CreateException(ServerErrorCode.InvalidType, value);
        }

        private object NewInstance(IServer server)
        {
            // A preset instance takes precedence; otherwise Activator creates one, allowing a
            // non-public parameterless constructor.
            if (_Instance != null) return _Instance;
            return Activator.CreateInstance(_Type, true);
        }

        internal object FindInstance(IServer server)
        {
            object result;
            switch (_InstanceMode)
            {
                case InstanceRegisterMode.Default:
                    // Default mode without an InstanceCreating handler leaves the switch and falls
                    // through to the per-server cache below.
                    if (InstanceCreating != null) goto case InstanceRegisterMode.Custom;
                    break;
                case InstanceRegisterMode.Global:
                    // The lookup and insert share one lock, so concurrent first calls create only
                    // one object per type.
                    lock (globalSyncObject)
                    {
                        if (!globalInstances.TryGetValue(_Type, out result))
                        {
                            result = NewInstance(server);
                            globalInstances.Add(_Type, result);
                        }
                    }
                    return result;
                case InstanceRegisterMode.Call:
                    // Call mode ignores any preset Instance and creates a new object each time.
                    return Activator.CreateInstance(_Type, true);
                case InstanceRegisterMode.Custom:
                    // Custom mode needs a handler that returns an object; a missing handler or a
                    // null result throws.
                    if (InstanceCreating == null) throw CreateException(ServerErrorCode.UnregisteredInstanceCreating);
                    var e = new InstanceCreatingEventArgs(server);
                    InstanceCreating(this, e);
                    if (e.Instance == null) throw CreateException(ServerErrorCode.NullInstanceCreating);
                    return e.Instance;
            }
            // One instance per IServer, created on first use. For example, two servers calling the
            // same service get two objects, and repeat calls from one server reuse its object.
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

        internal Dictionary<int, ContractMethodInfo> ContractMethods
        {
            get { return _ContractMethods; }
        }

        internal byte[] MethodSyncInfosBytes
        {
            get { return _methodSyncInfosBytes; }
        }

        /// <summary>
        /// Clears only this service's per-server cache; the static cache shared by all services is
        /// cleared by ResetGlobalInstances.
        /// </summary>
        internal void ResetInstances()
        {
            lock (serverSyncObject)
            {
                serverInstances.Clear();
            }
        }

        internal static void ResetGlobalInstances()
        {
            lock (globalSyncObject)
            {
                globalInstances.Clear();
            }
        }

        Dictionary<int, ContractMethodInfo> _ContractMethods;
        byte[] _methodSyncInfosBytes;

        private void RegisterContract()
        {
            // Method ids start at 0 with the contract's own methods, then continue through each
            // interface returned by GetInterfaces. A contract with two methods that extends an
            // interface with one gives ids 0, 1 and then 2, in the order reflection reports them.
            var interfaces = _Contract.GetInterfaces();
            var methodIdent = 0;
            _ContractMethods = new Dictionary<int, ContractMethodInfo>();
            RegisterInterface(_Contract, ref methodIdent);
            foreach (var item in interfaces)
            {
                RegisterInterface(item, ref methodIdent);
            }

            // Records each method's id, name and parameter type names in the form "FullName,
            // assembly name"; a parameter of type Foo.Bar from assembly Foo gives "Foo.Bar, Foo".
            var methodSyncInfos = new List<MethodSyncInfo>();
            Type type;
            System.Reflection.MethodInfo methodInfo;
            System.Reflection.ParameterInfo[] ps;
            string[] parameterNames;
            int index;
            foreach (var item in _ContractMethods)
            {
                methodInfo = item.Value.Method;
                ps = methodInfo.GetParameters();
                parameterNames = new string[ps.Length];
                for (index = 0; index < ps.Length; index++)
                {
                    type = ps[index].ParameterType;
                    parameterNames[index] = type.FullName + ", " + type.Assembly.GetName().Name;
                }
                methodSyncInfos.Add(new MethodSyncInfo(item.Key, methodInfo.Name, parameterNames));
            }

            // Serialized once here with RemotingShare.Formatter.FastWriteBytes and exposed through
            // MethodSyncInfosBytes.
            _methodSyncInfosBytes = RemotingShare.Formatter.FastWriteBytes(methodSyncInfos);
        }

        private void RegisterInterface(Type interfaceType, ref int currentMethodIdent)
        {
            var methods = interfaceType.GetMethods();

            foreach (var method in methods)
            {
                RegisterMethod(method, ref currentMethodIdent);
            }
        }

        private void RegisterMethod(MethodInfo method, ref int currentMethodIdent)
        {
            if (method == null) return;

            var paras = method.GetParameters();
            var byRefs = new bool[paras.Length];
            // Flags ref and out parameters, whose types report IsByRef.
            for (int i = 0; i < byRefs.Length; i++) byRefs[i] = paras[i].ParameterType.IsByRef;
            // Captures the service type current at registration, and uses the running counter as
            // both the key and the method's id.
            _ContractMethods.Add(currentMethodIdent, new ContractMethodInfo(currentMethodIdent, method, byRefs, _Type));

            currentMethodIdent++;
        }

        internal override SettingException CreateException(ServerErrorCode errorCode, string propertyName, string propertyValue)
        {
            // Reads _Host._Application, so _Host must be set before anything in this object can
            // throw.
            return new SettingException(errorCode, propertyName, propertyValue) { _Application = _Host._Application, _Host = _Host, _Service = this };
        }
    }
}
