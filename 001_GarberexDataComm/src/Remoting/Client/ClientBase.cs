/*
 * Base for typed client wrappers that hold one channel proxy, obtained from ProxyFactory by
 * registered name. The wrapper disposes the proxy when the wrapper itself is disposed or reopened.
 * Dispose casts the proxy to IDisposable, so the proxy is expected to implement that interface.
 */
using System;
using System.Reflection.Emit;

namespace Garberex.DataComm.Remoting.Client
{
    public abstract class ClientBase<TChannel> : IDisposable
        where TChannel : class
    {
        /// <summary>
        /// 当前通道对象。
        /// </summary>
        private TChannel _proxy;
        /// <summary>
        /// 获取当前通道对象。
        /// </summary>
        public TChannel Proxy { get { return _proxy; } }

        public ClientBase() { }
        /// <summary>
        /// 以指定的通道注册信息名称初始化 ClientBase 的新实例。
        /// </summary>
        /// <param name="name">已注册通道的名称。</param>
        public ClientBase(string name)
        {
            // Opening in the constructor means a name that is not registered makes construction
            // throw KeyNotFoundException.
            Open(name);
        }

        /// <summary>
        /// 以指定的通道注册信息名称，在当前环境中初始化并登录到远程服务中。
        /// </summary>
        /// <param name="name">已注册通道的名称。</param>
        public void Open(string name)
        {
            // Any proxy already held is disposed before the factory is asked for a new one, so
            // reopening under another name releases the old channel first.
            Dispose();
            _proxy = ProxyFactory.Create<TChannel>(name);
        }

        /// <summary>
        /// 关闭当前的连接并释放所有相关资源。
        /// </summary>
        public void Dispose()
        {
            if (_proxy == null)
                return;
            (_proxy as IDisposable).Dispose();
        }
    }
}
