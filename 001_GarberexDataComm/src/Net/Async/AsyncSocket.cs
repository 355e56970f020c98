using System.Net.Sockets;

namespace Garberex.DataComm.Net.Async
{
    /// <summary>
    /// 异步套接字模式。
    /// </summary>
    public enum ReceiveMode
    {
        /// <summary>
        /// 不接收。
        /// </summary>
        None = 0,
        /// <summary>
        /// 接收全部消息。
        /// </summary>
        Full = 1,
        /// <summary>
        /// 接收一次消息。
        /// </summary>
        Once = 2
    }

	/// <summary>
	/// 套接字异步操作类型。
	/// </summary>
	public enum SocketOperation
	{
		/// <summary>
		/// 未知操作或错误操作。
		/// </summary>
		Error,
        /// <summary>
        /// 客户端套接字连接请求。
        /// </summary>
        Accept,
		/// <summary>
		/// 客户端套接字连接。
		/// </summary>
		Connect,
		/// <summary>
		/// 数据套接字数据接收。
		/// </summary>
		Receive,
		/// <summary>
		/// 数据套接字数据发送。
		/// </summary>
		Send
    }
}
