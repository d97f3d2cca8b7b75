using System;
using System.Threading;
using Android.Bluetooth;
using Talralor.BleLibrary.Android.Remote;
using Talralor.BleLibrary.Service;

namespace Talralor.BleLibrary.Android.Service
{
    /// <summary>
    /// A characteristic of the platform's GATT client. Reads, writes and the notification and
    /// indication changes run as operations on the peripheral's task controller; values the
    /// peripheral sends arrive as notifications or, while indications are enabled, as indications.
    /// </summary>
    internal sealed class AndroidCharacteristic : CharacteristicBase<AndroidPeripheral>
    {
        /// <summary>
        /// Set by the last successful change: the configuration descriptor holds either
        /// notifications or indications.
        /// </summary>
        private bool indicating;

        internal BluetoothGattCharacteristic PlatformCharacteristic { get; private set; }

        public override byte[] Value
        {
            get { return PlatformCharacteristic.GetValue(); }
        }

        internal AndroidCharacteristic(AndroidPeripheral peripheral, BluetoothGattCharacteristic characteristic)
            : base(peripheral, new Uuid(characteristic.Uuid.ToString()), (CharacteristicProperties)characteristic.Properties, ToPermissions(characteristic.Permissions), "Talralor.BleLibrary.Android.Service.Characteristic")
        {
            PlatformCharacteristic = characteristic;
            peripheral.CharacteristicChanged += OnCharacteristicChanged;
        }

        protected override byte[] ReadValueCore(int timeout, CancellationToken cancellationToken)
        {
            var operation = new ReadCharacteristicOperation(TypedPeripheral, this);
            TypedPeripheral.TaskController.Run(operation, timeout, cancellationToken);
            return operation.ReadValue;
        }

        protected override void WriteValueCore(byte[] data, WriteType writeType, int timeout, CancellationToken cancellationToken)
        {
            var operation = new WriteCharacteristicOperation(TypedPeripheral, this, data, writeType == WriteType.WithoutResponse);
            TypedPeripheral.TaskController.Run(operation, timeout, cancellationToken);
        }

        protected override void ChangeNotificationCore(bool enable, int timeout, CancellationToken cancellationToken)
        {
            TypedPeripheral.TaskController.Run(new ChangeNotificationOperation(TypedPeripheral, this, enable), timeout, cancellationToken);
            indicating = false;
        }

        protected override void ChangeIndicationCore(bool enable, int timeout, CancellationToken cancellationToken)
        {
            TypedPeripheral.TaskController.Run(new ChangeIndicationOperation(TypedPeripheral, this, enable), timeout, cancellationToken);
            indicating = enable;
        }

        private void OnCharacteristicChanged(object sender, CharacteristicChangedEvent e)
        {
            if (e.Characteristic != PlatformCharacteristic)
            {
                return;
            }

            if (indicating)
            {
                OnIndicationReceived(this, new IndicationReceivedEventArgs(e.Value));
            }
            else
            {
                OnNotificationReceived(this, new Talralor.BleLibrary.Service.NotificationReceivedEventArgs(e.Value));
            }
        }

        private static CharacteristicPermissions ToPermissions(GattPermission permissions)
        {
            CharacteristicPermissions result = 0;
            if ((permissions & (GattPermission.Read | GattPermission.ReadEncrypted)) != 0)
                result |= CharacteristicPermissions.Readable;
            if ((permissions & GattPermission.ReadEncrypted) != 0)
                result |= CharacteristicPermissions.ReadEncryptionRequired;
            if ((permissions & (GattPermission.Write | GattPermission.WriteEncrypted)) != 0)
                result |= CharacteristicPermissions.Writeable;
            if ((permissions & GattPermission.WriteEncrypted) != 0)
                result |= CharacteristicPermissions.WriteEncryptionRequired;
            return result;
        }

        public override void Dispose()
        {
            TypedPeripheral.CharacteristicChanged -= OnCharacteristicChanged;
            base.Dispose();
        }
    }
}
