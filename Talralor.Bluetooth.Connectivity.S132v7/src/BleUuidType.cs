namespace Talralor.Bluetooth.Connectivity.S132v7
{
    /// <summary>
    /// The type byte of a BleUuid: 0 unknown, 1 a 16-bit UUID of the Bluetooth SIG, from 2 on the
    /// vendor bases registered with sd_ble_uuid_vs_add (see Constants.BleUuidType*).
    /// </summary>
    public enum BleUuidType : byte
    {
        Unknown = Constants.BleUuidTypeUnknown,
        BluetoothSigAssigned = Constants.BleUuidTypeBle,
        VendorBegin = 2
    }
}
