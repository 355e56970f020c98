#region Using Directives

using System;

#endregion

namespace Garberex.DataComm.Net.Async
{
	/// <summary>
	/// Defines an interface self information
	/// </summary>
	public interface IRemoteClient
	{
		#region Properties

		/// <summary>
		/// 
		/// </summary>
		Guid Guid { get; }

		/// <summary>
		/// 
		/// </summary>
		DateTime AcceptTime { get; }

		/// <summary>
		/// 
		/// </summary>
		Object Tag { get; set; }
		#endregion

		#region Methods

		/// <summary>
		/// 
		/// </summary>
		/// <param name="intValue"></param>
		/// <param name="stringValue"></param>
		void Send(Int32 intValue, String stringValue);

		/// <summary>
		/// 
		/// </summary>
		/// <param name="intValue"></param>
		/// <param name="stringValue"></param>
		/// <param name="userToken"></param>
		void Send(Int32 intValue, String stringValue, Object userToken);

		/// <summary>
		/// 
		/// </summary>
		/// <param name="value"></param>
		void Send(String value);

		/// <summary>
		/// 
		/// </summary>
		/// <param name="value"></param>
		/// <param name="userToken"></param>
		void Send(String value, Object userToken);

		/// <summary>
		/// 
		/// </summary>
		/// <param name="buffer"></param>
		void Send(Byte[] buffer);

		/// <summary>
		/// 
		/// </summary>
		/// <param name="buffer"></param>
		/// <param name="userToken"></param>
		void Send(Byte[] buffer, Object userToken);

		/// <summary>
		/// 
		/// </summary>
		/// <param name="buffer"></param>
		/// <param name="offset"></param>
		/// <param name="count"></param>
		void Send(Byte[] buffer, Int32 offset, Int32 count);

		/// <summary>
		/// 
		/// </summary>
		/// <param name="buffer"></param>
		/// <param name="offset"></param>
		/// <param name="count"></param>
		/// <param name="userToken"></param>
		void Send(Byte[] buffer, Int32 offset, Int32 count, Object userToken);

		/// <summary>
		/// 
		/// </summary>
		/// <param name="buffer"></param>
		void OnceSend(Byte[] buffer);

		/// <summary>
		/// 
		/// </summary>
		/// <param name="buffer"></param>
		/// <param name="userToken"></param>
		void OnceSend(Byte[] buffer, Object userToken);

		/// <summary>
		/// 
		/// </summary>
		/// <param name="buffer"></param>
		/// <param name="offset"></param>
		/// <param name="count"></param>
		void OnceSend(Byte[] buffer, Int32 offset, Int32 count);

		/// <summary>
		/// 
		/// </summary>
		/// <param name="buffer"></param>
		/// <param name="offset"></param>
		/// <param name="count"></param>
		/// <param name="userToken"></param>
		void OnceSend(Byte[] buffer, Int32 offset, Int32 count, Object userToken);

		/// <summary>
		/// 
		/// </summary>
		/// <param name="buffer"></param>
		void NoneSend(Byte[] buffer);

		/// <summary>
		/// 
		/// </summary>
		/// <param name="buffer"></param>
		/// <param name="userToken"></param>
		void NoneSend(Byte[] buffer, Object userToken);

		/// <summary>
		/// 
		/// </summary>
		/// <param name="buffer"></param>
		/// <param name="offset"></param>
		/// <param name="count"></param>
		void NoneSend(Byte[] buffer, Int32 offset, Int32 count);

		/// <summary>
		/// 
		/// </summary>
		/// <param name="buffer"></param>
		/// <param name="offset"></param>
		/// <param name="count"></param>
		/// <param name="userToken"></param>
		void NoneSend(Byte[] buffer, Int32 offset, Int32 count, Object userToken);

		/// <summary>
		/// 
		/// </summary>
		void Shutdown();
		#endregion
	}
}
