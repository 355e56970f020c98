/*
 * Keeps a process-wide table of named service registrations and turns them into proxy objects for
 * interface contracts. Register checks the address and stores a RegisterInfo under its name,
 * replacing any earlier entry with that name. Find, Unregister and Refresh read or change the same
 * table under one shared lock. The Create and CreateObject methods look up a registration and call
 * its CreateInstance, which builds the proxy. The generic subclass fixes the interface type so
 * callers can register and create by type alone, and its Remote methods wrap one call in
 * create-then-dispose.
 */
using System;
using System.Linq;
using System.Reflection.Emit;
using System.Collections.Generic;

namespace Garberex.DataComm.Remoting.Client
{
    /// <summary>
    /// 提供代理创建类
    /// </summary>
    [CLSCompliant(false)]
    public class ProxyFactory
    {

        #region 属性

        /// <summary>
        /// 用户名
        /// </summary>
        public static string Username
        {
            get
            {
                // Returns an empty string rather than null when no name has been set; Password
                // behaves the same way.
                return _Username == null ? string.Empty : _Username;
            }
            set
            {
                _Username = value;
            }
        }
        private static string _Username;

        /// <summary>
        /// 密码
        /// </summary>
        public static string Password
        {
            get
            {
                return _Password == null ? string.Empty : _Password;
            }
            set
            {
                _Password = value;
            }
        }
        private static string _Password;

        #endregion


        /// <summary>
        /// Registrations keyed by service name and compared without regard to case, so "Calc" and
        /// "calc" name the same entry. Every read or write goes through RegisterDictSyncObject.
        /// </summary>
        internal static Dictionary<string, RegisterInfo> RegisterDict = new Dictionary<string, RegisterInfo>(StringComparer.OrdinalIgnoreCase);
        internal static object RegisterDictSyncObject = new object();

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

        /// <summary>
        /// 注册服务类型
        /// </summary>
        /// <param name="name">服务名称</param>
        /// <param name="channelType">通道类型：可由接口引用</param>
        /// <param name="address">网络地址</param>
        /// <returns>注册信息 - <see cref="RegisterInfo"/></returns>
        public static RegisterInfo Register(string name, Type channelType, string address)
        {
            // Registers without credentials by passing null for both; the RegisterInfo properties
            // later report these as empty strings.
            return Register(name, channelType, address, null, null);
        }

        /// <summary>
        /// 注册服务类型
        /// </summary>
        /// <param name="name">服务名称</param>
        /// <param name="channelType">通道类型：可由接口引用</param>
        /// <param name="address">网络地址</param>
        /// <param name="username">用户名</param>
        /// <param name="password">密码</param>
        /// <returns>注册信息 - <see cref="RegisterInfo"/></returns>
        public static RegisterInfo Register(string name, Type channelType, string address, string username, string password)
        {
            #region 异常检查

            if (name == null)
                throw new ArgumentNullException("name");
            if (address == null)
                throw new ArgumentNullException("address");
            if (channelType == null)
                throw new ArgumentNullException("channelType");
            // Only interfaces are accepted because the proxy built later is a new class that
            // implements the channel type.
            if (!channelType.IsInterface)
                throw new ArgumentException("通道类型必须是一个接口类型。", "channelType");

            #endregion

            // Called here only so that a bad address throws. The stored RegisterInfo keeps the
            // address as given, scheme and suffix included.
            ValidUrl(address);

            var registerInfo = new RegisterInfo(name, channelType, address, username, password);

            // The indexer assignment replaces any registration already stored under the same name
            // rather than throwing.
            lock (RegisterDictSyncObject)
                RegisterDict[name] = registerInfo;
            return registerInfo;
        }

        /// <summary>
        /// 查找服务类型
        /// </summary>
        /// <param name="name">服务名称</param>
        /// <returns>服务类型 - <see cref="RegisterInfo"/></returns>
        public static RegisterInfo Find(string name)
        {
            #region 异常检查

            if (name == null)
                throw new ArgumentNullException("name");

            #endregion

            RegisterInfo registerInfo;
            lock (RegisterDictSyncObject)
                RegisterDict.TryGetValue(name, out registerInfo);
            return registerInfo;
        }

        /// <summary>
        /// 清空所有注册信息
        /// </summary>
        public static void Refresh()
        {
            lock (RegisterDictSyncObject)
                RegisterDict.Clear();
        }

        /// <summary>
        /// 取消服务类型的注册
        /// </summary>
        /// <param name="name">服务名称</param>
        /// <returns>true 取消成功，false 没有注册</returns>
        public static bool Unregister(string name)
        {
            #region 异常检查

            if (name == null)
                throw new ArgumentNullException("name");

            #endregion

            bool result;
            lock (RegisterDictSyncObject)
                result = RegisterDict.Remove(name);
            return result;
        }

        /// <summary>
        /// 创建对象
        /// </summary>
        /// <param name="name">服务名称</param>
        /// <returns>对象</returns>
        public static object CreateObject(string name)
        {
            #region 异常检查

            if (name == null)
                throw new ArgumentNullException("name");
            #endregion

            // An unknown name ends in a KeyNotFoundException from ThrowUnfoundRegistered, so
            // CreateInstance is only reached with a registration.
            var registerInfo = Find(name);
            if (registerInfo == null)
                ThrowUnfoundRegistered(name);
            return registerInfo.CreateInstance();
        }

