using System;


namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
	/// <summary>hogpbhBootReport</summary>
	public class HogpbhBootReport : IEncodable
	{
		/// <summary>
		/// Gets alignment of this structure.
		/// </summary>
		public static int Alignment
		{
			get
			{
				// The one-byte Length never raises alignment, so the result is set by ByteArray
				// alone.
				return System.Math.Max(System.Math.Max(1, 1), ByteArray.Alignment);
			}
		}


		/// <summary>Report length.</summary>
		public byte Length
		{
			get
			{
				return _length;
			}

			private set
			{
				_length = value;
			}
		}

		/// <summary>Report content.</summary>
		public ByteArray Value
		{
			get
			{
				return _value;
			}

			private set
			{
				_value = value;
			}
		}

		/// <summary>Encoding constructor</summary>
		public HogpbhBootReport(byte length, ByteArray value)
		{
			Length = length;
			Value = value;
		}

		/// <summary>Decoding constructor</summary>
		public HogpbhBootReport(byte[] data, ref int offset)
		{
			// Length is read as sent; it is not checked against how many bytes ByteArray actually
			// decodes.
			Length = Utility.ReadUInt8(data, offset++);
			// Padding after the length byte mirrors the padding Encode inserts before Value.
			offset = (offset + ByteArray.Alignment - 1) / ByteArray.Alignment * ByteArray.Alignment;
			Value = new ByteArray(data, ref offset);
		}

		/// <summary>Encode this structure.</summary>
		public DataBlock Encode()
		{
			var result = new DataBlock();

			while ((result.Count % (1)) != 0x0) result.Add((byte)0x00);
			result.Add(Length);
			while ((result.Count % (ByteArray.Alignment)) != 0x0) result.Add((byte)0x00);
			result.Add(Value.Encode());

			// Finalize encoding by ensuring that size is multiple of largest attribute size
			while ((result.Count % (Alignment)) != 0x0) result.Add((byte)0x00);

			return result;
		}

		private byte _length;
		private ByteArray _value;
	}
}
