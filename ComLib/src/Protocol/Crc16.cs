/*
 * Computes 16-bit CRCs by table lookup, with parameters taken either from a named algorithm or
 * from explicit values. Each constructor builds the 256-entry table from the polynomial. Calculate
 * runs three steps in order: Initialize creates a Crc16Data holding the running value, Update
 * folds bytes into it, and Finalize applies the final XOR and reflection. Reflection is handled
 * outside the table: input bytes are bit-reversed before lookup, so the table always works
 * most-significant-bit first.
 */
using Talralor.DotNETLibrary.Crc;

namespace ComLib.Protocol
{
	public class Crc16
	{
		public ushort Polynomial { get; }

		public ushort InitialValue { get; }

		public ushort FinalXorValue { get; }

		public bool InputReflected { get; }

		public bool ResultReflected { get; }

		public ushort[] CrcTable { get; }

		public Crc16 (Crc16Algorithm algorithm)
		{
			// CcitZero and XModem share one parameter set; any other enum value reaches the
			// default case and throws NotSupportedException.
			switch (algorithm)
			{
				case Crc16Algorithm.CcitZero:
				case Crc16Algorithm.XModem:
					Polynomial = 0x1021;
					InitialValue = 0x0;
					FinalXorValue = 0x0;
					InputReflected = false;
					ResultReflected = false;
					break;
				case Crc16Algorithm.CcittFalse:
					Polynomial = 0x1021;
					InitialValue = 0xFFFF;
					FinalXorValue = 0x0;
					InputReflected = false;
					ResultReflected = false;
					break;
				case Crc16Algorithm.Kermit:
					Polynomial = 0x1021;
					InitialValue = 0x0;
					FinalXorValue = 0x0;
					InputReflected = true;
					ResultReflected = true;
					break;
				case Crc16Algorithm.Modbus:
					Polynomial = 0x8005;
					InitialValue = 0xFFFF;
					FinalXorValue = 0x0;
					InputReflected = true;
					ResultReflected = true;
					break;
				case Crc16Algorithm.X25:
					Polynomial = 0x1021;
					InitialValue = 0xFFFF;
					FinalXorValue = 0xFFFF;
					InputReflected = true;
					ResultReflected = true;
					break;
				default:
					throw new System.NotSupportedException ();
			}

			this.CrcTable = CalculateTable (this.Polynomial);
		}

		public Crc16 (
			ushort polynomial,
			ushort initialValue,
			ushort finalXorValue,
			bool inputReflected,
			bool resultReflected)
		{
			this.Polynomial = polynomial;
			this.InitialValue = initialValue;
			this.FinalXorValue = finalXorValue;
			this.InputReflected = inputReflected;
			this.ResultReflected = resultReflected;

			this.CrcTable = CalculateTable (this.Polynomial);
		}

		public ushort Calculate (byte[] data)
		{
			return Calculate (data, 0, data.Length);
		}

		/// <summary>
		/// Reads data[offset] to data[offset + count - 1]. A count of zero returns the initial
		/// value after finalization.
		/// </summary>
		public ushort Calculate (byte[] data, int offset, int count)
		{
			Crc16Data crcData = Initialize ();

			Update (crcData, data, offset, count);

			return Finalize (crcData);
		}


		// Initialize the value to begin:

		public Crc16Data Initialize ()
		{
			return new Crc16Data (this.InitialValue);
		}

		// update CRC with new data:

		public void Update (Crc16Data crcData, byte[] data)
		{
			Update (crcData, data, 0, data.Length);
		}

		public void Update (Crc16Data crcData, byte[] data, int offset, int count)
		{

			for (int i = 0; i < count; i++)
			{
				byte currentByte = data [offset + i];

				// reflect input data
				if (this.InputReflected)
				{
					currentByte = Reflect (currentByte);
				}
				// The register's high byte XOR the input byte selects the entry. For example, with
				// register 0x0000 and byte 0x01, index 1 gives table[1] = 0x1021 for polynomial
				// 0x1021.
				byte tableIndex = (byte)((crcData.Value >> 8) ^ currentByte);
				// Shifting left and casting to ushort discards the old high byte, which the table
				// entry has already accounted for.
				crcData.Value = (ushort)((crcData.Value << 8) ^ this.CrcTable [tableIndex]);
			}
		}

		// Complete calculation by performing optional reflection and XOR:


		public ushort Finalize (Crc16Data crcData)
		{
			// XOR result with FinalXorValue:
			crcData.Value = (ushort)(crcData.Value ^ this.FinalXorValue);

			// reflect result if needed
			if (this.ResultReflected)
			{
				crcData.Value = Reflect (crcData.Value);
			}
			return crcData.Value;
		}

		// Static Functions ------------------------------------------------------------
		public static ushort[] CalculateTable (ushort polynomial)
		{
			ushort[] table = new ushort[256];

			for (int tableIndex = 0; tableIndex < 256; tableIndex++)
			{
				// Each entry is the remainder of the index placed in the high byte after eight
				// shift-and-XOR steps. For index 1 with polynomial 0x1021, seven shifts give
				// 0x8000, and the eighth gives 0x0000 ^ 0x1021.
				ushort crc = (ushort)(tableIndex << 8);

				for (byte i = 0; i < 8; i++)
				{
					if ((crc & 0x8000) != 0)
					{
						crc <<= 1;
						crc ^= polynomial;
					}
					else
					{
						crc <<= 1;
					}
				}

				table [tableIndex] = crc;
			}
			return table;
		}

		private static ushort Reflect (ushort val)
		{
			ushort resVal = 0;

			for (int i = 0; i < 16; i++)
			{
				if ((val & (1 << i)) != 0)
				{
					// Bit i moves to bit 15 - i, so 0x0001 becomes 0x8000.
					resVal |= (ushort)(1 << (15 - i));
				}
			}

			return resVal;
		}

		private static byte Reflect (byte val)
		{
			byte resVal = 0;

			for (int i = 0; i < 8; i++)
			{
				if ((val & (1 << i)) != 0)
				{
					resVal |= (byte)(1 << (7 - i));
				}
			}
			return resVal;
		}
	}

}
