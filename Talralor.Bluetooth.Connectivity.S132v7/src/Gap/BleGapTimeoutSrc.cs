namespace Talralor.Bluetooth.Connectivity.S132v7.Gap
{
    /// <summary>
    /// Values 0 to 3 in declaration order; AUTH_PAYLOAD is 3.
    /// </summary>
    public enum BleGapTimeoutSrc
    {
        BLE_GAP_TIMEOUT_SRC_ADVERTISING,
        BLE_GAP_TIMEOUT_SRC_SCAN,
        BLE_GAP_TIMEOUT_SRC_CONN,
        BLE_GAP_TIMEOUT_SRC_AUTH_PAYLOAD
    }
}
