/*
 * Encodes an operation byte followed by a CscpScCtnlPtReq placed at that request's alignment, for
 * sending only.
 */
using Talralor.BleLibrary;
using Talralor.BleLibrary.BriraVo.Driver;

namespace Talralor.BleLibrary.BriraVo.Driver.Ceva {
	public class CscpcCtnlPtCfgReq: IEncodable {

		private byte operation;
		private CscpScCtnlPtReq sc_ctnl_pt;

		public byte Operation
		{
			get { return operation; }
			private set { operation = value; }
		}
		public CscpScCtnlPtReq ScCtnlPt
		{
			get { return sc_ctnl_pt; }
			private set { sc_ctnl_pt = value; }
		}

		public CscpcCtnlPtCfgReq(byte operation, CscpScCtnlPtReq scCtnlPt) {
			this.Operation = operation;
			this.ScCtnlPt = scCtnlPt;
		}

		public DataBlock Encode() {
			DataBlock data = new DataBlock();

			while (data.Count % (1) != 0)
				data.Add((byte)0);
			data.Add(this.Operation);

			// CscpScCtnlPtReq.Alignment is 4, so three zero bytes follow the operation and the
			// request starts at 4; nothing is padded after it.
			while (data.Count % (CscpScCtnlPtReq.Alignment) != 0)
				data.Add((byte)0);
			data.Add(this.ScCtnlPt.Encode());

			return data;
		}

	}

}
