namespace Garberex.DataComm.Remoting
{
    /// <summary>
    /// 表示远程服务的提供者凭证。
    /// </summary>
    public class RemotingCertificate
    {
        private string _Address;
        private string _Username;
        private string _Password;
        private string _ContractName;

        /// <summary>
        /// 获取远程地址。
        /// </summary>
        public string Address { get { return _Address; } }
        /// <summary>
        /// 获取远程用户名称。
        /// </summary>
        public string Username { get { return _Username; } }
        /// <summary>
        /// 获取远程用户密码。
        /// </summary>
        public string Password { get { return _Password; } }
        /// <summary>
        /// 获取远程服务契约名称。
        /// </summary>
        public string ContractName { get { return _ContractName; } }
        
        /// <summary>
        /// The private constructor prevents empty instances. Values come only from the
        /// four-argument constructor, are stored as given without null checks, and never change
        /// afterwards.
        /// </summary>
        private RemotingCertificate() { }
        /// <summary>
        /// 初始化 RemotingCertificate 类的新实例，该类表示用于获取远程服务的凭证。
        /// </summary>
        /// <param name="address">远程地址。</param>
        /// <param name="username">远程用户名称。</param>
        /// <param name="password">远程用户密码。</param>
        /// <param name="contractName">远程服务契约名称。</param>
        public RemotingCertificate(string address, string username, string password, string contractName)
        {
            _Address = address;
            _Username = username;
            _Password = password;
            _ContractName = contractName;
        }
    }
}
