/*
 * Represents a descriptor of an HCI characteristic, identified only by its attribute handle. Reads
 * and writes run ReadAttributeTask or WriteAttributeTask on the parent peripheral's adapter. The
 * base class supplies the thread, connection and logging wrapper.
 */
using System;
using System.Threading;
using Talralor.BleLibrary.Hci.Remote;
using Talralor.BleLibrary.Service;
using GattWriteType = Talralor.Bluetooth.Core.Gatt.WriteType;

namespace Talralor.BleLibrary.Hci.Service
{
    internal sealed class HciDescriptor : DescriptorBase<HciCharacteristic, RemoteDevice>
    {
        private ushort m_HandleDescriptor;

        /// <summary>
        /// There is no cached value; the base class ReadData goes through ReadValue to the
        /// peripheral instead.
        /// </summary>
        public override byte[] Value
        {
            get { throw new System.NotSupportedException(); }
        }

        internal ushort Handle
        {
            get { return m_HandleDescriptor; }
            private set { m_HandleDescriptor = value; }
        }

        internal HciDescriptor(HciCharacteristic characteristic, DescriptorType type, ushort handleDescriptor)
            : base(characteristic, type, "Talralor.BleLibrary.Hci.Service.Descriptor")
        {
            Handle = handleDescriptor;
            SubscribeGattcCharacteristicEvents();
        }

        protected override byte[] ReadValue(int timeOut, CancellationToken cancellationToken)
        {
            if (!Peripheral.IsConnected) throw new BleException(BleResult.NotConnected);

            ReadAttributeTask task = new ReadAttributeTask(Peripheral.Adapter, Peripheral, Handle);
            Peripheral.Adapter.Run(task, timeOut, cancellationToken);
            return task.ReadData;
        }

        /// <summary>
        /// Descriptor writes always expect a response. A value longer than MaxWriteLength switches
        /// to a Long write; one of exactly that length stays a Request.
        /// </summary>
        protected override void WriteValue(byte[] value, int timeOut, CancellationToken cancellationToken)
        {
            if (!Peripheral.IsConnected) throw new BleException(BleResult.NotConnected);

            var writeTypeGattc = value.Length > Peripheral.MaxWriteLength ? GattWriteType.Long : GattWriteType.Request; //Note that writes are guaranteed and will be verified by ATT protocol
            WriteAttributeTask task = new WriteAttributeTask(Peripheral.Adapter, Peripheral, Handle, value, writeTypeGattc);
            Peripheral.Adapter.Run(task, timeOut, cancellationToken);
        }

        private void SubscribeGattcCharacteristicEvents()
        {
        }

        private void UnsubscribeGattcCharacteristicEvents()
        {
        }

        public override void Dispose()
        {
            UnsubscribeGattcCharacteristicEvents(); 
            base.Dispose();
        }
    }
}
