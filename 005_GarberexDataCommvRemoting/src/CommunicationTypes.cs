namespace Garberex.DataComm.vRemoting
{
	/// <summary> 表示通讯对象的状态。</summary>
	public enum CommunicationState
	{
		/// <summary> 正在打开。</summary>
		Opening = 0,
		/// <summary> 已打开。</summary>
		Opened = 1,
		/// <summary> 正在关闭。</summary>
		Closing = 2,
		/// <summary> 已关闭。</summary>
		Closed = 3,
		/// <summary> 发生故障。</summary>
		Failed = 4
	}

	/// <summary> 提供通讯对象的状态。</summary>
	public interface ICommunicationState
	{
		/// <summary> 获取通讯对象的当前状态。</summary>
		CommunicationState State { get; }
	}

	/// <summary> 提供通讯对象的打开与关闭。</summary>
	internal interface ICommunication : ICommunicationState
	{
		/// <summary> 打开通讯对象。</summary>
		void Open();

		/// <summary> 关闭通讯对象。</summary>
		void Close();
	}

	/// <summary>  一种枚举，它制定了客户端想服务器发起的命令类型。</summary>
	/// <remarks> 枚举值依次加 1。</remarks>
	internal enum MessageType
	{
		/// <summary> 通讯命令：终止客户端与服务器的连接。</summary>
		TerminateConnection = 0,
		/// <summary> 通讯命令：方法调用。</summary>
		MethodInvocation = 1,
		/// <summary> 通讯命令：返回值。如果函数具有参数类型 out 或 ref，返回值同样包含参数的值。数组采用索引 0 到 n 表示返回值和所以参数。</summary>
		ReturnValues = 2,
		/// <summary> 通讯命令：未找到方法的返回。</summary>
		UnknownMethod = 3,
		/// <summary> 通讯命令：方法调用抛出了异常。</summary>
		ThrowException = 4,
		/// <summary> 通讯命令：同步契约。</summary>
		SyncContract = 5
	}
}
