/*
 * Execute-write flag: PREPARED_CANCEL is 0 and PREPARED_WRITE is 1.
 */
namespace Talralor.Bluetooth.Connectivity.S132v5.Gatt
{
    public enum BleGattExecWriteFlag
    {
        BLE_GATT_EXEC_WRITE_FLAG_PREPARED_CANCEL,
        BLE_GATT_EXEC_WRITE_FLAG_PREPARED_WRITE
    }
}
