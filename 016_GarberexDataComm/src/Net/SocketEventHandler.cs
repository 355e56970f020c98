#region Using Directives

using System;

#endregion

namespace Garberex.DataComm.Net
{
	/// <summary>
	/// 
	/// </summary>
	public delegate void SocketEventHandler(Object sender, SocketEventArgs e);
}
