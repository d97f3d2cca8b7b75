/*
 * Holds a request code and a status byte and encodes them as two consecutive bytes; it has no
 * byte-array constructor, so it is only built from values.
 */
namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
	public class GlpsCmpEvt: IEncodable
	{
		private byte request;
		private byte status;
		public byte Request
		{
			get
			{
				return request;
			}
			private set
			{
				request = value;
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
		public GlpsCmpEvt(byte request, byte status)
		{
			Request = request;
			Status = status;
		}
		public DataBlock Encode()
		{
			DataBlock dataBlock = new DataBlock();
			while (dataBlock.Count % 1 != 0)
			{
				dataBlock.Add((byte)0);
			}
			dataBlock.Add(this.Request);
			while (dataBlock.Count % 1 != 0)
			{
				dataBlock.Add((byte)0);
			}
			dataBlock.Add(this.Status);
			// No trailing padding is applied here, unlike the types that expose Alignment.
			return dataBlock;
		}
	}
}
