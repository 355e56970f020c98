using System;

namespace Garberex.DataComm.vRemoting.Client
{
	/// <summary> 表示一个客户端基类。</summary>
	/// <typeparam name="TChannel">客户端的代理接口类。</typeparam>
	public abstract class ClientBase<TChannel> : IDisposable where TChannel : class
	{
		private TChannel _proxy;
		/// <summary> 客户端的代理接口。</summary>
		public TChannel Proxy
		{
			get { return _proxy; }
		}

		/// <summary> 初始化 ClientBase 类的新实例。</summary>
		public ClientBase() { }

		/// <summary> 使用 URL 初始化 ClientBase 类的新实例。</summary>
		/// <param name="url">服务的地址。</param>
		public ClientBase(string url)
		{
			Open(url);
		}

		/// <summary> 打开对客户端的会话。</summary>
		/// <param name="url">请求服务的地址。</param>
		public void Open(string url)
		{
			// Releases the proxy from an earlier Open before replacing it, so reopening with a new
			// URL does not leave the previous proxy undisposed.
			Dispose();
			_proxy = ProxyFactory.Create<TChannel>(url);
		}

		#region IDisposable Members

		/// <summary> 释放由 ClientBase 占用的资源。</summary>
		public void Dispose()
		{
			TChannel proxy = this._proxy;
			// Nothing to release until Open has created a proxy.
			if (object.ReferenceEquals(proxy, null))
				return;

			(proxy as IDisposable).Dispose();
		}
		#endregion
	}
}
