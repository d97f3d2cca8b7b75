/*
 * Holds a report Length byte and its ByteArray value, encoded and decoded with matching padding
 * between them.
 */
using System;

namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
	public class HogprhReport : IEncodable
	{
		public static int Alignment
		{
			get
			{
				// Reduces to ByteArray.Alignment, but never below 1.
				return Math.Max(1, Math.Max(1, ByteArray.Alignment));
			}
		}
		
		/// <summary>
		/// Length
		/// </summary>
		public byte Length { get; private set; }
		
		/// <summary>
		/// Value
		/// </summary>
		public ByteArray Value { get; private set; }
		
		public HogprhReport(byte length, ByteArray value)
		{
			Length = length;
			Value = value;
		}
		
		public HogprhReport(byte[] data, ref int offset)
		{
			Length = Utility.ReadUInt8(data, offset++);
			// Skips padding up to ByteArray.Alignment; if that alignment were 2, Length at byte 0
			// would be followed by one pad byte and Value would start at byte 2.
			offset = ((offset + ByteArray.Alignment - 1) / ByteArray.Alignment) * ByteArray.Alignment;
			Value = new ByteArray(data, ref offset);
		}
		
		public DataBlock Encode()
		{
			DataBlock encodedData = new DataBlock();
			
			while ((encodedData.Count % 1) != 0)
				encodedData.Add((byte)0);
			encodedData.Add(Length);
			while ((encodedData.Count % ByteArray.Alignment) != 0)
				encodedData.Add((byte)0);
			encodedData.Add(Value.Encode());
			while ((encodedData.Count % Alignment) != 0)
				encodedData.Add((byte)0);
			
			return encodedData;
		}
	}
}
