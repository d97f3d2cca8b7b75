using System;

namespace Talralor.BleLibrary.Local
{
	/// <summary>
	/// Event arguments for a bond that was added by the bond manager.
	/// </summary>
	public class BondAddedEventArgs : EventArgs
	{
		/// <summary>
		/// The bond.
		/// </summary>
		public IBond Bond { get; private set; }

		/// <summary>
		/// Create a bond added event arguments instance.
		/// </summary>
		/// <param name="bond">The bond.</param>
		public BondAddedEventArgs(IBond bond)
		{
			Bond = bond;
		}
	}
}
