/*
 * Keeps a lock-guarded stack of SocketAsyncEventArgsServer objects, filled to capacity at
 * construction, so connections and sends reuse args and their send partners instead of allocating
 * them. Each object built by Create has the same Completed handler on both its receive args and
 * its paired SendAsyncEventArgs. Pop never blocks; on an empty stack it builds a new object. Push
 * resets the client identity, buffers, sockets, tokens and busy flags, and reopens the send gate
 * before the object can be handed out again.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;

namespace Garberex.DataComm.Net.Async
{
	/// <summary>
	/// 对象池：套接字异步参数池
	/// </summary>
	internal sealed class SocketAsyncEventArgsPool
	{
		/// <summary>
		/// 套接字异步参数池
		/// </summary>
		private Stack<SocketAsyncEventArgsServer> pool;

		private EventHandler<SocketAsyncEventArgs> completed;

		private AsyncSocketServer _socketServer;

		/// <summary>
		/// 初始化异步套接字参数池指定最大容量
		/// </summary>
		/// <param name="capacity">容量</param>
		public SocketAsyncEventArgsPool(AsyncSocketServer socketServer, int capacity, EventHandler<SocketAsyncEventArgs> completed)
		{
			pool = new Stack<SocketAsyncEventArgsServer>(capacity);
			this.completed = completed;

			_socketServer = socketServer;

			for (int i = 0; i < capacity; i++)
			{
				pool.Push(Create());
			}
		}

		private SocketAsyncEventArgsServer Create()
		{
			var sendAndRecived = new SocketAsyncEventArgsServer(_socketServer);
			sendAndRecived.BufferHandler = new ReceiveTranslater(_socketServer);
			sendAndRecived.Completed += completed;
			sendAndRecived.SendAsyncEventArgs.Completed += completed;
			return sendAndRecived;
		}

		/// <summary>
		/// 异步套接字参数池数量
		/// </summary>
		public int Count
		{
			get
			{
				lock (pool)
				{
					return pool.Count;
				}
			}
		}

		/// <summary>
		/// 从对象池返回一个可用对象
		/// </summary>
		/// <returns>可用对象</returns>
		public SocketAsyncEventArgsServer Pop()
		{
			SocketAsyncEventArgsServer rValue;

			lock (pool)
			{
				if (pool.Count == 0)
				{
					// The pool grows on demand; StartAccept's semaphore caps accepts, but SendTo
					// also pops here.
					rValue = Create();
				}
				else
				{
					rValue = pool.Pop();
				}
			}

			return rValue;
		}

		/// <summary>
		/// 将不再使用的 对象插入对象池
		/// </summary>
		/// <param name="item">释放的对象</param>
		public void Push(SocketAsyncEventArgsServer item)
		{
			if (item == null)
				throw new ArgumentNullException("item");

			item.ClientInfo.RejectClient();

			if (item.RaiseReceiveEventArgs != null)
				item.RaiseReceiveEventArgs.Clear();

			// Detaches the buffer; the server frees its global-buffer segment before pushing.
			item.SetBuffer(null, 0, 0);
			item.AcceptSocket = null;
			item.UserToken = null;
			item.IsBusy = false;

			item.RaiseReceiveEventArgs.Tag = null;
			item.RaiseSendEventArgs.Tag = null;

			item.SendAsyncEventArgs.AcceptSocket = null;
			item.SendAsyncEventArgs.SetBuffer(null, 0, 0);
			item.SendAsyncEventArgs.UserToken = null;
			item.SendAsyncEventArgs.IsBusy = false;
            // Leaves the send gate signaled so the next user's first wait does not block.
            item.SendAsyncEventArgs.Set();

			lock (pool)
			{
				pool.Push(item);
			}
		}
	}
}
