/*
 * Adapts a characteristic value to carry a second handle, LocalHandle. It starts at 0 regardless
 * of the handle passed to the base class, and the last two base arguments are null.
 */
using Talralor.Bluetooth.Connectivity.S132v7;
using Talralor.Bluetooth.Core;
using Talralor.Bluetooth.Core.Gatt;

namespace Talralor.Bluetooth.Connectivity.Adapter.S132v7
{
    internal class LocalCharacteristic : GattsCharacteristicValue
    {
        public ushort LocalHandle
        {
            get { return this.localHandle; }
            set { this.localHandle = value; }
        }
        private ushort localHandle;

        public LocalCharacteristic(ushort handle, Uuid uuid, byte[] value, CharacteristicProperties properties)
            : base(handle, uuid, value, properties, null, null)
        {
            this.LocalHandle = 0;
        }
    }
}
