/*
 * Messages for remote calls. A login request carries a RemotingCertificate and the last known
 * service version as its single parameter; a method call carries a method index and its arguments.
 * Every request has a token that the matching RemotingResult echoes back. RemotingLoginResultValue
 * is the login reply and cache entry, holding the server's method list as serialised bytes decoded
 * on first use.
 */
using System;
using System.Collections.Generic;

namespace Garberex.DataComm.Remoting
{
    /// <summary>
    /// 远程调用的请求参数。
    /// </summary>
    public class RemotingArguments
    {
        private RemotingCertificate _Certificate;
        /// <summary>
        /// 获取远程验证凭证。
        /// </summary>
        public RemotingCertificate Certificate
        {
            get { return _Certificate; }
        }
        /// <summary>
        /// Login requests keep -1; only the call constructor sets a method index.
        /// </summary>
        private int _MethodIdent = -1;
        /// <summary>
        /// 获取远程方法的标识索引。
        /// </summary>
        public int MethodIdent
        {
            get { return _MethodIdent; }
        }
        private long _Token;
        /// <summary>
        /// 调用请求验证标记。
        /// </summary>
        public long Token
        {
            get { return _Token; }
        }
        private object[] _Parameters;
        /// <summary>
        /// 获取远程方法的参数。
        /// </summary>
        public object[] Parameters
        {
            get { return _Parameters; }
        }
        /// <summary>
        /// 初始化 RemotingArguments 类的新实例。
        /// </summary>
        private RemotingArguments() { }
        /// <summary>
        /// 初始化 RemotingArguments 类的新实例。
        /// </summary>
        /// <param name="token">请求的身份标识。</param>
        private RemotingArguments(long token)
        {
            _Token = token;
        }
        /// <summary>
        /// 初始化 RemotingArguments 类的新实例。
        /// </summary>
        /// <param name="token">请求的身份标识。</param>
        /// <param name="cert">远程验证凭证。</param>
        /// <param name="serviceVersion">最后同步的服务版本。</param>
        internal RemotingArguments(long token, RemotingCertificate cert, int serviceVersion)
            : this(token)
        {
            // A login request must carry a certificate.
            if (cert == null)
                throw new ArgumentNullException("cert");
            _Certificate = cert;
            // The service version travels as the only parameter, for example -1 when the client
            // has nothing cached.
            _Parameters = new object[] { serviceVersion };
        }

        /// <summary>
        /// 初始化 RemotingArguments 类的新实例。
        /// </summary>
        /// <param name="token">请求的身份标识。</param>
        /// <param name="methodIdent">要调用的方法实现的索引。</param>
        /// <param name="parameters">调用的参数。</param>
        internal RemotingArguments(long token, int methodIdent, object[] parameters)
        {
            // Sets the token directly, so a call request has no certificate.
            _Token = token;
            _MethodIdent = methodIdent;
            _Parameters = parameters;
        }
    }
    /// <summary>
    /// 远程调用请求验证凭证。
    /// </summary>
    public class RemotingCertificate
    {
        /// <summary>
        /// Address part after host and port, as sent by the client's login.
        /// </summary>
        private string _Address;
        /// <summary>
        /// 获取连接到的注册地址。
        /// </summary>
        public string Address
        {
            get { return _Address; }
        }

        private String _ContractName;
        /// <summary>
        /// 请求的契约名称。
        /// </summary>
        public String ContractName
        {
            get { return _ContractName; }
        }

        private string _SessionID;
        /// <summary>
        /// 获取登录会话 ID。
        /// </summary>
        public String SessionID
        {
            get { return _SessionID; }
        }

        private string _Username;
        /// <summary>
        /// 用户名。
        /// </summary>
        public string Username
        {
            get { return _Username; }
        }
        private String _Password;
        /// <summary>
        /// 用户密码。
        /// </summary>
        public String Password
        {
            get { return _Password; }
        }

        /// <summary>
        /// 初始化 RemotingCertificate 类的新实例。
        /// </summary>
        private RemotingCertificate() { }
        /// <summary>
        /// 初始化 RemotingCertificate 类的新实例。
        /// </summary>
        /// <param name="address">连接地址。</param>
        /// <param name="contractName">契约名称。</param>
        /// <param name="username">验证用户名。</param>
        /// <param name="password">验证密码。</param>
        /// <param name="sessionID">登录会话 ID。</param>
        public RemotingCertificate(String address, String contractName, string username, string password, String sessionID)
        {
            _Address = address;
            _ContractName = contractName;
            _Username = username;
            _Password = password;
            _SessionID = sessionID;
        }
    }

    /// <summary>
    /// Login reply and shared cache entry: method list bytes, service version and session ID.
    /// SessionID is settable so that a later login can refresh it in place.
    /// </summary>
    internal class RemotingLoginResultValue
    {
        /// <summary>
        /// Serialised method list; when it is null, Methods stays null.
        /// </summary>
        private byte[] _methodsBytes;
        [NonSerialized]
        private List<MethodSyncInfo> _Methods;
        public List<MethodSyncInfo> Methods
        {
            get
            {
                // Double-checked under lock(this), so concurrent readers decode the bytes only
                // once; the client also locks this same object around SessionID.
                if (_Methods == null && _methodsBytes != null)
                    lock (this)
                        if (_Methods == null && _methodsBytes != null)
                            _Methods = RemotingShare.Formatter.FastReadBytes<List<MethodSyncInfo>>( _methodsBytes);
                return _Methods;
            }
        }

        private int _ServiceVersion;
        public int ServiceVersion
        {
            get { return _ServiceVersion; }
        }

        private string _SessionID;
        /// <summary>
        /// 获取登录会话 ID。
        /// </summary>
        public String SessionID
        {
            get { return _SessionID; }
            set { _SessionID = value; }
        }

        private RemotingLoginResultValue() { }

        internal RemotingLoginResultValue(int serviceVersion, String sessionID, byte[] methodsBytes)
        {
            _ServiceVersion = serviceVersion;
            _SessionID = sessionID;
            _methodsBytes = methodsBytes;
        }
    }
}
