using System;


namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
	/// <summary>hogpdExtRef</summary>
	public class HogpdExtRef : IEncodable
	{
		/// <summary>
		/// Gets alignment of this structure.
		/// </summary>
		public static int Alignment
		{
			get
			{
				// Both fields are 16-bit, so alignment is 2 and an encoded block is always 4
				// bytes.
				return System.Math.Max(System.Math.Max(1, 2), 2);
			}
		}


		/// <summary>included service attribute handle (as offset value in attribute view)</summary>
		public ushort IncSvcHdl
		{
			get
			{
				return _incSvcHdl;
			}

			private set
			{
				_incSvcHdl = value;
			}
		}

		/// <summary>16 bit UUID of the reference attribute
		/// ATT_DECL_CHAR_EXT_REPORT_REF or
		/// ATT_DECL_CHAR_REPORT_REF</summary>
		public ushort RepRefUuid
		{
			get
			{
				return _repRefUuid;
			}

			private set
			{
				_repRefUuid = value;
			}
		}

		/// <summary>Encoding constructor</summary>
		public HogpdExtRef(ushort incSvcHdl, ushort repRefUuid)
		{
			IncSvcHdl = incSvcHdl;
			RepRefUuid = repRefUuid;
		}

		/// <summary>Decoding constructor</summary>
		public HogpdExtRef(byte[] data, ref int offset)
		{
			// Rounding to even before each 16-bit read mirrors the padding in Encode, e.g. offset
			// 7 reads from 8.
			offset = (offset + 1) / 2 * 2;
			IncSvcHdl = Utility.ReadUInt16LittleEndian(data, offset); 
			offset += 2;
			// After one 2-byte field from an even offset this rounding changes nothing; it only
			// matters if the first read changed.
			offset = (offset + 1) / 2 * 2;
			RepRefUuid = Utility.ReadUInt16LittleEndian(data, offset); 
			offset += 2;
		}

		/// <summary>Encode this structure.</summary>
		public DataBlock Encode()
		{
			var result = new DataBlock();

			while ((result.Count % (2)) != 0x0) result.Add((byte)0x00);
			result.Add(IncSvcHdl);
			while ((result.Count % (2)) != 0x0) result.Add((byte)0x00);
			result.Add(RepRefUuid);

			// Finalize encoding by ensuring that size is multiple of largest attribute size
			while ((result.Count % (Alignment)) != 0x0) result.Add((byte)0x00);

			return result;
		}

		private ushort _incSvcHdl;
		private ushort _repRefUuid;
	}
}
