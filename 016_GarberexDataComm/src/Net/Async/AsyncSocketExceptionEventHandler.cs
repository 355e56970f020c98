#region Using Directives

using System;

#endregion

namespace Garberex.DataComm.Net.Async
{
	/// <summary>
	/// 
	/// </summary>
	public delegate void AsyncSocketExceptionEventHandler(Object sender, AsyncSocketExceptionEventArgs e);
}
