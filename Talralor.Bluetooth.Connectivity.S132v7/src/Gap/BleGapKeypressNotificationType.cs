namespace Talralor.Bluetooth.Connectivity.S132v7.Gap
{
    /// <summary>
    /// Implicit values 0 to 4 in declaration order; a new member belongs at the end so existing
    /// numbers stay unchanged.
    /// </summary>
    public enum BleGapKeypressNotificationType
    {
        BLE_GAP_KP_NOT_TYPE_PASSKEY_START,
        BLE_GAP_KP_NOT_TYPE_PASSKEY_DIGIT_IN,
        BLE_GAP_KP_NOT_TYPE_PASSKEY_DIGIT_OUT,
        BLE_GAP_KP_NOT_TYPE_PASSKEY_CLEAR,
        BLE_GAP_KP_NOT_TYPE_PASSKEY_END
    }
}
