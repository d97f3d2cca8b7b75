/*
 * Builds the outgoing form of a command holding an operation byte, a DescCode byte and a 16-bit
 * NtfindCfg; the type only encodes and has no decoding constructor.
 */
using Talralor.BleLibrary;
using Talralor.BleLibrary.BriraVo.Driver;

namespace Talralor.BleLibrary.BriraVo.Driver.Ceva {
	public class CscpcCfgNtfindCmd: IEncodable {

		private byte operation;
		private byte desc_code;
		private ushort ntfind_cfg;

		public byte Operation
		{
			get { return operation; }
			private set { operation = value; }
		}
		public byte DescCode
		{
			get { return desc_code; }
			private set { desc_code = value; }
		}
		public ushort NtfindCfg
		{
			get { return ntfind_cfg; }
			private set { ntfind_cfg = value; }
		}

		public CscpcCfgNtfindCmd(byte operation, byte descCode, ushort ntfindCfg) {
			this.Operation = operation;
			this.DescCode = descCode;
			this.NtfindCfg = ntfindCfg;
		}

		/// <summary>
		/// Operation lands at 0 and DescCode at 1, so the count is already 2 when the
		/// even-alignment loop runs, and NtfindCfg follows at 2 with no padding. No trailing
		/// padding is added.
		/// </summary>
		public DataBlock Encode() {
			DataBlock data = new DataBlock();

			while (data.Count % (1) != 0)
				data.Add((byte)0);
			data.Add(this.Operation);

			while (data.Count % (1) != 0)
				data.Add((byte)0);
			data.Add(this.DescCode);

			while (data.Count % (2) != 0)
				data.Add((byte)0);
			data.Add(this.NtfindCfg);

			return data;
		}

	}

}
