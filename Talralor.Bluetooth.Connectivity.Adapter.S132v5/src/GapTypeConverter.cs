/*
 * Converts GAP advertising types and PHY values between the core enums and the S132v5 enums, one
 * case per value, and throws ArgumentOutOfRangeException for any value it does not list.
 */
using Talralor.Bluetooth.Core.Gap;

using Talralor.Bluetooth.Connectivity.S132v5.Gap;

namespace Talralor.Bluetooth.Connectivity.Adapter.S132v5
{
    using System;

    internal static class GapTypeConverter
    {
        /// <summary>
        /// Only the four legacy advertising types are handled, and each maps to the member with the
        /// same name.
        /// </summary>
        internal static BleGapAdvType ToBleGapAdvType(AdvertisingType type)
        {
            switch (type)
            {
                case AdvertisingType.ADV_IND:
                    return BleGapAdvType.ADV_IND;
                case AdvertisingType.ADV_DIRECT_IND:
                    return BleGapAdvType.ADV_DIRECT_IND;
                case AdvertisingType.ADV_SCAN_IND:
                    return BleGapAdvType.ADV_SCAN_IND;
                case AdvertisingType.ADV_NONCONN_IND:
                    return BleGapAdvType.ADV_NONCONN_IND;
                default:
                    // Any other AdvertisingType value ends here, including an integer cast to the
                    // enum, and the exception carries that value.
                    throw new ArgumentOutOfRangeException("type", type, null);
            }
        }

        internal static BleGapPhy ToBleGapPhy(Phy phy)
        {
            switch (phy)
            {
                case Phy._1M:
                    return BleGapPhy.Phy1Mbps;
                case Phy._2M:
                    return BleGapPhy.Phy2Mbps;
                case Phy.Coded:
                    return BleGapPhy.PhyCoded;
                default:
                    throw new ArgumentOutOfRangeException("phy", phy, null);
            }
        }

        /// <summary>
        /// Reverses ToBleGapPhy for the three named PHYs, so 2M converted out and back stays 2M.
        /// </summary>
        internal static Phy FromBleGapPhy(BleGapPhy phy)
        {
            switch (phy)
            {
                case BleGapPhy.Phy1Mbps:
                    return Phy._1M;
                case BleGapPhy.Phy2Mbps:
                    return Phy._2M;
                case BleGapPhy.PhyCoded:
                    return Phy.Coded;
                default:
                    // Any BleGapPhy value other than the three matched members ends here and
                    // throws.
                    throw new ArgumentOutOfRangeException("phy", phy, null);
            }
        }
    }
}
