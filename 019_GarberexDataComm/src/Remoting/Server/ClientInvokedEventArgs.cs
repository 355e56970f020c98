/*
 * Event data for a completed server-side call that holds the result only weakly, so the event data
 * does not keep it alive; Result returns null once it has been collected.
 */
using System;

namespace Garberex.DataComm.Remoting.Server
{
    /// <summary>
    /// 提供在服务端指示已经调用契约方法事件的数据。
    /// </summary>
    public class ClientInvokedEventArgs : EventArgs
    {
        private WeakReference _Return;

        /// <summary>
        /// 服务端该通道连接到达的调用和返回结果。
        /// </summary>
        public RemotingResult Result
        {
            get
            {
                if (_Return != null && _Return.IsAlive)
                    return _Return.Target as RemotingResult;
                return null;
            }
        }

        /// <summary>
        /// 初始化 ClientInvokedEventArgs 类的新实例。
        /// </summary>
        public ClientInvokedEventArgs(RemotingResult result)
        {
            // A weak reference lets the result be garbage-collected even while this event data is
            // still referenced.
            _Return = new WeakReference(result);
        }
    }
}
