/*
 * Decodes a wrapper around a single CscpScCtnlPtRsp. It rounds the caller's offset up to that
 * type's alignment before the nested constructor reads from it.
 */
using Talralor.BleLibrary;
using Talralor.BleLibrary.BriraVo.Driver;

namespace Talralor.BleLibrary.BriraVo.Driver.Ceva {
	public class CscpcCtnlPtRsp {
		private CscpScCtnlPtRsp ctnl_pt_rsp;

		public CscpScCtnlPtRsp CtnlPtRsp
		{
			get { return ctnl_pt_rsp; }
			private set { ctnl_pt_rsp = value; }
		}

		public CscpcCtnlPtRsp(byte[] data, ref int offset) {
			offset = ((offset + CscpScCtnlPtRsp.Alignment - 1)/CscpScCtnlPtRsp.Alignment)*CscpScCtnlPtRsp.Alignment;
			this.CtnlPtRsp = new CscpScCtnlPtRsp(data, ref offset);
		}

	}

}
