/*
 * Creates a primary service in the SoftDevice's GATT server and keeps the characteristics added to
 * it. The constructor registers the service UUID and stores the handle the stack returns. Add
 * fills in defaults before constructing each GattsCharacteristic, which registers itself under
 * that handle. Dispose releases every characteristic's event subscription.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Talralor.Bluetooth.Adapter;
using Talralor.Bluetooth.Core;
using Talralor.Bluetooth.Core.Gatt;
using Talralor.Bluetooth.Connectivity.Transport;
using Talralor.Bluetooth.Connectivity.S132v7;
using Talralor.Bluetooth.Connectivity.S132v7.Gatts;

namespace Talralor.Bluetooth.Connectivity.Adapter.S132v7
{
    public sealed class GattsService : IGattsService, IDisposable
    {
        private readonly IAdapter _adapter;
        private Uuid _uuid;
        private readonly ushort _handle;
        private readonly IList<IGattsCharacteristic> _characteristics;

        public IAdapter Adapter
        {
            get { return this._adapter; }
        }

        public Uuid Uuid
        {
            get { return this._uuid; }
            private set { this._uuid = value; }
        }

        public IList<IGattsCharacteristic> Characteristics
        {
            get { return this._characteristics; }
        }

        public ushort ServiceHandle
        {
            get { return this._handle; }
        }

        // raised when a characteristic has been added to this service
        internal event EventHandler Changed = (sender, e) => { };

        internal GattsService(IAdapter adapter, Uuid uuid)
        {
            this._adapter = adapter;
            this.Uuid = uuid;
            this._characteristics = new List<IGattsCharacteristic>();

            BleUuid serviceUuid = ((Adapter)this.Adapter).RegisterSoftdeviceUuid(uuid);
            ushort serviceHandle;
            // If the stack rejects the service, the constructor throws and no handle is stored.
            Result result = ((Adapter) this.Adapter).Softdevice.BleGattsServiceAdd(BleGattsServiceType.Primary, serviceUuid, out serviceHandle);
            if (result != Result.Success)
            {
                throw new SoftdeviceException("BleGattsServiceAdd", result);
            }
            this._handle = serviceHandle;
        }

        public IGattsCharacteristic Add(Uuid uuid, CharacteristicProperties properties, ConnectionSecurity readPermission, ConnectionSecurity writePermission, byte[] initialValue, int maxValueLength)
        {
            if (initialValue == null)
            {
                initialValue = new byte[0];
            }
            // A missing permission becomes ConnectionSecurity(1,1), the same mode and level
            // GattsCharacteristic gives CCCD reads.
            if (readPermission == null)
            {
                readPermission = new ConnectionSecurity(1, 1);
            }
            if (writePermission == null)
            {
                writePermission = new ConnectionSecurity(1, 1);
            }

            // Zero means the value's size cannot grow. For example, a 4-byte initial value gives a
            // maximum length of 4, while a null initial value gives 0.
            if (maxValueLength == 0)
            {
                maxValueLength = initialValue.Length;
            }

            // The maximum length is cast to ushort, so callers must keep it within 0..65535.
            GattsCharacteristic characteristic = new GattsCharacteristic(this, uuid, properties, readPermission,
                writePermission, initialValue, (ushort)maxValueLength);
            this.Characteristics.Add(characteristic);
            
            // raise add characteristic event
            this.Changed(this, EventArgs.Empty);
            
            return characteristic;
        }

        public IGattsCharacteristic Find(Uuid uuid)
        {
            // Returns the first characteristic whose UUID is equal, or null when none matches.
            return this.Characteristics.FirstOrDefault(c => c.Uuid.Equals(uuid));
        }

        public void Dispose()
        {
            // Each entry is cast to IDisposable, as Add only stores GattsCharacteristic instances.
            foreach (IGattsCharacteristic characteristic in this.Characteristics)
            {
                ((IDisposable)characteristic).Dispose();
            }
        }
    }
}