        /// <summary>
        /// 创建对象
        /// </summary>
        /// <param name="registerInfo">注册信息</param>
        /// <returns>对象</returns>
        public static object CreateObject(RegisterInfo registerInfo)
        {
            #region 异常检查

            if (registerInfo == null)
                throw new ArgumentNullException("registerInfo");

            #endregion

            // Bypasses the table, so a RegisterInfo built directly with its constructor can be
            // used without registering it.
            return registerInfo.CreateInstance();
        }

        /// <summary>
        /// 销毁对象
        /// </summary>
        /// <param name="channel">对象实例</param>
        public static void Destroy(object channel)
        {
            (channel as IDisposable).Dispose();
        }


    }


    /// <summary>
    /// 泛型的客户端通道工厂以创建服务通道实例
    /// </summary>
    /// <typeparam name="TChannel">通道类型</typeparam>
    public class ProxyFactory<TChannel> : ProxyFactory where TChannel : class
    {

        /// <summary>
        /// Resolved once for each closed generic type, so each TChannel has its own copy.
        /// </summary>
        private readonly static Type ChannelType = typeof(TChannel);

        #region Create

        /// <summary>
        /// 创建服务
        /// </summary>
        /// <returns>对象</returns>
        public static TChannel Create()
        {
            RegisterInfo registerInfo = null;
            var type = ChannelType;
            // Picks the first registration whose channel type is exactly TChannel. When several
            // names are registered for it, which one is picked depends on the dictionary's
            // enumeration order. An empty table leaves registerInfo null, which leads to a
            // KeyNotFoundException naming the type.
            lock (ProxyFactory.RegisterDictSyncObject)
                if (ProxyFactory.RegisterDict.Count > 0)
                    registerInfo = (from r in ProxyFactory.RegisterDict.Values where r.ChannelType == type select r).First();
            if (registerInfo == null)
                ProxyFactory.ThrowUnfoundRegistered(type.FullName);
            // The as cast yields null rather than throwing if the created object does not
            // implement TChannel.
            return registerInfo.CreateInstance() as TChannel;
        }

        /// <summary>
        /// 创建服务
        /// </summary>
        /// <param name="name">服务名称</param>
        /// <returns>对象</returns>
        public static TChannel Create(string name)
        {
            return CreateObject(name) as TChannel;
        }

        /// <summary>
        /// 创建服务
        /// </summary>
        /// <param name="registerInfo">注册信息</param>
        /// <returns>对象</returns>
        public static TChannel Create(RegisterInfo registerInfo)
        {
            return CreateObject(registerInfo) as TChannel;
        }

        #endregion

        #region Register

        /// <summary>
        /// 注册服务类型
        /// </summary>
        /// <param name="address">网络地址：如 tcp://127.0.0.1:10099.v</param>
        /// <returns>注册信息 - <see cref="RegisterInfo"/></returns>
        public static RegisterInfo Register(string address)
        {
            // Uses the interface's full name as the registration name, so a contract Demo.ICalc is
            // stored under "Demo.ICalc".
            return ProxyFactory.Register(ChannelType.FullName, ChannelType, address, null, null);
        }

        /// <summary>
        /// 注册服务类型
        /// </summary>
        /// <param name="name">服务名称</param>
        /// <param name="address">网络地址：如 tcp://127.0.0.1:10099.v</param>
        /// <returns>注册信息 - <see cref="RegisterInfo"/></returns>
        public static RegisterInfo Register(string name, string address)
        {
            return ProxyFactory.Register(name, ChannelType, address, null, null);
        }

        /// <summary>
        /// 注册服务类型
        /// </summary>
        /// <param name="name">服务名称</param>
        /// <param name="address">网络地址：如 tcp://127.0.0.1:10099.v</param>
        /// <param name="username">用户名</param>
        /// <param name="password">密码</param>
        /// <returns>注册信息 - <see cref="RegisterInfo"/></returns>
        public static RegisterInfo Register(string name, string address, string username, string password)
        {
            return ProxyFactory.Register(name, ChannelType, address, username, password);
        }

        #endregion

        /// <summary>
        /// 快速执行，执行完成后自动给实例销毁
        /// </summary>
        /// <param name="action">代理操作</param>
        public static void Remote(Action<TChannel> action)
        {
            // Starts as null so the finally block can tell whether Create failed before any
            // channel existed.
            TChannel channel = null;
            try
            {
                channel = ProxyFactory<TChannel>.Create();
                action(channel);
            }
            finally
            {
                // Disposes the channel whether the action returned or threw, so each Remote call
                // uses a fresh proxy that lives only for that call.
                if (channel != null)
                    (channel as IDisposable).Dispose();
            }
        }

        /// <summary>
        /// 快速执行，执行完成后自动给实例销毁
        /// </summary>
        /// <param name="func">代理操作</param>
        /// <typeparam name="TResult">返回结果 - <see cref="System.Object"/></typeparam>
        public static TResult Remote<TResult>(Func<TChannel, TResult> func)
        {
            TChannel channel = null;
            try
            {
                channel = ProxyFactory<TChannel>.Create();
                // The result is computed first; the channel is then disposed once func returns or
                // throws.
                var result = func(channel);
                return result;
            }
            finally
            {
                if (channel != null)
                    (channel as IDisposable).Dispose();
            }
        }


    }
}
