/*
 * Encodes a single 16-bit event configuration value; the block starts empty, so the alignment loop
 * adds nothing and the value is written first.
 */
namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
	public class GlpsEnableReq: IEncodable
	{
		private ushort evtCfg;
		public ushort EvtCfg
		{
			get
			{
				return evtCfg;
			}
			private set
			{
				evtCfg = value;
			}
		}
		public GlpsEnableReq(ushort evtCfg)
		{
			EvtCfg = evtCfg;
		}
		public DataBlock Encode()
		{
			DataBlock dataBlock = new DataBlock();
			while (dataBlock.Count % 2 != 0)
			{
				dataBlock.Add((byte)0);
			}
			dataBlock.Add(this.EvtCfg);
			return dataBlock;
		}
	}
}
