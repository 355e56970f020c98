/*
 * Extends SocketAsyncEventArgs with per-socket state: the receive and send event objects, the
 * header length of the data being sent, a busy flag read and written under lock(this), and an
 * AutoResetEvent that gates sends. InitSendMode creates the event in the signalled state. WaitOne
 * consumes the signal and Set restores it, so each Set lets one waiter through.
 */
namespace Garberex.DataComm.Net{
	using System.Net.Sockets;
	using System.Threading;
	
	namespace Async{
		/// <summary>
		/// 表示异步Socket通讯的“客户端”或“服务器端”上一个socket对象
		/// </summary>
		internal class SocketAsyncEventArgsClient : SocketAsyncEventArgs
		{	
			/// <summary>
			/// 接收数据处理对象
			/// </summary>
			internal ReceiveTranslater BufferHandler;
			/// <summary>
			/// 接收数据事件对象
			/// </summary>
			internal readonly AsyncSocketReceiveEventArgs RaiseReceiveEventArgs;
			/// <summary>
			/// 传输数据事件对象
			/// </summary>
			internal readonly AsyncSocketSendEventArgs RaiseSendEventArgs;
			/// <summary>
			/// 正在发送的数据前所加的头部长度（None 模式为 0）
			/// </summary>
			internal int SendHeadLength;
			/// <summary>
			/// 传输数据事件对象
			/// </summary>
			private AutoResetEvent SendResetEvent;
			
			private bool _IsBusy = false;
			/// <summary>
			/// 获取值，表示是否已经处于忙碌状态
			/// </summary>
			public bool IsBusy
			{
				get { lock(this){ return _IsBusy; } }
				internal set { lock(this){ _IsBusy = value; } }
			}
			/// <summary>
			/// 获取值，表示是否已经成功将此Socket连接至远程计算机
			/// </summary>
			public virtual bool IsConnected
			{
				get { return true; }
			}

			public SocketAsyncEventArgsClient()
				:base()
			{
				RaiseReceiveEventArgs	= new AsyncSocketReceiveEventArgs(this);
				RaiseSendEventArgs		= new AsyncSocketSendEventArgs(this);
			}

			/// <summary>
			/// When a flag is false, the matching readonly event object stays null for the life of
			/// the instance.
			/// </summary>
			public SocketAsyncEventArgsClient(bool createReceiveEventArgs, bool createSendEventArgs)
				:base()
			{
				if(createReceiveEventArgs) RaiseReceiveEventArgs = new AsyncSocketReceiveEventArgs(this);
				if(createSendEventArgs) RaiseSendEventArgs = new AsyncSocketSendEventArgs(this);
			}

			/// <summary>
			/// 开启传输模式，该方法由服务端调用
			/// </summary>
			public void InitSendMode()
			{
				if( SendResetEvent == null )
				{
					// Because the event starts signalled, the first WaitOne returns at once; each
					// later WaitOne blocks until Set is called.
					SendResetEvent = new AutoResetEvent(true);
				}
			}

			/// <summary>
			/// 发送等待
			/// </summary>
			public void WaitOne()
			{
				// InitSendMode must have been called first, because the event is only created
				// there.
				SendResetEvent.WaitOne();
			}
			
			/// <summary>
			/// 发送成功
			/// </summary>
			public void Set()
			{
				if(SendResetEvent!=null) SendResetEvent.Set();
			}
		}
	}
}
