/*
 * BTSIG is 1 and DESCRIPTION_UNKNOWN is 0 whatever the listing order, so default(...) is
 * DESCRIPTION_UNKNOWN.
 */
namespace Talralor.Bluetooth.Connectivity.S132v5.Gatt
{
    public enum BleGattCpfNamespace
    {
        BLE_GATT_CPF_NAMESPACE_BTSIG = 1,
        BLE_GATT_CPF_NAMESPACE_DESCRIPTION_UNKNOWN = 0
    }
}
