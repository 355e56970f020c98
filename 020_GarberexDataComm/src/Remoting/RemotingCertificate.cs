namespace Garberex.DataComm.Remoting
{
    /// <summary>
    /// 验证通讯。
    /// </summary>
    public class RemotingCertificate
    {
        string _Address;
        string _ContractName;
        string _Username;
        string _Password;
        string _SessionID;

        /// <summary>
        /// 获取请求客户端通讯的地址。
        /// </summary>
        public string Address => _Address;

        /// <summary>
        /// 获取请求客户端通讯的契约名。
        /// </summary>
        public string ContractName => _ContractName;

        /// <summary>
        /// 获取请求客户端通讯的用户名。
        /// </summary>
        public string Username => _Username;

        /// <summary>
        /// 获取请求客户端通讯的用户密码。
        /// </summary>
        public string Password => _Password;

        /// <summary>
        /// 获取请求客户端通讯的会话 ID。
        /// </summary>
        public string SessionID => _SessionID;

        RemotingCertificate() { }

        /// <summary>
        /// 使用给定的帐户信息初始化 <see cref="RemotingCertificate"/> 实例。
        /// </summary>
        /// <param name="address">连接的地址。</param>
        /// <param name="contractName">连接的契约。</param>
        /// <param name="username">连接的用户名。</param>
        /// <param name="password">连接的密码。</param>
        /// <param name="sessionID">连接的会话 ID。</param>
        public RemotingCertificate(string address, string contractName, string username, string password, string sessionID)
        {
            // Values are stored as given, without checks, so any of them may be null.
            _Address = address;
            _ContractName = contractName;
            _Username = username;
            _Password = password;
            _SessionID = sessionID;
        }
    }
}
