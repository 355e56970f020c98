using System;

namespace Garberex.DataComm.Remoting
{
    /// <summary>
    /// Combines the communication and state contracts with IDisposable, so a channel should be
    /// disposed when no longer used.
    /// </summary>
    public interface IChannel : ICommunication, ICommunicationState, IDisposable
    {
        #region Properties

        /// <summary>
        /// 获取或设置一个值, 以指示是否使用异步调用一个服务函数
        /// <exception cref="NotSupportedException">此特性仅支持服务函数返回值为<see cref="System.Threading.Tasks.Task"/>类型</exception>
        /// </summary>
        bool AsynInvokMethod
        {
            // Setting this to true is documented to throw NotSupportedException unless the service
            // method returns a Task.
            get;
            set;
        }

        /// <summary>
        /// 获取连接信息
        /// </summary>
        Client.RegisterInfo Info
        {
            get;
        }

        /// <summary>
        /// 获取会话ID
        /// </summary>
        string SessionID
        {
            get;
        }

        #endregion Propertoes

        #region Methords

        /// <summary>
        /// 动态调用一个服务函数
        /// </summary>
        /// <param name="methodInfo">服务函数的<see cref="System.Reflection.MethodInfo"/>类型的实例, 若成功连到服务, 可通过<see cref="ServiceInfo.Get"/>获取此实例</param>
        /// <param name="parameters">调用的参数</param>
        /// <returns>返回调用结果</returns>
        object[] DynamicInvoke(System.Reflection.MethodInfo methodInfo, params object[] parameters);

        #endregion Methords
    }
}
