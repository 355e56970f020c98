using System;

namespace Garberex.DataComm.Remoting
{
    /// <summary>
    /// 客户端与服务端发生间断。
    /// </summary>
    public class TerminateException : Exception
    {
        /// <summary>
        /// 使用指定的错误信息初始化一个 TerminateException 类的新实例。
        /// </summary>
        /// <param name="message"></param>
        public TerminateException(String message)
            : base(message)
        { }
    }
}
