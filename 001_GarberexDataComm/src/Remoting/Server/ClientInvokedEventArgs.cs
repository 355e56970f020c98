/*
 * Carries a remote call's result to event handlers through a weak reference, so the args do not
 * keep it alive. Result returns null once the result has been collected.
 */
using System;

namespace Garberex.DataComm.Remoting.Server
{
	/// <summary>
	/// 远程服务器接收客户端调用后，在事件中返回的事件参数。
	/// 该事件参数中包含客户端请求对象的远程调用结果。
	/// </summary>
	public class ClientInvokedEventArgs : EventArgs
	{
		private WeakReference _Return; 
		/// <summary>
		/// 获取当前请求的结果对象
		/// </summary>
		public RemotingResult Result
		{
			get
			{
				if ((_Return != null) && _Return.IsAlive)
				{
					return _Return.Target as RemotingResult;
				}
				else return null;
			}
		}


		public ClientInvokedEventArgs(RemotingResult result)
		{
			_Return = new WeakReference(result);
		}
	}
}
