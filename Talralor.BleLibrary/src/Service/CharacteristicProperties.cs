/*
 * Combinable characteristic property bits, one bit per member.
 */
using System;

namespace Talralor.BleLibrary.Service
{
    [Flags]
    public enum CharacteristicProperties
    {
        Broadcast = 0x01,
        Read = 0x02,
        WriteWithoutResponse = 0x04,
        Write = 0x08,
        Notify = 0x10,
        Indicate = 0x20,
        AuthenticatedSignedWrites = 0x40,
        ExtendedProperties = 0x80,
        NotifyEncryptionRequired = 0x100,
        IndicateEncryptionRequired = 0x200,
        // Spelling of the Nordic back end (031)
        WriteNoResponse = WriteWithoutResponse
    }
}
