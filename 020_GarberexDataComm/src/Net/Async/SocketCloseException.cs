/*
 * An exception type with no message or data, creatable only inside its own assembly.
 */
using System;

namespace Garberex.DataComm.Net.Async
{
    /// <summary>
    /// Socket关闭异常
    /// </summary>
    public class SocketCloseException : Exception
    {
        internal SocketCloseException()
        {
        }
    }
}
