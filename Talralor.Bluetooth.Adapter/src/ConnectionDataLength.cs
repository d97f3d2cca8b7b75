using System;

namespace Talralor.Bluetooth.Adapter
{
    /// <summary>
    ///   Information about the data length over an LE connection.
    /// </summary>
    public class ConnectionDataLength
    {
        /// <summary>
        ///   Maximum number of payload octets that the local Controller supports for receipt of
        /// </summary>
        public int MaxRxOctets { get; set; }
        /// <summary>
        /// Maximum time that the local Controller supports for reception of a single LL Data Channel
        /// </summary>
        public int MaxRxTime { get; set; }

        /// <summary>
        /// Maximum number of payload octets that the local Controller supports for transmission of a
        /// </summary>
        public int MaxTxOctets { get; set; }

        /// <summary>
        ///  Maximum time that the local Controller supports for transmission of a single LL Data Channel
        /// </summary>
        public int MaxTxTime { get; set; }

        /// <summary>
        ///   Default value for data length parameters.
        /// </summary>
        public ConnectionDataLength()
        {
            // The default is 27 payload octets each way, the LE minimum before data length
            // extension.
            MaxRxOctets = 27;
            // 328 microseconds is the default time matching 27 octets, so the timing agrees with
            // the octet default above.
            MaxRxTime = 328;
            MaxTxOctets = 27;
            MaxTxTime = 328;
        }

        /// <summary>
        ///    Create instance of ConnectionDataLength
        /// </summary>
        /// <param name="maxRxOctets">Maximum RX octets for packet data length extension</param>
        /// <param name="maxRxTime">Maximum RX time for packet data length extension</param>
        /// <param name="maxTxOctets">Maximum TX octets for packet data length extension</param>
        /// <param name="maxTxTime">Maximum TX time for packet data length extension</param>
        public ConnectionDataLength(int maxRxOctets, int maxRxTime,
                                    int maxTxOctets, int maxTxTime)
        {
            // Values are stored unchecked; nothing here keeps octets and time consistent with each
            // other.
            MaxRxOctets = maxRxOctets;
            MaxRxTime = maxRxTime;
            MaxTxOctets = maxTxOctets;
            MaxTxTime = maxTxTime;
        }

        /// <summary>
        ///    ToString override for string representation of data length.
        /// </summary>
        /// <returns>String representation of data length.</returns>
        public override string ToString()
        {
            // Times are printed in microseconds, e.g. the defaults give "RX:27octets/328us
            // TX:27octets/328us".
            return $"RX:{MaxRxOctets}octets/{MaxRxTime}us TX:{MaxTxOctets}octets/{MaxTxTime}us";
        }
    }
}
