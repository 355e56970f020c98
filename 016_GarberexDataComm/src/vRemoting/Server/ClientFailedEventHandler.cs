#region Using Directives

using System;

#endregion

namespace Garberex.DataComm.vRemoting.Server
{
	/// <summary>
	/// 
	/// </summary>
	public delegate void ClientFailedEventHandler(Object sender, ClientFailedEventArgs e);
}
