/*
 * Stores a security mode and level and packs both into one byte: mode in the low four bits, level
 * in the high four. Decoding splits the byte the same way. ToString maps the mode/level pairs it
 * knows to readable text.
 */
using Talralor.DotNETLibrary.Utility;

namespace Talralor.Bluetooth.Connectivity.S132v5.Gap
{
    /// <summary>
    /// Security mode permission level.
    /// Determines the required security level over an encrypted connection.
    /// A permission level lists which level requirements to fulfill in order to access the restricted resource.
    /// </summary>
    public class BleGapConnSecMode : IEncodable
    {
        public byte Mode { get; set; }

        public byte Level { get; set; }

        public BleGapConnSecMode()
        {
            // The default of mode 1, level 1 is the pair ToString reports as no security.
            Mode = 1;
            Level = 1;
        }

        public BleGapConnSecMode(byte mode, byte level)
        {
            Mode = mode;
            Level = level;
        }

        public BleGapConnSecMode(byte[] data, ref int offset)
        {
            // Splits the packed byte; for example 0x21 yields Mode 1 and Level 2.
            Mode = (byte)(data[offset] & 0x0F);
            Level = (byte)((data[offset] & 0xF0) >> 4);
            offset = offset + 1;
        }

        public DataBlock Encode()
        {
            // Inverse of the reading constructor. Both values must lie in 0 to 15 to round-trip,
            // since a larger Mode spills into the level bits.
            var modeByte = (byte)(Mode | (Level << 4));

            return new DataBlock { modeByte };
        }

        public override bool Equals(object obj)
        {
            // The exact type check runs first, so the later null test on the cast only matters
            // when obj is null.
            if (obj == null || obj.GetType() != GetType())
                return false;

            var comparisonObj = obj as BleGapConnSecMode;
            if (comparisonObj == null)
                return false;

            return this.Mode == comparisonObj.Mode && this.Level == comparisonObj.Level;
        }

        public override string ToString()
        {
            // Only mode 1 levels 1–4 and mode 2 levels 1–2 have names; any other pair falls
            // through to the generic text at the end.
            if (Mode == 1)
            {
                switch (Level)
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
            else if (Mode == 2)
            {
                switch (Level)
                {
                    case 1:
                        return "Unauthenticated pairing with data signing";
                    case 2:
                        return "Authenticated pairing with data signing";
                }
            }
            return string.Format("Unknown security mode/level (Mode:{0} Level:{1})", Mode, Level);
        }
    }
}
