/*
 * Encodes a sequence number followed by a measurement and its context, each nested block starting
 * at a multiple of its type's alignment; there is no byte-array constructor.
 */
namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
	public class GlpsSendMeasWithCtxCmd: IEncodable
	{
		private ushort seqNum;
		private GlpMeas meas;
		private GlpMeasCtx ctx;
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
		public GlpMeasCtx Ctx
		{
			get
			{
				return ctx;
			}
			private set
			{
				ctx = value;
			}
		}
		public GlpsSendMeasWithCtxCmd(ushort seqNum, GlpMeas meas, GlpMeasCtx ctx)
		{
			SeqNum = seqNum;
			Meas = meas;
			Ctx = ctx;
		}
		public DataBlock Encode()
		{
			DataBlock dataBlock = new DataBlock();
			while (dataBlock.Count % 2 != 0)
			{
				dataBlock.Add((byte)0);
			}
			dataBlock.Add(this.SeqNum);
			// SeqNum fills 2 bytes, so two zero bytes move the measurement to offset 4; the
			// measurement's block is itself padded to a multiple of 4, so the next loop adds
			// nothing. Meas and Ctx must both be non-null.
			while (dataBlock.Count % GlpMeas.Alignment != 0)
			{
				dataBlock.Add((byte)0);
			}
			dataBlock.Add(this.Meas.Encode());
			while (dataBlock.Count % GlpMeasCtx.Alignment != 0)
			{
				dataBlock.Add((byte)0);
			}
			dataBlock.Add(this.Ctx.Encode());
			return dataBlock;
		}
	}
}
