namespace Garberex.DataComm.Remoting.Server
{
    /// <summary>
    /// Written for the build (defined nowhere in the first commit): the server as RemotingApplication
    /// holds it, a remoting server that can also be opened and closed.
    /// </summary>
    internal interface _IServer : IServer, ICommunication
    {
    }
}
