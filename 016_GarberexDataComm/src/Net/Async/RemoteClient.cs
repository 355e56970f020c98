#region Using Directives

using System;
using System.Net.Sockets;

using Garberex.Utils;

#endregion

namespace Garberex.DataComm.Net.Async
{
	/// <summary>
	/// 
	/// </summary>
	internal class RemoteClient: IRemoteClient
	{
		#region Fields

		/// <summary>
		/// 
		/// </summary>
		private readonly SocketAsyncEventArgsServer ReceiveAsyncArgs;

		/// <summary>
		/// 
		/// </summary>
		private readonly AsyncSocketServer OwnerAsyncSocket;

		/// <summary>
		/// 
		/// </summary>
		private Guid _Guid;

		/// <summary>
		/// 
		/// </summary>
		private DateTime _AcceptTime;

		/// <summary>
		/// 
		/// </summary>
		private Object _Tag;

		/// <summary>
		/// 
		/// </summary>
		internal Boolean IsShutdown = false;

		/// <summary>
		/// 
		/// </summary>
		private Boolean IsAccepted = false;
		#endregion

		#region Properties

		/// <summary>
		/// 
		/// </summary>
		public Guid Guid
		{
			get { return _Guid; }
		}

		/// <summary>
		/// 
		/// </summary>
		public DateTime AcceptTime
		{
			get { return _AcceptTime; }
		}

		/// <summary>
		/// 
		/// </summary>
		public Object Tag
		{
			get { return _Tag; }
			set { _Tag = value; }
		}
		#endregion

		#region Constructors

		/// <summary>
		/// 
		/// </summary>
		/// <param name="receiveAsyncArgs"></param>
		/// <param name="ownerAsyncSocket"></param>
		public RemoteClient(SocketAsyncEventArgsServer receiveAsyncArgs, AsyncSocketServer ownerAsyncSocket)
		{
			ReceiveAsyncArgs = receiveAsyncArgs;
			OwnerAsyncSocket = ownerAsyncSocket;
		}
		#endregion

		#region Internal Methods

		/// <summary>
		/// 
		/// </summary>
		internal void AcceptClient()
		{
			// Each accept issues a fresh Guid and time, so an object reused from a pool never
			// keeps an earlier client's identity.
			_Guid = Guid.NewGuid();
			_AcceptTime = DateTime.Now;
			// IsShutdown is cleared before the send mode is prepared, so that a previous shutdown
			// does not block sends to the new client.
			IsShutdown = false;
			IsAccepted = true;

			ReceiveAsyncArgs.SendAsyncEventArgs.InitSendMode();
		}

		/// <summary>
		/// 
		/// </summary>
		internal void RejectClient()
		{
			// The identity, time and Tag are reset so that values from a finished client are not
			// visible through IRemoteClient after reuse.
			_Guid = Guid.Empty;
			_AcceptTime = DateTime.MinValue;
			_Tag = null;
			IsAccepted = false;
			IsShutdown = true;

			// This runs after IsShutdown is set, so that whatever waits on the send args cannot
			// start a new send.
			ReceiveAsyncArgs.SendAsyncEventArgs.Set();
		}
		#endregion

		#region Public Methods - Send

		/// <summary>
		/// 
		/// </summary>
		/// <param name="intValue"></param>
		/// <param name="stringValue"></param>
		public void Send(Int32 intValue, String stringValue)
		{ Send(intValue, stringValue, null); }

