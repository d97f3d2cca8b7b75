namespace Talralor.Bluetooth.Connectivity.S132v5.Gap
{
    /// <summary>
    /// Advertising filter policy.
    /// </summary>
    public enum BleGapAdvFp
    {
        /// <summary>
        /// Bit 0 filters scan requests and bit 1 connect requests, so FILTER_BOTH (0x03) is both
        /// bits set.
        /// </summary>
        BLE_GAP_ADV_FP_ANY = 0x00, /** Allow scan requests and connect requests from any device. */
        BLE_GAP_ADV_FP_FILTER_SCANREQ = 0x01, /** Filter scan requests with whitelist. */
        BLE_GAP_ADV_FP_FILTER_CONNREQ = 0x02, /** Filter connect requests with whitelist. */
        BLE_GAP_ADV_FP_FILTER_BOTH = 0x03  /** Filter both scan and connect requests with whitelist. */
    }
}
