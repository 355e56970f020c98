/*
 * Signals a closed connection; only this assembly can construct it.
 */
using System;

namespace Garberex.DataComm.Net.Async
{
    /// <summary>
    /// 表示由于连接关闭所引发的异常。
    /// </summary>
    public class SocketCloseException : Exception
    {
        internal SocketCloseException()
        {
        }
    }
}
