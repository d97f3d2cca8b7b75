/*
 * Encodes a sequence number followed by one measurement, with no context block and no byte-array
 * constructor.
 */
namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
	public class GlpsSendMeasWithoutCtxCmd: IEncodable
	{
		private ushort seqNum;
		private GlpMeas meas;
		public ushort SeqNum
		{
			get
			{
				return seqNum;
			}
			private set
			{
				seqNum = value;
			}
		}
		public GlpMeas Meas
		{
			get
			{
				return meas;
			}
			private set
			{
				meas = value;
			}
		}
		public GlpsSendMeasWithoutCtxCmd(ushort seqNum, GlpMeas meas)
		{
			SeqNum = seqNum;
			Meas = meas;
		}
		public DataBlock Encode()
		{
			DataBlock dataBlock = new DataBlock();
			while (dataBlock.Count % 2 != 0)
			{
				dataBlock.Add((byte)0);
			}
			dataBlock.Add(this.SeqNum);
			// Two zero bytes follow the 2-byte SeqNum so the measurement starts at 4; Meas must be
			// non-null.
			while (dataBlock.Count % GlpMeas.Alignment != 0)
			{
				dataBlock.Add((byte)0);
			}
			dataBlock.Add(this.Meas.Encode());
			return dataBlock;
		}
	}
}
