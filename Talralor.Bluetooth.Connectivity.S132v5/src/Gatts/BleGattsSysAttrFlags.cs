/*
 * Flags that select system-attribute groups: NONE is 0, and SYS_SRVCS|USR_SRVCS gives 3.
 */
namespace Talralor.Bluetooth.Connectivity.S132v5.Gatts
{
    using System;

    [Flags]
    public enum BleGattsSysAttrFlags
    {
        BLE_GATTS_SYS_ATTR_FLAG_NONE = 0x00,
        BLE_GATTS_SYS_ATTR_FLAG_SYS_SRVCS = 0x01,
        BLE_GATTS_SYS_ATTR_FLAG_USR_SRVCS = 0x02
    }
}
