using System;

namespace Talralor.Bluetooth.Core.Gatt
{
    /// <summary>
    /// Bits of the Characteristic Properties byte of a characteristic declaration (Bluetooth Core
    /// Specification, Vol 3, Part G, 3.3.1.1). WriteCommand, WriteWithResponse and SignedWrite are
    /// the same bits under the spellings some callers use.
    /// </summary>
    [Flags]
    public enum CharacteristicProperties
    {
        None = 0x00,
        Broadcast = 0x01,
        Read = 0x02,
        WriteWithoutResponse = 0x04,
        Write = 0x08,
        Notify = 0x10,
        Indicate = 0x20,
        AuthenticatedSignedWrites = 0x40,
        ExtendedProperties = 0x80,

        WriteCommand = WriteWithoutResponse,
        WriteWithResponse = Write,
        SignedWrite = AuthenticatedSignedWrites
    }
}
