using Talralor.DotNETLibrary.Utility;

namespace Talralor.Bluetooth.Connectivity.S132v5.Gap
{
    /// <summary>
    /// Requested data length as four 16-bit little-endian values taking 8 bytes.
    /// </summary>
    public class BleGapDataLengthParams : IEncodable
    {
        /// <summary>
        /// Maximum transmission Payload size, in octets
        /// Range: 27 to 251, or 0 for no preference. 
        /// </summary>
        public ushort MaxTxOctets { get; set; }

        /// <summary>
        /// Maximum reception Payload size, in octets 
        /// Range: 27 to 251, or 0 for no preference.
        /// </summary>
        public ushort MaxRxOctets { get; set; }

        /// <summary>
        /// Maximum transmission packet size, in microseconds. 
        /// Range: 328 to 2120, or 0 for no preference.
        /// </summary>
        public ushort MaxTxTimeUs { get; set; }

        /// <summary>
        /// Maximum reception packet size, in microseconds. 
        /// Range: 328 to 2120, or 0 for no preference.
        /// </summary>
        public ushort MaxRxTimeUs { get; set; }

        /// <summary>
        /// Zero means no preference for each field, so a default instance requests nothing.
        /// </summary>
        public BleGapDataLengthParams()
        {
            MaxTxOctets = 0;
            MaxRxOctets = 0;
            MaxTxTimeUs = 0;
            MaxRxTimeUs = 0;
        }

        /// <summary>
        /// Reads the four values in field order and moves offset past the 8 bytes.
        /// </summary>
        public BleGapDataLengthParams(byte[] buffer, ref int offset)
        {
            MaxTxOctets = BufferAccess.ReadUInt16LittleEndian(buffer, offset);
            MaxRxOctets = BufferAccess.ReadUInt16LittleEndian(buffer, offset + 2);
            MaxTxTimeUs = BufferAccess.ReadUInt16LittleEndian(buffer, offset + 4);
            MaxRxTimeUs = BufferAccess.ReadUInt16LittleEndian(buffer, offset + 6);
            offset += 8;
        }

        public DataBlock Encode()
        {
            // The order must match the decoding constructor.
            return new DataBlock
            {
                MaxTxOctets,
                MaxRxOctets,
                MaxTxTimeUs,
                MaxRxTimeUs
            };
        }

        public override string ToString()
        {
            // When both times are zero, no time preference is set, so only the octet counts are
            // shown.
            if (MaxTxTimeUs == 0 && MaxRxTimeUs == 0)
                return string.Format("TX:{0}Bytes RX:{1}Bytes", MaxTxOctets, MaxRxOctets);
            return string.Format("TX:{0}Bytes,{1}us RX:{2}Bytes,{3}us",
                MaxTxOctets, MaxTxTimeUs, MaxRxOctets, MaxRxTimeUs);
        }
    }
}
