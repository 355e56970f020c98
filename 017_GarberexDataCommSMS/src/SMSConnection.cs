/*
 * Wraps the native SMS modem library in a connection object built on CommunicationBase. The
 * constructor stores the port and baud rate, OnOpen connects through the native call and records
 * the reported phone model, and OnClose disconnects. Each public send, receive and delete calls
 * TryOpen first, then treats a native return of exactly 1 as success, turning any other value or a
 * caught exception into a failure result. The auto-read flag is cached after its first query while
 * running.
 */
using System;

namespace Garberex.DataComm.SMS
{
	public class SMSConnection : CommunicationBase
	{
		// 硬件公司提供的版权声明字符串
		private const string SMSCopyRight = "//示例通信技术有限公司,网址www.smsvendor.example//";

		// 串口
		private uint _Port;

		// 实际波特率
		private uint _BaudRate;

		// 手机型号
		private string _MobileType;

		/// <summary>
		/// 串口
		/// </summary>
		public uint Port
		{
			get { return _Port; }
			set { _Port = value; }
		}

		/// <summary>
		/// 实际波特率
		/// </summary>
		public uint BaudRate
		{
			get { return _BaudRate; }
			set { _BaudRate = value; }
		}

		/// <summary>
		/// 手机型号
		/// </summary>
		public string MobileType { get { return _MobileType; } }

		/// <summary>
		/// 是否有新短信
		/// </summary>
		public bool SMSNewFlag
		{
			get
			{
				if (IsRunning)
				{
					try
					{
						// Only a native return of exactly 1 counts as new mail; any exception is
						// swallowed and reported as false.
						return SMSCom.Sms_NewFlag() == 1;
					}
					catch (Exception)
					{

					}
				}

				return false;
			}
		}

		// 自动读取短信标志
		private int _SMSAutoFlag = -1;

		/// <summary>
		/// 是否进行自动读取短信
		/// </summary>
		public bool SMSAutoFlag
		{
			get
			{
				if (IsRunning)
				{
					// -1 means not yet queried; once set to 1 or 0 nothing here resets it, so the
					// first answer is kept even across close and reopen, and when not running the
					// cached value (false if never queried) is returned.
					if (_SMSAutoFlag == -1)
					{
						try
						{
							_SMSAutoFlag = SMSCom.Sms_AutoFlag() == 1 ? 1 : 0;
						}
						catch (Exception)
						{
							return false;
						}
					}
				}

				return _SMSAutoFlag == 1;
			}
		}

		public SMSConnection(uint port, uint baudRate)
		{
			_Port = port;
			_BaudRate = baudRate;
		}

		protected override void OnOpen()
		{
			string copyRightToCOM;
			if (SMSCom.Sms_Connection(SMSCopyRight, _Port, _BaudRate, out _MobileType, out copyRightToCOM) != 1)
				throw ConnectionFaildException;
		}

		protected override void OnClose()
		{
			try
			{
				SMSCom.Sms_Disconnection();
			}
			catch (Exception)
			{
				
			}
		}

		private static readonly Exception ConnectionFaildException = new Exception("无法连接到短信猫设备！");

		private void TryOpen()
		{
			Open();

			// Checking IsRunning after Open turns a failed open into ConnectionFaildException
			// before any native call is attempted.
			if (IsRunning == false)
				throw ConnectionFaildException;
		}

		/// <summary>
		/// 读取短信
		/// </summary>
		/// <param name="smsType"></param>
		/// <returns></returns>
		public StringResult SMSReceive(SMSType smsType)
		{
			TryOpen();

			string smsText;
			uint ret = 0;
			try
			{
				// The enum's numeric value is sent as a decimal string, e.g. SMSType.All becomes
				// "4".
				ret = SMSCom.Sms_Receive(Convert.ToInt32(smsType).ToString(), out smsText);
			}
			catch (Exception ex)
			{
				return ex;
			}

			if (ret != 1)
				return new Exception("短信猫设备的短信读取失败！");

			return new StringResult(smsText);
		}

		/// <summary>
		/// 删除短信
		/// </summary>
		/// <param name="index"></param>
		/// <returns></returns>
		public Result SMSDelete(string index)
		{
			TryOpen();

			uint ret = 0;
			try
			{
				ret = SMSCom.Sms_Delete(index);
			}
			catch (Exception ex)
			{
				return ex;
			}

			if (ret != 1)
				return string.Format("删除短信索引“{0}”失败！", index);

			return Result.Successfully;
		}

		/// <summary>
		/// 发送短信
		/// </summary>
		/// <param name="mobile"></param>
		/// <param name="content"></param>
		/// <returns></returns>
		public Result SMSSend(string mobile, string content)
		{
			TryOpen();

			uint ret = 0;
			try
			{
				ret = SMSCom.Sms_Send(mobile, content);
			}
			catch (Exception ex)
			{
				return ex;
			}

			if (ret != 1)
				return string.Format("发送“{0}”到 {1} 失败！", content, mobile);

			return Result.Successfully;
		}
	}

	/// <summary>
	/// 存储短信类型
	/// </summary>
	public enum SMSType
	{
		/// <summary>
		/// These numbers are passed as digits to the native receive call, so they must stay 0 to 4.
		/// </summary>
		Unread = 0,
		Read = 1,
		Outgoing = 2,
		Send = 3,
		All = 4
	}
}
