/*
 * Decodes a control point indication from three consecutive bytes: connection index, parent HID
 * service index and control point value. It advances the shared offset by exactly three and skips
 * no alignment padding.
 */
using System;


namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
	/// <summary>hogpdCtnlPtInd</summary>
	public class HogpdCtnlPtInd
	{

		/// <summary>Connection index</summary>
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

		/// <summary>Index of the parent HID service</summary>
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

		/// <summary>HID Control Point</summary>
		public byte HidCtnlPt
		{
			get
			{
				return _hidCtnlPt;
			}

			private set
			{
				_hidCtnlPt = value;
			}
		}


		/// <summary>Decoding constructor</summary>
		public HogpdCtnlPtInd(byte[] data, ref int offset)
		{
			// The reads follow the byte order in the buffer; reordering these lines would change
			// which byte ends up in which property.
			Conidx = Utility.ReadUInt8(data, offset++);
			HidIdx = Utility.ReadUInt8(data, offset++);
			HidCtnlPt = Utility.ReadUInt8(data, offset++);
		}

		private byte _conidx;
		private byte _hidIdx;
		private byte _hidCtnlPt;
	}
}
