/*
 * Pairs a one-byte operation code with a filter, reading and writing the filter at the next
 * multiple of the filter's own alignment so both directions agree on where it starts.
 */
using System;

namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
	public class GlpRacpReq: IEncodable
	{
		private byte opCode;
		private GlpFilter filter;
		public static int Alignment
		{
			get
			{
				return System.Math.Max(System.Math.Max(1, 1), GlpFilter.Alignment);
			}
		}
		public byte OpCode
		{
			get
			{
				return opCode;
			}
			private set
			{
				opCode = value;
			}
		}
		public GlpFilter Filter
		{
			get
			{
				return filter;
			}
			private set
			{
				filter = value;
			}
		}
		public GlpRacpReq(byte opCode, GlpFilter filter)
		{
			OpCode = opCode;
			Filter = filter;
		}
		public GlpRacpReq(byte[] data, ref int offset)
		{
			OpCode = Utility.ReadUInt8(data, offset++);
			// Rounds up after the opcode; with a filter alignment of 4, an opcode at 0 leaves
			// offset 1, which becomes 4.
			offset = (offset + GlpFilter.Alignment - 1) / GlpFilter.Alignment * GlpFilter.Alignment;
			Filter = new GlpFilter(data, ref offset);
		}
		public DataBlock Encode()
		{
			DataBlock dataBlock = new DataBlock();
			while (dataBlock.Count % 1 != 0)
			{
				dataBlock.Add((byte)0);
			}
			dataBlock.Add(this.OpCode);
			while (dataBlock.Count % GlpFilter.Alignment != 0)
			{
				dataBlock.Add((byte)0);
			}
			dataBlock.Add(this.Filter.Encode());
			// Pads the whole request to the filter's alignment or 1, whichever is larger.
			while (dataBlock.Count % GlpRacpReq.Alignment != 0)
			{
				dataBlock.Add((byte)0);
			}
			return dataBlock;
		}
	}
}
