/*
 * Holds the maximum transmit and receive data lengths, in octets and time, as fixed read-only
 * values. The parameterless constructor supplies one fixed set of defaults with equal transmit and
 * receive limits, while the other constructor takes all four values as given.
 */
using Talralor.Bluetooth.Adapter;

namespace Talralor.Bluetooth.Hci.Adapter
{
    internal sealed class MaximumDataLength : IMaximumDataLength
    {
        private readonly ushort maxSupportedTxOctets;
        private readonly ushort maxSupportedTxTime;
        private readonly ushort maxSupportedRxOctets;
        private readonly ushort maxSupportedRxTime;

        public ushort MaxSupportedTxOctets
        {
            get
            {
                return maxSupportedTxOctets;
            }
        }

        public ushort MaxSupportedTxTime
        {
            get
            {
                return maxSupportedTxTime;
            }
        }

        public ushort MaxSupportedRxOctets
        {
            get
            {
                return maxSupportedRxOctets;
            }
        }

        public ushort MaxSupportedRxTime
        {
            get
            {
                return maxSupportedRxTime;
            }
        }

        /// <summary>
        /// Defaults to 27 octets and 328 time units in each direction.
        /// </summary>
        public MaximumDataLength()
        {
            maxSupportedTxOctets = 27;
            maxSupportedTxTime = 328;
            maxSupportedRxOctets = 27;
            maxSupportedRxTime = 328;
        }

        /// <summary>
        /// Stores the values unchecked; no range or consistency between octets and time is enforced
        /// here.
        /// </summary>
        public MaximumDataLength(ushort txOctets, ushort txTime, ushort rxOctets, ushort rxTime)
        {
            maxSupportedTxOctets = txOctets;
            maxSupportedTxTime = txTime;
            maxSupportedRxOctets = rxOctets;
            maxSupportedRxTime = rxTime;
        }
    }
}
