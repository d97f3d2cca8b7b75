/*
 * Holds the handles known for one HID service instance and converts them to and from a padded byte
 * layout. The byte constructor and Encode use the same field order and alignment rules.
 * HogprhContentArray stores these records in a fixed-size array.
 */
using System;

namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
	public class HogprhContent : IEncodable
	{
		public static int Alignment
		{
			get
			{
				// Equals the largest of the PrfSvc, Chars9Array and Descs11Array alignments and 4,
				// where the 4 comes from the uint InclSvc, so it is never below 4.
				return Math.Max(1, Math.Max(PrfSvc.Alignment, Math.Max(4, Math.Max(Chars9Array.Alignment, Math.Max(Descs11Array.Alignment, 1)))));
			}
		}
		
		/// <summary>
		/// Service handles
		/// </summary>
		public PrfSvc Svc { get; private set; }
		
		/// <summary>
		/// Include service
		/// </summary>
		public uint InclSvc { get; private set; }
		
		/// <summary>
		/// Array of known characteristics handles
		/// </summary>
		public Chars9Array Chars { get; private set; }
		
		/// <summary>
		/// Array of known descriptors handles
		/// </summary>
		public Descs11Array Descs { get; private set; }
		
		/// <summary>
		/// Number of container HIDs
		/// </summary>
		public byte ReportNb { get; private set; }
		
		public HogprhContent(PrfSvc svc, uint inclSvc, Chars9Array chars, Descs11Array descs, byte reportNb)
		{
			Svc = svc;
			InclSvc = inclSvc;
			Chars = chars;
			Descs = descs;
			ReportNb = reportNb;
		}
		
		public HogprhContent(byte[] data, ref int offset)
		{
			offset = ((offset + PrfSvc.Alignment - 1) / PrfSvc.Alignment) * PrfSvc.Alignment;
			Svc = new PrfSvc(data, ref offset);
			// Rounds up to a multiple of 4 for InclSvc; for example, offset 10 becomes ((10 + 3) /
			// 4) * 4 = 12.
			offset = ((offset + 3) / 4) * 4;
			InclSvc = Utility.ReadUInt32LittleEndian(data, offset);
			offset += 4;
			offset = ((offset + Chars9Array.Alignment - 1) / Chars9Array.Alignment) * Chars9Array.Alignment;
			Chars = new Chars9Array(data, ref offset);
			offset = ((offset + Descs11Array.Alignment - 1) / Descs11Array.Alignment) * Descs11Array.Alignment;
			Descs = new Descs11Array(data, ref offset);
			// ReportNb needs no alignment and is read last, and no trailing padding is skipped
			// after it.
			ReportNb = Utility.ReadUInt8(data, offset++);
		}
		
		public DataBlock Encode()
		{
			DataBlock encodedData = new DataBlock();
			
			while ((encodedData.Count % PrfSvc.Alignment) != 0)
				encodedData.Add((byte)0);
			encodedData.Add(Svc.Encode());
			while ((encodedData.Count % 4) != 0)
				encodedData.Add((byte)0);
			encodedData.Add(InclSvc);
			while ((encodedData.Count % Chars9Array.Alignment) != 0)
				encodedData.Add((byte)0);
			encodedData.Add(Chars.Encode());
			while ((encodedData.Count % Descs11Array.Alignment) != 0)
				encodedData.Add((byte)0);
			encodedData.Add(Descs.Encode());
			while ((encodedData.Count % 1) != 0)
				encodedData.Add((byte)0);
			encodedData.Add(ReportNb);
			// Pads the record to a multiple of Alignment: with Alignment 4 and 13 bytes written,
			// three zeros bring it to 16.
			while ((encodedData.Count % Alignment) != 0)
				encodedData.Add((byte)0);
			
			return encodedData;
		}
	}
}
