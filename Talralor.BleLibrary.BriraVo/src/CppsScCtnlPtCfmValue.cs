/*
 * Holds one value out of five alternatives: a 32-bit, 16-bit or 8-bit unsigned number, a signed
 * 16-bit number, or a PrfDateTime. A private tag records which alternative is present. The typed
 * constructors set the tag and zero or null the other members, and Encode switches on the tag to
 * emit only that member. The byte-array constructor instead decodes every alternative from the
 * same start position, so callers read whichever property matches the kind they expect.
 */
using Talralor.BleLibrary;
using Talralor.BleLibrary.BriraVo.Driver;

namespace Talralor.BleLibrary.BriraVo.Driver.Ceva {
	public class CppsScCtnlPtCfmValue: IEncodable {

		private enum Tag {
			other_uint32 = 0,
			other_uint16 = 1,
			offset_comp = 2,
			other_uint8 = 3,
			factory_calibration = 4
		}

		private Tag tag;
		private uint other_uint32;
		private ushort other_uint16;
		private short offset_comp;
		private byte other_uint8;
		private PrfDateTime factory_calibration;

		/// <summary>
		/// Fixed at 4, which matches the 4-byte rounding used for the 32-bit alternative; enclosing
		/// records pad to this before placing the value.
		/// </summary>
		public static int Alignment { get { return 4; } }

		public uint OtherUint32
		{
			get { return other_uint32; }
			private set { other_uint32 = value; }
		}
		public ushort OtherUint16
		{
			get { return other_uint16; }
			private set { other_uint16 = value; }
		}
		public short OffsetComp
		{
			get { return offset_comp; }
			private set { offset_comp = value; }
		}
		public byte OtherUint8
		{
			get { return other_uint8; }
			private set { other_uint8 = value; }
		}
		public PrfDateTime FactoryCalibration
		{
			get { return factory_calibration; }
			private set { factory_calibration = value; }
		}

		public CppsScCtnlPtCfmValue(uint otherUint32) {
			this.tag = Tag.other_uint32;
			this.OtherUint32 = otherUint32;
			this.OtherUint16 = 0;
			this.OffsetComp = 0;
			this.OtherUint8 = 0;
			this.FactoryCalibration = null;
		}
		public CppsScCtnlPtCfmValue(ushort otherUint16) {
			this.tag = Tag.other_uint16;
			this.OtherUint16 = otherUint16;
			this.OtherUint32 = 0;
			this.OffsetComp = 0;
			this.OtherUint8 = 0;
			this.FactoryCalibration = null;
		}
		public CppsScCtnlPtCfmValue(short offsetComp) {
			this.tag = Tag.offset_comp;
			this.OffsetComp = offsetComp;
			this.OtherUint32 = 0;
			this.OtherUint16 = 0;
			this.OtherUint8 = 0;
			this.FactoryCalibration = null;
		}
		public CppsScCtnlPtCfmValue(byte otherUint8) {
			this.tag = Tag.other_uint8;
			this.OtherUint8 = otherUint8;
			this.OtherUint32 = 0;
			this.OtherUint16 = 0;
			this.OffsetComp = 0;
			this.FactoryCalibration = null;
		}
		public CppsScCtnlPtCfmValue(PrfDateTime factoryCalibration) {
			this.tag = Tag.factory_calibration;
			this.FactoryCalibration = factoryCalibration;
			this.OtherUint32 = 0;
			this.OtherUint16 = 0;
			this.OffsetComp = 0;
			this.OtherUint8 = 0;
		}

		/// <summary>
		/// Each read works on its own copy of the position and swallows any exception, so an
		/// alternative that runs past data stays at 0 or null. The tag is not assigned here and
		/// keeps its zero value, other_uint32, which Encode then uses for a decoded instance. The
		/// caller's offset is only read.
		/// </summary>
		public CppsScCtnlPtCfmValue(byte[] data, ref int offset) {
			try {
				// Rounds up to a multiple of 4: offset 5 gives (5+3)/4*4 = 8, while offset 8 stays
				// 8.
				int x = ((offset + 3)/4)*4;
				this.OtherUint32 = Utility.ReadUInt32LittleEndian(data, x);
			}
			catch {
			}
			try {
				// Rounds up to an even position, e.g. 3 becomes 4 and 4 stays 4.
				int x = ((offset + 1)/2)*2;
				this.OtherUint16 = Utility.ReadUInt16LittleEndian(data, x);
			}
			catch {
			}
			try {
				int x = ((offset + 1)/2)*2;
				this.OffsetComp = Utility.ReadInt16LittleEndian(data, x);
			}
			catch {
			}
			try {
				this.OtherUint8 = Utility.ReadUInt8(data, offset);
			}
			catch {
			}
			try {
				int x = offset;
				this.FactoryCalibration = new PrfDateTime(data, ref x);
			}
			catch {
			}
		}

		/// <summary>
		/// Only the member named by the tag is written. The factory_calibration case takes the
		/// PrfDateTime's own encoding as the whole block.
		/// </summary>
		public DataBlock Encode() {
			DataBlock data = new DataBlock();
			DataBlock u = new DataBlock();

			switch(tag) {
				case Tag.other_uint32:
				u.Add(this.OtherUint32);
				break;
				case Tag.other_uint16:
				u.Add(this.OtherUint16);
				break;
				case Tag.offset_comp:
				u.Add(this.OffsetComp);
				break;
				case Tag.other_uint8:
				u.Add(this.OtherUint8);
				break;
				case Tag.factory_calibration:
				u = this.FactoryCalibration.Encode();
				break;
			}
			data.Add(u);
			for ( int i = u.Count; i < 0; i++ ) {
				data.Add((byte)0);
			}

			return data;
		}

	}

}
