namespace Talralor.Bluetooth.Connectivity.S132v7.Gatt
{
    /// <summary>
    /// Only one member, with value 0.
    /// </summary>
    public enum BleGattTimeoutSrc
    {
        BLE_GATT_TIMEOUT_SRC_PROTOCOL
    }
}