		/// <summary>
		/// 
		/// </summary>
		/// <param name="intValue"></param>
		/// <param name="stringValue"></param>
		/// <param name="userToken"></param>
		public void Send(Int32 intValue, String stringValue, Object userToken)
		{
			// The wire layout is a 4-byte integer followed by the encoded text, with no length
			// prefix for the text. For example, 7 and "ab" under a one-byte-per-character encoding
			// make a 6-byte buffer.
			Byte[] strValue = OwnerAsyncSocket.DefaultEncoding.GetBytes(stringValue);
			Int32 len = strValue.Length;
			// The 4 extra bytes hold the integer written by BufferConvert.WriteInt32, which
			// advances indexInBuf to where the text starts.
			Byte[] buffer = new Byte[len + 4];
			Int32 indexInBuf = 0;

			BufferConvert.WriteInt32(intValue, buffer, ref indexInBuf);
			Buffer.BlockCopy(strValue, 0, buffer, indexInBuf, len);

			this.Send(ReceiveMode.Full, buffer, 0, buffer.Length, userToken);
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="value"></param>
		public void Send(String value)
		{ Send(value, null); }

		/// <summary>
		/// 
		/// </summary>
		/// <param name="value"></param>
		/// <param name="userToken"></param>
		public void Send(String value, Object userToken)
		{
			// An empty string encodes to a zero-length buffer, which is still passed on to be
			// sent.
			Byte[] buffer = OwnerAsyncSocket.DefaultEncoding.GetBytes(value);

			this.Send(ReceiveMode.Full, buffer, 0, buffer.Length, userToken);
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="buffer"></param>
		public void Send(Byte[] buffer)
		{ Send(ReceiveMode.Full, buffer, 0, buffer.Length, null); }

		/// <summary>
		/// 
		/// </summary>
		/// <param name="buffer"></param>
		/// <param name="offset"></param>
		/// <param name="count"></param>
		public void Send(Byte[] buffer, Int32 offset, Int32 count)
		{ Send(ReceiveMode.Full, buffer, offset, count, null); }

		/// <summary>
		/// 
		/// </summary>
		/// <param name="buffer"></param>
		/// <param name="userToken"></param>
		public void Send(Byte[] buffer, Object userToken)
		{ Send(ReceiveMode.Full, buffer, 0, buffer.Length, userToken); }

		/// <summary>
		/// 
		/// </summary>
		/// <param name="buffer"></param>
		/// <param name="offset"></param>
		/// <param name="count"></param>
		/// <param name="userToken"></param>
		public void Send(Byte[] buffer, Int32 offset, Int32 count, Object userToken)
		{ Send(ReceiveMode.Full, buffer, offset, count, userToken); }
		#endregion

		#region Public Methods - OnceSend

		/// <summary>
		/// 
		/// </summary>
		/// <param name="buffer"></param>
		public void OnceSend(Byte[] buffer)
		{ Send(ReceiveMode.Once, buffer, 0, buffer.Length, null); }

		/// <summary>
		/// 
		/// </summary>
		/// <param name="buffer"></param>
		/// <param name="userToken"></param>
		public void OnceSend(Byte[] buffer, Object userToken)
		{ Send(ReceiveMode.Once, buffer, 0, buffer.Length, userToken); }

		/// <summary>
		/// 
		/// </summary>
		/// <param name="buffer"></param>
		/// <param name="offset"></param>
		/// <param name="count"></param>
		public void OnceSend(Byte[] buffer, Int32 offset, Int32 count)
		{ Send(ReceiveMode.Once, buffer, offset, count, null); }

		/// <summary>
		/// 
		/// </summary>
		/// <param name="buffer"></param>
		/// <param name="offset"></param>
		/// <param name="count"></param>
		/// <param name="userToken"></param>
		public void OnceSend(Byte[] buffer, Int32 offset, Int32 count, Object userToken)
		{ Send(ReceiveMode.Once, buffer, offset, count, userToken); }
		#endregion

		#region Public Methods - NoneSend

		/// <summary>
		/// 
		/// </summary>
		/// <param name="buffer"></param>
		public void NoneSend(Byte[] buffer)
		{ Send(ReceiveMode.None, buffer, 0, buffer.Length, null); }

		/// <summary>
		/// 
		/// </summary>
		/// <param name="buffer"></param>
		/// <param name="userToken"></param>
		public void NoneSend(Byte[] buffer, Object userToken)
		{ Send(ReceiveMode.None, buffer, 0, buffer.Length, userToken); }

		/// <summary>
		/// 
		/// </summary>
		/// <param name="buffer"></param>
		/// <param name="offset"></param>
		/// <param name="count"></param>
		public void NoneSend(Byte[] buffer, Int32 offset, Int32 count)
		{ Send(ReceiveMode.None, buffer, offset, count, null); }

		/// <summary>
		/// 
		/// </summary>
		/// <param name="buffer"></param>
		/// <param name="offset"></param>
		/// <param name="count"></param>
		/// <param name="userToken"></param>
		public void NoneSend(Byte[] buffer, Int32 offset, Int32 count, Object userToken)
		{ Send(ReceiveMode.None, buffer, offset, count, userToken); }
		#endregion

		#region Protected Methods

		/// <summary>
		/// 
		/// </summary>
		/// <param name="mode"></param>
		/// <param name="buffer"></param>
		/// <param name="offset"></param>
		/// <param name="count"></param>
		/// <param name="userToken"></param>
		protected void Send(ReceiveMode mode, Byte[] buffer, Int32 offset, Int32 count, Object userToken)
		{
			// Sending before AcceptClient has run is rejected outright, so a pooled client that
			// was never accepted, or was rejected, cannot reach the socket.
			if (IsAccepted == false) throw new NotImplementedException();
			// Shutdown only raises this flag. Later sends fail here, but a send already handed to
			// SendTo is not withdrawn.
			if (IsShutdown) throw new ObjectDisposedException("System.Net.Sockets.Socket");

			// All sends for this client share the single SendAsyncEventArgs owned by the receive
			// args. The mode is passed through unchanged.
			ReceiveAsyncArgs.AsyncServerSocket.SendTo(ReceiveAsyncArgs.SendAsyncEventArgs, mode, buffer, offset, count, userToken);
		}
		#endregion

		#region Disconnect Methods

		/// <summary>
		/// 
		/// </summary>
		public void Shutdown()
		{
			// Shutdown follows the same rule as sending: it is only allowed on an accepted client.
			if (IsAccepted == false) throw new NotImplementedException();
			IsShutdown = true;
		}
		#endregion
	}
}
