using System;

namespace Talralor.Bluetooth.Hci
{
	/// <summary>
	/// Contains all information about a newly received <see cref="BleEvent"/>.
	/// </summary>
	public class BleEventReceivedEventArgs : EventArgs
	{
		
		/// <summary>
		/// The event passed to the constructor. It is set once, and receivers cannot replace it.
		/// </summary>
		public BleEvent Event { get; private set; }

		#region Lifecycle

		/// <summary>
		/// Creates a new instance of this class.
		/// </summary>
		/// <param name="e">The event that was received.</param>
		internal BleEventReceivedEventArgs(BleEvent e)
		{
			Event = e;
		}

		#endregion
	}
}
