using System;

namespace Talralor.Bluetooth.Core.Gatt
{
    /// <summary>
    /// Value of the Client Characteristic Configuration descriptor (Bluetooth Core Specification,
    /// Vol 3, Part G, 3.3.3.3): bit 0 notifications, bit 1 indications.
    /// </summary>
    [Flags]
    public enum ClientCharacteristicConfiguration
    {
        None = 0x0000,
        Notification = 0x0001,
        Indication = 0x0002
    }
}
