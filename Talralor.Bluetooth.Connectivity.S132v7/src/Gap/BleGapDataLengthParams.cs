/*
 * Holds the maximum TX and RX octet counts and the TX and RX times in microseconds as four 16-bit
 * fields. The buffer constructor reads them little-endian in declared order and consumes 8 bytes.
 * Encode writes them back in the same order, and the default constructor zeroes all four.
 */
using Talralor.DotNETLibrary.Utility;

namespace Talralor.Bluetooth.Connectivity.S132v7.Gap
{
	public class BleGapDataLengthParams : IEncodable
	{
		public ushort MaxTxOctets
		{
			get;
			set;
		}
		public ushort MaxRxOctets
		{
			get;
			set;
		}
		public ushort MaxTxTimeUs
		{
			get;
			set;
		}
		public ushort MaxRxTimeUs
		{
			get;
			set;
		}
		public BleGapDataLengthParams()
		{
			this.MaxTxOctets = 0;
			this.MaxRxOctets = 0;
			this.MaxTxTimeUs = 0;
			this.MaxRxTimeUs = 0;
		}
		public BleGapDataLengthParams(byte[] buffer, ref int offset)
		{
			this.MaxTxOctets = BufferAccess.ReadUInt16LittleEndian(buffer, offset);
			this.MaxRxOctets = BufferAccess.ReadUInt16LittleEndian(buffer, offset + 2);
			this.MaxTxTimeUs = BufferAccess.ReadUInt16LittleEndian(buffer, offset + 4);
			this.MaxRxTimeUs = BufferAccess.ReadUInt16LittleEndian(buffer, offset + 6);
			offset += 8;
		}
		public DataBlock Encode()
		{
			return new DataBlock
			{
				this.MaxTxOctets,
				this.MaxRxOctets,
				this.MaxTxTimeUs,
				this.MaxRxTimeUs
			};
		}
		public override string ToString()
		{
			// When both times are zero they are left out, so 251 and 251 octets print as
			// "TX:251Bytes RX:251Bytes"; if only one time is nonzero, both times are printed.
			if (this.MaxTxTimeUs == 0 && this.MaxRxTimeUs == 0)
			{
				return string.Format("TX:{0}Bytes RX:{1}Bytes", this.MaxTxOctets, this.MaxRxOctets);
			}
			return string.Format("TX:{0}Bytes,{1}us RX:{2}Bytes,{3}us", new object[]
			{
				this.MaxTxOctets,
				this.MaxTxTimeUs,
				this.MaxRxOctets,
				this.MaxRxTimeUs
			});
		}
	}
}
