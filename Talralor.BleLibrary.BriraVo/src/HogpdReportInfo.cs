/*
 * Holds one HID report record and converts it to and from its padded byte layout. The byte
 * constructor reads the fields in the same order and with the same alignment that Encode writes
 * them. HogpdReportCfm, HogpdReportReqInd and HogpdReportUpdReq each round to Alignment before
 * this record.
 */
using System;

namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
	public class HogpdReportInfo : IEncodable
	{
		public static int Alignment
		{
			get
			{
				// Reduces to the larger of 2 and ByteArray.Alignment, so it is at least 2; the 2
				// comes from the ushort Length.
				return Math.Max(1, Math.Max(1, Math.Max(2, Math.Max(1, ByteArray.Alignment))));
			}
		}
		
		/// <summary>
		/// HID instance index
		/// </summary>
		public byte HidIdx { get; private set; }
		
		/// <summary>
		/// Report type
		/// </summary>
		public byte Type { get; private set; }
		
		/// <summary>
		/// Report length
		/// </summary>
		public ushort Length { get; private set; }
		
		/// <summary>
		/// Report index
		/// </summary>
		public byte Idx { get; private set; }
		
		/// <summary>
		/// Value
		/// </summary>
		public ByteArray Value { get; private set; }
		
		public HogpdReportInfo(byte hidIdx, byte type, ushort length, byte idx, ByteArray value)
		{
			HidIdx = hidIdx;
			Type = type;
			Length = length;
			Idx = idx;
			Value = value;
		}
		
		public HogpdReportInfo(byte[] data, ref int offset)
		{
			HidIdx = Utility.ReadUInt8(data, offset++);
			Type = Utility.ReadUInt8(data, offset++);
			// Rounds up to an even offset for the 2-byte Length; when the record starts on an even
			// offset, HidIdx and Type fill exactly 2 bytes and nothing is skipped.
			offset = ((offset + 1) / 2) * 2;
			Length = Utility.ReadUInt16LittleEndian(data, offset);
			offset += 2;
			Idx = Utility.ReadUInt8(data, offset++);
			offset = ((offset + ByteArray.Alignment - 1) / ByteArray.Alignment) * ByteArray.Alignment;
			Value = new ByteArray(data, ref offset);
		}
		
		public DataBlock Encode()
		{
			DataBlock encodedData = new DataBlock();
			
			while ((encodedData.Count % 1) != 0)
				encodedData.Add((byte)0);
			encodedData.Add(HidIdx);
			while ((encodedData.Count % 1) != 0)
				encodedData.Add((byte)0);
			encodedData.Add(Type);
			while ((encodedData.Count % 2) != 0)
				encodedData.Add((byte)0);
			encodedData.Add(Length);
			while ((encodedData.Count % 1) != 0)
				encodedData.Add((byte)0);
			encodedData.Add(Idx);
			while ((encodedData.Count % ByteArray.Alignment) != 0)
				encodedData.Add((byte)0);
			encodedData.Add(Value.Encode());
			// Pads the whole record to a multiple of Alignment; the byte constructor does not step
			// over these trailing bytes.
			while ((encodedData.Count % Alignment) != 0)
				encodedData.Add((byte)0);
			
			return encodedData;
		}
	}
}
