/*
 * Handle value kinds: INVALID is 0, NOTIFICATION is 1 and INDICATION is 2.
 */
namespace Talralor.Bluetooth.Connectivity.S132v5.Gatt
{
    public enum BleGattHvx
    {
        BLE_GATT_HVX_INVALID,
        BLE_GATT_HVX_NOTIFICATION,
        BLE_GATT_HVX_INDICATION
    }
}
