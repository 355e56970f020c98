using System;
using System.Collections.Generic;
using System.Linq;

namespace Garberex.DataComm.Remoting.Client
{
    /// <summary>
    /// Remoting 代理工厂类。提供清晰、强类型、直观的连接创建函数接口。
    /// </summary>
    public class ProxyFactory
    {
        /// <summary>
        /// Shared by every closed ProxyFactory&lt;TChannel&gt; type. Keys ignore case, so "User"
        /// and "USER" are the same entry. Every read or write must hold RegisterDictSyncObject.
        /// </summary>
        internal static Dictionary<string, RegisterInfo> RegisterDict = new Dictionary<string, RegisterInfo>(StringComparer.OrdinalIgnoreCase);
        internal static object RegisterDictSyncObject = new object();

        private static string _Username;

        /// <summary>
        /// 获取或设置登录 Remoting 服务的名称。
        /// </summary>
        public static string Username
        {
            // Returns an empty string rather than null when no value was set. Password below works
            // the same way.
            get { return _Username ?? string.Empty; }
            set { _Username = value; }
        }

        private static string _Password;

        /// <summary>
        /// 获取或设置登录 Remoting 服务的密码。
        /// </summary>
        public static string Password
        {
            get { return _Password ?? string.Empty; }
            set { _Password = value; }
        }

        internal static string ValidUrl(string address)
        {
            if (!address.StartsWith("tcp://", StringComparison.OrdinalIgnoreCase))
                throw new ArgumentException("连接地址起始必须是“tcp://”。");

            address = address.Remove(0, 6);

            if (!address.EndsWith(".v", StringComparison.OrdinalIgnoreCase))
                throw new ArgumentException("连接地址结束必须是“.v”。");

            return address;
        }

        internal static void ThrowUnfoundRegistered(string typeName)
        {
            throw new KeyNotFoundException("类型 " + typeName + " 尚未注册！");
        }

        // ------------------------------

        public ProxyFactory()
        { }

        // ------------------------------

        /// <summary>
        /// 注册通道。
        /// </summary>
        /// <param name="name">唯一名称，不区分大小写。</param>
        /// <param name="channelType">通道类型，如：typeof(IUserService)。</param>
        /// <param name="address">地址，如：tcp://192.168.1.103:8732/Design_Time_Addresses/Garberex.Service/UserService.v。</param>
        public static RegisterInfo Register(string name, Type channelType, string address)
        {
            return Register(name, channelType, address, null, null);
        }

        /// <summary>
        /// 注册通道。
        /// </summary>
        /// <param name="name">唯一名称，不区分大小写。</param>
        /// <param name="channelType">通道类型，如：typeof(IUserService)。</param>
        /// <param name="address">地址，如：tcp://192.168.1.103:8732/Design_Time_Addresses/Garberex.Services/UserService.v。</param>
        /// <param name="username">登录 Remoting 服务的名称。</param>
        /// <param name="password">登录 Remoting 服务的密码。</param>
        public static RegisterInfo Register(string name, Type channelType, string address, string username, string password)
        {
            if (name == null)
                throw new ArgumentNullException("name");

            if (address == null)
                throw new ArgumentNullException("address");

            if (channelType == null)
                throw new ArgumentNullException("channelType");

            if (!channelType.IsInterface)
                throw new ArgumentException("通道类型必须是一个接口类型。", "channelType");

            // The return value is ignored here. The call only rejects a malformed address before
            // anything is stored.
            ValidUrl(address);

            RegisterInfo registerInfo = new RegisterInfo(name, channelType, address, username, password);

            // Assigning by indexer replaces any earlier registration under the same
            // case-insensitive name instead of throwing.
            lock (RegisterDictSyncObject)
                RegisterDict[name] = registerInfo;

            return registerInfo;
        }

        /// <summary>
        /// 查找注册的通道信息。
        /// </summary>
        /// <param name="name">名称，不区分大小写。</param>
        public static RegisterInfo Find(string name)
        {
            if (name == null)
                throw new ArgumentNullException("name");

            RegisterInfo result;
            // Returns null, not an exception, when the name is not registered.
            lock (RegisterDictSyncObject)
                RegisterDict.TryGetValue(name, out result);

            return result;
        }

        /// <summary>
        /// 刷新注册的连接。
        /// </summary>
        public static void Refresh()
        {
            // Drops every registration. Later Create calls throw KeyNotFoundException until
            // entries are registered again.
            lock (RegisterDictSyncObject)
                RegisterDict.Clear();
        }

        /// <summary>
        /// 解除注册。
        /// </summary>
        /// <param name="name">名称，不区分大小写。</param>
        /// <returns>true 表示该名称存在且被成功解除注册；否则为 false。</returns>
        public static bool Unregister(string name)
        {
            if (name == null)
                throw new ArgumentNullException("name");

            // Returns false when nothing was registered under the name.
            lock (RegisterDictSyncObject)
                return RegisterDict.Remove(name);
        }

