/*
 * Encodes a two-byte command, Operation then ReadCode, with no padding because each loop rounds to
 * a multiple of 1.
 */
using Talralor.BleLibrary;
using Talralor.BleLibrary.BriraVo.Driver;

namespace Talralor.BleLibrary.BriraVo.Driver.Ceva {
	public class CscpcReadCmd: IEncodable {

		private byte operation;
		private byte read_code;

		public byte Operation
		{
			get { return operation; }
			private set { operation = value; }
		}
		public byte ReadCode
		{
			get { return read_code; }
			private set { read_code = value; }
		}

		public CscpcReadCmd(byte operation, byte readCode) {
			this.Operation = operation;
			this.ReadCode = readCode;
		}

		public DataBlock Encode() {
			DataBlock data = new DataBlock();

			while (data.Count % (1) != 0)
				data.Add((byte)0);
			data.Add(this.Operation);

			while (data.Count % (1) != 0)
				data.Add((byte)0);
			data.Add(this.ReadCode);

			return data;
		}

	}

}
