// Test helper: the BLE library's central, in place of a radio back end. It only reports the advertising
// reports a test hands it (Advertise) and records whether a scan runs; connecting is not part of it.
using System;
using System.Collections.Generic;
using Talralor.BleLibrary.Adapter;
using Talralor.BleLibrary.Local;
using Talralor.BleLibrary.Remote;
using Talralor.Bluetooth.Core;
using Talralor.Bluetooth.Core.Gap;
using Talralor.DotNETLibrary.Log;

namespace ComLib.Tests
{
    internal sealed class FakeCentral : ICentral
    {
        public event EventHandler<PeripheralDiscoveredEventArgs> PeripheralDiscovered = delegate { };
        public event EventHandler<BluetoothStateChangedEventArgs> BluetoothStateChanged = delegate { };
        public event EventHandler<EventArgs> SystemInformationUpdated = delegate { };
        public event EventHandler<FatalErrorEventArgs> FatalError = delegate { };

        public bool IsScanning { get; private set; }

        public IAdapter Adapter => null;

        public BluetoothState BluetoothState => BluetoothState.On;

        public IBondManager BondManager => null;

        public IDictionary<string, string> SystemInformation { get; } = new Dictionary<string, string>();

        public ILog Log { get; } = LogManager.GetLogger(typeof(FakeCentral));

        public void Advertise(Uuid peripheral, int rssi, byte[] advertisingData)
        {
            if (IsScanning)
                PeripheralDiscovered(this, new PeripheralDiscoveredEventArgs(peripheral, null, rssi, new AdvertiseInfoList(advertisingData), true));
        }

        public void StartScan()
        {
            IsScanning = true;
        }

        public void StartScan(string[] uuids)
        {
            IsScanning = true;
        }

        public void StartScan(Uuid[] uuids)
        {
            IsScanning = true;
        }

        public void StopScan()
        {
            IsScanning = false;
        }

        public bool IsEnabled()
        {
            return true;
        }

        public IPeripheral CreatePeripheralByUuid(Uuid uuid, string name = null)
        {
            throw new NotSupportedException();
        }

        public IPeripheral CreatePeripheral(Uuid uuid, string name = null)
        {
            throw new NotSupportedException();
        }

        public IPeripheral CreatePeripheral(PeripheralDiscoveredEventArgs discoveredEventArgs)
        {
            throw new NotSupportedException();
        }

        public void Dispose()
        {
        }
    }
}
