#region Using Directives

using System;

#endregion

namespace Garberex.DataComm.Net.Async
{
	/// <summary>
	/// 
	/// </summary>
	public delegate void AsyncSocketReceiveEventHandler(Object sender, AsyncSocketReceiveEventArgs e);
}
