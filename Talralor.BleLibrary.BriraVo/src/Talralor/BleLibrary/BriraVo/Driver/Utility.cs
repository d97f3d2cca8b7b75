/*
 * Reads and writes fixed-size integers at a byte offset in little-endian order, and formats bytes
 * as hex text. The frame code uses these helpers for header fields, the CRC and DataBlock values.
 * No method checks bounds, so an offset too close to the end of the array throws from the array
 * access.
 */
using System;
using System.Linq;
using System.Text;

namespace Talralor.BleLibrary.BriraVo.Driver
{
	public static class Utility
	{
		public static int ReadInt32LittleEndian(byte[] buffer, int offset)
		{
			var buf = new byte[] { buffer[offset], buffer[offset + 1], buffer[offset + 2], buffer[offset + 3] };
			return BitConverter.ToInt32(buf, 0);
		}

		public static UInt32 ReadUInt32LittleEndian(byte[] buffer, int offset)
		{
			// Each shifted byte is an int, so a top byte of 0x80 or more makes the sum negative.
			// In the default unchecked context the cast still keeps the bits, so {0x01, 0x00,
			// 0x00, 0x80} reads as 0x80000001.
			return (UInt32)(buffer[offset + 0] + (buffer[offset + 1] << 8) + (buffer[offset + 2] << 16) + (buffer[offset + 3] << 24));
		}

		public static UInt16 ReadUInt16LittleEndian(byte[] buffer, int offset)
		{
			// For example, {0x34, 0x12} reads as 0x1234.
			return (UInt16)(buffer[offset + 0] + (buffer[offset + 1] << 8));
		}

		public static Int16 ReadInt16LittleEndian(byte[] buffer, int offset)
		{
			var buf = new byte[] { buffer[offset], buffer[offset + 1] };
			return BitConverter.ToInt16(buf, 0);
		}

		public static byte ReadUInt8(byte[] buffer, int offset)
		{
			return buffer[offset];
		}

		public static sbyte ReadInt8(byte[] buffer, int offset)
		{
			return (sbyte)(buffer[offset]);
		}

		public static void WriteInt32LittleEndian(Int32 data, byte[] buffer, int offset)
		{
			var dataBuffer = BitConverter.GetBytes(data);
			buffer[offset + 3] = dataBuffer[3];
			buffer[offset + 2] = dataBuffer[2];
			buffer[offset + 1] = dataBuffer[1];
			buffer[offset] = dataBuffer[0];
		}

		public static void WriteUInt32LittleEndian(UInt32 data, byte[] buffer, int offset)
		{
			buffer[offset + 0] = (byte)(data);
			buffer[offset + 1] = (byte)(data >> 8);
			buffer[offset + 2] = (byte)(data >> 16);
			buffer[offset + 3] = (byte)(data >> 24);
		}

		public static void WriteInt16LittleEndian(Int16 data, byte[] buffer, int offset)
		{
			var dataBuffer = BitConverter.GetBytes(data);
			buffer[offset + 1] = dataBuffer[1];
			buffer[offset] = dataBuffer[0];
		}

		/// <summary>
		/// Writes the low byte first, so 0x1234 is stored as 0x34, 0x12.
		/// </summary>
		public static void WriteUInt16LittleEndian(UInt16 data, byte[] buffer, int offset)
		{
			buffer[offset + 0] = (byte)(data);
			buffer[offset + 1] = (byte)(data >> 8);
		}

		public static void WriteInt8(sbyte data, byte[] buffer, int offset)
		{
			buffer[offset] = (byte)(data);
		}

		public static void WriteUInt8(byte data, byte[] buffer, int offset)
		{
			buffer[offset] = (data);
		}

		/// <summary>
		/// Writes two uppercase hex digits per byte, with the separator only between bytes; the
		/// default null separator inserts nothing. So {0x0A, 0xFF} gives 0AFF, or 0A:FF with ":".
		/// Only count bytes starting at offset are read, though the capacity hint uses the whole
		/// buffer length.
		/// </summary>
		public static String BinaryToString(byte[] buffer, int offset, int count, string separator = null)
		{
			var sb = new StringBuilder(buffer.Length);
			for (var i = 0; i < count; ++i)
			{
				if (sb.Length > 0) { sb.Append(separator); }
				sb.Append(buffer[offset + i].ToString("X2"));
			}
			return sb.ToString();
		}
	}
}
