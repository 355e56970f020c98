#region Using Directives

using System;

#endregion

namespace Garberex.DataComm.Net
{
	/// <summary>
	/// 
	/// </summary>
	public delegate void SocketExceptionEventHandler(Object sender, SocketExceptionEventArgs e);
}
