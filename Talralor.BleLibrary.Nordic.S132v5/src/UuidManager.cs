using System;
using Talralor.BleLibrary.Local;

namespace Talralor.BleLibrary.Nordic.S132v5
{
    /// <summary>
    /// Registers vendor-specific UUIDs with an S132v5 central; there is none in this source (see
    /// CentralFactory).
    /// </summary>
    public static class UuidManager
    {
        public static void RegisterUuid(ICentral central, Uuid uuid)
        {
            throw new System.NotSupportedException("The Nordic S132v5 stack (its softdevice driver, adapter and central) is not in this source.");
        }
    }
}
