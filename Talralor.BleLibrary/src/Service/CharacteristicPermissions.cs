/*
 * Combinable permission bits, e.g. Readable | ReadEncryptionRequired = 0x05.
 */
using System;

namespace Talralor.BleLibrary.Service
{
    [Flags]
    public enum CharacteristicPermissions
    {
        Readable = 0x01,
        Writeable = 0x02,
        ReadEncryptionRequired = 0x04,
        WriteEncryptionRequired = 0x08
    }
}
