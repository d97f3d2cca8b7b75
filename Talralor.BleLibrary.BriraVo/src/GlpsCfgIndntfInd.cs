namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
	/// <summary>
	/// Decoded indication that carries the single configuration byte.
	/// </summary>
	public class GlpsCfgIndntfInd
	{
		private byte xqjs;
		public byte EvtCfg
		{
			get
			{
				return xqjs;
			}
			private set
			{
				xqjs = value;
			}
		}
		public GlpsCfgIndntfInd(byte[] data, ref int offset)
		{
			EvtCfg = Utility.ReadUInt8(data, offset++);
		}
	}
}
