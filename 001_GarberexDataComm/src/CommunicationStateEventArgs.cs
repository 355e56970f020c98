using System;
namespace Garberex.DataComm
{
	/// <summary>
	/// 通讯状态事件参数类。
	/// </summary>
	public class CommunicationStateEventArgs : EventArgs
	{
		private CommunicationState _State;
		/// <summary>
		/// 获取通讯状态。
		/// </summary>
		public CommunicationState State
		{
			get
			{
				return _State;
			}
		}

		/// <summary>
		/// 初始化通讯状态事件参数的新实例。
		/// </summary>
		/// <param name="state">通讯状态。</param>
		public CommunicationStateEventArgs(CommunicationState state)
		{
			_State = state;
		}

		/// <summary>
		/// 返回表示通讯状态的字符串。
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			return _State.ToString();
		}
	}

	/// <summary>
	/// 输出通讯状态异常的事件参数类。
	/// </summary>
	public class CommunicationFailedStateEventArgs : CommunicationStateEventArgs
	{
		private Exception _Exception;
		/// <summary>
		/// 获取造成通讯异常的异常对象。
		/// </summary>
		public Exception Exception
		{
			get
			{
				return _Exception;
			}
		}

		/// <summary>
		/// 初始化输出通讯状态异常的事件参数类。
		/// </summary>
		/// <param name="exception">通讯异常引发的异常。</param>
		public CommunicationFailedStateEventArgs(Exception exception)
			: base(CommunicationState.Failed)
		{
			_Exception = exception;
		}

		/// <summary>
		/// 返回造成通讯异常的异常对象的字符串。
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			return _Exception.ToString();
		}
	}
}
