/*
 * Holds the maximum link-layer payload sizes for each direction and never changes them after
 * construction. The parameterless constructor uses 27 octets for both directions. The other
 * constructor takes both octet limits from the caller. In both cases, the transmit and receive
 * times are 0, since only octet counts are tracked here.
 */
using Talralor.Bluetooth.Adapter;

namespace Talralor.Bluetooth.Connectivity.Adapter.S132v7
{
    internal sealed class MaximumDataLength : IMaximumDataLength
    {
        private readonly ushort _maxSupportedTxOctets;
        private readonly ushort _maxSupportedTxTime;
        private readonly ushort _maxSupportedRxOctets;
        private readonly ushort _maxSupportedRxTime;

        public ushort MaxSupportedTxOctets
        {
            get { return this._maxSupportedTxOctets; }
        }

        public ushort MaxSupportedTxTime
        {
            get { return this._maxSupportedTxTime; }
        }

        public ushort MaxSupportedRxOctets
        {
            get { return this._maxSupportedRxOctets; }
        }

        public ushort MaxSupportedRxTime
        {
            get { return this._maxSupportedRxTime; }
        }

        public MaximumDataLength()
        {
            this._maxSupportedTxOctets = 27/*minimum default value*/;
            this._maxSupportedTxTime = 0/*NA*/;
            this._maxSupportedRxOctets = 27/*minimum default value*/;
            this._maxSupportedRxTime = 0/*NA*/;
        }

        /// <summary>
        /// The two octet counts are stored exactly as given, with no range check against the
        /// 27-octet default.
        /// </summary>
        public MaximumDataLength(ushort maxSupportedTxOctets, ushort maxSupportedRxOctets)
        {
            this._maxSupportedTxOctets = maxSupportedTxOctets;
            this._maxSupportedTxTime = 0/*NA*/;
            this._maxSupportedRxOctets = maxSupportedRxOctets;
            this._maxSupportedRxTime = 0/*NA*/;
        }
    }
}
