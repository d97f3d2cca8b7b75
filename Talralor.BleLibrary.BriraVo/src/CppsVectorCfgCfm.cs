/*
 * Decodes a record made of two single bytes and a 16-bit little-endian value that starts at the
 * next even position, then advances the caller's offset past it.
 */
using Talralor.BleLibrary;
using Talralor.BleLibrary.BriraVo.Driver;

namespace Talralor.BleLibrary.BriraVo.Driver.Ceva {
	public class CppsVectorCfgCfm {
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

		public CppsVectorCfgCfm(byte[] data, ref int offset) {
			this.Conidx = Utility.ReadUInt8(data, offset++);
			this.CharCode = Utility.ReadUInt8(data, offset++);
			// Starting from 0, the bytes take positions 0 and 1, so no padding is skipped and
			// NtfCfg is read at 2, leaving offset at 4.
			offset = ((offset + 1)/2)*2;
			this.NtfCfg = Utility.ReadUInt16LittleEndian(data, offset);
			offset += 2;
		}

	}

}
