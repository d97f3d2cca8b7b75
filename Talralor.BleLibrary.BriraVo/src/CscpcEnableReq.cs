/*
 * Encodes the ConType byte followed by a CscpcCscsContent that starts at the next multiple of
 * CscpcCscsContent.Alignment.
 */
using Talralor.BleLibrary;
using Talralor.BleLibrary.BriraVo.Driver;

namespace Talralor.BleLibrary.BriraVo.Driver.Ceva {
	public class CscpcEnableReq: IEncodable {

		private byte con_type;
		private CscpcCscsContent cscs;

		public byte ConType
		{
			get { return con_type; }
			private set { con_type = value; }
		}
		public CscpcCscsContent Cscs
		{
			get { return cscs; }
			private set { cscs = value; }
		}

		public CscpcEnableReq(byte conType, CscpcCscsContent cscs) {
			this.ConType = conType;
			this.Cscs = cscs;
		}

		public DataBlock Encode() {
			DataBlock data = new DataBlock();

			while (data.Count % (1) != 0)
				data.Add((byte)0);
			data.Add(this.ConType);

			// The count is 1 here, so the padding is Alignment minus 1 zero bytes; an alignment of
			// 4 gives three.
			while (data.Count % (CscpcCscsContent.Alignment) != 0)
				data.Add((byte)0);
			data.Add(this.Cscs.Encode());

			return data;
		}

	}

}
