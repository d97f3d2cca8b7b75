/*
 * Adds a PeripheralMode setting and two settable reconnect timeouts, each paired with a read-only
 * default.
 */
using Talralor.BleLibrary.Remote;

namespace Talralor.BleLibrary.Extension
{
    public interface IEnhancedPeripheral : IBasicPeripheral
    {
        int ReconnectAfterFailedConnectTimeoutDefault { get; }

        int ReconnectAfterDisconnectTimeoutDefault { get; }

        PeripheralMode Mode { get; set; }

        int ReconnectAfterDisconnectTimeout { get; set; }

        int ReconnectAfterFailedConnectTimeout { get; set; }
    }
}
