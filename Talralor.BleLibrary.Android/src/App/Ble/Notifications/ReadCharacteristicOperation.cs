using System;
using System.Reflection;
using System.Threading;
using Android.Bluetooth;
using Talralor.BleLibrary;
using Talralor.DotNETLibrary.Log;

namespace App.Ble.Notifications
{
    /// <summary>
    /// Reads one characteristic value and completes on the read callback, on a disconnect or on a
    /// refused request.
    /// </summary>
    internal class ReadCharacteristicOperation : BleOperation
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public Byte[] Data { get; private set; }

        internal ReadCharacteristicOperation(BleSession device, OperationRequest gattParameter, Int32 timeoutMs, CancellationToken cancellationToken)
            : base(device, gattParameter, timeoutMs, cancellationToken)
        {
            // Starts as an empty array rather than null, so callers and ToString see no data when
            // the read fails.
            this.Data = new Byte[0];
        }

        protected override void Start()
        {
            if (!this.Device.IsConnected)
            {
                this.TriggerOperationCompletedEvent(BleResult.OperationFailConnection);
                return;
            }

            // Handlers are attached before the read starts so the callback cannot arrive
            // unobserved.
            this.Device.GattCallback.CharacteristicRead += this.OnCallbackCharacteristicRead;
            this.Device.GattCallback.ConnectionStateChange += this.OnCallbackConnectionStateChange;

            Boolean readCharacteristicResult = this.Device.BluetoothGatt.ReadCharacteristic(this.GetCharacteristic());

            if (!readCharacteristicResult)
            {
                this.TriggerOperationCompletedEvent(BleResult.OperationFailArduinoConfig);
            }
        }

        private void OnCallbackCharacteristicRead(Object sender, CharacteristicReadEventArgs e)
        {
            // The callback is shared, so reads of other characteristics are skipped. The check
            // compares references with the characteristic this operation targets.
            if (e.Characteristic != this.GetCharacteristic())
            {
                // Ignore other characteristics
                return;
            }

            if (e.Status == GattStatus.Success)
            {
                // Data is replaced only on success; a failed read keeps the empty array.
                this.Data = e.Value;
            }
            else
            {
                Log.ErrorFormat("GATT Callback CharacteristicRead Unsupported Status: {0}", e.Status);
            }

            // Every matching callback finishes the operation, whatever its status.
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
        /// Detaches from the shared callbacks before the base cleanup, so a later read does not
        /// reach this finished operation.
        /// </summary>
        protected override void Stop()
        {
            this.Device.GattCallback.CharacteristicRead -= this.OnCallbackCharacteristicRead;
            this.Device.GattCallback.ConnectionStateChange -= this.OnCallbackConnectionStateChange;

            base.Stop();
        }

        public override String ToString()
        {
            return String.Format("{0} - Read CharacteristicValue: {1:X}", this.GattParameter, this.Data);
        }
    }
}
