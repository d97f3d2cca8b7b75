/*
 * Reads one status byte at the current offset and advances the shared offset by one.
 */
namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
	public class GlpsEnableRsp
	{
		private byte status;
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
		public GlpsEnableRsp(byte[] data, ref int offset)
		{
			Status = Utility.ReadUInt8(data, offset++);
		}
	}
}
