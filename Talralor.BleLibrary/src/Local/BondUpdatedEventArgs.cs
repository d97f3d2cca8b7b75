using System;

namespace Talralor.BleLibrary.Local
{
	/// <summary>
	/// Event arguments for a bond that was updated by the bond manager.
	/// </summary>
	public class BondUpdatedEventArgs : EventArgs
	{
		/// <summary>
		/// The bond.
		/// </summary>
		public IBond Bond { get; private set; }

		/// <summary>
		/// Create a bond updated event arguments instance.
		/// </summary>
		/// <param name="bond">The bond.</param>
		public BondUpdatedEventArgs(IBond bond)
		{
			Bond = bond;
		}
	}
}
