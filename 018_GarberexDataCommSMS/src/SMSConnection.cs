/*
 * Puts a native SMS modem library behind the open/close lifecycle of CommunicationBase. Each send,
 * receive or delete first calls TryOpen, then calls the native function. A native status of 1
 * counts as success; any other status, or an exception thrown by the call, is returned as a failed
 * result instead of being thrown. A timer polls for messages at AutoReceiveInterval. It stops
 * itself before each poll, raises AutoReceive with the outcome, and restarts only after a
 * successful read while auto-receive stays enabled. Otherwise it raises StopAutoReceive.
 */
using System;
using System.Runtime.InteropServices;
using System.Timers;

namespace Garberex.DataComm.SMS
{
	public enum SMSType { Unread = 0, Read = 1, Outgoing = 2, Send = 3, All = 4 }

	public delegate void AutoReceiveEventHandler(object sender, AutoReceiveEventArgs e);
	public class SMSConnection : CommunicationBase
	{
		private const string SMSCopyRight = "//示例信息技术有限公司,网址www.modem-vendor.example//";
		private static readonly Exception ConnectionFaildException = new Exception("无法连接到短信猫设备！");
		/// <summary>
		/// Lowest poll interval in milliseconds. Smaller or unset values are raised to it, so 0 or
		/// 5000 both become 30000.
		/// </summary>
		private const int MinReceiveInterval = 30000;

		private uint _Port;
		public uint Port
		{
			get { return _Port; }
			set { _Port = value; }
		}
		private uint _BaudRate;
		public uint BaudRate
		{
			get { return _BaudRate; }
			set { _BaudRate = value; }
		}
		private string _MobileType;
		public string MobileType
		{
			get { return _MobileType; }
		}
		public bool SMSNewFlag
		{
			get
			{
				if (IsRunning)
				{
					try
					{
						return (SMSCom.Sms_NewFlag() == 1);
					}
					catch (Exception)
					{
						return false;
					}
				}
				else
					return false;
			}
		}
		/// <summary>
		/// -1 means not yet queried. After the first successful query while running, the value
		/// stays 0 or 1 and is not queried again. A query that throws returns false and leaves -1,
		/// so the next read retries.
		/// </summary>
		private int _SMSAutoFlag = -1;
		public bool SMSAutoFlag
		{
			get
			{
				if (IsRunning && _SMSAutoFlag == -1)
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
				return _SMSAutoFlag == 1;
			}
		}
		private int _AutoReceiveInterval;
		public int AutoReceiveInterval
		{
			get
			{
				return _AutoReceiveInterval < MinReceiveInterval ? MinReceiveInterval : _AutoReceiveInterval;
			}
			set
			{
				_AutoReceiveInterval = value;
			}
		}
		private SMSType _AutoReceiveType = SMSType.Unread;
		public SMSType AutoReceiveType
		{
			get
			{
				return _AutoReceiveType;
			}
			set
			{
				_AutoReceiveType = value;
			}
		}
		private System.Timers.Timer ReceiveTimer;
		private bool _AutoReceiveEnabled;
		public bool AutoReceiveEnabled
		{
			get
			{
				return _AutoReceiveEnabled;
			}
			set
			{
				_AutoReceiveEnabled = value;
				if (value)
				{
					// Reads through the clamped getter, so the timer never gets less than 30000
					// ms.
					ReceiveTimer.Interval = AutoReceiveInterval;
					ReceiveTimer.Start();
					// Copying the delegate to a local keeps an unsubscribe between the null check
					// and the call from causing a null invocation.
					EventHandler startHandler = StartAutoReceive;
					if (startHandler != null)
						startHandler(this, EventArgs.Empty);
				}
			}
		}
		public event EventHandler StartAutoReceive;
		public event EventHandler StopAutoReceive;
		public event AutoReceiveEventHandler AutoReceive;

		public SMSConnection(uint port, uint baudRate)
		{
			_Port = port;
			_BaudRate = baudRate;

			ReceiveTimer = new System.Timers.Timer();
			ReceiveTimer.Elapsed += new ElapsedEventHandler(timer_Elapsed);
		}


		protected override void OnOpen()
		{
			string cp;
			// Success fills _MobileType with the device model; the second out value is discarded.
			// On failure, the same shared exception instance is thrown.
			if (SMSCom.Sms_Connection(SMSCopyRight, _Port, _BaudRate, out _MobileType, out cp) != 1)
				throw ConnectionFaildException;
			// Resumes polling if auto-receive was enabled before the connection opened.
			if (_AutoReceiveEnabled)
				ReceiveTimer.Start();
		}

