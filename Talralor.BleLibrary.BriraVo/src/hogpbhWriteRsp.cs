/*
 * Decodes a write response as three consecutive single-byte fields (status, info and HID index)
 * with no padding between them, advancing the caller's offset by three.
 */
using System;


namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
	/// <summary>hogpbhWriteRsp</summary>
	public class HogpbhWriteRsp
	{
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

		/// <summary>Information sent</summary>
		public byte Info
		{
			get
			{
				return _info;
			}

			private set
			{
				_info = value;
			}
		}

		/// <summary>Index of HID Service instance</summary>
		public byte HidIdx
		{
			get
			{
				return _hidIdx;
			}

			private set
			{
				_hidIdx = value;
			}
		}


		/// <summary>Decoding constructor</summary>
		public HogpbhWriteRsp(byte[] data, ref int offset)
		{
			// Each read uses the post-incremented offset, so the bytes come from offset, offset +
			// 1 and offset + 2 in that order.
			Status = Utility.ReadUInt8(data, offset++);
			Info = Utility.ReadUInt8(data, offset++);
			HidIdx = Utility.ReadUInt8(data, offset++);
		}

		private byte _status;
		private byte _info;
		private byte _hidIdx;
	}
}
