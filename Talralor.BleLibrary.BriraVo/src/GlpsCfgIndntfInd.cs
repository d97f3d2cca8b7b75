/*
 * Reads one configuration byte at the current offset and advances the shared offset by one, with
 * no alignment step.
 */
namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
	public class GlpsCfgIndntfInd
	{
		private byte evtCfg;
		public byte EvtCfg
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
		public GlpsCfgIndntfInd(byte[] data, ref int offset)
		{
			EvtCfg = Utility.ReadUInt8(data, offset++);
		}
	}
}