        /// <summary>
        /// 根据指定的名称创建通道实例。
        /// </summary>
        /// <param name="name">名称，不区分大小写。</param>
        public static object CreateObject(string name)
        {
            if (name == null)
                throw new ArgumentNullException("name");

            // Unlike Find, a missing name here raises KeyNotFoundException through
            // ThrowUnfoundRegistered.
            RegisterInfo registerInfo = Find(name);
            if (registerInfo == null)
                ThrowUnfoundRegistered(name);

            return registerInfo.CreateInstance();
        }

        /// <summary>
        /// 根据 RegisterInfo 中包含的信息创建通道实例。
        /// </summary>
        public static object CreateObject(RegisterInfo registerInfo)
        {
            if (registerInfo == null)
                throw new ArgumentNullException("registerInfo");

            return registerInfo.CreateInstance();
        }

        /// <summary>
        /// 销毁由 <see cref="CreateObject(string)"/> 方法创建的对象实例。
        /// </summary>
        public static void Destroy(object channel)
        {
            (channel as IDisposable).Dispose();
        }
    }

    /// <summary>
    /// Remoting 通用代理工厂类。
    /// </summary>
    public class ProxyFactory<TChannel> : ProxyFactory
        where TChannel : class
    {
        /// <summary>
        /// Each closed generic type holds its own value, for example typeof(IUserService) inside
        /// ProxyFactory&lt;IUserService&gt;.
        /// </summary>
        private static readonly Type ChannelType = typeof(TChannel);

        // ------------------------------

        /// <summary>
        /// 创建通道连接。
        /// </summary>
        public static TChannel Create()
        {
            var type = typeof(TChannel);
            RegisterInfo registerInfo = null;
            // Looks up by interface type, not by name. If the same interface was registered under
            // several names, it takes whichever matching entry the dictionary enumerates first.
            // The Count check only skips the scan when the table is empty.
            lock (ProxyFactory.RegisterDictSyncObject)
            {
                if (ProxyFactory.RegisterDict.Count > 0)
                    registerInfo = ProxyFactory.RegisterDict.Values.FirstOrDefault(r => r.ChannelType == type);
            }

            if (registerInfo == null)
                ProxyFactory.ThrowUnfoundRegistered(type.FullName);

            // The cast with "as" gives null, not an exception, if the created instance does not
            // implement TChannel.
            return registerInfo.CreateInstance() as TChannel;
        }

        /// <summary>
        /// 创建通道连接。
        /// </summary>
        /// <param name="name">名称，不区分大小写。</param>
        public static TChannel Create(string name)
        {
            // Same lookup as CreateObject(string), so an unknown name throws, while a type
            // mismatch gives null.
            return CreateObject(name) as TChannel;
        }

        /// <summary>
        /// 根据注册信息创建通道连接。
        /// </summary>
        /// <param name="registerInfo">注册信息。</param>
        public static TChannel Create(RegisterInfo registerInfo)
        {
            return CreateObject(registerInfo) as TChannel;
        }

        // ------------------------------

        /// <summary>
        /// 注册连接。
        /// </summary>
        /// <param name="address">连接地址。</param>
        public static RegisterInfo Register(string address)
        {
            // Uses the interface's full type name as the registry key. For example,
            // Create("Garberex.Services.IUserService") would then find this entry.
            return Register(ChannelType.FullName, ChannelType, address, null, null);
        }

        /// <summary>
        /// 注册连接。
        /// </summary>
        /// <param name="name">不区分大小写。</param>
        /// <param name="address">连接地址。</param>
        public static RegisterInfo Register(string name, string address)
        {
            return Register(name, ChannelType, address, null, null);
        }

        /// <summary>
        /// 注册连接。
        /// </summary>
        /// <param name="name">不区分大小写。</param>
        /// <param name="address">连接地址。</param>
        /// <param name="username">登录名称。</param>
        /// <param name="password">登录密码。</param>
        public static RegisterInfo Register(string name, string address, string username, string password)
        {
            return Register(name, ChannelType, address, username, password);
        }

        // ------------------------------

        public static void Remote(Action<TChannel> action)
        {
            TChannel proxy = null;
            // The proxy is disposed even when the action throws. If Create itself throws, proxy is
            // still null and nothing is disposed.
            try
            {
                proxy = Create();
                action(proxy);
            }
            finally
            {
                if (proxy != null)
                    (proxy as IDisposable).Dispose();
            }
        }

        public static TResult Remote<TResult>(Func<TChannel, TResult> func)
        {
            // Same create, run and dispose pattern as Remote(Action), except that the function's
            // result is returned after the proxy has been disposed.
            TChannel proxy = null;
            try
            {
                proxy = Create();
                return func(proxy);
            }
            finally
            {
                if (proxy != null)
                    (proxy as IDisposable).Dispose();
            }
        }
    }
}
