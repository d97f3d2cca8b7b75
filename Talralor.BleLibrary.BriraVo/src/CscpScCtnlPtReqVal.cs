/*
 * Holds either a sensor-location byte or a 32-bit cumulative value, with a private tag saying
 * which. The typed constructors set the tag and zero the other member, and Encode writes only the
 * tagged member. The byte-array constructor decodes both from the same start without setting the
 * tag, so the tag stays sensor_loc, the enum's zero value.
 */
using Talralor.BleLibrary;
using Talralor.BleLibrary.BriraVo.Driver;

namespace Talralor.BleLibrary.BriraVo.Driver.Ceva {
	public class CscpScCtnlPtReqVal: IEncodable {

		private enum Tag {
			sensor_loc = 0,
			cumul_val = 1
		}

		private Tag tag;
		private byte sensor_loc;
		private uint cumul_val;

		public static int Alignment { get { return 4; } }

		public byte SensorLoc
		{
			get { return sensor_loc; }
			private set { sensor_loc = value; }
		}
		public uint CumulVal
		{
			get { return cumul_val; }
			private set { cumul_val = value; }
		}

		public CscpScCtnlPtReqVal(byte sensorLoc) {
			this.tag = Tag.sensor_loc;
			this.SensorLoc = sensorLoc;
			this.CumulVal = 0;
		}
		public CscpScCtnlPtReqVal(uint cumulVal) {
			this.tag = Tag.cumul_val;
			this.CumulVal = cumulVal;
			this.SensorLoc = 0;
		}

		/// <summary>
		/// Both reads are wrapped, so a read that runs past data leaves its member at 0; the
		/// caller's offset is read but not moved.
		/// </summary>
		public CscpScCtnlPtReqVal(byte[] data, ref int offset) {
			try {
				this.SensorLoc = Utility.ReadUInt8(data, offset);
			}
			catch {
			}
			try {
				// CscpScCtnlPtReq has already aligned the offset to 4, so there x equals offset;
				// from 5 it would be 8.
				int x = ((offset + 3)/4)*4;
				this.CumulVal = Utility.ReadUInt32LittleEndian(data, x);
			}
			catch {
			}
		}

		/// <summary>
		/// No padding is added here, and SensorLoc yields a one-byte block; CscpScCtnlPtReq adds
		/// the surrounding padding.
		/// </summary>
		public DataBlock Encode() {
			DataBlock data = new DataBlock();
			DataBlock u = new DataBlock();

			switch(tag) {
				case Tag.sensor_loc:
				u.Add(this.SensorLoc);
				break;
				case Tag.cumul_val:
				u.Add(this.CumulVal);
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
