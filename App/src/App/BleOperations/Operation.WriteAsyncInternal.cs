/*
 * Writes a byte array to one characteristic of a connected peripheral. The constructor stores the
 * bytes in the byte[] Connection property that hides the base one. OnStart picks the write type
 * from the characteristic's properties, attaches a write-completed handler on the peripheral and a
 * disconnect handler on the central, and then sends the data. A write with response finishes on
 * the matching completion event, as Success or as Failed depending on its error; a disconnect of
 * this peripheral finishes it as ConnectionLost.
 */
namespace App.BleOperations
{
    using System.Reflection;
    using System.Threading;
    using Talralor.BleLibrary;
    using Talralor.DotNETLibrary;
    using Talralor.DotNETLibrary.Log;
    using CoreBluetooth;
    using Foundation;

    internal class WriteCharacteristicOperation : CharacteristicOperation
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private CBPeripheral nativePeripheral;
        private CBCharacteristic nativeCharacteristic;
        public new byte[] Connection { get; private set; }

        public WriteCharacteristicOperation(PeripheralConnection connection, CentralManager context, NativeCharacteristic characteristic, byte[] value, int timeout, CancellationToken token)
            : base(connection, context, characteristic, timeout, token)
        {
            this.Connection = value;
        }

        protected override void OnStart()
        {
            if (((BleOperation)this).Connection.IsConnected == false)
            {
                this.Finish(BleResult.Disconnected);
                return;
            }

            this.nativePeripheral = ((BleOperation)this).Connection.NativePeripheral;
            this.nativeCharacteristic = base.Connection.CoreCharacteristic;
            this.nativePeripheral.WroteCharacteristicValue += this.RemotePeripheral_WroteCharacteristicValue;
            this.Context.PeripheralDisconnected += this.CentralManager_PeripheralDisconnected;

            // A characteristic whose Property lacks the Write bit is written without response. For
            // example, a Property with the Write bit set gives (Property & Write) != 0, which
            // selects a write with response.
            var m = (base.Connection.Property & Property.Write) == 0
                  ? CBCharacteristicWriteType.WithoutResponse
                  : CBCharacteristicWriteType.WithResponse;

            var nsData = NSData.FromArray(this.Connection);

            this.nativePeripheral.WriteValue(nsData, this.nativeCharacteristic, m);
            // A write without response raises no completion event, so success is reported as soon
            // as the request is handed to the peripheral.
            if (m == CBCharacteristicWriteType.WithoutResponse)
            {
                this.Finish(BleResult.Success);
            }
        }

        protected override void OnFinishing()
        {
            // Null when the operation ended at the disconnected check, before any handler was
            // attached.
            if (this.nativePeripheral != null)
            {
                this.nativePeripheral.WroteCharacteristicValue -= this.RemotePeripheral_WroteCharacteristicValue;
            }

            this.Context.PeripheralDisconnected -= this.CentralManager_PeripheralDisconnected;
            base.OnFinishing();
        }

        public override string ToString()
        {
            // Names the peripheral UUID, the characteristic UUID and the bytes written, with the
            // bytes formatted by BinaryString.
            return string.Format("Write {0} {1} {2}", ((BleOperation)this).Connection.Uuid, base.Connection.Uuid, BinaryString.ToString(this.Connection));
        }

        private void RemotePeripheral_WroteCharacteristicValue(object sender, CBCharacteristicEventArgs e)
        {
            if (e.Characteristic != this.nativeCharacteristic)
            {
                return;
            }

            if (e.Error != null)
            {
                log.ErrorFormat("WroteCharacteristicValue had an error: {0}", e.Error.ToString());
                this.Finish(BleResult.Failed);
            }
            else
            {
                this.Finish(BleResult.Success);
            }
        }

        private void CentralManager_PeripheralDisconnected(object sender, CBPeripheralErrorEventArgs e)
        {
            if (e.Peripheral != this.nativePeripheral)
            {
                return;
            }

            this.Finish(BleResult.ConnectionLost);
        }
    }
}
