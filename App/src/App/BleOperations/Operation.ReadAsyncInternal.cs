/*
 * Reads one characteristic value from a connected peripheral. OnStart records the native
 * peripheral and characteristic, attaches a value-updated handler on the peripheral and a
 * disconnect handler on the central, and then issues the read. The update for this characteristic
 * finishes the operation and stores the bytes in the byte[] Connection property that hides the
 * base one. A disconnect of this peripheral finishes it as ConnectionLost.
 */
namespace App.BleOperations
{
    using System;
    using System.Linq;
    using System.Reflection;
    using System.Threading;
    using Talralor.BleLibrary;
    using Talralor.DotNETLibrary.Log;
    using CoreBluetooth;
    using Foundation;

    internal class ReadCharacteristicOperation : CharacteristicOperation
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Captured at start so OnFinishing detaches from the same peripheral object it attached
        /// to; it is null if the operation ended at the disconnected check, hence the null check
        /// there.
        /// </summary>
        private CBPeripheral nativePeripheral;
        private CBCharacteristic nativeCharacteristic;
        /// <summary>
        /// Holds the value read; it is set only on a successful update, so it stays null for every
        /// other result.
        /// </summary>
        public new byte[] Connection { get; private set; }

        public ReadCharacteristicOperation(PeripheralConnection connection, CentralManager context, NativeCharacteristic characteristic, int timeout, CancellationToken token)
            : base(connection, context, characteristic, timeout, token)
        {
        }

        protected override void OnStart()
        {
            // The cast reaches the peripheral connection, because base.Connection in this class
            // yields the characteristic, with its CoreCharacteristic and Uuid.
            if (((BleOperation)this).Connection.IsConnected == false)
            {
                this.Finish(BleResult.Disconnected);
                return;
            }

            this.nativePeripheral = ((BleOperation)this).Connection.NativePeripheral;

            this.nativeCharacteristic = base.Connection.CoreCharacteristic;
            // Both handlers are attached before ReadValue, so neither the reply nor a disconnect
            // is missed.
            this.nativePeripheral.UpdatedCharacterteristicValue += this.RemotePeripheral_UpdatedCharacterteristicValue;
            this.Context.PeripheralDisconnected += this.CentralManager_PeripheralDisconnected;
            this.nativePeripheral.ReadValue(this.nativeCharacteristic);
        }

        /// <summary>
        /// Called when the operation is complete. All cleanup should happen here.
        /// </summary>
        protected override void OnFinishing()
        {
            if (this.nativePeripheral != null)
            {
                this.nativePeripheral.UpdatedCharacterteristicValue -= this.RemotePeripheral_UpdatedCharacterteristicValue;
            }
            this.Context.PeripheralDisconnected -= this.CentralManager_PeripheralDisconnected;
            base.OnFinishing();
        }

        public override string ToString()
        {
            return string.Format("Read {0} {1}", ((BleOperation)this).Connection.Uuid, base.Connection.Uuid);
        }

        private void RemotePeripheral_UpdatedCharacterteristicValue(object sender, CBCharacteristicEventArgs e)
        {
            if (e.Characteristic != this.nativeCharacteristic)
            {
                return;
            }

            NSError error = e.Error;

            // A read error ends the operation as Failed and leaves the value unset.
            if (error != null)
            {
                log.ErrorFormat("UpdatedCharacteristicValue had an error: {0}", e.Error.ToString());
                this.Finish(BleResult.Failed);
                return;
            }

            // Null and zero-length values both become an empty array, so after Success the value
            // is never null; a 3-byte value yields a 3-element array.
            if (this.nativeCharacteristic.Value != null)
            {
                if (this.nativeCharacteristic.Value.Count() != 0)
                {
                    this.Connection = this.nativeCharacteristic.Value.ToArray();
                }
                else
                {
                    this.Connection = new byte[0];
                }
            }
            else
            {
                this.Connection = new byte[0];
            }

            this.Finish(BleResult.Success);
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
