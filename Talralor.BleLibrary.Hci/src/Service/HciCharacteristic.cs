/*
 * Adapts a characteristic found by the HCI adapter layer to the library's characteristic model.
 * Each read, write or notification/indication change builds a ReadAttributeTask or
 * WriteAttributeTask against the value handle or the CCCD handle, and runs it synchronously on the
 * device's adapter with the caller's timeout and token. The constructor subscribes to the native
 * notification and indication events, and the handlers log each payload and pass it to the base
 * class events. Dispose releases the native characteristic and removes those handlers.
 */
using System;
using System.Threading;
using Talralor.BleLibrary.Hci.Remote;
using Talralor.BleLibrary.Service;
using Talralor.Bluetooth.Hci.Adapter;
using GattWriteType = Talralor.Bluetooth.Core.Gatt.WriteType;

namespace Talralor.BleLibrary.Hci.Service
{
    //Notifications received from peripheral are passed as an EventArgs to parents notification handler
    internal sealed class HciCharacteristic : CharacteristicBase<RemoteDevice>
    {
        private readonly GattcCharacteristic m_GattcCharacteristic;

        internal GattcCharacteristic NativeCharacteristic
        {
            get { return m_GattcCharacteristic; }
        }

        public override byte[] Value
        {
            // There is no cached value; callers have to read through the base class read methods,
            // which end in ReadValue.
            get { throw new System.NotSupportedException(); }
        }

        public ushort HandleValue
        {
            get { return NativeCharacteristic.HandleValue; }
        }

        public ushort CccdHandle
        {
            get { return NativeCharacteristic.HandleCccd; }
        }

        /// <summary>
        /// Permissions are always reported as readable and writeable, whatever the native
        /// properties say; UUID and properties are converted with AddressConverter.ToBle.
        /// </summary>
        internal HciCharacteristic(RemoteDevice peripheral, GattcCharacteristic gattcCharacteristic)
            : base(peripheral, AddressConverter.ToBle(gattcCharacteristic.Uuid), AddressConverter.ToBle(gattcCharacteristic.Properties), CharacteristicPermissions.Readable | CharacteristicPermissions.Writeable, "Talralor.BleLibrary.Hci.Service.Characteristic")
        {
            m_GattcCharacteristic = gattcCharacteristic;
            SubscribeGattcCharacteristicEvents();
        }

        protected override byte[] ReadValue(int timeOut, CancellationToken cancellationToken)
        {
            if(!Peripheral.IsConnected) throw new BleException(BleResult.NotConnected);

            ReadAttributeTask task = new ReadAttributeTask(Device.Adapter, Device, HandleValue);
            Device.Adapter.Run(task, timeOut, cancellationToken);
            return task.ReadData;
        }

        /// <summary>
        /// Without response always maps to a write command, whatever the length. Otherwise the
        /// length decides: with MaxWriteLength 20, a 25-byte value becomes a Long write and a
        /// 20-byte value a Request, since only a length strictly greater than the limit switches to
        /// Long.
        /// </summary>
        protected override void WriteValue(byte[] value, WriteType writeType, int timeOut, CancellationToken cancellationToken)
        {
            if (!Peripheral.IsConnected) throw new BleException(BleResult.NotConnected);

            GattWriteType writeTypeGattc;
            if (writeType == WriteType.WithoutResponse) writeTypeGattc = GattWriteType.WriteCommand;
            else if (value.Length > Peripheral.MaxWriteLength) writeTypeGattc = GattWriteType.Long; //Note that writes are guaranteed and will be verified by ATT protocol
            else writeTypeGattc = GattWriteType.Request; //Note that writes are guaranteed and will be verified by ATT protocol
            WriteAttributeTask task = new WriteAttributeTask(Device.Adapter, Device, HandleValue, value, writeTypeGattc);
            Device.Adapter.Run(task, timeOut, cancellationToken);
        }

