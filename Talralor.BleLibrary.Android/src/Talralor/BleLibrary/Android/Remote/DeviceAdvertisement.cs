using Android.App;
using Android.Bluetooth;

using Talralor.DotNETLibrary.Log;
using Talralor.BleLibrary.Android.Service;
using Talralor.BleLibrary.Android.Local;
using Talralor.BleLibrary.Local;
using Java.Util;

namespace Talralor.BleLibrary.Android.Remote
{
    /// <summary>
    /// Advertisement data of a discovered device
    /// </summary>
    internal sealed class DeviceAdvertisement
    {
        /// <summary>
        /// RSSI
        /// </summary>
        public int Rssi { get; private set; }

        /// <summary>
        /// Device is connectable
        /// </summary>
        public bool IsConnectable { get; private set; }

        /// <summary>
        /// Raw EIR Data
        /// </summary>
        public byte[] Data { get; private set; }

        /// <summary>
        /// Advertising device
        /// </summary>
        public BluetoothDevice Device { get; private set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="pADVDev">Advertising device</param>
        /// <param name="pRSSI">RSSI</param>
        /// <param name="pAdvFlags">Device is connectable</param>
        /// <param name="pEIRAsByteArray">Raw EIR Data</param>
        public DeviceAdvertisement(BluetoothDevice pADVDev, int pRSSI, bool pAdvFlags, byte[] pEIRAsByteArray)
        {
            Device = pADVDev;
            Rssi = pRSSI;
            IsConnectable = pAdvFlags;
            // Keeps a private copy, so later changes to the caller's buffer do not alter Data. A
            // null array throws NullReferenceException here.
            Data = (byte[])pEIRAsByteArray.Clone();
        }
    }
}
