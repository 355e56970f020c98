/*
 * Hosts remote services over TCP. Open starts a background listener thread that polls for pending
 * connections, adds each accepted client to a shared list and gives it its own background thread.
 * Each client thread reads a username and password, then loops over requests that name a service.
 * A request either exchanges contract method descriptions or invokes a method by index, and the
 * thread writes back return values or an exception. State changes and client activity are reported
 * through RemotingApplication. Dispose stops listening, closes connected clients, stops the
 * listener and resets service instances.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Net;
using System.Net.Sockets;
using System.IO;
using System.Text;
using System.Reflection;

namespace Garberex.DataComm.vRemoting.Server
{
	#region TCP Server

	#region Get set judgement
#pragma warning disable 0419 // <see cref=""/>

	/// <summary> TCP 通讯服务器，用于寄宿远程服务。</summary>
	///	<threadsafety static="true" instance="true"/>
	/// <seealso cref="RemotingApplication"/>
	internal class TcpServer : _IServer
	{
		#region 构造

		/// <summary> 构造 TCP 服务器。</summary>
		/// <param name="address"> 服务器的 IP 地址。</param>
		/// <param name="port"> 寄宿服务的侦听端口。</param>
		/// <param name="serviceSettings"> 服务设置列表。</param>
		public TcpServer(IPAddress address, int port, Dictionary<string, Settings.ServiceSetting> serviceSettings)
		{
			_EndPoint = new IPEndPoint(address, port);
			_Listener = new TcpListener(_EndPoint);
			RemotingShare.SetKeepAlive(_Listener.Server);
			_Clients = new List<TcpClient>(29);
			_ServiceSettings = serviceSettings;
		}
		#endregion

		#region Clients

		/// <summary>获取当前活动的客户列表。</summary>
		public IEnumerable<string> GetActivingClients()
		{
			// Builds the endpoint strings under the lock and returns a new array, so later joins
			// or quits don't change what the caller holds.
			List<TcpClient> clients = _Clients;
			lock (ClientSyncObject)
			{
				string[] items = new string[clients.Count];
				for (int i = 0; i < items.Length; i++)
				{
					items[i] = clients[i].Client.RemoteEndPoint.ToString();
				}
				return items;
			}
		}
		#endregion
		#region Implementation of _IServer

		/// <summary>
		/// _IsOpen makes Open and Dispose no-ops when repeated. _ContinueListening, read through
		/// Continue, is the flag the listener loop polls.
		/// </summary>
		bool _IsOpen = false;

		CommunicationState _State = CommunicationState.Closed;
		public CommunicationState State
		{
			get { return _State; }
		}

		private void SwitchState(CommunicationState state)
		{
			_State = state;
			RemotingApplication.RaiseServerEvent(this);
		}

		private void SwitchFailedState(Exception e)
		{
			_State = CommunicationState.Failed;
			RemotingApplication.RaiseServerFailedEvent(this, e);
		}


		readonly object ListenerSyncObject = new object();
		readonly object ClientSyncObject = new object();

		IPEndPoint _EndPoint;
		public IPEndPoint EndPoint
		{
			get { return _EndPoint; }
		}

		public IEnumerable<Settings.ServiceSetting> Services
		{
			get { return _ServiceSettings.Values; }
		}

		private bool Continue
		{
			get
			{
				lock (ListenerSyncObject)
					return _ContinueListening;
			}
			set
			{
				lock (ListenerSyncObject)
					_ContinueListening = value;
			}
		}

		public void Open()
		{
			if (Continue || _IsOpen)
				return;

			Continue = true;
			// The state is Opening here and becomes Opened only after the listener thread has
			// started the TcpListener.
			SwitchState(CommunicationState.Opening);

			ParameterizedThreadStart ts = new ParameterizedThreadStart(ListenerThreadProc);
			Thread thread = new Thread(ts);
			thread.IsBackground = true;
			thread.Start();

			this._IsOpen = true;
		}
		public void Close()
		{
			Dispose();
		}

		string _toString;
		public override string ToString()
		{
			// 生成并缓存只读字符串
			if (_toString == null)
			{
				// 判断是否生成
				if (_ServiceSettings.Count == 0)
					return string.Empty;

				// Appends every service FullName followed by a comma and passes the text through
				// RemoveEnd. The result is cached until Dispose clears it; with no services an
				// empty string is returned and nothing is cached.
				StringBuilder toString = new StringBuilder();
				foreach (KeyValuePair<string, Settings.ServiceSetting> pair in _ServiceSettings)
				{
					toString.Append(pair.Value.FullName);
					toString.Append(',');
				}
				_toString = toString.ToString().RemoveEnd();
			}

			return _toString;
		}
		#endregion

		#region Foreach Pending Client
		void ListenerThreadProc(object state)
		{
			// Asks for the largest possible pending-connection backlog.
			_Listener.Start(int.MaxValue);
			SwitchState(CommunicationState.Opened);

			while (Continue)
			{
				if (!_Listener.Pending())
				{ Thread.Sleep(10); continue; } // waits instead of spinning a core while no client is pending

				// Any exception while accepting or starting a client thread disposes the whole
				// server, switches it to Failed and ends this listener thread.
				try
				{
					TcpClient client = _Listener.AcceptTcpClient();
					RemotingShare.SetKeepAlive(client.Client);
					// The client is listed before its thread starts, so Dispose can close it even
					// if that thread has not run yet.
					lock (ClientSyncObject)
						_Clients.Add(client);

					ParameterizedThreadStart ts = new ParameterizedThreadStart(ClientThreadProc);
					Thread thread = new Thread(ts);
					thread.IsBackground = true;
					thread.Start(client);
				}
				catch (Exception e)
				{
					Dispose();
					SwitchFailedState(e);
					return;
				}
			}
		}

		Dictionary<string, Settings.ServiceSetting> _ServiceSettings;
		void ClientThreadProc(object state)
		{
			TcpClient client = (TcpClient)state;
			// 记录一个上下文
			using (RemotingContext ctx = new RemotingContext(this, client))
			{
				RemotingContext.Current = ctx;
				RemotingApplication.RaiseClientJoined(this);

				try
				{
					client.NoDelay = true;
					Stream stream = client.GetStream();
					BinaryReader reader = new BinaryReader(stream);
					BinaryWriter writer = new BinaryWriter(stream);

					// 接收验证信息
					ctx._Username = reader.ReadString();
					ctx._Password = reader.ReadString();

					// 默认保持处理接收的数据
					bool resume = true;
					do
					{
						try
						{
							// Each request starts with an Int32 MessageType. Every type except
							// TerminateConnection is followed by a service name string.
							MessageType messageType = (MessageType)reader.ReadInt32();

							// 判断是否关闭
							if (messageType == MessageType.TerminateConnection)
							{
								resume = false;
								break;
							}

							// 接收请求方法
							string serviceName = reader.ReadString();
							Settings.ServiceSetting serviceSetting;
							// 查找服务
							if (!_ServiceSettings.TryGetValue(serviceName, out serviceSetting))
							{
								// For an unknown service, the reply is ThrowException plus a
								// single Exception parameter, and the loop goes on to the next
								// request.
								writer.Write((int)MessageType.ThrowException);
								// 返回错误信息
								ParameterTypes.SendParameters(writer, new object[] { new Exception("服务器寻址失败！") });
								writer.Flush();
								stream.Flush();
								continue;
							}

							switch (messageType)
							{
								case MessageType.SyncContract:
									string fullName = reader.ReadString();
									// 检查合约
									if (fullName == serviceSetting.Contract.FullName)//双方的合约相同
									{
										writer.Write(1);//返回是的反馈
										byte[] methodSyncInfosBytes = serviceSetting.MethodSyncInfosBytes;
										writer.Write(methodSyncInfosBytes.Length);
										writer.Write(methodSyncInfosBytes);//返回此方法信息
									}
									else
									{
										writer.Write(0);//返回没错合约
									}
									writer.Flush();
									stream.Flush();
									break;
								case MessageType.MethodInvocation:
									// 接收方法索引，并获取对于的信息
									int index = reader.ReadInt32();
									try
									{
										ContractMethodInfo methodInformation;
										// An unknown index gets only the UnknownMethod code, with
										// no payload.
										if (serviceSetting.ContractMethods.TryGetValue(index, out methodInformation))
										{
											MethodInfo method = methodInformation.Method;
											bool[] refParameters = methodInformation.RefParameters;

											// 接受参数，当异常是执行函数
											object[] parameters;
											parameters = ParameterTypes.ReceiveParameters(reader);

											ctx.SetLastInvoke(serviceName, method, parameters);
											RemotingApplication.RaiseClientInvoking(this);

											MessageType returnMessageType = MessageType.ReturnValues;
											object[] returnValues;
											try
											{
												object returnValue = method.Invoke(serviceSetting.FindInstance(this), parameters);

												// Slot 0 holds the return value, followed by one
												// slot per parameter that is filled only for ref or
												// out parameters. For example, f(int a, ref int b)
												// returning 5 with b set to 7 gives {5, null, 7}.
												returnValues = new object[1 + parameters.Length];
												returnValues[0] = returnValue;
												for (int i = 0; i < parameters.Length; i++)
													returnValues[i + 1] = refParameters[i] ? parameters[i] : null;

												RemotingApplication.RaiseClientInvoked(this, returnValues);
											}
											catch (Exception eInvoke)
											{
												returnMessageType = MessageType.ThrowException;

												bool terminate = false;
												// When RaiseClientFailed returns true, the sent
												// RemotingException carries terminate set to true
												// and the loop stops after this reply.
												if (RemotingApplication.RaiseClientFailed(this, eInvoke))
												{
													terminate = true;
													resume = false; // 终止
												}

												returnValues = new object[] { new RemotingException(serviceSetting.ReturnsError, eInvoke, terminate) };
											}

											// 返回值
											writer.Write((int)returnMessageType);
											ParameterTypes.SendParameters(writer, returnValues);
										}
										else writer.Write((int)MessageType.UnknownMethod);// 方法未找到

										// 报告
										writer.Flush();
										stream.Flush();
									}
									finally
									{
										// Clears the context's active invoke even when reading
										// parameters or writing the reply throws.
										ctx.CleatActivingInvoke();
									}
									break;
							}// end if serviceType
						}
						catch (Exception e)
						{
							// Any read or write failure, including EndOfStreamException when the
							// peer closes the stream, raises ClientFailed and ends this client's
							// loop.
							RemotingApplication.RaiseClientFailed(this, e);
							resume = false;
						}
					}
					while (resume);

					RemotingApplication.RaiseClientQuitted(this);

					// 关闭打开的资源
					client.Close();
					reader.Close();
					stream.Close();
				}
				catch (Exception e)
				{
					RemotingApplication.RaiseClientFailed(this, e);
					RemotingApplication.RaiseClientQuitted(this);
				}

				// 在活动列表中删除此客户端
				lock (ClientSyncObject)
					_Clients.Remove(client);
			}
		}
		#endregion

		#region IDisposable Members

		/// <summary> 终止 服务端的侦听与连接，务必在程序退出时释放 TCP 服务器的资源。</summary>
		public void Dispose()
		{
			// Returns early when not open, so Close and repeated Dispose calls do nothing more.
			if (!_IsOpen)
				return;

			SwitchState(CommunicationState.Closing);
			_IsOpen = false;
			Continue = false;
			_toString = null;

			TcpClient[] clients;
			// Copies the list under the lock and closes clients outside it, because client threads
			// take the same lock to remove themselves.
			lock (ClientSyncObject)
				clients = _Clients.ToArray();
			foreach (TcpClient client in clients)
			{
				if (client.Connected)
					client.Close();
			}

			try
			{
				// A SocketException from Stop is ignored so that instance reset and the Closed
				// state still happen.
				_Listener.Stop();
			}
			catch (SocketException)
			{ ; }

			// 终止单体服务的宿主线程
			foreach (Settings.ServiceSetting setting in _ServiceSettings.Values)
				setting.ResetInstances();

			SwitchState(CommunicationState.Closed);
		}

		#endregion

		#region Fields
		List<TcpClient> _Clients;
		TcpListener _Listener;

		bool _ContinueListening;
		#endregion
	}
	#endregion

#pragma warning restore 0419
	#endregion
}
