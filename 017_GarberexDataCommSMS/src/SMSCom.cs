using System.Runtime.InteropServices;

namespace Garberex.DataComm.SMS
{
	/// <summary>
	/// Every driver call returns 1 on success; callers treat any other value as failure.
	/// </summary>
	internal static class SMSCom
	{
		/// <summary>
		/// 进行串口连接
		/// </summary>
		/// <param name="CopyRight">版权声明字符串,这个参数加密后以后放在这里</param>
		/// <param name="Com_Port">串口控制权对象,这里表示是使用的是VB里的Comm32控件并且初始化了参数,如果串口被占用,那么它将试图去访问</param>
		/// <param name="Com_BaudRate">要设置成的波特率</param>
		/// <param name="Mobile_Type">这里存储手机类型</param>
		/// <param name="CopyRightToCOM">这里是显示发送到COM口的版权信息</param>
		/// <returns></returns>
		[DllImport("sms.dll")]
		public static extern uint Sms_Connection(string CopyRight, uint Com_Port, uint Com_BaudRate, out string Mobile_Type, out string CopyRightToCOM);

		/// <summary>
		/// 断开连接
		/// </summary>
		[DllImport("sms.dll")]
		public static extern uint Sms_Disconnection();

		/// <summary>
		/// 发送短信
		/// </summary>
		/// <param name="Sms_TelNum">发送号码</param>
		/// <param name="Sms_Text">发送内容，最大支持140个字符</param>
		[DllImport("sms.dll")]
		public static extern uint Sms_Send(string Sms_TelNum, string Sms_Text);

		/// <summary>
		/// 读取短信
		/// </summary>
		/// <param name="Sms_Type">短信类型,"0"=Unread,"1"=Read,"2"=Outgoing, "3"=Send,"4"=All</param>
		/// <param name="Sms_Text">返回短信</param>
		[DllImport("sms.dll")]
		public static extern uint Sms_Receive(string Sms_Type, out string Sms_Text);

		/// <summary>
		/// 删除短信
		/// </summary>
		/// <param name="Sms_Index">短信索引值，多值用“，”分割</param>
		[DllImport("sms.dll")]
		public static extern uint Sms_Delete(string Sms_Index);

		/// <summary>
		/// 是否进行自动读取短信
		/// </summary>
		[DllImport("sms.dll")]
		public static extern uint Sms_AutoFlag();

		/// <summary>
		/// 是否有新短信
		/// </summary>
		[DllImport("sms.dll")]
		public static extern uint Sms_NewFlag();
	}
}
