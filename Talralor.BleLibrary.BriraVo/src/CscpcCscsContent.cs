/*
 * Groups a PrfSvc, a Chars4Array and a Descs2Array and converts the group to and from bytes. Each
 * part starts at a multiple of its own type's alignment. When decoding, the constructor rounds the
 * offset up before handing it to each part's constructor; Encode reaches the same positions by
 * padding with zero bytes. Alignment is the largest of the three parts' alignments and sets the
 * final padding.
 */
using System;


using Talralor.BleLibrary;
using Talralor.BleLibrary.BriraVo.Driver;

namespace Talralor.BleLibrary.BriraVo.Driver.Ceva {
	public class CscpcCscsContent: IEncodable {

		private PrfSvc svc;
		private Chars4Array chars;
		private Descs2Array descs;

		public static int Alignment { get { return System.Math.Max(System.Math.Max(System.Math.Max(1, PrfSvc.Alignment), Chars4Array.Alignment), Descs2Array.Alignment); } }

		public PrfSvc Svc
		{
			get { return svc; }
			private set { svc = value; }
		}
		public Chars4Array Chars
		{
			get { return chars; }
			private set { chars = value; }
		}
		public Descs2Array Descs
		{
			get { return descs; }
			private set { descs = value; }
		}

		public CscpcCscsContent(PrfSvc svc, Chars4Array chars, Descs2Array descs) {
			this.Svc = svc;
			this.Chars = chars;
			this.Descs = descs;
		}

		/// <summary>
		/// The parts are read in order and each constructor advances offset, so every rounding
		/// starts where the previous part ended.
		/// </summary>
		public CscpcCscsContent(byte[] data, ref int offset) {
			// A general round-up: with an alignment of 4, offset 5 becomes (5+3)/4*4 = 8, while
			// offset 8 stays 8.
			offset = ((offset + PrfSvc.Alignment - 1)/PrfSvc.Alignment)*PrfSvc.Alignment;
			this.Svc = new PrfSvc(data, ref offset);

			offset = ((offset + Chars4Array.Alignment - 1)/Chars4Array.Alignment)*Chars4Array.Alignment;
			this.Chars = new Chars4Array(data, ref offset);

			offset = ((offset + Descs2Array.Alignment - 1)/Descs2Array.Alignment)*Descs2Array.Alignment;
			this.Descs = new Descs2Array(data, ref offset);
		}

		public DataBlock Encode() {
			DataBlock data = new DataBlock();

			while (data.Count % (PrfSvc.Alignment) != 0)
				data.Add((byte)0);
			data.Add(this.Svc.Encode());

			while (data.Count % (Chars4Array.Alignment) != 0)
				data.Add((byte)0);
			data.Add(this.Chars.Encode());

			while (data.Count % (Descs2Array.Alignment) != 0)
				data.Add((byte)0);
			data.Add(this.Descs.Encode());

			// Pads the group to a multiple of Alignment so it occupies whole alignment units.
			while (data.Count % Alignment != 0)
				data.Add((byte)0);
			return data;
		}

	}

}
