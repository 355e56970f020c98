namespace Garberex.DataComm.vRemoting.Server
{
	/// <summary> The server as RemotingApplication
	/// holds it, a remoting server that can also be opened, closed and disposed.</summary>
	internal interface _IServer : IServer, ICommunication, System.IDisposable
	{
	}
}
