/*
 * Declares the callback that takes one scan result per call: service UUID, address, name, RSSI,
 * connectability flag and the advertise info list for that result.
 */
using Talralor.BleLibrary.Utility;
using BluetoothAddress = Talralor.BleLibrary.Remote.BluetoothAddress;

namespace Talralor.BleLibrary.Android.Local
{
    internal interface IScanResultListener
    {
        void OnScanResult(
            Uuid serviceUuid,
            BluetoothAddress address,
            string name,
            int rssi,
            bool isConnectable,
            AdvertiseInfoList encodedAdvertiseInfoList);
    }
}