		protected override void OnClose()
		{
			// Exceptions are swallowed so closing cannot fail, even when stopping or disconnecting
			// throws.
			try
			{
				ReceiveTimer.Stop();
				SMSCom.Sms_Disconnection();
			}
			catch (Exception)
			{ }
		}
		private void TryOpen()
		{
			base.Open();
			// Throws rather than returning a failed result; timer_Elapsed catches this case.
			if (!IsRunning)
				throw ConnectionFaildException;
		}

		public StringResult SMSReceive(SMSType smsType)
		{
			TryOpen();
			string result;
			uint status = 0;
			try
			{
				// Passes the enum's numeric value as text, so SMSType.All is sent as "4".
				status = SMSCom.Sms_Receive(Convert.ToInt32(smsType).ToString(), out result);
			}
			catch (Exception ex)
			{
				// The exception converts implicitly into a failed StringResult.
				return ex;
			}
			if (status != 1)
				return new Exception("短信猫设备的短信读取失败！");
			else
				return new StringResult(result);
		}

		public Result SMSDelete(string index)
		{
			TryOpen();
			uint status = 0;
			try
			{
				status = SMSCom.Sms_Delete(index);
			}
			catch (Exception ex)
			{
				return ex;
			}
			if (status != 1)
				return string.Format("删除短信索引“{0}”失败！", index);
			else
				return Result.Successfully;
		}

		public Result SMSSend(string mobile, string content)
		{
			TryOpen();
			uint status = 0;
			try
			{
				status = SMSCom.Sms_Send(mobile, content);
			}
			catch (Exception ex)
			{
				return ex;
			}
			if (status != 1)
				return string.Format("发送“{0}”到 {1} 失败！", content, mobile);
			else
				return Result.Successfully;
		}

		private void timer_Elapsed(object sender, ElapsedEventArgs e)
		{
			// The timer runs on pool threads. Stopping it first keeps a slow read from overlapping
			// the next tick.
			ReceiveTimer.Stop();
			StringResult smsResult;
			try
			{
				smsResult = SMSReceive(_AutoReceiveType);
			}
			catch (Exception ex)
			{
				smsResult = ex;
			}

			AutoReceiveEventHandler receiveHandler = AutoReceive;
			if (receiveHandler != null)
				receiveHandler(this, new AutoReceiveEventArgs(smsResult));

			// Any failed read ends polling, even while auto-receive is still enabled.
			if (smsResult.IsSucceed && _AutoReceiveEnabled)
			{
				ReceiveTimer.Start();
			}
			else
			{
				// A tick that reopened the connection has restarted the timer in OnOpen.
				ReceiveTimer.Stop();
				EventHandler stopHandler = StopAutoReceive;
				if (stopHandler != null)
					stopHandler(this, EventArgs.Empty);
			}
		}
	}
	public class AutoReceiveEventArgs : EventArgs
	{
		private string _Content;
		public string Content
		{
			get
			{
				return _Content;
			}
		}
		private Exception _Exception;
		public Exception Exception
		{
			get
			{
				return _Exception;
			}
		}
		/// <summary>
		/// Copies both the value and the exception from the result, so handlers can check Exception
		/// to tell a failed poll from a successful one.
		/// </summary>
		internal AutoReceiveEventArgs(StringResult result)
		{
			_Content = result.Value;
			_Exception = result.Exception;
		}
	}

	/// <summary>
	/// The code treats a return value of 1 from each native function as success or true.
	/// </summary>
	internal static class SMSCom
	{
		[DllImport("sms.dll")]
		public static extern uint Sms_Connection(string CopyRight, uint Com_Port, uint Com_BaudRate, out string Mobile_Type, out string CopyRightToCOM);
		[DllImport("sms.dll")]
		public static extern uint Sms_Disconnection();
		[DllImport("sms.dll")]
		public static extern uint Sms_Send(string Sms_TelNum, string Sms_Text);
		[DllImport("sms.dll")]
		public static extern uint Sms_Receive(string Sms_Type, out string Sms_Text);
		[DllImport("sms.dll")]
		public static extern uint Sms_Delete(string Sms_Index);
		[DllImport("sms.dll")]
		public static extern uint Sms_AutoFlag();
		[DllImport("sms.dll")]
		public static extern uint Sms_NewFlag();
	}
}
