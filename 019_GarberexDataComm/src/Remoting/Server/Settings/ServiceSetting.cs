/*
 * Describes one remotely exposed service: its implementation type, the interface contract it is
 * called through, how instances are supplied and how long sessions last. Assigning Contract
 * validates it against Type and numbers every contract method. This produces both the
 * ContractMethods table and a serialized list of method names and parameter types. FindInstance
 * picks or builds the object to call according to the instance mode, caching per server or per
 * implementation type. Session entries live in the static ASP.NET cache, keyed by session ID.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Web;
using System.Web.Caching;
using System.Xml;
using Garberex.Utils;

namespace Garberex.DataComm.Remoting.Server.Settings
{
    public class ServiceSetting : SettingBase
    {
        private static readonly HttpRuntime httpRuntime = new HttpRuntime();
        /// <summary>
        /// One cache is shared by every service in the process. Session keys are raw session IDs,
        /// so the same ID reaches the same entry through any service.
        /// </summary>
        public static readonly Cache Cache = HttpRuntime.Cache;

        internal HostSetting _Host;
        private Type _Contract;
        private Type _Type;
        private Object _Instance;
        private String _FullName;
        /// <summary>
        /// These defaults apply when the XML omits Version or SessionExpiration. SessionExpiration
        /// is in minutes.
        /// </summary>
        private Int32 _Version = 1;
        private Int32 _SessionExpiration = 20;
        private InstanceRegisterMode _InstanceMode;

        private Dictionary<Int32, ContractMethodInfo> _ContractMethods;
        private Byte[] _methodSyncInfosBytes;

        public HostSetting Host
        {
            get { return _Host; }
        }

        public Type Contract
        {
            get { return _Contract; }
            internal set
            {
                // Changing the contract re-validates it against Type and rebuilds the method
                // table. RegisterContract passes _Type into each ContractMethodInfo, so Type
                // should already be set.
                if (_Contract != value)
                {
                    _Contract = value;
                    CheckServiceType();
                    RegisterContract();
                }
            }
        }

        public Type Type
        {
            get { return _Type; }
            internal set
            {
                if (_Type != value)
                {
                    _Type = value;
                    CheckServiceType();
                }
            }
        }

        public Object Instance
        {
            get { return _Instance; }
            internal set { _Instance = value; }
        }

        public String FullName
        {
            get
            {
                if (_Host == null) { return String.Empty; }
                // Built once and then reused, so a later rename does not change it. A host "main"
                // and a service "Calc" give "main/Calc.v".
                if (_FullName == null) { _FullName = _Host.Name + "/" + Name + ".v"; }
                return _FullName;
            }
        }

        public Int32 Version
        {
            get { return _Version; }
        }

        public Int32 SessionExpiration
        {
            get { return _SessionExpiration; }
        }

        /// <summary>
        /// Runs whenever the cache drops an entry, for any reason, and marks the entry expired so
        /// that holders of the object can see it is gone.
        /// </summary>
        private static void SessionExpirationCallBack(String key, Object value, CacheItemRemovedReason reason)
        {
            SessionEntry entry = value as SessionEntry;
            if (entry != null) { entry.IsExpired = true; }
        }

        /// <summary>
        /// A negative SessionExpiration turns sessions off, and the indexer returns null. An
        /// unknown ID gets a new SessionEntry. With 0 the entry has no timeout (absolute expiry at
        /// DateTime.MaxValue); otherwise the timeout slides, so the default of 20 removes the entry
        /// after 20 minutes without access.
        /// </summary>
        public SessionEntry this[String sessionID]
        {
            get
            {
                if (_SessionExpiration < 0) { return null; }
                Object result = Cache.Get(sessionID);
                if (result == null)
                {
                    result = new SessionEntry();
                    if (_SessionExpiration == 0)
                    {
                        Cache.Add(sessionID, result, null, DateTime.MaxValue, Cache.NoSlidingExpiration, CacheItemPriority.Normal, SessionExpirationCallBack);
                    }
                    else
                    {
                        Cache.Add(sessionID, result, null, Cache.NoAbsoluteExpiration, TimeSpan.FromMinutes(_SessionExpiration), CacheItemPriority.Normal, SessionExpirationCallBack);
                    }
                }
                return result as SessionEntry;
            }
        }

        /// <summary>
        /// Only checks the shared cache; unlike the indexer, it never creates an entry.
        /// </summary>
        public Boolean SessionExists(String sessionID)
        {
            return Cache.Get(sessionID) != null;
        }

        public InstanceRegisterMode InstanceMode
        {
            get { return _InstanceMode; }
            internal set { _InstanceMode = value; }
        }

        internal ServiceSetting() { }

        internal override void Initialization(XmlElement element)
        {
            base.Initialization(element);
            String value = element.TryGetAttribute(TypeAttribute);
            if (String.IsNullOrEmpty(value)) { throw CreateException(ServerErrorCode.EmptyAttribute, TypeAttribute); }
            // _Type is set directly and Contract through its setter, so the contract check and
            // method numbering run once both types are known.
            _Type = this.ConvertToType(value);
            value = element.TryGetAttribute(ContractAttribute);
            if (String.IsNullOrEmpty(value)) { throw CreateException(ServerErrorCode.EmptyAttribute, ContractAttribute); }
            this.Contract = ConvertToType(value);

            value = element.TryGetAttribute(InstanceModeAttribute);
            if (!String.IsNullOrEmpty(value))
            {
                // Enum.Parse ignores case here. On an unknown mode name it throws its own
                // exception, not a SettingException.
                _InstanceMode = (InstanceRegisterMode)Enum.Parse(typeof(InstanceRegisterMode), value, true);
            }
            // Call mode builds a new object per call, so a parameterless constructor is required.
            // GetConstructor with an empty type array finds only a public one.
            if (_InstanceMode == InstanceRegisterMode.Call)
            {
                ConstructorInfo conInfo = _Type.GetConstructor(new Type[0]);
                if (conInfo == null) { throw CreateException(ServerErrorCode.InvalidConstructorWithCallMode, InstanceModeAttribute, _Type.FullName); }
            }

            Int32 i;
            value = element.TryGetAttribute(SessionExpirationAttribute);
            if (!String.IsNullOrEmpty(value))
            {
                if (Int32.TryParse(value, out i))
                {
                    _SessionExpiration = i;
                }
                else
                {
                    throw CreateException(ServerErrorCode.SessionExpiration, SessionExpirationAttribute, value);
                }
            }

            value = element.TryGetAttribute(VersionAttribute);
            if (!String.IsNullOrEmpty(value))
            {
                if (Int32.TryParse(value, out i))
                {
                    _Version = i;
                }
                else
                {
                    throw CreateException(ServerErrorCode.VersionExpiration, VersionAttribute, value);
                }
            }
        }

        private void CheckServiceType()
        {
            // Skipped until both types are known, so assigning either one alone raises no error.
            if (_Type == null || _Contract == null) { return; }
            if (!_Contract.IsInterface || !_Contract.IsAssignableFrom(_Type))
            {
                throw CreateException(ServerErrorCode.InvalidContract, ContractAttribute, _Contract.FullName + "\r\n" + _Type.FullName);
            }
        }

        private Type ConvertToType(String value)
        {
            // Type.GetType handles assembly-qualified names. An unqualified name it cannot resolve
            // falls back to a search of every loaded assembly, and a name found nowhere raises
            // InvalidType.
            Type result = Type.GetType(value, false);
            if (result != null) { return result; }

            Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
            foreach (Assembly assembly in assemblies)
            {
                result = assembly.GetType(value, false);
                if (result != null) { return result; }
            }

            throw CreateException(ServerErrorCode.InvalidType, value);
        }

        #region 实例维护

        private readonly Object serverSyncObject = new Object();
        private static readonly Object globalSyncObject = new Object();
        /// <summary>
        /// serverInstances caches one object per server for this service. globalInstances is static
        /// and keyed by implementation type, so services sharing a Type share one Global instance.
        /// </summary>
        private Dictionary<IServer, Object> serverInstances = new Dictionary<IServer, object>();
        private static readonly Dictionary<Type, Object> globalInstances = new Dictionary<Type, Object>();

        private Object NewInstance(IServer server)
        {
            // A preset instance from AddService wins over construction. Passing true lets
            // Activator use a non-public parameterless constructor.
            if (_Instance != null) { return _Instance; }
            return Activator.CreateInstance(_Type, true);
        }

        internal Object FindInstance(IServer server)
        {
            InstanceRegisterMode mode = _InstanceMode;
            // Default mode becomes Custom as soon as InstanceCreating has a handler, so
            // subscribing changes where instances come from.
            if (mode == InstanceRegisterMode.Default && InstanceCreating != null) { mode = InstanceRegisterMode.Custom; }
            switch (mode)
            {
                case InstanceRegisterMode.Global:
                    Object result;
                    lock (globalSyncObject)
                    {
                        // Checking and adding inside the lock means concurrent first calls create
                        // only one instance per type.
                        if (!globalInstances.TryGetValue(_Type, out result))
                        {
                            result = NewInstance(server);
                            globalInstances.Add(_Type, result);
                        }
                    }
                    return result;

                case InstanceRegisterMode.Call:
                    return Activator.CreateInstance(_Type, true);

                case InstanceRegisterMode.Custom:
                    // Custom mode needs a handler that sets Instance. A missing handler raises
                    // UnregisteredInstanceCreating, and a null result raises NullInstanceCreating.
                    if (InstanceCreating == null) { throw CreateException(ServerErrorCode.UnregisteredInstanceCreating); }
                    InstanceCreatingEventArgs args = new InstanceCreatingEventArgs(server);
                    InstanceCreating(this, args);
                    if (args.Instance == null) { throw CreateException(ServerErrorCode.NullInstanceCreating); }
                    return args.Instance;
            }

            // Default mode without a handler, and any mode the switch does not match, get one
            // cached object per IServer.
            Object serverResult;
            lock (serverSyncObject)
            {
                if (!serverInstances.TryGetValue(server, out serverResult))
                {
                    serverResult = NewInstance(server);
                    serverInstances.Add(server, serverResult);
                }
            }
            return serverResult;
        }

        #endregion

        #region 契约注册

        internal Dictionary<Int32, ContractMethodInfo> ContractMethods
        {
            get { return _ContractMethods; }
        }

        internal Byte[] MethodSyncInfosBytes
        {
            get { return _methodSyncInfosBytes; }
        }

        /// <summary>
        /// After a reset, the next FindInstance builds fresh objects. ResetInstances covers this
        /// service only; ResetGlobalInstances covers every Global instance.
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

        private void RegisterContract()
        {
            // Interface reflection returns only an interface's own methods, so inherited
            // interfaces are walked separately. IDs count up from 0 across all of them: a contract
            // with two methods over a base with three gives 0 and 1, then 2 to 4.
            Type[] baseInterfaces = _Contract.GetInterfaces();
            Int32 currentMethodIdent = 0;
            _ContractMethods = new Dictionary<int, ContractMethodInfo>();

            RegisterInterface(_Contract, ref currentMethodIdent);
            for (Int32 i = 0; i < baseInterfaces.Length; i++)
            {
                RegisterInterface(baseInterfaces[i], ref currentMethodIdent);
            }

            List<MethodSyncInfo> methods = new List<MethodSyncInfo>();
            {
                Type type;
                MethodInfo method;
                ParameterInfo[] parameters;
                String[] parameterTypes;
                int i;
                foreach (KeyValuePair<Int32, ContractMethodInfo> keyValue in _ContractMethods)
                {
                    method = keyValue.Value.Method;
                    parameters = method.GetParameters();
                    parameterTypes = new String[parameters.Length];
                    for (i = 0; i < parameters.Length; i++)
                    {
                        type = parameters[i].ParameterType;
                        // Each parameter is written as its full type name plus its assembly's
                        // short name, for example "Demo.Order, Demo". Ref and out parameters keep
                        // the trailing & of their by-ref type.
                        parameterTypes[i] = type.FullName + ", " + type.Assembly.GetName().Name;
                    }
                    methods.Add(new MethodSyncInfo(keyValue.Key, method.Name, parameterTypes));
                }

                // Serialized once each time the contract is assigned, and kept for
                // MethodSyncInfosBytes.
                _methodSyncInfosBytes = RemotingShare.Formatter.FastWriteBytes(methods);
            }
        }

        private void RegisterInterface(Type interfaceType, ref Int32 currentMethodIdent)
        {
            MethodInfo[] methods = interfaceType.GetMethods();
            foreach (MethodInfo method in methods)
            {
                RegisterMethod(method, ref currentMethodIdent);
            }
        }

        private void RegisterMethod(MethodInfo method, ref Int32 currentMethodIdent)
        {
            if (method == null) { return; }
            ParameterInfo[] parameters = method.GetParameters();
            // One flag per parameter, true for ref and out parameters. The flags are stored with
            // the method under its current ID before the counter advances.
            Boolean[] refArgs = new Boolean[parameters.Length];
            for (Int32 i = 0; i < refArgs.Length; i++)
            {
                refArgs[i] = parameters[i].ParameterType.IsByRef;
            }
            _ContractMethods.Add(currentMethodIdent, new ContractMethodInfo(currentMethodIdent, method, refArgs, _Type));
            currentMethodIdent++;
        }
        #endregion

        public event InstanceCreatingEventHandler InstanceCreating;


        internal override SettingException CreateException(ServerErrorCode errorCode, string propertyName, string propertyValue)
        {
            // Reads _Host._Application, so _Host must be set before any member here can raise an
            // error.
            return new SettingException(errorCode, propertyName, propertyValue) { _Application = _Host._Application, _Host = _Host, _Service = this };
        }
    }
}
