using System;

namespace Garberex.DataComm.Remoting
{
    /// <summary>
    /// 无效的调用。
    /// </summary>
    public class InvalidInvokedException : Exception
    {
        /// <summary>
        /// 初始化 InvalidInvokedException 类的新实例。
        /// </summary>
        public InvalidInvokedException()
        { }
    }
}
