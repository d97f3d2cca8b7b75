/*
 * Encodes a record count followed by an operation code and a status byte; it is only built from
 * values, since there is no byte-array constructor.
 */
namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
	public class GlpsSendRacpRspCmd: IEncodable
	{
		private ushort numOfRecord;
		private byte opCode;
		private byte status;
		public ushort NumOfRecord
		{
			get
			{
				return numOfRecord;
			}
			private set
			{
				numOfRecord = value;
			}
		}
		public byte OpCode
		{
			get
			{
				return opCode;
			}
			private set
			{
				opCode = value;
			}
		}
		public byte Status
		{
			get
			{
				return status;
			}
			private set
			{
				status = value;
			}
		}
		public GlpsSendRacpRspCmd(ushort numOfRecord, byte opCode, byte status)
		{
			NumOfRecord = numOfRecord;
			OpCode = opCode;
			Status = status;
		}
		public DataBlock Encode()
		{
			DataBlock dataBlock = new DataBlock();
			while (dataBlock.Count % 2 != 0)
			{
				dataBlock.Add((byte)0);
			}
			dataBlock.Add(this.NumOfRecord);
			// The count ends at 2 and these single-byte fields use modulo-1 loops that never pad,
			// so OpCode and Status sit at 2 and 3 with no trailing padding.
			while (dataBlock.Count % 1 != 0)
			{
				dataBlock.Add((byte)0);
			}
			dataBlock.Add(this.OpCode);
			while (dataBlock.Count % 1 != 0)
			{
				dataBlock.Add((byte)0);
			}
			dataBlock.Add(this.Status);
			return dataBlock;
		}
	}
}
