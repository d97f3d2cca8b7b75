/*
 * Decodes a status byte and then a CscpcCscsContent. The offset after the status is rounded up to
 * the content's alignment, and the content's constructor leaves the offset just past its own data.
 */
using Talralor.BleLibrary;
using Talralor.BleLibrary.BriraVo.Driver;

namespace Talralor.BleLibrary.BriraVo.Driver.Ceva {
	public class CscpcEnableRsp {
		private byte status;
		private CscpcCscsContent cscs;

		public byte Status
		{
			get { return status; }
			private set { status = value; }
		}
		public CscpcCscsContent Cscs
		{
			get { return cscs; }
			private set { cscs = value; }
		}

		public CscpcEnableRsp(byte[] data, ref int offset) {
			this.Status = Utility.ReadUInt8(data, offset++);
			offset = ((offset + CscpcCscsContent.Alignment - 1)/CscpcCscsContent.Alignment)*CscpcCscsContent.Alignment;
			this.Cscs = new CscpcCscsContent(data, ref offset);
		}

	}

}
