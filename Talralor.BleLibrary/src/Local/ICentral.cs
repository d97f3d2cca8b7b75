/*
 * Central-side entry point. It starts and stops scans, unfiltered or filtered by UUIDs given as
 * strings or Uuid values, and reports discoveries, Bluetooth state and system information through
 * events. It creates IPeripheral objects and exposes the adapter, bond manager and log.
 */
using Talralor.BleLibrary.Adapter;
using Talralor.BleLibrary.Remote;
using Talralor.DotNETLibrary.Log;
using System;
using System.Collections.Generic;

namespace Talralor.BleLibrary.Local
{
    public interface ICentral : IDisposable
    {
        IAdapter Adapter { get; }

        BluetoothState BluetoothState { get; }

        IBondManager BondManager { get; }

        IDictionary<string, string> SystemInformation { get; }

        ILog Log { get; }

        event EventHandler<PeripheralDiscoveredEventArgs> PeripheralDiscovered;

        event EventHandler<BluetoothStateChangedEventArgs> BluetoothStateChanged;

        event EventHandler<EventArgs> SystemInformationUpdated;

        event EventHandler<FatalErrorEventArgs> FatalError;

        void StartScan();

        void StartScan(string[] uuids);

        void StartScan(Uuid[] uuids);

        void StopScan();

        bool IsEnabled();

        /// <summary>
        /// Marked obsolete, so each call gives a compiler warning; CreatePeripheral(Uuid, string)
        /// takes the same parameters.
        /// </summary>
        [Obsolete("Use the CreatePeripheral method with equal parameters instead.")]
        IPeripheral CreatePeripheralByUuid(Uuid uuid, string name = null);

        IPeripheral CreatePeripheral(Uuid uuid, string name = null);

        /// <summary>
        /// Accepts the arguments of a PeripheralDiscovered event directly.
        /// </summary>
        IPeripheral CreatePeripheral(PeripheralDiscoveredEventArgs discoveredEventArgs);
    }
}
