/*
 * Encodes two bytes, an operation code followed by a status. The padding loops round to a multiple
 * of 1 and so never add anything.
 */
using Talralor.BleLibrary;
using Talralor.BleLibrary.BriraVo.Driver;

namespace Talralor.BleLibrary.BriraVo.Driver.Ceva {
	public class CscpcCmpEvt: IEncodable {

		private byte operation;
		private byte status;

		public byte Operation
		{
			get { return operation; }
			private set { operation = value; }
		}
		public byte Status
		{
			get { return status; }
			private set { status = value; }
		}

		public CscpcCmpEvt(byte operation, byte status) {
			this.Operation = operation;
			this.Status = status;
		}

		/// <summary>
		/// The result is the Operation byte at 0 and the Status byte at 1.
		/// </summary>
		public DataBlock Encode() {
			DataBlock data = new DataBlock();

			while (data.Count % (1) != 0)
				data.Add((byte)0);
			data.Add(this.Operation);

			while (data.Count % (1) != 0)
				data.Add((byte)0);
			data.Add(this.Status);

			return data;
		}

	}

}
