namespace Talralor.Bluetooth.Connectivity.S132v7.Gap
{
    /// <summary>
    /// Data status of an advertising report, bits 5 and 6 of its report type.
    /// </summary>
    public enum BleGapAdvDataStatus : byte
    {
        BLE_GAP_ADV_DATA_STATUS_COMPLETE = 0,
        BLE_GAP_ADV_DATA_STATUS_INCOMPLETE_MORE_DATA = 1,
        BLE_GAP_ADV_DATA_STATUS_INCOMPLETE_TRUNCATED = 2,
        BLE_GAP_ADV_DATA_STATUS_INCOMPLETE_MISSING = 3
    }
}
