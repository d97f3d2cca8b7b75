using System;
using System.Reflection;
using System.Threading;
using Android.Bluetooth;
using Talralor.BleLibrary;
using Talralor.DotNETLibrary.Log;

namespace App.Ble.Notifications
{
    /// <summary>
    /// Writes a byte array to one characteristic and completes on the write callback, on a
    /// disconnect or on a refused request.
    /// </summary>
    internal class WriteCharacteristicOperation : BleOperation
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public Byte[] Data { get; private set; }

        internal WriteCharacteristicOperation(BleSession device, OperationRequest gattParameter, Byte[] value, Int32 timeoutMs, CancellationToken cancellationToken)
            : base(device, gattParameter, timeoutMs, cancellationToken)
        {
            // The array is stored as passed, with no copy and no null check.
            this.Data = value;
        }

        protected override void Start()
        {
            if (!this.Device.IsConnected)
            {
                this.TriggerOperationCompletedEvent(BleResult.OperationFailConnection);
                return;
            }

            // Subscribe first so a quick write confirmation is still caught.
            this.Device.GattCallback.CharacteristicWrite += this.OnCallbackCharacteristicWrite;
            this.Device.GattCallback.ConnectionStateChange += this.OnCallbackConnectionStateChange;

            // The value is staged on the characteristic object, and WriteCharacteristic then sends
            // whatever that object holds, so this must come first.
            this.GetCharacteristic().SetValue(this.Data);

            Boolean writeCharacteristicResult = this.Device.BluetoothGatt.WriteCharacteristic(this.GetCharacteristic());

            if (!writeCharacteristicResult)
            {
                this.TriggerOperationCompletedEvent(BleResult.OperationFailArduinoConfig);
            }
        }

        private void OnCallbackCharacteristicWrite(Object sender, CharacteristicWriteEventArgs e)
        {
            // The callback is shared, so only the characteristic this operation wrote is handled.
            if (e.Characteristic != this.GetCharacteristic())
            {
                // Igore other characteristics
                return;
            }

            if (e.Status != GattStatus.Success)
            {
                Log.ErrorFormat("GATT Callback CharacteristicWrite Error Status: {0}", e.Status);
            }

            // The result maps from the GATT status, so any status finishes the operation; failures
            // are also logged.
            this.TriggerOperationCompletedEvent(OperationFailExtensions.FromGattStatus(e.Status));
        }

        private void OnCallbackConnectionStateChange(Object sender, StatusEventArgs e)
        {
            if (e.State != ProfileState.Connected)
            {
                this.TriggerOperationCompletedEvent(BleResult.OperationFailDisconnected);
            }
        }

        /// <summary>
        /// Removes both handlers so later writes or state changes on the session do not reach this
        /// finished operation.
        /// </summary>
        protected override void Stop()
        {
            this.Device.GattCallback.CharacteristicWrite -= this.OnCallbackCharacteristicWrite;
            this.Device.GattCallback.ConnectionStateChange -= this.OnCallbackConnectionStateChange;

            base.Stop();
        }

        public override String ToString()
        {
            return String.Format("{0} - Write CharacteristicValue to device: {1:X}", this.GattParameter, this.Data);
        }
    }
}
