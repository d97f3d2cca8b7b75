/*
 * Reads the same layout as the confirmation record: two bytes, then a little-endian 16-bit value
 * aligned to an even position, with the caller's offset moved past the end.
 */
using Talralor.BleLibrary;
using Talralor.BleLibrary.BriraVo.Driver;

namespace Talralor.BleLibrary.BriraVo.Driver.Ceva {
	public class CppsVectorCfgReqInd {
		private byte conidx;
		private byte char_code;
		private ushort ntf_cfg;

		public byte Conidx
		{
			get { return conidx; }
			private set { conidx = value; }
		}
		public byte CharCode
		{
			get { return char_code; }
			private set { char_code = value; }
		}
		public ushort NtfCfg
		{
			get { return ntf_cfg; }
			private set { ntf_cfg = value; }
		}

		public CppsVectorCfgReqInd(byte[] data, ref int offset) {
			this.Conidx = Utility.ReadUInt8(data, offset++);
			this.CharCode = Utility.ReadUInt8(data, offset++);
			// With an odd start such as 3, the two bytes end at 5, this rounds to 6, and the final
			// offset is 8.
			offset = ((offset + 1)/2)*2;
			this.NtfCfg = Utility.ReadUInt16LittleEndian(data, offset);
			offset += 2;
		}

	}

}
