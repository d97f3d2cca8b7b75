using Android.App;
using Android.Bluetooth;

using Java.Util;

using Talralor.DotNETLibrary.Log;
using Talralor.BleLibrary.Android.Service;
using Talralor.BleLibrary.Android.Local;
using Talralor.BleLibrary.Local;

namespace Talralor.BleLibrary.Android.Remote
{
    /// <summary>
    /// Base class of every remote gatt characteristic operation
    /// </summary>
    internal abstract class CharacteristicOperation : DeviceTask
    {
        /// <summary>
        /// Characteristic
        /// </summary>
        public Talralor.BleLibrary.Android.Service.AndroidCharacteristic Target { get; private set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="pRemote">Remote device</param>
        /// <param name="pCharacteristic">Characteristic</param>
        protected CharacteristicOperation(AndroidPeripheral pRemote, Talralor.BleLibrary.Android.Service.AndroidCharacteristic pCharacteristic) : base(pRemote)
        {
            // All characteristic operations act on this one platform characteristic. Derived
            // operations compare callback arguments against it by reference.
            Target = pCharacteristic;
            // Scan suspension for reads and writes follows the global configuration at
            // construction time. Later configuration changes do not affect an operation that
            // already exists.
            SuspendScan = BleConfiguration.SuspendScanOnCharacteristicReadWrite;
        }
    }
}
