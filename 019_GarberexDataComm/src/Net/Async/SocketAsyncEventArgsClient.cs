/*
 * Extends SocketAsyncEventArgs with the state the async socket code carries per operation: a
 * receive translator, reusable receive and send event-arg objects, a header length, a lock-guarded
 * busy flag and a lazily created AutoResetEvent used as a send gate.
 */
using System.Net.Sockets;
using System.Threading;
using Garberex;

namespace Garberex.DataComm.Net.Async
{
	internal class SocketAsyncEventArgsClient : SocketAsyncEventArgs
	{
		//异步接收
		internal ReceiveTranslater BufferHandler;

		//事件参数
		internal readonly AsyncSocketReceiveEventArgs RaiseReceiveEventArgs;
		internal readonly AsyncSocketSendEventArgs RaiseSendEventArgs;

		//正在发送的数据前所加的头部长度（Full 模式为 0）
		internal int SendHeadLength;

		//同步发送信号
		private AutoResetEvent SendResetEvent;

		private bool _IsBusy;
		public bool IsBusy
		{
			get
			{
				lock (this)
				{
					return _IsBusy;
				}
			}
			internal set
			{
				lock (this)
				{
					_IsBusy = value;
				}
			}
		}

		public virtual bool IsConnected
		{
			get { return true; }
		}

		public SocketAsyncEventArgsClient()
		{
			RaiseReceiveEventArgs = new AsyncSocketReceiveEventArgs(this);
			RaiseSendEventArgs = new AsyncSocketSendEventArgs(this);
		}

		/// <summary>
		/// Either event-arg object may be left null.
		/// </summary>
		public SocketAsyncEventArgsClient(bool createReceiveEventArgs, bool createSendEventArgs)
		{
			if (createReceiveEventArgs)
				RaiseReceiveEventArgs = new AsyncSocketReceiveEventArgs(this);

			if (createSendEventArgs)
				RaiseSendEventArgs = new AsyncSocketSendEventArgs(this);
		}

		/// <summary>
		/// The gate starts signaled, so the first WaitOne passes; WaitOne needs this call first,
		/// since the event is null until then.
		/// </summary>
		public void InitSendMode()
		{
			//内部开发者要负责调用InitSendMode方法，并保证线程安全
			if (SendResetEvent == null)
				SendResetEvent = new AutoResetEvent(true);
		}

		public void WaitOne()
		{
			SendResetEvent.WaitOne();
		}

		public void Set()
		{
			if (SendResetEvent != null)
				SendResetEvent.Set();
		}
	}
}
