/*
 * Carries one request to the server in one of two shapes: a handshake holding a
 * RemotingCertificate, with the service version as its sole parameter and MethodIdent left at -1,
 * or a method call holding the server-side method index and its arguments, without a certificate.
 * The token lets the client match the reply to the waiting caller.
 */
using System;

namespace Garberex.DataComm.Remoting
{
    /// <summary>
    /// 传递到服务器的参数。
    /// </summary>
    public class RemotingArguments
    {
        RemotingCertificate _Certificate;

        int _MethodIdent = -1;
        long _Token;
        object[] _Parameters;

        /// <summary>
        /// 证书。
        /// </summary>
        public RemotingCertificate Certificate => _Certificate;

        /// <summary>
        /// 方法在契约中的索引。
        /// </summary>
        public int MethodIdent => _MethodIdent;

        /// <summary>
        /// 身份标识。
        /// </summary>
        public long Token => _Token;

        /// <summary>
        /// 参数。
        /// </summary>
        public object[] Parameters => _Parameters;

        RemotingArguments() { }

        RemotingArguments(long token) { _Token = token; }

        internal RemotingArguments(long token, RemotingCertificate cert, int serviceVersion) : this(token)
        {
            if(cert == null) throw new ArgumentNullException("cert");

            _Certificate = cert;
            _Parameters = new object[] { serviceVersion };
        }

        internal RemotingArguments(long token, int methodIdent, object[] parameters)
        {
            _Token = token;
            _MethodIdent = methodIdent;
            _Parameters = parameters;
        }
    }
}
