#region Using Directives

using System;

#endregion

namespace Garberex.DataComm.Net
{
	/// <summary>
	/// 
	/// </summary>
	public delegate void ReceivingEventHandler(Object sender, ReceivedEventArgs e);
}
