using Talralor.DotNETLibrary.Utility;

namespace Talralor.Bluetooth.Connectivity.S132v5.Gap
{
    /// <summary>
    /// Limits that came out of negotiation, held as three 16-bit little-endian values taking 6
    /// bytes.
    /// </summary>
    public class BleGapDataLengthLimitation : IEncodable
    {
        /// <summary>
        /// Max Tx Payload limitation due to negotiation
        /// Range: 27 to 251
        /// </summary>
        public ushort TxPayloadLimitedOctets { get; set; }

        /// <summary>
        /// Max Rx Payload limitation due to negotiation
        /// Range: 27 to 251
        /// </summary>
        public ushort RxPayloadLimitedOctets { get; set; }

        /// <summary>
        /// Max Tx/Rx PDU Time limitation due to negotiation
        /// Range: 328 to 2120
        /// </summary>
        public ushort TxRxTimeLimitedUs { get; set; }

        /// <summary>
        /// All fields stay zero until decoded or set. Zero lies below the documented ranges.
        /// </summary>
        public BleGapDataLengthLimitation()
        {
            TxPayloadLimitedOctets = 0;
            RxPayloadLimitedOctets = 0;
            TxRxTimeLimitedUs = 0;
        }

        /// <summary>
        /// Reads the three values in field order and moves offset past the 6 bytes.
        /// </summary>
        public BleGapDataLengthLimitation(byte[] buffer, ref int offset)
        {
            TxPayloadLimitedOctets = BufferAccess.ReadUInt16LittleEndian(buffer, offset);
            RxPayloadLimitedOctets = BufferAccess.ReadUInt16LittleEndian(buffer, offset + 2);
            TxRxTimeLimitedUs = BufferAccess.ReadUInt16LittleEndian(buffer, offset + 4);
            offset += 6;
        }

        public DataBlock Encode()
        {
            // The order must match the decoding constructor.
            return new DataBlock
            {
                TxPayloadLimitedOctets,
                RxPayloadLimitedOctets,
                TxRxTimeLimitedUs
            };
        }

        public override string ToString()
        {
            return string.Format("TX-Octets:{0} RX-Octets:{1} Time:{2}",
                TxPayloadLimitedOctets, RxPayloadLimitedOctets, TxRxTimeLimitedUs);
        }
    }
}
