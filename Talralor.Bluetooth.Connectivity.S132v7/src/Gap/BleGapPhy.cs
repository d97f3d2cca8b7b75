namespace Talralor.Bluetooth.Connectivity.S132v7.Gap
{
    using System;

    /// <summary>
    /// Members are single bits (1, 2, 4) and can be combined, such as 1MBPS | 2MBPS = 3.
    /// </summary>
    [Flags]
    public enum BleGapPhy
    {
        /// <summary>
        /// AUTO is 0, so HasFlag(BLE_GAP_PHY_AUTO) is true for every value.
        /// </summary>
        BLE_GAP_PHY_AUTO,
        BLE_GAP_PHY_1MBPS,
        BLE_GAP_PHY_2MBPS,
        BLE_GAP_PHY_CODED = 4,
        Phy1Mbps = BLE_GAP_PHY_1MBPS,
        Phy2Mbps = BLE_GAP_PHY_2MBPS,
        CodedPhy = BLE_GAP_PHY_CODED
    }
}
