#region Using Directives


#endregion

namespace Garberex.DataComm
{
	/// <summary>
	/// Defines an interface for retrieving the state of a channel, listener, or factory.
	/// </summary>
	public interface ICommunicationState
	{
		#region Properties

		/// <summary>
		/// Gets the state of the communication-oriented object.
		/// </summary>
		CommunicationState State { get; }
		#endregion

		#region Events

		/// <summary>
		/// 
		/// </summary>
		event CommunicationStateEventHandler StateChanged;
		#endregion
	}
}
