/*
 * Turns notifications for one GATT characteristic on or off by setting the local notification flag
 * and then writing the matching value to the characteristic's configuration descriptor.
 * EnableNotifications attaches the descriptor-write and connection-state handlers before writing,
 * and the descriptor field links that write to its callback. DescriptorWrite ends the operation
 * with the reported GATT status, a drop from Connected ends it with Disconnected, and Unsubscribe
 * detaches both handlers.
 */
using System.Linq;
using System.Threading;
using Android.Bluetooth;
using Talralor.BleLibrary;
using Talralor.DotNETLibrary.Log;

namespace App.Ble.Notifications
{
    class NotificationSubscription : BleOperation
    {
        private const string ConfigurationDescriptorUuid = "CONFIGURATION_DESCRIPTOR_UUID";
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType);
        private BluetoothGattDescriptor descriptor;
        public bool NotificationsEnabled { get; private set; }

        internal NotificationSubscription(BleSession gatt, OperationRequest characteristic, bool enable, int maxMillisToWait, CancellationToken cancellationToken)
            : base(gatt, characteristic, maxMillisToWait, cancellationToken)
        {
            // Holds the requested state rather than a confirmed one; it picks both the local flag
            // and the descriptor value.
            NotificationsEnabled = enable;
        }

        protected override void EnableNotifications()
        {
            if (!GattConnection.Connected)
            {
                Result(BleResult.NotConnected);
                return;
            }

            // Handlers are attached before WriteDescriptor so a callback that arrives quickly is
            // not missed.
            GattConnection.DescriptorWrite += DescriptorWrite;
            GattConnection.ConnectionStateChanged += ConnectionStateChanged;
            if (!GattConnection.BluetoothGatt.SetCharacteristicNotification(Characteristic.BluetoothGattCharacteristic, NotificationsEnabled))
                return;

            // I have no idea why this is needed.
            Thread.Sleep(200);
            descriptor = Characteristic.BluetoothGattCharacteristic.GetDescriptor(Java.Util.UUID.FromString(ConfigurationDescriptorUuid));
            descriptor.SetValue(NotificationsEnabled ? BluetoothGattDescriptor.EnableNotificationValue.ToArray() : BluetoothGattDescriptor.DisableNotificationValue.ToArray());
            if (!GattConnection.BluetoothGatt.WriteDescriptor(descriptor))
                Result(BleResult.Failed);
        }

        void DescriptorWrite(object sender, DescriptorWriteEventArgs e)
        {
            var eventDescriptor = e.BluetoothGattDescriptor;
            var expectedDescriptor = descriptor;
            // Reference comparison against the descriptor written above filters out callbacks for
            // other descriptors.
            if (eventDescriptor != expectedDescriptor)
                return;

            if (e.GattStatus != GattStatus.Success)
                Log.ErrorFormat(
                    "Unexpected GattStatus received: {0}. This might be because the other device rejected the parameters you are trying to set."
                    , e.GattStatus);

            // A failed status is logged but still ends the operation, converted through
            // ToBleResult.
            Result(e.GattStatus.ToBleResult());
        }

        void ConnectionStateChanged(object sender, StatusEventArgs e)
        {
            // Any state other than Connected ends the operation.
            if (e.State != ProfileState.Connected)
                Result(BleResult.Disconnected);
        }

        protected override void Unsubscribe()
        {
            GattConnection.DescriptorWrite -= DescriptorWrite;
            GattConnection.ConnectionStateChanged -= ConnectionStateChanged;
            // Own handlers are detached before the base class unsubscribes.
            base.Unsubscribe();
        }

        public override string ToString()
        {
            return "gattConnection: " + GattConnection.ToFullString();
        }
    }
}
