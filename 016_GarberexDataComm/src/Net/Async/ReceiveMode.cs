#region Using Directives


#endregion

namespace Garberex.DataComm.Net.Async
{
	/// <summary>
	/// 
	/// </summary>
	public enum ReceiveMode: int
	{
		/// <summary>
		/// 
		/// </summary>
		None = 0,

		/// <summary>
		/// 
		/// </summary>
		Full = 1,

		/// <summary>
		/// 
		/// </summary>
		Once = 2
	}
}
