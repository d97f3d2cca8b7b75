/*
 * Extends the generic discovery event arguments with a bond handle byte. Every other value goes
 * straight to the base constructor, and only the handle is stored here, read-only after
 * construction.
 */
using Talralor.BleLibrary.Local;
using Talralor.BleLibrary.Remote;
using Talralor.BleLibrary.Utility;

namespace Talralor.BleLibrary.BlueGiga.Local
{
    public class PeripheralDiscoveredBlueGigaEventArgs : PeripheralDiscoveredEventArgs
    {
        private readonly byte bondHandle;

        public byte BondHandle
        {
            get { return bondHandle; }
        }

        /// <summary>
        /// The bond handle is stored as given. Its meaning is not interpreted here.
        /// </summary>
        public PeripheralDiscoveredBlueGigaEventArgs(Uuid uuid, BluetoothAddress address, byte bondHandle, int rssi, AdvertiseInfoList advertiseInfoList, bool isConnectable)
            : base(uuid, address, rssi, advertiseInfoList, isConnectable)
        {
            this.bondHandle = bondHandle;
        }
    }
}
