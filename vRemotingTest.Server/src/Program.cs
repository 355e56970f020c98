/*
 * Hosts a vRemoting server in a console window. It loads settings from DefaultSetting.xml,
 * attaches handlers to the application, server and client lifecycle events of RemotingApplication,
 * and opens it. It then waits for Enter before closing it. Every handler only prints a coloured
 * line: errors in red, the rest in green. The client handlers also show the endpoint taken from
 * RemotingContext.Current.
 */
using System;

namespace vRemotingTest.Server
{
	class Program
	{
		static void Main(string[] args)
		{
			try
			{
				// If loading the settings throws, the exception is printed and the program waits
				// for Enter and returns, so no handlers are attached and Open is never called.
				Garberex.DataComm.vRemoting.Server.RemotingApplication.Initialization("DefaultSetting.xml");
			}
			catch (Exception error)
			{
				Console.WriteLine(error);
				Console.ReadLine();
				return;
			}

			// 应用程序事件注册
			Garberex.DataComm.vRemoting.Server.RemotingApplication.ApplicationOpening += new EventHandler(RemotingApplication_ApplicationOpening);
			Garberex.DataComm.vRemoting.Server.RemotingApplication.ApplicationOpened += new EventHandler(RemotingApplication_ApplicationOpened);
			Garberex.DataComm.vRemoting.Server.RemotingApplication.ApplicationClosing += new EventHandler(RemotingApplication_ApplicationClosing);
			Garberex.DataComm.vRemoting.Server.RemotingApplication.ApplicationClosed += new EventHandler(RemotingApplication_ApplicationClosed);

			// 服务事件注册
			Garberex.DataComm.vRemoting.Server.RemotingApplication.ServerOpening += new EventHandler(RemotingApplication_ServerOpening);
			Garberex.DataComm.vRemoting.Server.RemotingApplication.ServerOpened += new EventHandler(RemotingApplication_ServerOpened);
			Garberex.DataComm.vRemoting.Server.RemotingApplication.ServerFailed += new ExceptionEventHandler(RemotingApplication_ServerFailed);
			Garberex.DataComm.vRemoting.Server.RemotingApplication.ServerClosing += new EventHandler(RemotingApplication_ServerClosing);
			Garberex.DataComm.vRemoting.Server.RemotingApplication.ServerClosed += new EventHandler(RemotingApplication_ServerClosed);

			// 客户端事件注册
			Garberex.DataComm.vRemoting.Server.RemotingApplication.ClientJoined += new EventHandler(RemotingApplication_ClientJoined);
			Garberex.DataComm.vRemoting.Server.RemotingApplication.ClientFailed += new Garberex.DataComm.vRemoting.Server.ClientFailedEventHandler(RemotingApplication_ClientFailed);
			Garberex.DataComm.vRemoting.Server.RemotingApplication.ClientQuitted += new EventHandler(RemotingApplication_ClientQuitted);
			
			Garberex.DataComm.vRemoting.Server.RemotingApplication.Open();
			
			// This blocking read is what keeps the server running; pressing Enter is the only path
			// to Close.
			Console.ReadLine();

			Garberex.DataComm.vRemoting.Server.RemotingApplication.Close();
		}

		/// <summary>
		/// Sets the console colour, writes one composite-formatted line, then puts back the
		/// previous colour so later output keeps it. For example, WriteLine(ConsoleColor.Red,
		/// "{0}:x", s) prints the ToString of s followed by ":x" in red.
		/// </summary>
		private static void WriteLine(ConsoleColor color, string format, params object[] args)
		{
			var tmp = Console.ForegroundColor;
			Console.ForegroundColor = color;
			Console.WriteLine(format, args);
			Console.ForegroundColor = tmp;
		}

		private static void WriteError(string format, params object[] args)
		{
			WriteLine(ConsoleColor.Red, format, args);
		}

		private static void WriteInfo(string format, params object[] args)
		{
			WriteLine(ConsoleColor.Green, format, args);
		}

		private static void RemotingApplication_ApplicationOpening(object sender, EventArgs e)
		{
			WriteInfo("应用程序启动中...");
		}

		private static void RemotingApplication_ApplicationOpened(object sender, EventArgs e)
		{
			WriteInfo("应用程序启动完毕，回车后停止应用程序...");
		}

		private static void RemotingApplication_ApplicationClosing(object sender, EventArgs e)
		{
			WriteInfo("应用程序关闭中...");
		}

		private static void RemotingApplication_ApplicationClosed(object sender, EventArgs e)
		{
			WriteInfo("应用程序关闭成功...");
		}

		private static void RemotingApplication_ServerOpening(object sender, EventArgs e)
		{
			// The server events put the sender, formatted by its ToString, in place of {0} ahead
			// of the message.
			WriteInfo("{0}:服务启动中...", sender);
		}

		private static void RemotingApplication_ServerOpened(object sender, EventArgs e)
		{
			WriteInfo("{0}:服务启动完毕...", sender);
		}

		private static void RemotingApplication_ServerFailed(object sender, ExceptionEventArgs e)
		{
			// The \r\n places the exception text on its own lines, below the server name.
			WriteError("{0}:服务发生错误：\r\n{1}", sender, e.Exception);
		}

		private static void RemotingApplication_ServerClosing(object sender, EventArgs e)
		{
			WriteInfo("{0}:服务正在关闭...", sender);
		}

		private static void RemotingApplication_ServerClosed(object sender, EventArgs e)
		{
			WriteInfo("{0}:服务已关闭...", sender);
		}

		private static void RemotingApplication_ClientJoined(object sender, EventArgs e)
		{
			// The client endpoint comes from RemotingContext.Current, not from the event
			// arguments; the sender fills {0} and the endpoint fills {1}.
			WriteInfo("{0}:客户端({1})成功加入...", sender, Garberex.DataComm.vRemoting.Server.RemotingContext.Current.ClientEndPoint);
		}

		private static void RemotingApplication_ClientFailed(object sender, Garberex.DataComm.vRemoting.Server.ClientFailedEventArgs e)
		{
			// ClientFailed uses its own handler type, and the Exception from its arguments fills
			// {2} after a line break.
			WriteError("{0}:客户端({1})发生错误：\r\n{2}", sender, Garberex.DataComm.vRemoting.Server.RemotingContext.Current.ClientEndPoint, e.Exception);
		}

		private static void RemotingApplication_ClientQuitted(object sender, EventArgs e)
		{
			WriteInfo("{0}:客户端({1})已退出...", sender, Garberex.DataComm.vRemoting.Server.RemotingContext.Current.ClientEndPoint);
		}
	}
}
