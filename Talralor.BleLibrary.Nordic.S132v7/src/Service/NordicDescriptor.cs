using System;
using System.Threading;

using Talralor.BleLibrary.Nordic.S132v7.Remote;
using Talralor.BleLibrary.Utility;
using Talralor.BleLibrary.Service;

namespace Talralor.BleLibrary.Nordic.S132v7.Service
{
    /// <summary>
    /// Descriptor of a remote characteristic. Reads and writes run as tasks on the owning
    /// peripheral's sequential controller, so they queue behind any other operation already running
    /// on that peripheral.
    /// </summary>
    internal sealed class NordicDescriptor : GattDescriptorBase<Characteristic, Peripheral>
    {
        internal ushort Handle { get; private set; }

        /// <summary>
        /// Value property is not supported
        /// </summary>
        public override byte[] Value => throw new System.NotSupportedException();

        #region Constructor, Destructor
        internal NordicDescriptor(Characteristic characteristic, DescriptorType type, ushort nativeHandle)
            : base(characteristic, type, "Talralor.BleLibrary.Nordic.S132v7.Service.Descriptor")
        {
            Handle = nativeHandle;

            Initialise();
        }

        public override void Dispose()
        {
            Deinitialise();
            base.Dispose();
        }
        #endregion

        protected override byte[] ReadValue(int timeout, CancellationToken token)
        {
            // The connection is checked before anything is queued, so a disconnected peripheral
            // fails at once instead of waiting for the controller.
            if (!DescriptorPeripheral.IsConnected)
                throw new BleException(BleResult.NotConnected);

            var task = new GattReadOperation(DescriptorPeripheral.Adapter, DescriptorPeripheral, Handle);
            DescriptorPeripheral.AttController.Run(task, timeout, token);

            // The value is taken from the operation once Run has returned.
            return task.ReadData;
        }

        protected override void WriteValue(byte[] value, int timeout, CancellationToken token)
        {
            if (!DescriptorPeripheral.IsConnected)
                throw new BleException(BleResult.NotConnected);

            // Workaround - If the ATT MTU is enabled then we want to force Long writes for larger values
            // long as ATT MTU jas not been updated. As write function currently selects write method based
            // on connection ATT MTU. If ATT MTU support is exposed this option can be removed.
            Bluetooth.Core.Gatt.WriteType writeType;
            // Only values longer than MaxWriteLength use a long write. With a limit of 20, a
            // 20-byte value goes as a single Request and a 21-byte value goes as Long.
            if (value.Length > DescriptorPeripheral.MaxWriteLength)
            {
                writeType = Bluetooth.Core.Gatt.WriteType.Long;
            }
            else
            {
                writeType = Bluetooth.Core.Gatt.WriteType.Request;
            } 

            var task = new GattWriteOperation(DescriptorPeripheral.Adapter, DescriptorPeripheral, Handle, value, writeType);
            DescriptorPeripheral.AttController.Run(task, timeout, token);
        }


        #region Initialise, Deinitialise
        void Initialise()
        {
        }

        void Deinitialise()
        {
        }
        #endregion
    }
}
