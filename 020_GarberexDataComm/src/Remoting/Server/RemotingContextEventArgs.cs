/*
 * Event data that carries one remote application's communication context. The context is fixed
 * when the object is built and is read back through Context; there is no setter, so handlers
 * cannot replace it.
 */
using System;
using System.Net.Sockets;

namespace Garberex.DataComm.Remoting.Server
{
    /// <summary>
    /// 表示远程应用程序的通信环境的事件数据。
    /// </summary>
    public class RemotingContextEventArgs : EventArgs
    {
        private RemotingContext _Context;
        /// <summary>
        /// 获取远程应用程序的通信环境。
        /// </summary>
        public RemotingContext Context
        {
            get { return _Context; }
        }

        /// <summary>
        /// 由指定的通信环境实例化 Garberex.DataComm.Remoting.Server.RemotingContextEventArgs 类的新实例。
        /// </summary>
        /// <param name="context">远程应用程序的通信环境。</param>
        public RemotingContextEventArgs(RemotingContext context)
        {
            _Context = context;
        }
    }
}
