/*
 * Decodes an AttCode byte followed by a CscpcValueTag that starts at the next multiple of 4; from
 * offset 0 this skips three bytes and reads the value at 4.
 */
using Talralor.BleLibrary;
using Talralor.BleLibrary.BriraVo.Driver;

namespace Talralor.BleLibrary.BriraVo.Driver.Ceva {
	public class CscpcValueInd {
		private byte att_code;
		private CscpcValueTag value;

		public byte AttCode
		{
			get { return att_code; }
			private set { att_code = value; }
		}
		public CscpcValueTag Value
		{
			get { return value; }
			private set { this.value = value; }
		}

		public CscpcValueInd(byte[] data, ref int offset) {
			this.AttCode = Utility.ReadUInt8(data, offset++);
			offset = ((offset + CscpcValueTag.Alignment - 1)/CscpcValueTag.Alignment)*CscpcValueTag.Alignment;
			this.Value = new CscpcValueTag(data, ref offset);
		}

	}

}
