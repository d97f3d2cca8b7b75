/*
 * Converts GAP enum values between the core Bluetooth layer and the S132v7 connectivity layer:
 * advertising types one way, PHYs in both directions. Each method is a stateless switch, so the
 * methods can be called in any order. Any value without an explicit case throws
 * ArgumentOutOfRangeException naming the parameter, rather than falling through to a default
 * member. This includes undefined numbers cast to the enum.
 */
using Talralor.Bluetooth.Core;
using Talralor.Bluetooth.Core.Gap;
using System;

namespace Talralor.Bluetooth.Connectivity.Adapter.S132v7
{
    internal static class GapTypeMapper
    {
        /// <summary>
        /// Maps each of the five listed core advertising types to the S132v7 member of the same
        /// name; any other value throws.
        /// </summary>
        internal static Talralor.Bluetooth.Connectivity.S132v7.Gap.BleGapAdvType ToBleGapAdvType(Talralor.Bluetooth.Core.Gap.AdvertisingType type)
        {
            switch (type)
            {
                case AdvertisingType.ConnectableScannableUndirected:
                    return Talralor.Bluetooth.Connectivity.S132v7.Gap.BleGapAdvType.ConnectableScannableUndirected;
                case AdvertisingType.ConnectableNonScannableDirected:
                    return Talralor.Bluetooth.Connectivity.S132v7.Gap.BleGapAdvType.ConnectableNonScannableDirected;
                case AdvertisingType.ScannableUndirected:
                    return Talralor.Bluetooth.Connectivity.S132v7.Gap.BleGapAdvType.ScannableUndirected;
                case AdvertisingType.NonConnectableNonScannableUndirected:
                    return Talralor.Bluetooth.Connectivity.S132v7.Gap.BleGapAdvType.NonConnectableNonScannableUndirected;
                case AdvertisingType.ConnectableDirectedHighDutyCycle:
                    return Talralor.Bluetooth.Connectivity.S132v7.Gap.BleGapAdvType.ConnectableDirectedHighDutyCycle;
                default:
                    // The exception carries the parameter name and the rejected value; the null
                    // message leaves the framework's default text.
                    throw new ArgumentOutOfRangeException("type", type, null);
            }
        }

        /// <summary>
        /// Maps a core PHY to its S132v7 form. Only 1 Mbps, 2 Mbps and coded are accepted.
        /// </summary>
        internal static Talralor.Bluetooth.Connectivity.S132v7.Gap.BleGapPhy ToBleGapPhy(Talralor.Bluetooth.Core.Gap.Phy phy)
        {
            switch (phy)
            {
                case Talralor.Bluetooth.Core.Gap.Phy.Phy1Mbps:
                    return Talralor.Bluetooth.Connectivity.S132v7.Gap.BleGapPhy.Phy1Mbps;
                case Talralor.Bluetooth.Core.Gap.Phy.Phy2Mbps:
                    return Talralor.Bluetooth.Connectivity.S132v7.Gap.BleGapPhy.Phy2Mbps;
                case Talralor.Bluetooth.Core.Gap.Phy.PhyCoded:
                    // The names differ across the two layers (PhyCoded versus CodedPhy), so this
                    // case cannot rely on matching names.
                    return Talralor.Bluetooth.Connectivity.S132v7.Gap.BleGapPhy.CodedPhy;
                default:
                    throw new ArgumentOutOfRangeException("phy", phy, null);
            }
        }

        /// <summary>
        /// Inverse of ToBleGapPhy over the same three values, so converting a listed PHY there and
        /// back returns it unchanged.
        /// </summary>
        internal static Talralor.Bluetooth.Core.Gap.Phy ToCorePhy(Talralor.Bluetooth.Connectivity.S132v7.Gap.BleGapPhy phy)
        {
            switch (phy)
            {
                case Talralor.Bluetooth.Connectivity.S132v7.Gap.BleGapPhy.Phy1Mbps:
                    return Talralor.Bluetooth.Core.Gap.Phy.Phy1Mbps;
                case Talralor.Bluetooth.Connectivity.S132v7.Gap.BleGapPhy.Phy2Mbps:
                    return Talralor.Bluetooth.Core.Gap.Phy.Phy2Mbps;
                case Talralor.Bluetooth.Connectivity.S132v7.Gap.BleGapPhy.CodedPhy:
                    return Talralor.Bluetooth.Core.Gap.Phy.PhyCoded;
                default:
                    throw new ArgumentOutOfRangeException("phy", phy, null);
            }
        }
    }
}
