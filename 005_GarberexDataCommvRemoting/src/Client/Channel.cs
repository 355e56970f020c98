/*
 * Client side of a TCP remoting link. The constructor parses a host:port/address URL, connects,
 * and runs a contract handshake that downloads the server's method table. InvokeMethod then sends
 * indexed calls over the same stream and reads back either parameters or an exception. Every
 * request starts with a message type and the address string, both written by WriteMessage.
 * SyncContract and InvokeMethod hold invokeSyncObject for a whole request and reply, and
 * InvokeCount counts exchanges in progress so that CloseConnection can wait for them before it
 * sends TerminateConnection.
 */
using System;
using System.Net.Sockets;
using System.IO;
using System.Threading;
using System.Net;
using System.Linq;
using System.Collections.Generic;

namespace Garberex.DataComm.vRemoting.Client
{
    public class Channel : IDisposable, ICommunication, ICommunicationState
    {
        private TcpClient _client;
        private NetworkStream _stream;
        private BinaryReader _binReader;
        private BinaryWriter _binWriter;
        private IPEndPoint _serverIPEndPoint;
        private List<MethodSyncInfo> _syncInfos;
        private readonly String _contractName;
        private readonly String _address;
        private readonly Object isConnectedSyncObject = new Object();
        private readonly Object invokeSyncObject = new Object();
        private bool _IsConnected;
        private CommunicationState _State;
        private bool IsConnected
        {
            get
            {
                lock (isConnectedSyncObject)
                {
                    return _IsConnected;
                }
            }
            set
            {
                lock (isConnectedSyncObject)
                {
                    _IsConnected = value;
                }
            }
        }
        CommunicationState ICommunicationState.State
        {
            get { return _State; }
        }
        /// <summary>
        /// Number of exchanges in progress. It is raised and lowered inside invokeSyncObject, but
        /// CloseConnection reads it in a polling loop without taking that lock.
        /// </summary>
        private volatile int InvokeCount = 0;

        public Channel(String url, String contractName)
        {
            _contractName = contractName;
            url = ProxyFactory.ValidUrl(url);
            IPEndPoint serverIpep;
            try
            {
                int Index = url.IndexOf('/');
                String[] addressSegment = url.Substring(0, Index).Split(':');
                String Ip = addressSegment[0];
                // localhost is replaced by the first IPv4 address in this machine's DNS entry. If
                // there is none, the null result fails and surfaces as the ArgumentException
                // below.
                if (string.Equals(Ip, "localhost", StringComparison.OrdinalIgnoreCase))
                    Ip = Dns.GetHostEntry(Dns.GetHostName()).AddressList.
                        FirstOrDefault(d => d.AddressFamily == AddressFamily.InterNetwork).ToString();
                serverIpep = new IPEndPoint(IPAddress.Parse(Ip), int.Parse(addressSegment[1]));
                _address = url.Substring(Index + 1);
            }
            catch (Exception)
            {
                throw new ArgumentException("错误的连接地址，无法分析 IP 地址和端口。");
            }
            _serverIPEndPoint = serverIpep;
            OpenConnection();
        }
        #region 通信状态控制

        private void SwitchState(CommunicationState state)
        {
            _State = state;
        }
        private void SwitchFailedState(Exception e)
        {
            _State = CommunicationState.Failed;
        }

        #endregion
        #region 通信

        void ICommunication.Open()
        {
            OpenConnection();
        }
        private void OpenConnection()
        {
            // IsConnected is set before the connect attempt, so a second call returns at once. On
            // failure, CloseConnection clears it again.
            if (IsConnected) return;
            IsConnected = true;
            SwitchState(CommunicationState.Opening);
            try
            {
                _client = new TcpClient(System.Net.Sockets.AddressFamily.InterNetwork);
                RemotingShare.SetKeepAlive(_client.Client);
                _client.NoDelay = true;
                // Tries to connect up to three times; only the third SocketException escapes to
                // the outer handler.
                try
                {
                    _client.Connect(_serverIPEndPoint);
                }
                catch (SocketException)
                {
                    try
                    {
                        _client.Connect(_serverIPEndPoint);
                    }
                    catch (SocketException)
                    {
                        _client.Connect(_serverIPEndPoint);
                    }
                }
                _stream = _client.GetStream();
                _binReader = new BinaryReader(_stream);
                _binWriter = new BinaryWriter(_stream);

                // The handshake must succeed before the channel counts as Opened.
                SyncContract();
                SwitchState(CommunicationState.Opened);
            }
            catch (Exception ex)
            {
                // Closing resets IsConnected and releases whatever was created; the state then
                // moves from Closed to Failed before the exception is rethrown.
                CloseConnection();
                SwitchFailedState(ex);
                throw ex;
            }
        }
        /// <summary>
        /// Does nothing unless connected, so repeated Close, Dispose or finalizer calls return
        /// without effect. IsConnected is cleared first so that InvokeMethod rejects new calls, and
        /// the loop below polls every 100 ms until in-progress exchanges finish.
        /// </summary>
        private void CloseConnection()
        {
            if (IsConnected)
            {
                SwitchState(CommunicationState.Closing);
                IsConnected = false;
                while (InvokeCount != 0)  //等待执行完成
                {
                    Thread.Sleep(100);
                }
                // Errors while sending the termination message or closing are swallowed. The
                // fields are nulled and the state becomes Closed regardless.
                try
                {
                    if (_binWriter.BaseStream.CanWrite)
                    {
                        WriteMessage(MessageType.TerminateConnection);
                        _binWriter.Flush();
                    }
                    _binWriter.Close();
                    _binReader.Close();
                    _stream.Flush();
                    _stream.Close();
                    _client.Close();
                }
                catch (Exception)
                {
                }
                finally
                {
                    _client = null;
                    _stream = null;
                    _binWriter = null;
                    _binReader = null;
                    _stream = null;
                }
                SwitchState(CommunicationState.Closed);
            }
        }

