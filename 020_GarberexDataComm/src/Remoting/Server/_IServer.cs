namespace Garberex.DataComm.Remoting.Server
{
    /// <summary>
    /// The server as RemotingApplication
    /// holds it, a remoting server that can also be opened and closed.
    /// </summary>
    internal interface _IServer : IServer, ICommunication
    {
    }
}
