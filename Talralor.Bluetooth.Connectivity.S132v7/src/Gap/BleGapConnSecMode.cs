/*
 * Stores a security mode and level and packs them into one byte, with the mode in the low four
 * bits and the level in the high four. For example, mode 1 with level 2 encodes as 0x21 and
 * decodes back to the same pair. Both values must stay within 0–15 to survive the round trip.
 * ToString names the known combinations and prints the raw numbers for any other.
 */
using Talralor.DotNETLibrary.Utility;

namespace Talralor.Bluetooth.Connectivity.S132v7.Gap
{
	public class BleGapConnSecMode : IEncodable
	{
		public byte Mode
		{
			get;
			set;
		}
		public byte Level
		{
			get;
			set;
		}
		/// <summary>
		/// Mode 1, level 1, which ToString reports as no security.
		/// </summary>
		public BleGapConnSecMode()
		{
			this.Mode = 1;
			this.Level = 1;
		}
		public BleGapConnSecMode(byte mode, byte level)
		{
			this.Mode = mode;
			this.Level = level;
		}
		/// <summary>
		/// Masks each nibble, so a byte 0x21 yields Mode 1 and Level 2; offset then advances by
		/// one.
		/// </summary>
		public BleGapConnSecMode(byte[] data, ref int offset)
		{
			this.Mode = (byte)(data[offset] & 15);
			this.Level = (byte)(data[offset] >> 4 & 15);
			offset++;
		}
		public DataBlock Encode()
		{
			byte value = (byte)(this.Mode | this.Level << 4);
			return new DataBlock
			{
				value
			};
		}
		public override bool Equals(object obj)
		{
			if (obj == null || obj.GetType() != base.GetType())
			{
				return false;
			}
			BleGapConnSecMode gapConnSecMode = obj as BleGapConnSecMode;
			return gapConnSecMode != null && this.Mode == gapConnSecMode.Mode && this.Level == gapConnSecMode.Level;
		}
		public override string ToString()
		{
			if (this.Mode == 1)
			{
				switch (this.Level)
				{
				case 1:
					return "No security (No authentication and no encryption)";
				case 2:
					return "Unauthenticated pairing with encryption";
				case 3:
					return "Authenticated pairing with encryption";
				case 4:
					return "LESC Authenticated pairing with encryption";
				}
			}
			else if (this.Mode == 2)
			{
				switch (this.Level)
				{
				case 1:
					return "Unauthenticated pairing with data signing";
				case 2:
					return "Authenticated pairing with data signing";
				}
			}
			// Reached for any mode other than 1 or 2, and for a level that has no case under mode
			// 1 or 2.
			return string.Format("Unknown security mode/level (Mode:{0} Level:{1})", this.Mode, this.Level);
		}
	}
}
