/*
 * Holds the context that goes with a measurement and converts it to and from a little-endian byte
 * layout in which each field begins at a multiple of its size. The byte-array constructor reads
 * the fields in declaration order from the shared offset and leaves it just past ExtFlags. Encode
 * writes the same order with zero padding and finally pads to Alignment. The four multi-byte
 * fields come first and the eight single bytes follow, so the only gap in the layout is after
 * ExerciseDur.
 */
using System;

namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
	public class GlpMeasCtx: IEncodable
	{
		private uint carboVal;
		private ushort exerciseDur;
		private uint medVal;
		private uint hba1cVal;
		private byte carboId;
		private byte meal;
		private byte tester;
		private byte health;
		private byte exerciseIntens;
		private byte medId;
		private byte flag;
		private byte extFlags;
		/// <summary>
		/// Evaluates to 4, the size of the largest fields; enclosing types round their offset to
		/// this before placing a context block.
		/// </summary>
		public static int Alignment
		{
			get
			{
				return System.Math.Max(System.Math.Max(System.Math.Max(System.Math.Max(System.Math.Max(System.Math.Max(System.Math.Max(System.Math.Max(System.Math.Max(System.Math.Max(System.Math.Max(System.Math.Max(1, 4), 2), 4), 4), 1), 1), 1), 1), 1), 1), 1), 1);
			}
		}
		public uint CarboVal
		{
			get
			{
				return carboVal;
			}
			private set
			{
				carboVal = value;
			}
		}
		public ushort ExerciseDur
		{
			get
			{
				return exerciseDur;
			}
			private set
			{
				exerciseDur = value;
			}
		}
		public uint MedVal
		{
			get
			{
				return medVal;
			}
			private set
			{
				medVal = value;
			}
		}
		public uint Hba1cVal
		{
			get
			{
				return hba1cVal;
			}
			private set
			{
				hba1cVal = value;
			}
		}
		public byte CarboId
		{
			get
			{
				return carboId;
			}
			private set
			{
				carboId = value;
			}
		}
		public byte Meal
		{
			get
			{
				return meal;
			}
			private set
			{
				meal = value;
			}
		}
		public byte Tester
		{
			get
			{
				return tester;
			}
			private set
			{
				tester = value;
			}
		}
		public byte Health
		{
			get
			{
				return health;
			}
			private set
			{
				health = value;
			}
		}
		public byte ExerciseIntens
		{
			get
			{
				return exerciseIntens;
			}
			private set
			{
				exerciseIntens = value;
			}
		}
		public byte MedId
		{
			get
			{
				return medId;
			}
			private set
			{
				medId = value;
			}
		}
		public byte Flag
		{
			get
			{
				return flag;
			}
			private set
			{
				flag = value;
			}
		}
		public byte ExtFlags
		{
			get
			{
				return extFlags;
			}
			private set
			{
				extFlags = value;
			}
		}
		public GlpMeasCtx(uint carboVal, ushort exerciseDur, uint medVal, uint hba1cVal, byte carboId, byte meal, byte tester, byte health, byte exerciseIntens, byte medId, byte flag, byte extFlags)
		{
			CarboVal = carboVal;
			ExerciseDur = exerciseDur;
			MedVal = medVal;
			Hba1cVal = hba1cVal;
			CarboId = carboId;
			Meal = meal;
			Tester = tester;
			Health = health;
			ExerciseIntens = exerciseIntens;
			MedId = medId;
			Flag = flag;
			ExtFlags = extFlags;
		}
		public GlpMeasCtx(byte[] data, ref int offset)
		{
			// Rounds the incoming offset up to a multiple of 4, e.g. 6 becomes 8, so CarboVal is
			// read at an aligned position.
			offset = (offset + 3) / 4 * 4;
			CarboVal = Utility.ReadUInt32LittleEndian(data, offset);
			offset = offset + 4;
			offset = (offset + 1) / 2 * 2;
			ExerciseDur = Utility.ReadUInt16LittleEndian(data, offset);
			offset = offset + 2;
			// ExerciseDur ends 6 bytes after the aligned start, so this skips two pad bytes and
			// MedVal is read at 8.
			offset = (offset + 3) / 4 * 4;
			MedVal = Utility.ReadUInt32LittleEndian(data, offset);
			offset = offset + 4;
			// MedVal ends at 12, already a multiple of 4, so this step skips nothing and Hba1cVal
			// follows directly.
			offset = (offset + 3) / 4 * 4;
			Hba1cVal = Utility.ReadUInt32LittleEndian(data, offset);
			offset = offset + 4;
			// The eight single-byte fields need no alignment and are read back to back with
			// post-increment, ending 24 bytes after the aligned start.
			CarboId = Utility.ReadUInt8(data, offset++);
			Meal = Utility.ReadUInt8(data, offset++);
			Tester = Utility.ReadUInt8(data, offset++);
			Health = Utility.ReadUInt8(data, offset++);
			ExerciseIntens = Utility.ReadUInt8(data, offset++);
			MedId = Utility.ReadUInt8(data, offset++);
			Flag = Utility.ReadUInt8(data, offset++);
			ExtFlags = Utility.ReadUInt8(data, offset++);
		}
		public DataBlock Encode()
		{
			DataBlock dataBlock = new DataBlock();
			while (dataBlock.Count % 4 != 0)
			{
				dataBlock.Add((byte)0);
			}
			dataBlock.Add(this.CarboVal);
			while (dataBlock.Count % 2 != 0)
			{
				dataBlock.Add((byte)0);
			}
			dataBlock.Add(this.ExerciseDur);
			// After CarboVal and ExerciseDur the block holds 6 bytes, so two zero bytes go in here
			// to put MedVal at 8, matching the reader.
			while (dataBlock.Count % 4 != 0)
			{
				dataBlock.Add((byte)0);
			}
			dataBlock.Add(this.MedVal);
			while (dataBlock.Count % 4 != 0)
			{
				dataBlock.Add((byte)0);
			}
			dataBlock.Add(this.Hba1cVal);
			// Loops with modulo 1 never add a byte; they keep the same pad-then-write pattern for
			// every single-byte field.
			while (dataBlock.Count % 1 != 0)
			{
				dataBlock.Add((byte)0);
			}
			dataBlock.Add(this.CarboId);
			while (dataBlock.Count % 1 != 0)
			{
				dataBlock.Add((byte)0);
			}
			dataBlock.Add(this.Meal);
			while (dataBlock.Count % 1 != 0)
			{
				dataBlock.Add((byte)0);
			}
			dataBlock.Add(this.Tester);
			while (dataBlock.Count % 1 != 0)
			{
				dataBlock.Add((byte)0);
			}
			dataBlock.Add(this.Health);
			while (dataBlock.Count % 1 != 0)
			{
				dataBlock.Add((byte)0);
			}
			dataBlock.Add(this.ExerciseIntens);
			while (dataBlock.Count % 1 != 0)
			{
				dataBlock.Add((byte)0);
			}
			dataBlock.Add(this.MedId);
			while (dataBlock.Count % 1 != 0)
			{
				dataBlock.Add((byte)0);
			}
			dataBlock.Add(this.Flag);
			while (dataBlock.Count % 1 != 0)
			{
				dataBlock.Add((byte)0);
			}
			dataBlock.Add(this.ExtFlags);
			// The fields end at 24, a multiple of 4, so with these sizes no trailing padding is
			// added.
			while (dataBlock.Count % GlpMeasCtx.Alignment != 0)
			{
				dataBlock.Add((byte)0);
			}
			return dataBlock;
		}
	}
}
