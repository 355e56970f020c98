namespace Garberex.DataComm.vRemoting.Server.Settings
{
	/// <summary> 实例创建时处理事件的的投递器的类型。</summary>
	public delegate void InstanceCreatingEventHandler(object sender, InstanceCreatingEventArgs e);
}