        /// <summary>
        /// A CCCD handle of 0 means the characteristic has no configuration descriptor. The two
        /// NotSupported checks run before the connection check. The CCCD is a little-endian 16-bit
        /// value, so 0x01 0x00 sets the notification bit. Each write replaces the whole value, so
        /// enabling notifications this way also clears the indication bit.
        /// </summary>
        protected override void SetNotificationState(bool value, int timeOut, CancellationToken cancellationToken)
        {
            if(CccdHandle == 0) throw new BleException(BleResult.NotSupported);
            if((Property & (CharacteristicProperties.Notify | CharacteristicProperties.NotifyEncryptionRequired)) == 0) throw new BleException(BleResult.NotSupported);         
            if(!Peripheral.IsConnected) throw new BleException(BleResult.NotConnected);
            WriteAttributeTask task = new WriteAttributeTask(Device.Adapter, Device, CccdHandle, value ? new byte[] { 0x01, 0x00 } : new byte[2], GattWriteType.WriteRequest);
            Device.Adapter.Run(task, timeOut, cancellationToken);
        }

        /// <summary>
        /// Writes 0x02 0x00 to enable indications, or two zero bytes to disable. Each write
        /// replaces the whole CCCD, so this also clears any notification bit, and disabling turns
        /// off both.
        /// </summary>
        protected override void SetIndicationState(bool value, int timeOut, CancellationToken cancellationToken) 
        {
            if (CccdHandle == 0) throw new BleException(BleResult.NotSupported);
            if((Property & (CharacteristicProperties.Indicate | CharacteristicProperties.IndicateEncryptionRequired)) == 0) throw new BleException(BleResult.NotSupported);
            if(!Peripheral.IsConnected) throw new BleException(BleResult.NotConnected);
            WriteAttributeTask task = new WriteAttributeTask(Device.Adapter, Device, CccdHandle, value ? new byte[] { 0x02, 0x00 } : new byte[2], GattWriteType.WriteRequest);
            Device.Adapter.Run(task, timeOut, cancellationToken);            
        }

        private void SubscribeGattcCharacteristicEvents()
        {
            NativeCharacteristic.Indication += OnGattcCharacteristicIndication;
            NativeCharacteristic.Notification += OnGattcCharacteristicNotification;
        }

        private void UnsubscribeGattcCharacteristicEvents()
        {
            NativeCharacteristic.Indication -= OnGattcCharacteristicIndication;
            NativeCharacteristic.Notification -= OnGattcCharacteristicNotification;
        }

        private void OnGattcCharacteristicNotification(object sender, Talralor.Bluetooth.Adapter.GattcCharacteristicNotificationEventArgs e)
        {          
            // The connection handle is printed with at least two hex digits and the attribute
            // handle with four.
            Log.Info(string.Format("GATT Notification (Connection:0x{0:X2} Handle:0x{1:X4} UUID:{2} Value:{3})", NativeCharacteristic.Service.Connection.Handle, HandleValue, Uuid, TextConverter.GetText(e.Data)));          
            OnNotificationReceived(this, new NotificationReceivedEventArgs(e.Data));
        }

        private void OnGattcCharacteristicIndication(object sender, Talralor.Bluetooth.Adapter.GattcCharacteristicIndicationEventArgs e)
        {
            Log.Info(string.Format("GATT Indication (Connection:0x{0:X2} Handle:0x{1:X4} UUID:{2} Value:{3})", NativeCharacteristic.Service.Connection.Handle, HandleValue, Uuid, TextConverter.GetText(e.Data)));
            OnIndicationReceived(this, new IndicationReceivedEventArgs(e.Data));
            // The ATT confirmation is sent only after OnIndicationReceived returns, so a slow
            // subscriber delays it. The new token can never be cancelled.
            NativeCharacteristic.ConfirmIndication(new CancellationToken()); // Blocking but with no exception handling
        }

        /// <summary>
        /// The native characteristic is disposed through an IDisposable cast before the event
        /// handlers are removed; base.Dispose runs last.
        /// </summary>
        public override void Dispose()
        {
            ((IDisposable)NativeCharacteristic).Dispose();
            UnsubscribeGattcCharacteristicEvents();
            base.Dispose();
        }
    }
}
