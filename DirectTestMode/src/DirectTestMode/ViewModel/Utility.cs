/*
 * Maps protocol, PHY and bit-pattern enum values to fixed display labels. Any value without a
 * listed case falls back to its ToString() text.
 */
using Talralor.Bluetooth.DirectTestMode;


namespace DirectTestMode.ViewModel
{    
    public static class Utility
    {
        public static string GetText(Protocol protocol)
        {
            // For example, Protocol.ChCd gives CSR_CD. An unlisted value gives its member name, or
            // its number if it is undefined.
            switch (protocol)
            {
                case Protocol.ChStandard: return "STANDARD";
                case Protocol.ChCd: return "CSR_CD";
                case Protocol.ChH4: return "CSR_H4";
                case Protocol.ChH4ds: return "H4DS";
            }

            return protocol.ToString();
        }

        public static string GetText(Phy phy)
        {
            // Low maps to PHY_LOW and High2 maps to PHY_2M, so the label does not simply repeat
            // the member name.
            switch (phy)
            {
                case Phy.Low: return "PHY_LOW";
                case Phy.High2: return "PHY_2M";
                case Phy.High3: return "PHY_3M";
                case Phy.RFU: return "PHY_RFU";
            }

            return phy.ToString();
        }

        /// <summary>
        /// PseudoRandomBitSequence9 is shown as Bits_PRBS9. The other three patterns show their bit
        /// string after Bits_.
        /// </summary>
        public static string GetText(BitPattern pattern)
        {
            switch (pattern)
            {
                case BitPattern.Pattern11110000: return "Bits_11110000";
                case BitPattern.Pattern10101010: return "Bits_10101010";
                case BitPattern.Pattern11001100: return "Bits_11001100";
                case BitPattern.PseudoRandomBitSequence9: return "Bits_PRBS9";
            }

            return pattern.ToString();
        }
    }
}
