#region Using Directives


#endregion

namespace Garberex.DataComm
{
	/// <summary>
	/// Specifies the state of a communication object.
	/// </summary>
	public enum CommunicationState: long
	{
		/// <summary>
		/// A communication object has been closed and cannot be used.
		/// </summary>
		Closed = 0,

		/// <summary>
		/// A communication object is in the process of being opened.
		/// </summary>
		Opening = 1,

		/// <summary>
		/// A communication object has been opened and is ready to use.
		/// </summary>
		Opened = 2,

		/// <summary>
		/// A communication object is in the process of closing.
		/// </summary>
		Closing = 3,

		/// <summary>
		/// A communication object is in a failed stated because a failure has occurred.
		/// </summary>
		Failed = 4,
	}
}
