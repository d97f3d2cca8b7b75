namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
	/// <summary>
	/// Decoded enable response holding a one-byte status.
	/// </summary>
	public class GlpsEnableRsp
	{
		private byte yoxz;
		public byte Status
		{
			get
			{
				return yoxz;
			}
			private set
			{
				yoxz = value;
			}
		}
		public GlpsEnableRsp(byte[] data, ref int offset)
		{
			Status = Utility.ReadUInt8(data, offset++);
		}
	}
}
