using System;

namespace Talralor.BleLibrary.Remote
{
	/// <summary>
	/// Definition of a PHY set parameter.
	/// </summary>
	public class PhySet
	{
		private readonly Phy _rx;
		private readonly Phy _tx;

		/// <summary>
		/// Get the RX part.
		/// </summary>
		public Phy Rx
		{
			get { return _rx; }
		}

		/// <summary>
		/// Get the TX part.
		/// </summary>
		public Phy Tx
		{
			get { return _tx; }
		}

		/// <summary>
		/// Create a PHY set parameter with 1M in both directions.
		/// </summary>
		public PhySet()
		{
			// The parameterless form means 1M PHY in both directions.
			_rx = Phy.OneMbps;
			_tx = Phy.OneMbps;
		}

		/// <summary>
		/// Create a PHY set parameter.
		/// </summary>
		/// <param name="rx">The RX part.</param>
		/// <param name="tx">The TX part.</param>
		public PhySet(Phy rx, Phy tx)
		{
			_rx = rx;
			_tx = tx;
		}

		/// <summary>
		/// Checks PHY set parameter for equality.
		/// </summary>
		/// <param name="obj">PHY set parameter to check.</param>
		/// <returns>True if PHYs are equal, otherwise false.</returns>
		public override bool Equals(object obj)
		{
			var phySet = obj as PhySet;
			if (phySet == null)
				return false;

			return (phySet.Rx == Rx && phySet.Tx == Tx);
		}

		/// <summary>
		/// Calculates a hashcode based on the PHY set parameter.
		/// </summary>
		/// <returns>The calculated hash code.</returns>
		public override int GetHashCode()
		{
			// The enum casts mix both directions into one value. Swapping Rx and Tx usually
			// changes the hash.
			return (((13 * 7) + (int)Rx) * 7) + (int)Tx;
		}

		/// <summary>
		/// String representation of the PHY set parameter.
		/// </summary>
		public override string ToString()
		{
			return "RX:" + TextConverter.GetText(Rx) + " TX:" + TextConverter.GetText(Tx);
		}
	}
}
