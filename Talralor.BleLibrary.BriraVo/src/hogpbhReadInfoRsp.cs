/*
 * Decodes a read-info response: status, info and HID index as three consecutive bytes, then a
 * HogpbhData union value after aligning the offset to 2.
 */
using System;


namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
	/// <summary>hogpbhReadInfoRsp</summary>
	public class HogpbhReadInfoRsp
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

		/// <summary>Information received</summary>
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

		/// <summary>Data</summary>
		public HogpbhData Data
		{
			get
			{
				return _data;
			}

			private set
			{
				_data = value;
			}
		}


		/// <summary>Decoding constructor</summary>
		public HogpbhReadInfoRsp(byte[] data, ref int offset)
		{
			Status = Utility.ReadUInt8(data, offset++);
			Info = Utility.ReadUInt8(data, offset++);
			HidIdx = Utility.ReadUInt8(data, offset++);
			// HogpbhData.Alignment is 2; starting from offset 0, the three bytes leave offset at
			// 3, which rounds to (3 + 1) / 2 * 2 = 4, so one padding byte is skipped.
			offset = (offset + HogpbhData.Alignment - 1) / HogpbhData.Alignment * HogpbhData.Alignment;
			// HogpbhData's decoder tries all three union readings from this same position, keeps
			// whichever succeed, and leaves offset unchanged.
			Data = new HogpbhData(data, ref offset);
		}

		private byte _status;
		private byte _info;
		private byte _hidIdx;
		private HogpbhData _data;
	}
}
