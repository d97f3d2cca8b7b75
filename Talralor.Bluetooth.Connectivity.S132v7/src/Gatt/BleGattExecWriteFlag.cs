namespace Talralor.Bluetooth.Connectivity.S132v7.Gatt
{
    /// <summary>
    /// CANCEL is 0 and WRITE is 1; a zeroed flag means cancel.
    /// </summary>
    public enum BleGattExecWriteFlag
    {
        BLE_GATT_EXEC_WRITE_FLAG_PREPARED_CANCEL,
        BLE_GATT_EXEC_WRITE_FLAG_PREPARED_WRITE,
        PreparedWrite = BLE_GATT_EXEC_WRITE_FLAG_PREPARED_WRITE
    }
}
