#region Using Directives

using System;

#endregion

namespace Garberex.DataComm.vRemoting.Server.Settings
{
	/// <summary>
	/// 
	/// </summary>
	public delegate void InstanceCreatingEventHandler(Object sender, InstanceCreatingEventArgs e);
}
