/*
 * Carries one measurement record: a flags byte, three 16-bit fields and a 32-bit field. It
 * converts the record to and from a byte layout in which each field starts at a multiple of its
 * own size. The byte-array constructor advances the caller's offset past the record. Encode builds
 * the same layout from an empty block and pads the end to Alignment.
 */
using System;


using Talralor.BleLibrary;
using Talralor.BleLibrary.BriraVo.Driver;

namespace Talralor.BleLibrary.BriraVo.Driver.Ceva {
	public class CscpCscMeas: IEncodable {

		private byte flags;
		private ushort cumul_crank_rev;
		private ushort last_crank_evt_time;
		private ushort last_wheel_evt_time;
		private uint cumul_wheel_rev;

		/// <summary>
		/// Evaluates to 4, the largest field alignment; it drives the trailing padding in Encode
		/// and the placement used by enclosing types.
		/// </summary>
		public static int Alignment { get { return System.Math.Max(System.Math.Max(System.Math.Max(System.Math.Max(System.Math.Max(1, 1), 2), 2), 2), 4); } }

		public byte Flags
		{
			get { return flags; }
			private set { flags = value; }
		}
		public ushort CumulCrankRev
		{
			get { return cumul_crank_rev; }
			private set { cumul_crank_rev = value; }
		}
		public ushort LastCrankEvtTime
		{
			get { return last_crank_evt_time; }
			private set { last_crank_evt_time = value; }
		}
		public ushort LastWheelEvtTime
		{
			get { return last_wheel_evt_time; }
			private set { last_wheel_evt_time = value; }
		}
		public uint CumulWheelRev
		{
			get { return cumul_wheel_rev; }
			private set { cumul_wheel_rev = value; }
		}

		public CscpCscMeas(byte flags, ushort cumulCrankRev, ushort lastCrankEvtTime, ushort lastWheelEvtTime, uint cumulWheelRev) {
			this.Flags = flags;
			this.CumulCrankRev = cumulCrankRev;
			this.LastCrankEvtTime = lastCrankEvtTime;
			this.LastWheelEvtTime = lastWheelEvtTime;
			this.CumulWheelRev = cumulWheelRev;
		}

		/// <summary>
		/// From offset 0, Flags is at 0 and one pad byte is skipped. CumulCrankRev follows at 2,
		/// LastCrankEvtTime at 4, LastWheelEvtTime at 6 and CumulWheelRev at 8, leaving offset at
		/// 12. Rounding uses the absolute offset, so a record that starts at an odd position shifts
		/// its padding with it.
		/// </summary>
		public CscpCscMeas(byte[] data, ref int offset) {
			this.Flags = Utility.ReadUInt8(data, offset++);
			offset = ((offset + 1)/2)*2;
			this.CumulCrankRev = Utility.ReadUInt16LittleEndian(data, offset);
			offset += 2;
			offset = ((offset + 1)/2)*2;
			this.LastCrankEvtTime = Utility.ReadUInt16LittleEndian(data, offset);
			offset += 2;
			offset = ((offset + 1)/2)*2;
			this.LastWheelEvtTime = Utility.ReadUInt16LittleEndian(data, offset);
			offset += 2;
			offset = ((offset + 3)/4)*4;
			this.CumulWheelRev = Utility.ReadUInt32LittleEndian(data, offset);
			offset += 4;
		}

		public DataBlock Encode() {
			DataBlock data = new DataBlock();

			// Any count is a multiple of 1, so this loop never adds a byte; the later loops pad
			// only when the count is not already a multiple of 2 or 4.
			while (data.Count % (1) != 0)
				data.Add((byte)0);
			data.Add(this.Flags);

			while (data.Count % (2) != 0)
				data.Add((byte)0);
			data.Add(this.CumulCrankRev);

			while (data.Count % (2) != 0)
				data.Add((byte)0);
			data.Add(this.LastCrankEvtTime);

			while (data.Count % (2) != 0)
				data.Add((byte)0);
			data.Add(this.LastWheelEvtTime);

			while (data.Count % (4) != 0)
				data.Add((byte)0);
			data.Add(this.CumulWheelRev);

			// Brings the block length up to a multiple of 4 so the record occupies whole alignment
			// units.
			while (data.Count % Alignment != 0)
				data.Add((byte)0);
			return data;
		}

	}

}
