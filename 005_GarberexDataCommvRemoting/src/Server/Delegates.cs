namespace Garberex.DataComm.vRemoting.Server
{
	#region Client Events
	/// <summary> 处理客户方法调用时发生的事件。</summary>
	public delegate void ClientInvokedEventHandler(object sender, ClientInvokedEventArgs e);

	/// <summary> 处理客户端异常的事件的投递器。</summary>
	public delegate void ClientFailedEventHandler(object sender, ClientFailedEventArgs e);
	#endregion

	/// <summary> 处理服务器事件的投递器。</summary>
	public delegate void ServerEventHandler(object sender, ServerEventArgs e);
}
