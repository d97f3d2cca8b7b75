using System;

namespace Talralor.BleLibrary.Remote
{
	/// <summary>
	/// Event arguments for an ATT MTU change event.
	/// </summary>
	public class AttMtuChangedEventArgs : EventArgs
	{
		private readonly int _attMtu;

		/// <summary>
		/// The new ATT MTU.
		/// </summary>
		public int AttMtu
		{
			get { return _attMtu; }
		}

		/// <summary>
		/// Create an ATT MTU changed event arguments instance.
		/// </summary>
		/// <param name="newAttMtu">The new ATT MTU.</param>
		public AttMtuChangedEventArgs(int newAttMtu)
		{
			// Stored as given, with no range check.
			_attMtu = newAttMtu;
		}
	}
}
