#region Using Directives

using System;

#endregion

namespace Garberex.DataComm
{
	/// <summary>
	/// Defines the basic interface for channels, factories, listeners, and managers.
	/// </summary>
	public interface ICommunication: ICommunicationState, IDisposable
	{
		#region Methods

		/// <summary>
		/// Causes a communication object to transition from the created state into the opening and then opened state.
		/// </summary>
		void Open();

		/// <summary>
		/// Causes a communication object to transition from its current state into the closed state.
		/// </summary>
		void Close();
		#endregion
	}
}
