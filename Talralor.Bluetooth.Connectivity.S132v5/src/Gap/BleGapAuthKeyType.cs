/*
 * Authentication key kinds: NONE is 0, PASSKEY is 1 and OOB is 2.
 */
namespace Talralor.Bluetooth.Connectivity.S132v5.Gap
{
    public enum BleGapAuthKeyType
    {
        BLE_GAP_AUTH_KEY_TYPE_NONE,
        BLE_GAP_AUTH_KEY_TYPE_PASSKEY,
        BLE_GAP_AUTH_KEY_TYPE_OOB
    }
}
