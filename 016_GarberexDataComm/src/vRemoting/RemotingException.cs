/*
 * Carries a serializable error report whose message, connection-ending flag and validity flag are
 * all fixed at construction. When returnsError is false, the exception's details are replaced by a
 * fixed Chinese text saying an exception occurred on the server.
 */
using System;

namespace Garberex.DataComm.vRemoting
{
    [Serializable]
    public class RemotingException
    {
        private string _Message;
        private bool _TerminateConnection;
        private bool _IsValid;

        public string Message
        {
            get { return _Message; }
        }
        public bool TerminateConnection
        {
            get { return _TerminateConnection; }
        }
        public bool IsValid
        {
            get { return _IsValid; }
        }

        private RemotingException() { }

        internal RemotingException(bool returnsError, Exception ex, bool terminateConnection, bool isValid)
        {
            _TerminateConnection = terminateConnection;
            _IsValid = isValid;

            if (returnsError)
            {
                // ex must not be null on this path. Its message and stack trace are joined with
                // CRLF.
                _Message = ex.Message + "\r\n" + ex.StackTrace;
            }
            else
            {
                _Message = "服务端发生了异常。";
            }
        }
    }
}
