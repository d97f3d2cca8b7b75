using System;

namespace Talralor.BleLibrary.Remote
{
	/// <summary>
	/// Event arguments for a change of the connection state of a peripheral.
	/// </summary>
	public class StateChangedEventArgs : EventArgs
	{
		/// <summary>
		/// The peripheral whose state changed.
		/// </summary>
		public IPeripheral Peripheral { get; private set; }

		/// <summary>
		/// The state before the change.
		/// </summary>
		public State OldState { get; private set; }

		/// <summary>
		/// The state after the change.
		/// </summary>
		public State State { get; private set; }

		/// <summary>
		/// Create a state changed event arguments instance.
		/// </summary>
		/// <param name="peripheral">The peripheral whose state changed.</param>
		/// <param name="oldState">The state before the change.</param>
		/// <param name="state">The state after the change.</param>
		public StateChangedEventArgs(IPeripheral peripheral, State oldState, State state)
		{
			Peripheral = peripheral;
			OldState = oldState;
			State = state;
		}
	}
}
