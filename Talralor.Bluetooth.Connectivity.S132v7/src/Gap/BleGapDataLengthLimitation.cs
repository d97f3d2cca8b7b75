/*
 * Holds three 16-bit limits: TX payload octets, RX payload octets and a time value in
 * microseconds. They are read from and written to a buffer as little-endian fields in that same
 * order. The buffer constructor consumes 6 bytes and advances offset past them, and the default
 * constructor sets all three to zero.
 */
using Talralor.DotNETLibrary.Utility;

namespace Talralor.Bluetooth.Connectivity.S132v7.Gap
{
	public class BleGapDataLengthLimitation : IEncodable
	{
		public ushort TxPayloadLimitedOctets
		{
			get;
			set;
		}
		public ushort RxPayloadLimitedOctets
		{
			get;
			set;
		}
		public ushort TxRxTimeLimitedUs
		{
			get;
			set;
		}
		public BleGapDataLengthLimitation()
		{
			this.TxPayloadLimitedOctets = 0;
			this.RxPayloadLimitedOctets = 0;
			this.TxRxTimeLimitedUs = 0;
		}
		public BleGapDataLengthLimitation(byte[] buffer, ref int offset)
		{
			this.TxPayloadLimitedOctets = BufferAccess.ReadUInt16LittleEndian(buffer, offset);
			this.RxPayloadLimitedOctets = BufferAccess.ReadUInt16LittleEndian(buffer, offset + 2);
			this.TxRxTimeLimitedUs = BufferAccess.ReadUInt16LittleEndian(buffer, offset + 4);
			offset += 6;
		}
		public DataBlock Encode()
		{
			return new DataBlock
			{
				this.TxPayloadLimitedOctets,
				this.RxPayloadLimitedOctets,
				this.TxRxTimeLimitedUs
			};
		}
		public override string ToString()
		{
			// Prints the raw values with no unit conversion.
			return string.Format("TX-Octets:{0} RX-Octets:{1} Time:{2}", this.TxPayloadLimitedOctets, this.RxPayloadLimitedOctets, this.TxRxTimeLimitedUs);
		}
	}
}
