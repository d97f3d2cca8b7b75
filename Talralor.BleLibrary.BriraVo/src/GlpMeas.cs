/*
 * Holds one measurement record and converts it to and from a little-endian byte layout in which
 * each field starts at a multiple of its own size. The byte-array constructor rounds the shared
 * offset up before every multi-byte field and leaves it just past Flags, so a caller can chain
 * further readers on the same offset. Encode writes the same field order with zero padding, then
 * pads the whole block to Alignment.
 */
using System;

namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
	public class GlpMeas: IEncodable
	{
		private uint baseTime;
		private short timeOffset;
		private uint concentration;
		private ushort status;
		private byte type;
		private byte location;
		private byte flags;
		/// <summary>
		/// Largest field alignment in the record, which works out to 4 from the uint fields; Encode
		/// pads its output to a multiple of this, and enclosing types use it to place the record.
		/// </summary>
		public static int Alignment
		{
			get
			{
				return System.Math.Max(System.Math.Max(System.Math.Max(System.Math.Max(System.Math.Max(System.Math.Max(System.Math.Max(1, 4), 2), 4), 2), 1), 1), 1);
			}
		}
		public uint BaseTime
		{
			get
			{
				return baseTime;
			}
			private set
			{
				baseTime = value;
			}
		}
		public short TimeOffset
		{
			get
			{
				return timeOffset;
			}
			private set
			{
				timeOffset = value;
			}
		}
		public uint Concentration
		{
			get
			{
				return concentration;
			}
			private set
			{
				concentration = value;
			}
		}
		public ushort Status
		{
			get
			{
				return status;
			}
			private set
			{
				status = value;
			}
		}
		public byte Type
		{
			get
			{
				return type;
			}
			private set
			{
				type = value;
			}
		}
		public byte Location
		{
			get
			{
				return location;
			}
			private set
			{
				location = value;
			}
		}
		public byte Flags
		{
			get
			{
				return flags;
			}
			private set
			{
				flags = value;
			}
		}
		public GlpMeas(uint baseTime, short timeOffset, uint concentration, ushort status, byte type, byte location, byte flags)
		{
			BaseTime = baseTime;
			TimeOffset = timeOffset;
			Concentration = concentration;
			Status = status;
			Type = type;
			Location = location;
			Flags = flags;
		}
		public GlpMeas(byte[] data, ref int offset)
		{
			// Rounds offset up to a multiple of 4 by integer division, e.g. 5 becomes 8 and 8
			// stays 8, so BaseTime is read at an aligned position.
			offset = (offset + 3) / 4 * 4;
			BaseTime = Utility.ReadUInt32LittleEndian(data, offset);
			offset = offset + 4;
			offset = (offset + 1) / 2 * 2;
			TimeOffset = Utility.ReadInt16LittleEndian(data, offset);
			offset = offset + 2;
			// TimeOffset ends 6 bytes after the aligned start, so this moves to 8 and skips two
			// pad bytes before Concentration.
			offset = (offset + 3) / 4 * 4;
			Concentration = Utility.ReadUInt32LittleEndian(data, offset);
			offset = offset + 4;
			offset = (offset + 1) / 2 * 2;
			Status = Utility.ReadUInt16LittleEndian(data, offset);
			offset = offset + 2;
			Type = Utility.ReadUInt8(data, offset++);
			Location = Utility.ReadUInt8(data, offset++);
			Flags = Utility.ReadUInt8(data, offset++);
		}
		public DataBlock Encode()
		{
			DataBlock dataBlock = new DataBlock();
			while (dataBlock.Count % 4 != 0)
			{
				dataBlock.Add((byte)0);
			}
			dataBlock.Add(this.BaseTime);
			while (dataBlock.Count % 2 != 0)
			{
				dataBlock.Add((byte)0);
			}
			dataBlock.Add(this.TimeOffset);
			while (dataBlock.Count % 4 != 0)
			{
				dataBlock.Add((byte)0);
			}
			dataBlock.Add(this.Concentration);
			while (dataBlock.Count % 2 != 0)
			{
				dataBlock.Add((byte)0);
			}
			dataBlock.Add(this.Status);
			while (dataBlock.Count % 1 != 0)
			{
				dataBlock.Add((byte)0);
			}
			dataBlock.Add(this.Type);
			while (dataBlock.Count % 1 != 0)
			{
				dataBlock.Add((byte)0);
			}
			dataBlock.Add(this.Location);
			while (dataBlock.Count % 1 != 0)
			{
				dataBlock.Add((byte)0);
			}
			dataBlock.Add(this.Flags);
			// Counted from the aligned start, the fields the reader steps over end at 17, so this
			// trailing loop adds three zero bytes to reach 20.
			while (dataBlock.Count % GlpMeas.Alignment != 0)
			{
				dataBlock.Add((byte)0);
			}
			return dataBlock;
		}
	}
}
