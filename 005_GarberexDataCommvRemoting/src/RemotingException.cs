/*
 * Carries a server-side failure to a remote caller as serializable data: either the exception's
 * message and stack trace or a fixed generic text, plus a flag saying whether the connection
 * should end.
 */
using System;

namespace Garberex.DataComm.vRemoting
{
    [Serializable]
    public class RemotingException
    {
        private String _Message;
        private bool _TerminateConnection;

        public String Message
        {
            get { return _Message; }
        }
        public bool TerminateConnection
        {
            get
            {
                return _TerminateConnection;
            }
        }
        private RemotingException()
        {
        }
        internal RemotingException(bool returnsError, Exception ex, bool terminateConnection)
        {
            _TerminateConnection = terminateConnection;
            if (returnsError)
            {
                _Message = ex.Message + "\r\n" + ex.StackTrace;
            }
            else
            {
                _Message = "服务端发生了异常。";
            }
        }
    }
}
