using Android.Bluetooth;
using Talralor.BleLibrary.Android.Remote;

namespace Talralor.BleLibrary.Android.Service
{
    /// <summary>
    /// A discovered service of the platform's GATT client with its characteristics.
    /// </summary>
    internal sealed class AndroidService : ServiceBase
    {
        internal BluetoothGattService PlatformService { get; private set; }

        internal AndroidService(AndroidPeripheral peripheral, BluetoothGattService service)
            : base(new Uuid(service.Uuid.ToString()), "Talralor.BleLibrary.Android.Service.Service")
        {
            PlatformService = service;
            foreach (var characteristic in service.Characteristics)
            {
                AddCharacteristic(new AndroidCharacteristic(peripheral, characteristic));
            }
        }
    }
}
