#region Using Directives

using System;

#endregion

namespace Garberex.DataComm.vRemoting.Server
{
	/// <summary>
	/// Represent the method that will handle the user defined event
	/// </summary>
	public delegate void ServerEventHandler(Object sender, ServerEventArgs e);
}
