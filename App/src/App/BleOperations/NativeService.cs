/*
 * Builds a library service from a CoreBluetooth CBService. The UUID is taken from its string form,
 * and each native characteristic is wrapped in a NativeCharacteristic bound to the given
 * connection.
 */
using Talralor.BleLibrary;
using Talralor.BleLibrary.Service;
using Talralor.DotNETLibrary;
using CoreBluetooth;

namespace App.BleOperations
{
    internal class NativeService : BleService
    {
        internal NativeService(PeripheralConnection connection, CBService service) : base(new Uuid(service.UUID.ToString()))
        {
            // A null Characteristics list leaves the service with no characteristics after writing
            // a warning.
            if (service.Characteristics == null)
            {
                Logger.Warn(StringTable.GetString(6445) + service.UUID + StringTable.GetString(6480));
                return;
            }

            foreach (var cbCharacteristic in service.Characteristics)
            {
                AddCharacteristic(new NativeCharacteristic(connection, cbCharacteristic));
            }
        }
    }
}
