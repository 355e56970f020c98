using System.Reflection;
using Garberex.DataComm.Remoting.Client;

namespace Garberex.DataComm.Remoting
{
    public interface IChannel : ICommunication
    { 
        /// <summary>
        /// Whether the channel invokes methods asynchronously.
        /// </summary>
        bool AsynInvokMethod { get; set; }

        /// <summary>
        /// 注册到服务端的信息
        /// </summary>
        RegisterInfo Info { get; }

        /// <summary>
        /// 会话ID
        /// </summary>
        string SessionID { get; }

        /// <summary>
        /// 动态调用通道的方法
        /// </summary>
        /// <param name="methodInfo"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        object[] DynamicInvoke(MethodInfo methodInfo, params object[] parameters);
    }
}
