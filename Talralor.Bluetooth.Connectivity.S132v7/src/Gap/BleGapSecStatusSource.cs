namespace Talralor.Bluetooth.Connectivity.S132v7.Gap
{
    /// <summary>
    /// LOCAL is 0 and REMOTE is 1, the order in which they are declared.
    /// </summary>
    public enum BleGapSecStatusSource
    {
        BLE_GAP_SEC_STATUS_SOURCE_LOCAL,
        BLE_GAP_SEC_STATUS_SOURCE_REMOTE
    }
}
