using System;


namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
	/// <summary>hidsHidInfo</summary>
	public class HidsHidInfo : IEncodable
	{
		/// <summary>
		/// Gets alignment of this structure.
		/// </summary>
		public static int Alignment
		{
			get
			{
				// The two-byte version field sets alignment to 2, so an encoded block is always 4
				// bytes: 2 + 1 + 1.
				return System.Math.Max(System.Math.Max(System.Math.Max(2, 1), 1), 1);
			}
		}


		/// <summary class="br_firstp">BCD version number</summary>
		public ushort Bcdhid
		{
			get
			{
				return _bcdhid;
			}

			private set
			{
				_bcdhid = value;
			}
		}

		/// <summary>Country code</summary>
		public byte Bcountrycode
		{
			get
			{
				return _bcountrycode;
			}

			private set
			{
				_bcountrycode = value;
			}
		}

		/// <summary>
		/// Bit 0 : Optional device responds to ‘Wakeup’ control
		/// point command\nBit 1 : Boot device supported\nBit 2:
		/// Virtual Cable support\n
		/// </summary>
		public byte Flags
		{
			get
			{
				return _flags;
			}

			private set
			{
				_flags = value;
			}
		}

		/// <summary>Encoding constructor</summary>
		public HidsHidInfo(ushort bcdhid, byte bcountrycode, byte flags)
		{
			Bcdhid = bcdhid;
			Bcountrycode = bcountrycode;
			Flags = flags;
		}

		/// <summary>Decoding constructor</summary>
		public HidsHidInfo(byte[] data, ref int offset)
		{
			// Rounds up to an even offset for the 16-bit field, e.g. 3 becomes 4, 4 stays 4.
			offset = (offset + 1) / 2 * 2;
			// Bcdhid is little-endian on the wire; the same byte order has to be used by Encode.
			Bcdhid = Utility.ReadUInt16LittleEndian(data, offset); 
			offset += 2;
			Bcountrycode = Utility.ReadUInt8(data, offset++); 
			Flags = Utility.ReadUInt8(data, offset++); 
		}

		/// <summary>Encode this structure.</summary>
		public DataBlock Encode()
		{
			var result = new DataBlock();

			while ((result.Count % (2)) != 0x0) result.Add((byte)0x00);
			// Starting from an empty block the padding loop adds nothing, so Bcdhid always lands
			// at byte 0.
			result.Add(Bcdhid);
			while ((result.Count % (1)) != 0x0) result.Add((byte)0x00);
			result.Add(Bcountrycode);
			while ((result.Count % (1)) != 0x0) result.Add((byte)0x00);
			result.Add(Flags);

			// Finalize encoding by ensuring that size is multiple of largest attribute size
			while ((result.Count % (Alignment)) != 0x0) result.Add((byte)0x00);

			return result;
		}

		private ushort _bcdhid;
		private byte _bcountrycode;
		private byte _flags;
	}
}
