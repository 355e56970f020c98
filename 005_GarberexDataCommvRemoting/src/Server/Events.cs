using System;
using System.Net.Sockets;

namespace Garberex.DataComm.vRemoting.Server
{
	#region Client Events

	/// <summary> 表示发生客户方法调用时的参数类型。</summary>
	/// <seealso cref="_IServer"/>
	public class ClientInvokedEventArgs : EventArgs
	{
		/// <summary>
		/// Held weakly, so these args do not keep the result array alive. ReturnParameters gives
		/// null once the array has been collected.
		/// </summary>
		private System.WeakReference _ReturnParameters;
		/// <summary> 获取参数结果列表。索引从 0 开始，依次为函数返回值与输入输出参数值。</summary>
		public object[] ReturnParameters
		{
			get
			{
				if (_ReturnParameters != null && _ReturnParameters.IsAlive)
				{
					return _ReturnParameters.Target as object[];
				}
				return null;
			}
		}

		/// <summary> 构造 ClientInvokedEventArgs。</summary>
		public ClientInvokedEventArgs(object[] returnParameters)
		{
			_ReturnParameters = new WeakReference(returnParameters);
		}
	}

	/// <summary> 表示客户端异常事件参数。</summary>
	/// <seealso cref="TcpServer"/>
	public class ClientFailedEventArgs : ExceptionEventArgs
	{
		/// <summary>
		/// Defaults to false. A handler sets it to ask that this client connection be ended.
		/// </summary>
		private bool _TerminateConnection = false;
		/// <summary> 指示是否要终止客户端连接。</summary>
		public bool TerminateConnection
		{
			get { return _TerminateConnection; }
			set { _TerminateConnection = value; }
		}

		/// <summary> 构造 ClientFailedEventArgs 类型。</summary>
		/// <param name="e"> 异常参数。</param>
		public ClientFailedEventArgs(Exception e)
			: base(e)
		{ }
	}

	#endregion
}
