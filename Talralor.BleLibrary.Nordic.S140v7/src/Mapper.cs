using Talralor.BleLibrary.Nordic.S132v7;

namespace Talralor.BleLibrary.Nordic.S140v7
{
    /// <summary>
    /// Maps the adapter's core types (018) to the BLE library's (001); the S132v7 front end's
    /// converters do the work.
    /// </summary>
    internal static class Mapper
    {
        internal static Talralor.BleLibrary.Remote.BluetoothAddress Convert(Talralor.Bluetooth.Core.BluetoothAddress address)
        {
            return BleConverter.Convert(address);
        }

        internal static Talralor.Bluetooth.Core.Uuid Convert(Uuid uuid)
        {
            return BleConverter.Convert(uuid);
        }
    }
}
