#region Using Directives

using System;

#endregion

namespace Garberex.DataComm.Net
{
	/// <summary>
	/// 
	/// </summary>
	public delegate void SentEventHandler(Object sender, SentEventArgs e);
}
