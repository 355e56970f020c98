/*
 * Immutable data for one remote call: a token that identifies the call, plus either a certificate
 * or a method identifier with its parameters. An instance built with a certificate has MethodIdent
 * 0 and null Parameters. An instance built for a method call has a null Certificate.
 */
using System;

namespace Garberex.DataComm.vRemoting
{
    /// <summary>
    /// 远程参数对象。
    /// </summary>
    public class RemotingArguments
    {
        private RemotingCertificate _Certificate;
        private int _MethodIdent;
        private long _Token;
        private Object[] _Parameters;

        /// <summary>
        /// 远程身份验证对象。
        /// </summary>
        public RemotingCertificate Certificate
        {
            get { return _Certificate; }
        }

        /// <summary>
        /// 当前调用方法索引。
        /// </summary>
        public int MethodIdent
        {
            get { return _MethodIdent; }
        }

        /// <summary>
        /// 当前调用方法唯一编号。
        /// </summary>
        public long Token
        {
            get { return _Token; }
        }

        /// <summary>
        /// 当前调用方法参数。
        /// </summary>
        public object[] Parameters
        {
            get { return _Parameters; }
        }

        /// <summary>
        /// Because this constructor is private, outside code cannot create an instance without a
        /// token.
        /// </summary>
        private RemotingArguments()
        {
        }

        private RemotingArguments(long token)
        {
            _Token = token;
        }

        /// <inheritdoc />
        public RemotingArguments(long token, RemotingCertificate cert)
            : this(token)
        {
            // The certificate form requires a certificate instance, so a null one is rejected
            // before it is stored.
            if (cert == null) throw new ArgumentNullException("cert");
            _Certificate = cert;
        }

        /// <inheritdoc />
        public RemotingArguments(long token, int methodIdent, Object[] parameters)
        {
            _Token = token;
            _MethodIdent = methodIdent;
            _Parameters = parameters;
        }
    }
}
