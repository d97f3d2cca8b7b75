// Stand-in for Android.Bluetooth.LE (the LE scanner and its settings, filters and results): only
// the members the Android back end (002) calls. While a scan runs, every advertisement of the
// simulated peripheral that passes the filters is reported on the callback thread, as often as
// the scan mode's duty cycle receives one.
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Android.OS;
using AndroidPlatform;

namespace Android.Bluetooth.LE
{
    public enum ScanSettingsPhy
    {
        Le1m = 1,
        Le2m = 2,
        LeCoded = 3
    }

    public enum ScanMode
    {
        Opportunistic = -1,
        LowPower = 0,
        Balanced = 1,
        LowLatency = 2
    }

    public enum ScanCallbackType
    {
        AllMatches = 1
    }

    public enum ScanFailure
    {
        AlreadyStarted = 1
    }

    public abstract class ScanCallback : Java.Lang.Object
    {
        public virtual void OnScanResult(ScanCallbackType callbackType, ScanResult result) { }

        public virtual void OnScanFailed(ScanFailure errorCode) { }
    }

    public sealed class ScanRecord : Java.Lang.Object
    {
        private readonly byte[] bytes;

        internal ScanRecord(byte[] bytes, string deviceName)
        {
            this.bytes = bytes;
            DeviceName = deviceName;
        }

        public string DeviceName { get; }

        public byte[] GetBytes() => (byte[])bytes.Clone();
    }

    public sealed class ScanResult : Java.Lang.Object
    {
        internal ScanResult(BluetoothDevice device, int rssi, ScanRecord scanRecord, bool isConnectable)
        {
            Device = device;
            Rssi = rssi;
            ScanRecord = scanRecord;
            IsConnectable = isConnectable;
        }

        public BluetoothDevice Device { get; }

        public int Rssi { get; }

        public ScanRecord ScanRecord { get; }

        public bool IsConnectable { get; }
    }

    public sealed class ScanFilter : Java.Lang.Object
    {
        private ScanFilter(ParcelUuid serviceUuid)
        {
            ServiceUuid = serviceUuid;
        }

        public ParcelUuid ServiceUuid { get; }

        public sealed class Builder : Java.Lang.Object
        {
            private ParcelUuid serviceUuid;

            public Builder SetServiceUuid(ParcelUuid uuid)
            {
                serviceUuid = uuid;
                return this;
            }

            public ScanFilter Build() => new ScanFilter(serviceUuid);
        }
    }

    public sealed class ScanSettings : Java.Lang.Object
    {
        private ScanSettings(ScanMode scanMode)
        {
            ScanMode = scanMode;
        }

        public ScanMode ScanMode { get; }

        public sealed class Builder : Java.Lang.Object
        {
            private ScanMode scanMode = ScanMode.LowPower;

            public Builder SetScanMode(ScanMode mode)
            {
                scanMode = mode;
                return this;
            }

            public ScanSettings Build() => new ScanSettings(scanMode);
        }
    }

    public sealed class BluetoothLeScanner : Java.Lang.Object
    {
        private readonly BluetoothAdapter adapter;
        private readonly Dictionary<ScanCallback, Timer> scans = new Dictionary<ScanCallback, Timer>();

        internal BluetoothLeScanner(BluetoothAdapter adapter)
        {
            this.adapter = adapter;
        }

        public void StartScan(IList<ScanFilter> filters, ScanSettings settings, ScanCallback callback)
        {
            var filterList = filters?.ToList() ?? new List<ScanFilter>();
            // One advertising event of the peripheral is received per interval of the scan mode.
            int interval = settings.ScanMode == ScanMode.LowLatency ? 50 : settings.ScanMode == ScanMode.Balanced ? 200 : 1000;
            lock (scans)
            {
                if (scans.ContainsKey(callback))
                {
                    adapter.Callbacks.Post(() => callback.OnScanFailed(ScanFailure.AlreadyStarted));
                    return;
                }
                scans[callback] = new Timer(_ => Receive(filterList, callback), null, interval, interval);
            }
        }

        public void StopScan(ScanCallback callback)
        {
            lock (scans)
            {
                if (scans.TryGetValue(callback, out var timer))
                {
                    timer.Dispose();
                    scans.Remove(callback);
                }
            }
        }

        internal void StopAll()
        {
            lock (scans)
            {
                foreach (var timer in scans.Values)
                    timer.Dispose();
                scans.Clear();
            }
        }

        private void Receive(List<ScanFilter> filters, ScanCallback callback)
        {
            var peripheral = VirtualPeripheral.Default;
            if (!adapter.IsEnabled)
                return;
            // A result passes when no filter is set or one filter matches (filters are ORed).
            if (filters.Count > 0 && !filters.Any(f => f.ServiceUuid == null || peripheral.Services.Any(s => s.Uuid.Equals(f.ServiceUuid.Uuid))))
                return;
            adapter.Cache(peripheral.Address);
            var result = new ScanResult(adapter.GetRemoteDevice(peripheral.Address), peripheral.Rssi, new ScanRecord(peripheral.AdvertisingData, peripheral.Name), peripheral.IsConnectable);
            adapter.Callbacks.Post(() =>
            {
                lock (scans)
                {
                    if (!scans.ContainsKey(callback))
                        return;
                }
                callback.OnScanResult(ScanCallbackType.AllMatches, result);
            });
        }
    }
}
