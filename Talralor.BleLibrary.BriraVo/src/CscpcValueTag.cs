/*
 * Holds one of three values: a CscpCscMeas, a 16-bit number or a byte, with a private tag naming
 * which. Typed constructors set the tag and clear the other two members, and Encode emits only the
 * tagged member. Decoding instead fills all three from the same start position, and the tag keeps
 * its zero value, csc_meas.
 */
using Talralor.BleLibrary;
using Talralor.BleLibrary.BriraVo.Driver;

namespace Talralor.BleLibrary.BriraVo.Driver.Ceva {
	public class CscpcValueTag: IEncodable {

		private enum Tag {
			csc_meas = 0,
			sensor_feat_or_ntf_cfg = 1,
			sensor_loc = 2
		}

		private Tag tag;
		private CscpCscMeas csc_meas;
		private ushort sensor_feat_or_ntf_cfg;
		private byte sensor_loc;

		public static int Alignment { get { return 4; } }

		public CscpCscMeas CscMeas
		{
			get { return csc_meas; }
			private set { csc_meas = value; }
		}
		public ushort SensorFeatOrNtfCfg
		{
			get { return sensor_feat_or_ntf_cfg; }
			private set { sensor_feat_or_ntf_cfg = value; }
		}
		public byte SensorLoc
		{
			get { return sensor_loc; }
			private set { sensor_loc = value; }
		}

		public CscpcValueTag(CscpCscMeas cscMeas) {
			this.tag = Tag.csc_meas;
			this.CscMeas = cscMeas;
			this.SensorFeatOrNtfCfg = 0;
			this.SensorLoc = 0;
		}
		public CscpcValueTag(ushort sensorFeatOrNtfCfg) {
			this.tag = Tag.sensor_feat_or_ntf_cfg;
			this.SensorFeatOrNtfCfg = sensorFeatOrNtfCfg;
			this.CscMeas = null;
			this.SensorLoc = 0;
		}
		public CscpcValueTag(byte sensorLoc) {
			this.tag = Tag.sensor_loc;
			this.SensorLoc = sensorLoc;
			this.CscMeas = null;
			this.SensorFeatOrNtfCfg = 0;
		}

		/// <summary>
		/// Each attempt swallows its exception, so a member that cannot be read from data stays 0
		/// or null. The measurement parse advances only the copy x, never the caller's offset.
		/// </summary>
		public CscpcValueTag(byte[] data, ref int offset) {
			try {
				int x = offset;
				this.CscMeas = new CscpCscMeas(data, ref x);
			}
			catch {
			}
			try {
				// Rounds up to an even position. CscpcValueInd already aligns to 4, so there x
				// equals offset.
				int x = ((offset + 1)/2)*2;
				this.SensorFeatOrNtfCfg = Utility.ReadUInt16LittleEndian(data, x);
			}
			catch {
			}
			try {
				this.SensorLoc = Utility.ReadUInt8(data, offset);
			}
			catch {
			}
		}

		public DataBlock Encode() {
			DataBlock data = new DataBlock();
			DataBlock u = new DataBlock();

			switch(tag) {
				case Tag.csc_meas:
				// Here u is replaced by the measurement's own padded block, whose length
				// CscpCscMeas rounds to a multiple of 4.
				u = this.CscMeas.Encode();
				break;
				case Tag.sensor_feat_or_ntf_cfg:
				u.Add(this.SensorFeatOrNtfCfg);
				break;
				case Tag.sensor_loc:
				u.Add(this.SensorLoc);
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
