#region Using Directives

using System;

#endregion

namespace Garberex.DataComm.vRemoting
{
	/// <summary>
	/// Defines the interface the channel of proxy server
	/// </summary>
	public interface IChannel: ICommunication
	{
		#region Properties

		/// <summary>
		/// 
		/// </summary>
		Boolean AsynInvokMethod { get; set; }

		/// <summary>
		/// 
		/// </summary>
		Client.RegisterInfo Info { get; }
		#endregion

		#region Methods

		/// <summary>
		/// 
		/// </summary>
		/// <param name="localIdent"></param>
		/// <param name="parameters"></param>
		/// <returns></returns>
		/// <exception cref="ConnectionFaultedException"></exception>
		/// <exception cref="ProtocolException"></exception>
		/// <exception cref="ChannelClosedException"></exception>
		Object[] DynamicInvoke(Int32 localIdent, params Object[] parameters);
		#endregion
	}
}
