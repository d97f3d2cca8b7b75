/*
 * Decodes an enable response as two consecutive bytes, connection index and then status, advancing
 * the shared offset by two.
 */
namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
	/// <summary>hogpdEnableRsp</summary>
	public class HogpdEnableRsp
	{

		/// <summary>Connection instance index</summary>
		public byte Conidx
		{
			get
			{
				return _conidx;
			}

			private set
			{
				_conidx = value;
			}
		}

		/// <summary>Operation status (PRF_ERROR_CODE_E)</summary>
		public byte Status
		{
			get
			{
				return _status;
			}

			private set
			{
				_status = value;
			}
		}


		/// <summary>Decoding constructor</summary>
		public HogpdEnableRsp(byte[] data, ref int offset)
		{
			// Each post-increment moves offset to the next byte, so the order of these two reads
			// fixes which byte is the index and which is the status.
			Conidx = Utility.ReadUInt8(data, offset++);
			Status = Utility.ReadUInt8(data, offset++);
		}

		private byte _conidx;
		private byte _status;
	}
}
