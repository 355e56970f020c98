using System;
using System.Runtime.Serialization.Formatters;

namespace Garberex.DataComm.Remoting.Client
{
    /// <summary>
    /// 表示一个客户端代理协定的抽象类。
    /// </summary>
    /// <typeparam name="TChannel">协定 - <see cref="System.Type"/></typeparam>
    public abstract class ClientBase<TChannel> : IDisposable where TChannel : class
    {

        #region 属性

        private TChannel _proxy;
        /// <summary>
        /// 获取协定
        /// </summary>
        public TChannel Proxy
        {
            get
            {
                return _proxy;
            }
        }

        #endregion


        #region 构造函数

        /// <summary>
        /// <see cref="ClientBase&lt;TChannel&gt;"/> 构造函数
        /// </summary>
        public ClientBase()
        {
        }

        /// <summary>
        /// <see cref="ClientBase&lt;TChannel&gt;"/> 构造函数
        /// </summary>
        /// <param name="name">名称</param>
        public ClientBase(string name)
        {
            // Builds the proxy straight away, so an unregistered name makes the constructor throw
            // KeyNotFoundException.
            Open(name);
        }

        #endregion


        /// <summary>
        /// 打开
        /// </summary>
        /// <param name="name">名称</param>
        public void Open(string name)
        {
            // Releases any earlier proxy before replacing it. Dispose does not clear _proxy, so an
            // earlier proxy may be disposed more than once.
            Dispose();
            _proxy = ProxyFactory<TChannel>.Create(name);
        }

        /// <summary>
        /// 释放非托管资源
        /// </summary>
        public void Dispose()
        {
            // A proxy is assumed to implement IDisposable, because generated proxies derive from
            // RemotingClient.
            if (_proxy == null)
                return;
            (_proxy as IDisposable).Dispose();
        }

    }
}
