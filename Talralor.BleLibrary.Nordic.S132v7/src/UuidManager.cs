using Talralor.BleLibrary.Local;

namespace Talralor.BleLibrary.Nordic.S132v7
{
    /// <summary>
    /// Registers vendor-specific 128-bit UUIDs with the dongle, so services and characteristics
    /// built on them are discovered with their full UUID.
    /// </summary>
    public static class UuidManager
    {
        public static void RegisterUuid(ICentral central, Uuid uuid)
        {
            ((Local.Central)central).HostAdapter.RegisterSoftdeviceUuid(uuid);
        }
    }
}
