#region Using Directives

using System;

#endregion

namespace Garberex.DataComm
{
	/// <summary>
	/// 
	/// </summary>
	public delegate void CommunicationStateEventHandler(Object sender, CommunicationStateEventArgs e);
}
