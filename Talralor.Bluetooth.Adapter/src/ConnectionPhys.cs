using System;
using Talralor.Bluetooth.Core;
using Talralor.Bluetooth.Core.Gap;

namespace Talralor.Bluetooth.Adapter
{
    /// <summary>
    ///   Connection Phy
    /// </summary>
    public class ConnectionPhys
    {
        /// <summary>
        /// Rx
        /// </summary>
        public Phy Rx { get; }

        /// <summary>
        /// Tx
        /// </summary>
        public Phy Tx { get; }

        /// <summary>
        /// Create instance of <see cref="ConnectionPhys"/>
        /// </summary>
        public ConnectionPhys()
        {
            // Phy.None in both directions stands for a connection whose PHY is not yet known.
            Rx = Phy.None;
            Tx = Phy.None;
        }

        /// <summary>
        /// Create instance of <see cref="ConnectionPhys"/>
        /// </summary>
        /// <param name="rx">Rx</param>
        /// <param name="tx">Tx</param>
        public ConnectionPhys(Phy rx, Phy tx)
        {
            Rx = rx;
            Tx = tx;
        }

        /// <summary>
        ///    Determines whether the specified System.Object is equal to the current System.Object.
        /// </summary>
        /// <param name="obj">The System.Object to compare with the current System.Object.</param>
        /// <returns>true if the specified System.Object is equal to the current System.Object; otherwise,false.</returns>
        public override bool Equals(object obj)
        {
            ConnectionPhys phys = obj as ConnectionPhys;
            if (phys == null)
            {
                return false;
            }

            // Both directions must match; the same PHY with RX and TX swapped is not equal.
            if (phys.Rx != Rx || phys.Tx != Tx)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        ///    Serves as a hash function for a particular type.
        /// </summary>
        /// <returns> A hash code for the current object.</returns>
        public override int GetHashCode()
        {
            // The order of Rx and Tx changes the result, so a swapped pair usually hashes
            // differently, matching Equals.
            return (13 * 7 + (int)Rx) * 7 + (int)Tx;
        }

        /// <summary>
        /// Get the readable form of member values.
        /// </summary>
        /// <returns> The readable form member values.</returns>
        public override string ToString()
        {
            // Each direction's text comes from Utility.GetText, so this string follows that
            // mapping.
            return "RX:" + Utility.GetText(Rx) +
                   " TX:" + Utility.GetText(Tx);
        }
    }
}
