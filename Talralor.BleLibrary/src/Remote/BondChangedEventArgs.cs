using System;

using Talralor.BleLibrary.Local;

namespace Talralor.BleLibrary.Remote
{
	/// <summary>
	/// Event arguments for a bond changed event.
	/// </summary>
	public class BondChangedEventArgs : EventArgs
	{
		private readonly IBond _bond;

		/// <summary>
		/// The new local bond info
		/// </summary>
		public IBond Bond
		{
			get { return _bond; }
		}

		/// <summary>
		/// Create an bond changed event arguments instance.
		/// </summary>
		/// <param name="bond">The new bond info</param>
		public BondChangedEventArgs(IBond bond)
		{
			// Stored as given; may be null.
			_bond = bond;
		}
	}
}
