using System;

namespace Talralor.BleLibrary.Local
{
	/// <summary>
	/// Event arguments for a bond that was removed by the bond manager.
	/// </summary>
	public class BondRemovedEventArgs : EventArgs
	{
		/// <summary>
		/// The bond.
		/// </summary>
		public IBond Bond { get; private set; }

		/// <summary>
		/// Create a bond removed event arguments instance.
		/// </summary>
		/// <param name="bond">The bond.</param>
		public BondRemovedEventArgs(IBond bond)
		{
			Bond = bond;
		}
	}
}
