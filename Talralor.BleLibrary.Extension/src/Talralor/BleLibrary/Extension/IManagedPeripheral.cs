/*
 * Describes a peripheral seen through advertisements, wrapping an IPeripheral and disposable. The
 * name, advertisement RSSI, advertisement time, last-seen time and connectability are read-only,
 * and each has a matching update event. Peripheral, Uuid and IsDisposed have no event.
 */
using System;
using Talralor.BleLibrary.Remote;

namespace Talralor.BleLibrary.Extension
{
    public interface IManagedPeripheral : IDisposable
    {
        IPeripheral Peripheral { get; }
        Uuid Uuid { get; }
        string Name { get; }
        int AdvertisementRssi { get; }
        DateTime AdvertisementTime { get; }
        DateTime LastSeen { get; }
        bool IsConnectable { get; }
        bool IsDisposed { get; }

        event EventHandler<NameUpdatedEventArgs> NameUpdated;
        event EventHandler<RssiUpdatedEventArgs> AdvertisementRssiUpdated;
        event EventHandler<AdvertisementTimeUpdatedEventArgs> AdvertisementTimeUpdated;
        event EventHandler<LastSeenUpdatedEventArgs> LastSeenUpdated;
        event EventHandler<IsConnectableUpdatedEventArgs> IsConnectableUpdated;
    }
}
