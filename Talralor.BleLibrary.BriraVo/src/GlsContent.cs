/*
 * Groups a PrfSvc, a Chars4Array and a Descs3Array and converts them to and from bytes in that
 * order. Before each part both directions round to that part's Alignment, so the reader and Encode
 * agree on where each part starts. Encode then pads the whole block to the largest of the three
 * alignments.
 */
using System;

namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
	public class GlsContent: IEncodable
	{
		private PrfSvc svc;
		private Chars4Array chars;
		private Descs3Array descs;
		public static int Alignment
		{
			get
			{
				// The largest of the three parts' alignments, never below 1; enclosing types use
				// it to place this block.
				return System.Math.Max(System.Math.Max(System.Math.Max(1, PrfSvc.Alignment), Chars4Array.Alignment), Descs3Array.Alignment);
			}
		}
		public PrfSvc Svc
		{
			get
			{
				return svc;
			}
			private set
			{
				svc = value;
			}
		}
		public Chars4Array Chars
		{
			get
			{
				return chars;
			}
			private set
			{
				chars = value;
			}
		}
		public Descs3Array Descs
		{
			get
			{
				return descs;
			}
			private set
			{
				descs = value;
			}
		}
		public GlsContent(PrfSvc svc, Chars4Array chars, Descs3Array descs)
		{
			Svc = svc;
			Chars = chars;
			Descs = descs;
		}
		public GlsContent(byte[] data, ref int offset)
		{
			// Each part constructor reads from the rounded offset and advances it, so the next
			// rounding starts where the previous part ended.
			offset = (offset + PrfSvc.Alignment - 1) / PrfSvc.Alignment * PrfSvc.Alignment;
			Svc = new PrfSvc(data, ref offset);
			offset = (offset + Chars4Array.Alignment - 1) / Chars4Array.Alignment * Chars4Array.Alignment;
			Chars = new Chars4Array(data, ref offset);
			offset = (offset + Descs3Array.Alignment - 1) / Descs3Array.Alignment * Descs3Array.Alignment;
			Descs = new Descs3Array(data, ref offset);
		}
		public DataBlock Encode()
		{
			DataBlock dataBlock = new DataBlock();
			while (dataBlock.Count % PrfSvc.Alignment != 0)
			{
				dataBlock.Add((byte)0);
			}
			dataBlock.Add(this.Svc.Encode());
			while (dataBlock.Count % Chars4Array.Alignment != 0)
			{
				dataBlock.Add((byte)0);
			}
			dataBlock.Add(this.Chars.Encode());
			while (dataBlock.Count % Descs3Array.Alignment != 0)
			{
				dataBlock.Add((byte)0);
			}
			dataBlock.Add(this.Descs.Encode());
			while (dataBlock.Count % GlsContent.Alignment != 0)
			{
				dataBlock.Add((byte)0);
			}
			return dataBlock;
		}
	}
}
