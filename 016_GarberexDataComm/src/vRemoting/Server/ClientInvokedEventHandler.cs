#region Using Directives

using System;

#endregion

namespace Garberex.DataComm.vRemoting.Server
{
	/// <summary>
	/// 
	/// </summary>
	public delegate void ClientInvokedEventHandler(Object sender, ClientInvokedEventArgs e);
}
