/*
 * Holds the shared state of one client session: a name dictionary whose keys compare ignoring case
 * under the current culture, together with an expiry flag.
 */
namespace Garberex.DataComm.Remoting.Server
{
    /// <summary>
    /// 表示由远程应用程序提供的共享每个客户端会话。
    /// </summary>
    public class SessionEntry : NameDictionary
    {
        /// <summary>
        /// Starts false; only code in this assembly can set it, through the internal setter.
        /// </summary>
        bool _IsExpired;

        /// <summary>
        /// 获取一个布尔值，该值表示此会话是否已过期。
        /// </summary>
        public bool IsExpired
        {
            get { return _IsExpired; }
            internal set { _IsExpired = value; }
        }

        /// <summary>
        /// 实例化 Garberex.DataComm.Remoting.Server.SessionEntry 类的
        /// 新实例。
        /// </summary>
        internal SessionEntry()
            :
            base(System.StringComparer.CurrentCultureIgnoreCase)
        {
        }
    }
}
