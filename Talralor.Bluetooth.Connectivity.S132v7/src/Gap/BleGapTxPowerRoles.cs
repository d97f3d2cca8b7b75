namespace Talralor.Bluetooth.Connectivity.S132v7.Gap
{
    /// <summary>
    /// Role a transmit power applies to; sent as one byte by sd_ble_gap_tx_power_set.
    /// </summary>
    public enum BleGapTxPowerRoles : byte
    {
        BLE_GAP_TX_POWER_ROLE_ADV = 1,
        BLE_GAP_TX_POWER_ROLE_SCAN_INIT = 2,
        BLE_GAP_TX_POWER_ROLE_CONN = 3
    }
}
