/*
 * Queues a request that switches notifications for one characteristic on or off, and ends when the
 * peripheral confirms the notification state or the peripheral goes away. On start it requires a
 * live connection, caches the CBPeripheral and CBCharacteristic, listens to the central's
 * disconnect event and the peripheral's notification-state event, and only then calls
 * SetNotifyValue with Enable. The result is Success, REQUEST_FAILED when the peripheral returns an
 * error, or PERIPHERAL_DISCONNECTED. OnFinishing removes both listeners and then calls the base
 * implementation.
 */
using System;
using Talralor.DotNETLibrary.Log;
using Talralor.BleLibrary;
using Talralor.BleLibrary.Remote;
using CoreBluetooth;
using Foundation;
using System.Threading;

namespace App.BleOperations
{
    internal class NotificationToggleOperation
        : CharacteristicOperation
    {
        private static readonly ILog log = LogManager.GetLogger(
            System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// the native CBPeripheral object
        /// </summary>
        private CBPeripheral Peripheral;

        /// <summary>
        /// the native CBCharacteristic object
        /// </summary>
        private CBCharacteristic Characteristic;

        /// <summary>
        /// enable or disable notifications
        /// </summary>
        private bool myEnable;

        /// <summary>
        /// enable or disable notifications
        /// </summary>
        public bool Enable
        {
            get
            {
                return myEnable;
            }
            private set
            {
                myEnable = value;
            }
        }

        public NotificationToggleOperation(
            PeripheralConnection connection,
            CentralManager central,
            NativeCharacteristic uuidCharacteristic,
            bool enable,
            int timeout,
            CancellationToken cancellationToken)
            :
            base(
                connection,
                central,
                uuidCharacteristic,
                timeout,
                cancellationToken)
        {
            this.Enable = enable;
        }

        protected override void OnStart()
        {
            // When the connection is already down, the operation ends with
            // PERIPHERAL_DISCONNECTED. No listener is attached and Peripheral is left null, which
            // OnFinishing relies on.
            if (!(base.Connection.IsConnected))
            {
                Finish(BleResult.PERIPHERAL_DISCONNECTED);
                return;
            }

            // get the native Peripheral and Characteristic objects
            // from the containers we got
            Peripheral = base.Connection.NativePeripheral;
            Characteristic = base.UuidCharacteristic.CoreCharacteristic;

            // Attach to events
            base.Context.PeripheralDisconnected +=
                new EventHandler<CBPeripheralErrorEventArgs>(
                CentralManagerDelegate);

            // Listeners go on before the request is sent, so the peripheral's answer to
            // SetNotifyValue finds a handler waiting.
            Peripheral.UpdatedNotificationState +=
                new EventHandler<CBCharacteristicEventArgs>(
                PeripheralDelegateUpdatedNotificationState);

            Peripheral.SetNotifyValue(this.Enable, Characteristic);
        }

        private void PeripheralDelegateUpdatedNotificationState(
            object sender,
            CBCharacteristicEventArgs args)
        {
            // The state event fires for whichever characteristic changed. A reference check
            // against the cached instance keeps changes on other characteristics from finishing
            // this operation.
            if (!object.ReferenceEquals(
                args.Characteristic,
                Characteristic))
            {
                return;
            }

            NSError error = args.Error;
            // A reported NSError turns the request into REQUEST_FAILED after its text is logged; a
            // null error means the new state was applied.
            if (error != null)
            {
                log.ErrorFormat(
                    "peripheral:didUpdateNotificationStateForCharacteristic:error: <{0}>",
                    args.Error.ToString());

                Finish(BleResult.REQUEST_FAILED);

                return;
            }

            Finish(BleResult.Success);
        }

        private void CentralManagerDelegate(object sender, CBPeripheralErrorEventArgs args)
        {
            // The central reports disconnects for all of its peripherals, so the event is ignored
            // unless it concerns the peripheral cached in OnStart.
            if (!object.ReferenceEquals(args.Peripheral, this.Peripheral))
            {
                return;
            }

            Finish(BleResult.PERIPHERAL_DISCONNECTED);
        }

        protected override void OnFinishing()
        {
            // Disconnect from events
            if (Peripheral != null)
            {
                Peripheral.UpdatedNotificationState -=
                    new EventHandler<CBCharacteristicEventArgs>(
                    PeripheralDelegateUpdatedNotificationState);
            }

            base.Context.PeripheralDisconnected -=
                new EventHandler<CBPeripheralErrorEventArgs>(
                CentralManagerDelegate);

            base.OnFinishing();
        }

        public override string ToString()
        {
            // Produces text such as "connection UUID, characteristic UUID, Enable: False", used to
            // identify the operation.
            return String.Format(
                "{0}, {1}, Enable: {2}",
                base.Connection.Uuid,
                base.UuidCharacteristic.Uuid,
                Enable);
        }
    }
}
