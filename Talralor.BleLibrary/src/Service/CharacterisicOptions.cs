/*
 * Flags enum whose only member is None, value 0.
 */
using System;

namespace Talralor.BleLibrary.Service
{
    [Flags]
    public enum CharacterisicOptions
    {
        None = 0
    }
}
