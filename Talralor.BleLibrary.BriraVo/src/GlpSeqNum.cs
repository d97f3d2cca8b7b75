/*
 * Holds a pair of 16-bit sequence numbers, Min then Max, and converts them to and from a
 * little-endian layout aligned to 2 bytes.
 */
using System;

namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
	public class GlpSeqNum: IEncodable
	{
		private ushort min;
		private ushort max;
		public static int Alignment
		{
			get
			{
				return System.Math.Max(System.Math.Max(1, 2), 2);
			}
		}
		public ushort Min
		{
			get
			{
				return min;
			}
			private set
			{
				min = value;
			}
		}
		public ushort Max
		{
			get
			{
				return max;
			}
			private set
			{
				max = value;
			}
		}
		public GlpSeqNum(ushort min, ushort max)
		{
			Min = min;
			Max = max;
		}
		public GlpSeqNum(byte[] data, ref int offset)
		{
			// Rounds offset up to even, e.g. 3 becomes 4; the second rounding after Min finds the
			// offset already even and skips nothing.
			offset = (offset + 1) / 2 * 2;
			Min = Utility.ReadUInt16LittleEndian(data, offset);
			offset = offset + 2;
			offset = (offset + 1) / 2 * 2;
			Max = Utility.ReadUInt16LittleEndian(data, offset);
			offset = offset + 2;
		}
		public DataBlock Encode()
		{
			DataBlock dataBlock = new DataBlock();
			while (dataBlock.Count % 2 != 0)
			{
				dataBlock.Add((byte)0);
			}
			dataBlock.Add(this.Min);
			while (dataBlock.Count % 2 != 0)
			{
				dataBlock.Add((byte)0);
			}
			dataBlock.Add(this.Max);
			// Two 16-bit values take 4 bytes, already a multiple of Alignment, so no trailing pad
			// is added.
			while (dataBlock.Count % GlpSeqNum.Alignment != 0)
			{
				dataBlock.Add((byte)0);
			}
			return dataBlock;
		}
	}
}
