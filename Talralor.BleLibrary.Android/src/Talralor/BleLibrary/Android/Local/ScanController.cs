using System.Collections.Generic;
using System.Linq;
using Android.Bluetooth.LE;
using Android.OS;
using Java.Util;
using Talralor.BleLibrary.Remote;

namespace Talralor.BleLibrary.Android.Local
{
    /// <summary>
    /// Scans through the platform's LE scanner and hands every scan result to the listener. The
    /// central starts and stops it; a filter is a list of service UUIDs of which one must be
    /// advertised.
    /// </summary>
    internal sealed class ScanController : ScanCallback
    {
        private readonly AndroidCentral central;
        private readonly IScanResultListener listener;
        private BluetoothLeScanner scanner;

        internal ScanController(AndroidCentral central, IScanResultListener listener)
        {
            this.central = central;
            this.listener = listener;
        }

        internal void StartScan(Uuid[] filter)
        {
            // The platform has no scanner while Bluetooth is off.
            var leScanner = central.NativeAdapter.BluetoothLeScanner;
            if (leScanner == null)
            {
                central.Log.Warn("Scan not started, Bluetooth is not on");
                return;
            }

            IList<ScanFilter> filters = filter?.Select(uuid => new ScanFilter.Builder()
                .SetServiceUuid(new ParcelUuid(UUID.FromString(Uuid.ConvertTo128BitBluetoothUuid(uuid).ToString())))
                .Build()).ToList();
            var mode = BleConfiguration.PowerSaveScan ? ScanMode.LowPower : ScanMode.LowLatency;
            var settings = new ScanSettings.Builder().SetScanMode((global::Android.Bluetooth.LE.ScanMode)mode).Build();
            leScanner.StartScan(filters, settings, this);
            scanner = leScanner;
        }

        internal void StopScan()
        {
            scanner?.StopScan(this);
            scanner = null;
        }

        public override void OnScanResult(ScanCallbackType callbackType, ScanResult result)
        {
            // The peripheral's UUID is its address, as for peripherals created from a UUID.
            var uuid = new Uuid(result.Device.Address);
            var address = new BluetoothAddress(uuid.GetData(Talralor.Bluetooth.Core.Endianness.BigEndian), BluetoothAddressType.Unknown);
            listener.OnScanResult(uuid, address, result.ScanRecord.DeviceName, result.Rssi, result.IsConnectable, new AdvertiseInfoList(result.ScanRecord.GetBytes()));
        }

        public override void OnScanFailed(ScanFailure errorCode)
        {
            central.Log.Warn($"Scan failed ({errorCode})");
        }

        public new void Dispose()
        {
            StopScan();
            base.Dispose();
        }
    }
}
