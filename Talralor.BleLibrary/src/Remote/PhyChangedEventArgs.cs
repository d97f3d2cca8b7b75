using System;

namespace Talralor.BleLibrary.Remote
{
	/// <summary>
	/// Event arguments for a PHY changed event.
	/// </summary>
	public class PhyChangedEventArgs : EventArgs
	{
		private readonly PhySet _phy;

		/// <summary>
		/// The new PHY.
		/// </summary>
		public PhySet Phy
		{
			get { return _phy; }
		}

		/// <summary>
		/// Create an PHY changed event arguments instance.
		/// </summary>
		/// <param name="newPhy">The new PHY</param>
		public PhyChangedEventArgs(PhySet newPhy)
		{
			_phy = newPhy;
		}
	}
}
