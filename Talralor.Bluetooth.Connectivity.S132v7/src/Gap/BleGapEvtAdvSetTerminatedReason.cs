namespace Talralor.Bluetooth.Connectivity.S132v7.Gap
{
    /// <summary>
    /// Why an advertising set ended; first byte of BLE_GAP_EVT_ADV_SET_TERMINATED.
    /// </summary>
    public enum BleGapEvtAdvSetTerminatedReason : byte
    {
        BLE_GAP_EVT_ADV_SET_TERMINATED_REASON_TIMEOUT = 1,
        BLE_GAP_EVT_ADV_SET_TERMINATED_REASON_LIMIT_REACHED = 2
    }
}
