/*
 * Wraps a channel proxy taken from the named registrations in ProxyFactory, and disposes it when
 * the client is disposed or reopened.
 */
using System;

namespace Garberex.DataComm.Remoting.Client
{
    public abstract class ClientBase<TChannel> : IDisposable
        where TChannel : class
    {
        private TChannel _proxy;

        /// <summary>
        /// 服务。
        /// </summary>
        public TChannel Proxy
        {
            get { return _proxy; }
        }

        public ClientBase()
        { }

        public ClientBase(string name)
        {
            Open(name);
        }

        public void Open(string name)
        {
            // Any proxy already held is disposed before the new one is created, so calling Open
            // again on a client replaces its connection.
            Dispose();
            _proxy = ProxyFactory<TChannel>.Create(name);
        }

        /// <summary>
        /// 销毁。
        /// </summary>
        public void Dispose()
        {
            if (_proxy == null) return;
            (_proxy as IDisposable).Dispose();
        }
    }
}
