using System;

namespace Talralor.BleLibrary.Local
{
	/// <summary>
	/// Event arguments for a change of the local Bluetooth adapter state.
	/// </summary>
	public class BluetoothStateChangedEventArgs : EventArgs
	{
		/// <summary>
		/// The state before the change.
		/// </summary>
		public BluetoothState PrevStatus { get; private set; }

		/// <summary>
		/// The state after the change.
		/// </summary>
		public BluetoothState NewStatus { get; private set; }

		/// <summary>
		/// Create a Bluetooth state changed event arguments instance.
		/// </summary>
		/// <param name="prevStatus">The state before the change.</param>
		/// <param name="newStatus">The state after the change.</param>
		public BluetoothStateChangedEventArgs(BluetoothState prevStatus, BluetoothState newStatus)
		{
			PrevStatus = prevStatus;
			NewStatus = newStatus;
		}
	}
}
