using System.Net.Sockets;

namespace Garberex.DataComm.Net.Async
{
	/// <summary>
	/// Socket监听、断开、连接事件参数类
	/// </summary>
	public class AsyncSocketServerEventArgs : AsyncSocketEventArgs
	{
        /// <summary>
        /// Captures the client's IRemote at construction. That object is reused with its pooled
        /// args, so its Guid and UserToken reset after disconnect.
        /// </summary>
        private IRemote _ClientInfo;
        public IRemote ClientInfo
		{
			get { return _ClientInfo; }
		}

		/// <summary>
		/// 实例化 Socket监听、断开、连接事件参数类
		/// </summary>
		/// <param name="asyncEventArgs">Accept/Disconnect 套接字操作相关的 SocketAsyncEventArg 对象</param>
		internal AsyncSocketServerEventArgs(SocketAsyncEventArgsServer asyncEventArgs)
			: base(asyncEventArgs)
		{
			_ClientInfo = asyncEventArgs.ClientInfo;
		}
	}
}
