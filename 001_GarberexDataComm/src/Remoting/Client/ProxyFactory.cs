using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Remoting.Channels;
using Garberex.Utility;

namespace Garberex.DataComm.Remoting.Client
{
    /// <summary>
    /// 表示应用程序的远程通道对象创建工厂。
    /// </summary>
    public static class ProxyFactory
    {
        /// <summary>
        /// Names are compared without case, so "Orders" and "orders" refer to the same entry.
        /// </summary>
        private static Dictionary<string, RegisterInfo> RegisterDict = new Dictionary<string, RegisterInfo>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Guards every read and write of RegisterDict, since a Dictionary is not safe for
        /// concurrent writes.
        /// </summary>
        private static object RegisterDictSyncObject = new object();

        private static string _Username;



        /// <summary>
        /// 获取或设置当前远程调用使用的用户名称。
        /// </summary>
        public static string Username
        {
            // Never returns null: an unset or null-assigned name reads as an empty string.
            get { return _Username == null ? string.Empty : _Username; }
            set { _Username = value; }
        }

        private static string _Password;
        /// <summary>
        /// 获取或设置当前远程调用使用的用户密码。
        /// </summary>
        public static string Password
        {
            // As with Username, a null password reads as an empty string.
            get { return _Password == null ? string.Empty : _Password; }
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

        #region 注册

        /// <summary>
        /// 以指定的连接地址注册关联的通道并返回注册信息。
        /// </summary>
        /// <typeparam name="TChannel">指定的代理类型。</typeparam>
        public static RegisterInfo Register<TChannel>(string address)
        {
            // The type's full name becomes the registration key, so Find and Create by name need
            // that same string.
            var type = typeof(TChannel);
            return Register(type.FullName, type, address, null, null);
        }

        /// <summary>
        /// 以指定的键名和通道类型注册关联的指定连接地址通道并返回注册信息。
        /// </summary>
        /// <typeparam name="TChannel">指定的代理类型。</typeparam>
        public static RegisterInfo Register<TChannel>(string name, string address) where TChannel : class
        {
            return Register(name, typeof(TChannel), address, null, null);
        }
        /// <summary>
        /// 以指定的键名、通道类型、用户名及密码注册关联的指定连接地址通道并返回注册信息。
        /// </summary>
        /// <typeparam name="TChannel">指定的代理类型。</typeparam>
        public static RegisterInfo Register<TChannel>(string name, string address, string username, string password) where TChannel : class
        {
            return Register(name, typeof(TChannel), address, username, password);
        }

        /// <summary>
        /// 以指定的键名和通道类型注册关联的指定连接地址通道并返回注册信息。
        /// </summary>
        public static RegisterInfo Register(string name, Type channelType, string address)
        {
            return Register(name, channelType, address, null, null);
        }
        /// <summary>
        /// 以指定的键名、通道类型、用户名及密码注册关联的指定连接地址通道并返回注册信息。
        /// </summary>
        public static RegisterInfo Register(string name, Type channelType, string address, string username, string password)
        {
            // All checks run before the lock is taken, so a bad argument leaves the table
            // unchanged.
            if (name == null) throw new ArgumentNullException("name");
            if (address == null) throw new ArgumentNullException("address");
            if (channelType == null) throw new ArgumentNullException("channelType");
            if (!channelType.IsInterface) throw new ArgumentException("通道类型必须是一个接口类型。", "channelType");
            ValidUrl(address);

            var registerInfo = new RegisterInfo(name, channelType, address, username, password);

            lock (RegisterDictSyncObject)
            {
                // Indexer assignment replaces an existing entry with the same name instead of
                // throwing on a duplicate.
                RegisterDict[name] = registerInfo;
            }
            return registerInfo;
        }
        /// <summary>
        /// 查找指定字符串名的已注册通道的注册信息。
        /// </summary>
        /// <param name="name">已注册通道的键名称。</param>
        public static RegisterInfo Find(string name)
        {
            if (name == null) throw new ArgumentNullException("name");
            RegisterInfo registerInfo;
            lock (RegisterDictSyncObject)
            {
                // A name that is not present leaves registerInfo null, and the caller gets null
                // rather than an exception.
                RegisterDict.TryGetValue(name, out registerInfo);
            }
            return registerInfo;
        }

        /// <summary>
        /// 刷新当前已进行的通道注册。
        /// </summary>
        public static void Refresh()
        {
            lock (RegisterDictSyncObject)
            {
                RegisterDict.Clear();
            }
        }
        /// <summary>
        /// 注消指定字符串名称的已注册通道。
        /// </summary>
        /// <param name="name">已注册通道的键名称。</param>
        public static bool Unregister(string name)
        {
            if (name == null) throw new ArgumentNullException("name");
            lock (RegisterDictSyncObject)
            {
                // Returns false when no entry had that name.
                return RegisterDict.Remove(name);
            }
        }

        #endregion

        #region 创建

        /// <summary>
        /// 创建一个内部通道对象实例。
        /// </summary>
        /// <typeparam name="TChannel">指定的内部通道类型。</typeparam>
        public static TChannel Create<TChannel>() where TChannel : class
        {
            Type type = typeof(TChannel);

            RegisterInfo registerInfo = null;
            lock (RegisterDictSyncObject)
            {
                if (RegisterDict.Count > 0)
                    registerInfo = RegisterDict.Values.FirstOrDefault(r => r.ChannelType == type);
            }

            if (registerInfo == null)
                throw new KeyNotFoundException("类型 " + type.FullName + " 尚未注册！");

            // The as cast yields null rather than throwing if CreateInstance returns an object
            // that is not a TChannel.
            return registerInfo.CreateInstance() as TChannel;
        }

        /// <summary>
        /// 以指定的键名称创建一个内部通道对象实例。
        /// </summary>
        /// <typeparam name="TChannel">指定的内部通道类型。</typeparam>
        public static TChannel Create<TChannel>(string name) where TChannel : class
        {
            if (name == null) throw new ArgumentNullException("name");
            Type type = typeof(TChannel);

            RegisterInfo registerInfo;
            lock (RegisterDictSyncObject)
            {
                // Find takes the same lock again; Monitor locks are re-entrant on one thread, so
                // this nesting does not block.
                registerInfo = Find(name);
            }

            if (registerInfo != null)
                return registerInfo.CreateInstance() as TChannel;
            
            // The message names TChannel, although the lookup was done by name.
            throw new KeyNotFoundException("类型 " + type.FullName + " 尚未注册！");
        }

        /// <summary>
        /// 以指定已注册的通道信息创建一个内部通道对象实例。
        /// </summary>
        /// <typeparam name="TChannel">指定的内部通道类型。</typeparam>
        /// <param name="registerInfo">指定的已注册的通道。</param>
        public static TChannel Create<TChannel>(RegisterInfo registerInfo) where TChannel : class
        {
            if (registerInfo == null)
                throw new ArgumentNullException("registerInfo");
            return registerInfo.CreateInstance() as TChannel;
        }
        /// <summary>
        /// 释放指定的内部通道。
        /// </summary>
        /// <param name="channel">指定的内部通道实例。</param>
        public static void Destroy(object channel)
        {
            (channel as IDisposable).Dispose();
        }

        #endregion

    }
}
