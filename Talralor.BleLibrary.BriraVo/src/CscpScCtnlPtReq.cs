/*
 * Pairs an op-code byte with a CscpScCtnlPtReqVal and places the value at the next multiple of the
 * value's alignment. Decoding hands the rounded offset to the value's constructor. Encode pads the
 * same way and then rounds the whole block up to Alignment.
 */
using System;


using Talralor.BleLibrary;
using Talralor.BleLibrary.BriraVo.Driver;

namespace Talralor.BleLibrary.BriraVo.Driver.Ceva {
	public class CscpScCtnlPtReq: IEncodable {

		private byte op_code;
		private CscpScCtnlPtReqVal value;

		public static int Alignment { get { return System.Math.Max(System.Math.Max(1, 1), CscpScCtnlPtReqVal.Alignment); } }

		public byte OpCode
		{
			get { return op_code; }
			private set { op_code = value; }
		}
		public CscpScCtnlPtReqVal Value
		{
			get { return value; }
			private set { this.value = value; }
		}

		public CscpScCtnlPtReq(byte opCode, CscpScCtnlPtReqVal value) {
			this.OpCode = opCode;
			this.Value = value;
		}

		public CscpScCtnlPtReq(byte[] data, ref int offset) {
			this.OpCode = Utility.ReadUInt8(data, offset++);
			// CscpScCtnlPtReqVal.Alignment is 4, so after an op code read at 0 the offset moves
			// from 1 to 4.
			offset = ((offset + CscpScCtnlPtReqVal.Alignment - 1)/CscpScCtnlPtReqVal.Alignment)*CscpScCtnlPtReqVal.Alignment;
			this.Value = new CscpScCtnlPtReqVal(data, ref offset);
		}

		public DataBlock Encode() {
			DataBlock data = new DataBlock();

			while (data.Count % (1) != 0)
				data.Add((byte)0);
			data.Add(this.OpCode);

			while (data.Count % (CscpScCtnlPtReqVal.Alignment) != 0)
				data.Add((byte)0);
			data.Add(this.Value.Encode());

			// For a sensor_loc value the block is the op code, three pad bytes and one value byte,
			// five in all, which this pads to 8.
			while (data.Count % Alignment != 0)
				data.Add((byte)0);
			return data;
		}

	}

}