        void ICommunication.Close()
        {
            CloseConnection();
        }

        void IDisposable.Dispose()
        {
            CloseConnection();
        }

        #endregion
        #region 调用
        /// <summary>
        /// Header of every message: the message type as a 32-bit integer, followed by the URL's
        /// address part as a length-prefixed string.
        /// </summary>
        private void WriteMessage(MessageType messageType)
        {
            _binWriter.Write((Int32)messageType);
            _binWriter.Write(_address);
        }
        /// <summary>
        /// 契约兼容性处理
        /// </summary>
        private void SyncContract()
        {
            // One exchange at a time owns the stream, so a request and its reply never interleave
            // with another thread's; InvokeCount changes under the same lock.
            Monitor.Enter(invokeSyncObject);
            InvokeCount++;
            try
            {
                // Two fixed strings precede the header in the handshake. The server answers with 1
                // plus a length-prefixed serialized list of MethodSyncInfo; any other answer ends
                // the open with a TerminateException.
                _binWriter.Write("Username");
                _binWriter.Write("Password");
                WriteMessage(MessageType.SyncContract);
                _binWriter.Write(_contractName);
                int Result = _binReader.ReadInt32();  //等待服务器应答
                if (Result == 1)
                {
                    MemoryStream memstream = new MemoryStream(_binReader.ReadBytes(_binReader.ReadInt32()));
                    _syncInfos = (List<MethodSyncInfo>)RemotingShare.SyncFormatter.Deserialize(memstream);
                }
                else
                {
                    throw new TerminateException("服务器无法找到关联的服务契约！");
                }
            }
            finally
            {
                InvokeCount--;
                Monitor.Exit(invokeSyncObject);
            }
        }


        /// <summary>
        /// Writes the header, then the server-side method number resolved against the handshake
        /// table, then the parameters, and blocks until the reply arrives. A negative number raises
        /// an exception before any parameters are written. Returns whatever ReceiveParameters reads
        /// back.
        /// </summary>
        protected Object[] InvokeMethod(int methodIndex, params Object[] parameters)
        {
            Monitor.Enter(invokeSyncObject);
            InvokeCount++;
            try
            {
                if (IsConnected && _client.Connected)
                {
                    WriteMessage(MessageType.MethodInvocation);
                    MethodImpl impl = ProxyFactory.LocalMethods[methodIndex];
                    int ident = impl.GetMethodIndex(_syncInfos);
                    if (ident < 0)
                        throw new Exception(string.Format("无法找到与服务器匹配的 '{0}' 方法。", impl.Name));
                    _binWriter.Write(ident);  //接口同步编号，方法序列化编号
                    ParameterTypes.SendParameters(_binWriter, parameters);
                    _binWriter.Flush();
                    _stream.Flush();
                    MessageType MsgType = (MessageType)_binReader.ReadInt32();  //等待服务器应答
                    if (MsgType == MessageType.UnknownMethod)
                    {
                        throw new Exception("未知方法。");
                    }
                    Object[] returnParameters = ParameterTypes.ReceiveParameters(_binReader);  //方法参数 或者 异常
                    // A ThrowException reply carries a RemotingException as its first parameter.
                    // If that exception asks for termination, the channel closes and a
                    // TerminateException is thrown; otherwise a plain Exception with the same
                    // message is thrown.
                    if (MsgType == MessageType.ThrowException)
                    {
                        RemotingException exception = returnParameters[0] as RemotingException;
                        if (exception.TerminateConnection)
                        {
                            InvokeCount--; CloseConnection(); InvokeCount++; // CloseConnection waits for InvokeCount 0, which this call itself holds
                            throw new TerminateException(exception.Message);
                        }
                        throw new Exception(exception.Message);
                    }
                    return returnParameters;
                }
                // Reached when the channel has been closed or the socket is no longer connected.
                throw new TerminateException("连接已关闭。");
            }
            finally
            {
                InvokeCount--;
                Monitor.Exit(invokeSyncObject);
            }
        }
        #endregion

        /// <summary>
        /// Closes the connection if Dispose was never called.
        /// </summary>
        ~Channel()
        {
            CloseConnection();
        }
    }
}
