/*
 * Holds one discovered service's layout (service record, characteristic array and descriptor
 * array) and converts it to and from a padded byte layout. Decoding and encoding visit the three
 * parts in the same order and pad before each part to that part's alignment, so the two directions
 * stay in step. Encode also pads the end to the largest member alignment so that consecutive
 * blocks line up.
 */
using System;


namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
	/// <summary>hogpbhContent</summary>
	public class HogpbhContent : IEncodable
	{
		/// <summary>
		/// Gets alignment of this structure.
		/// </summary>
		public static int Alignment
		{
			get
			{
				// Gives the largest of the three member alignments, with 1 as the floor; Encode
				// uses it to pad the end of the block.
				return System.Math.Max(System.Math.Max(System.Math.Max(1, PrfSvc.Alignment), Chars4Array.Alignment), Descs2Array.Alignment);
			}
		}


		/// <summary>primary and included service discovered.</summary>
		public PrfSvc Svc
		{
			get
			{
				return _svc;
			}

			private set
			{
				_svc = value;
			}
		}

		/// <summary>characteristic of the discovered service.</summary>
		public Chars4Array Chars
		{
			get
			{
				return _chars;
			}

			private set
			{
				_chars = value;
			}
		}

		/// <summary>descriptor of the discovered service.</summary>
		public Descs2Array Descs
		{
			get
			{
				return _descs;
			}

			private set
			{
				_descs = value;
			}
		}

		/// <summary>Encoding constructor</summary>
		public HogpbhContent(PrfSvc svc, Chars4Array chars, Descs2Array descs)
		{
			Svc = svc;
			Chars = chars;
			Descs = descs;
		}

		/// <summary>Decoding constructor</summary>
		public HogpbhContent(byte[] data, ref int offset)
		{
			// Each step rounds the offset up to the next member's alignment, and then that member
			// decodes itself and advances offset; for example, offset 5 with alignment 4 gives (5
			// + 3) / 4 * 4 = 8.
			offset = (offset + PrfSvc.Alignment - 1) / PrfSvc.Alignment * PrfSvc.Alignment;
			Svc = new PrfSvc(data, ref offset);
			offset = (offset + Chars4Array.Alignment - 1) / Chars4Array.Alignment * Chars4Array.Alignment;
			Chars = new Chars4Array(data, ref offset);
			offset = (offset + Descs2Array.Alignment - 1) / Descs2Array.Alignment * Descs2Array.Alignment;
			Descs = new Descs2Array(data, ref offset);
		}

		/// <summary>Encode this structure.</summary>
		public DataBlock Encode()
		{
			var result = new DataBlock();

			while ((result.Count % (PrfSvc.Alignment)) != 0x0) result.Add((byte)0x00);
			// The padding loops before each Add mirror the rounding steps in the decoding
			// constructor; dropping one would shift every later member away from where the decoder
			// reads it.
			result.Add(Svc.Encode());
			while ((result.Count % (Chars4Array.Alignment)) != 0x0) result.Add((byte)0x00);
			result.Add(Chars.Encode());
			while ((result.Count % (Descs2Array.Alignment)) != 0x0) result.Add((byte)0x00);
			result.Add(Descs.Encode());

			// Finalize encoding by ensuring that size is multiple of largest attribute size
			while ((result.Count % (Alignment)) != 0x0) result.Add((byte)0x00);

			return result;
		}

		private PrfSvc _svc;
		private Chars4Array _chars;
		private Descs2Array _descs;
	}
}
