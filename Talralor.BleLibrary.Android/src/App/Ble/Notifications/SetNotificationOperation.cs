using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.Bluetooth;
using Talralor.BleLibrary;
using Talralor.DotNETLibrary.Log;

namespace App.Ble.Notifications
{
    /// <summary>
    /// Sets notifications for one characteristic, both locally and on the remote device through its
    /// configuration descriptor. It completes on that descriptor's write callback, on a disconnect
    /// or on a refused request.
    /// </summary>
    internal class SetNotificationOperation : BleOperation
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private BluetoothGattDescriptor descriptor;

        public Boolean Enable { get; private set; }

        internal SetNotificationOperation(BleSession device, OperationRequest gattParameter, Boolean enable, Int32 timeoutMs, CancellationToken cancellationToken)
            : base(device, gattParameter, timeoutMs, cancellationToken)
        {
            this.Enable = enable;
        }

        protected override void Start()
        {
            // With no link, this fails at once and subscribes to no callbacks, so Stop has nothing
            // to remove.
            if (!this.Device.IsConnected)
            {
                this.TriggerOperationCompletedEvent(BleResult.OperationFailConnection);
                return;
            }

            // Subscribe before issuing the request so a fast callback is not missed.
            this.Device.GattCallback.DescriptorWrite += this.OnCallbackDescriptorWrite;
            this.Device.GattCallback.ConnectionStateChange += this.OnCallbackConnectionStateChange;

            Boolean setCharacteristicResult = this.Device.BluetoothGatt.SetCharacteristicNotification(this.GetCharacteristic(), this.Enable);

            if (!setCharacteristicResult)
            {
                return;
            }

            Thread.Sleep(Codes.c(27));

            // 0x2902 is the standard Client Characteristic Configuration descriptor; writing it
            // tells the remote side to start or stop sending values.
            this.descriptor = this.GetCharacteristic().GetDescriptor(Java.Util.UUID.FromString("00002902-0000-1000-8000-00805f9b34fb"));
            this.descriptor.SetValue(this.Enable ? BluetoothGattDescriptor.EnableIndicationValue.ToArray() : BluetoothGattDescriptor.DisableNotificationValue.ToArray());

            Boolean writeDescriptorResult = this.Device.BluetoothGatt.WriteDescriptor(this.descriptor);

            if (!writeDescriptorResult)
            {
                this.TriggerOperationCompletedEvent(BleResult.OperationFailArduinoConfig);
            }
        }

        private void OnCallbackDescriptorWrite(Object sender, DescriptorWriteEventArgs e)
        {
            // The callback is shared by every operation on the session, so only the descriptor
            // this operation wrote ends it. The check compares references.
            if (e.Descriptor != this.descriptor)
            {
                // Ignore other descriptor
                return;
            }

            if (e.Status != GattStatus.Success)
            {
                Log.ErrorFormat("GATT Callback DescriptorWrite Error Status: {0}", e.Status);
            }

            // Success and failure both finish the operation; the status decides the result.
            this.TriggerOperationCompletedEvent(OperationFailExtensions.FromGattStatus(e.Status));
        }

        /// <summary>
        /// Any state other than Connected ends the operation, even while a write is still pending.
        /// </summary>
        private void OnCallbackConnectionStateChange(Object sender, StatusEventArgs e)
        {
            if (e.State != ProfileState.Connected)
            {
                this.TriggerOperationCompletedEvent(BleResult.OperationFailDisconnected);
            }
        }

        /// <summary>
        /// Unsubscribe so a finished operation no longer reacts to later callbacks on the shared
        /// session.
        /// </summary>
        protected override void Stop()
        {
            this.Device.GattCallback.DescriptorWrite -= this.OnCallbackDescriptorWrite;
            this.Device.GattCallback.ConnectionStateChange -= this.OnCallbackConnectionStateChange;

            base.Stop();
        }

        public override String ToString()
        {
            return String.Format("{0} - Enable notify characteristic", this.GattParameter);
        }
    }
}
