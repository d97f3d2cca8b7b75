/*
 * Adapts a CoreBluetooth CBCharacteristic to the library's CharacteristicBase for a
 * PeripheralConnection. The constructor turns the native property flags into Property, then
 * subscribes to TypedPeripheral.OperationQueue events and to the native peripheral's value-update
 * event. Read, write, notification and indication requests check Property and the connection, pass
 * a new operation object to OperationQueue.a and return PENDING at once. The outcome arrives later
 * through OnOperationCompleted, which raises the matching base event. Native value updates become
 * notification or indication events unless a read of this characteristic is in flight, which
 * readPending tracks. Dispose removes the subscriptions before disposing the base.
 */
using Talralor.BleLibrary;
using Talralor.BleLibrary.Service;
using Talralor.DotNETLibrary;
using CoreBluetooth;
using System.Linq;
using System.Threading;
using Foundation;

namespace App.BleOperations
{
    internal class NativeCharacteristic : CharacteristicBase<PeripheralConnection>
    {
        /// <summary>
        /// OnOperationStarted sets this when a ReadCharacteristicOperation for this instance
        /// begins, and OnOperationCompleted clears it. While it is true, OnValueUpdated treats
        /// native updates as the read's result rather than as notifications.
        /// </summary>
        private bool readPending;
        private CBPeripheral corePeripheral;
        private CBCharacteristic coreCharacteristic;

        public override byte[] Value
        {
            get
            {
                // Never returns null: a null or zero-length native value gives an empty array, and
                // otherwise the bytes come back as a new array.
                if (CoreCharacteristic.Value != null && CoreCharacteristic.Value.Count() != 0)
                {
                    return CoreCharacteristic.Value.ToArray();
                }

                return new byte[0];
            }
        }
           
        internal CBPeripheral CorePeripheral
        {
            get => corePeripheral;
            private set => corePeripheral = value;
        }

        internal CBCharacteristic CoreCharacteristic
        {
            get => coreCharacteristic;
            private set => coreCharacteristic = value;
        }

        /// <summary>
        /// CorePeripheral must be assigned before RegisterEvents, which subscribes to its event.
        /// SetProperties must run first too, because OnValueUpdated reads Property and could fire
        /// as soon as the subscription exists.
        /// </summary>
        internal NativeCharacteristic(PeripheralConnection connection, CBCharacteristic characteristic) : base(connection, new Uuid(characteristic.UUID.ToString()))
        {
            readPending = false;
            CorePeripheral = connection.NativePeripheral;
            CoreCharacteristic = characteristic;
            var properties = characteristic.Properties;
            SetProperties(properties);
            RegisterEvents();
        }

        /// <summary>
        /// The support check comes before the connection check. A characteristic with only Notify
        /// therefore yields NOT_SUPPORTED even while disconnected. PENDING only means the operation
        /// was handed on; success or failure is reported later through OnDataRead.
        /// </summary>
        protected override BleResult ReadValue(int timeout, CancellationToken cancellationToken)
        {
            if ((Property & CharacteristicProperties.Read) == 0)
            {
                return BleResult.NOT_SUPPORTED;
            }

            if (!Peripheral.IsConnected)
            {
                return BleResult.NOT_CONNECTED;
            }

            TypedPeripheral.OperationQueue.a(new ReadCharacteristicOperation(TypedPeripheral, TypedPeripheral.CentralAdapter, this, timeout, cancellationToken));
            return BleResult.PENDING;
        }

        protected override BleResult WriteValue(byte[] data, int timeout, CancellationToken cancellationToken)
        {
            // Either write flag is enough. The masked value is nonzero when at least one of Write
            // or WriteWithoutResponse is set.
            if ((Property & (CharacteristicProperties.Write | CharacteristicProperties.WriteWithoutResponse)) == 0)
            {
                return BleResult.NOT_SUPPORTED;
            }

            if (!Peripheral.IsConnected)
            {
                return BleResult.NOT_CONNECTED;
            }

            TypedPeripheral.OperationQueue.a(new WriteCharacteristicOperation(TypedPeripheral, TypedPeripheral.CentralAdapter, this, data, timeout, cancellationToken));
            return BleResult.PENDING;
        }

        protected override BleResult SetNotification(bool enable, int timeout, CancellationToken cancellationToken)
        {
            if ((Property & CharacteristicProperties.Notify) == 0)
            {
                return BleResult.NOT_SUPPORTED;
            }

            if (!Peripheral.IsConnected)
            {
                return BleResult.NOT_CONNECTED;
            }

            // Notifications use NotificationSetOperation, and OnOperationCompleted maps its
            // completion to OnNotificationChanged.
            TypedPeripheral.OperationQueue.a(new NotificationSetOperation(TypedPeripheral, TypedPeripheral.CentralAdapter, this, enable, timeout, cancellationToken));
            return BleResult.PENDING;
        }

        protected override BleResult SetIndication(bool enable, int timeout, CancellationToken cancellationToken)
        {
            if ((Property & CharacteristicProperties.Indicate) == 0)
            {
                return BleResult.NOT_SUPPORTED;
            }

            if (!Peripheral.IsConnected)
            {
                return BleResult.NOT_CONNECTED;
            }

            // Indications use NotificationToggleOperation, not NotificationSetOperation.
            // OnOperationCompleted maps that type to OnIndicationChanged, so the two operation
            // types must stay distinct.
            TypedPeripheral.OperationQueue.a(new NotificationToggleOperation(TypedPeripheral, TypedPeripheral.CentralAdapter, this, enable, timeout, cancellationToken));
            return BleResult.PENDING;
        }

        /// <summary>
        /// Copies each of the ten known native flags into the library enum one by one, and drops
        /// any other native bits. For example, native Read|Notify becomes Read|Notify, and native
        /// zero leaves Property as NONE.
        /// </summary>
        private void SetProperties(CBCharacteristicProperties properties)
        {
            var characteristicProperties = CharacteristicProperties.NONE;
            if ((properties & CBCharacteristicProperties.Broadcast) != 0)
            {
                characteristicProperties |= CharacteristicProperties.Broadcast;
            }

            if ((properties & CBCharacteristicProperties.Read) != 0)
            {
                characteristicProperties |= CharacteristicProperties.Read;
            }

            if ((properties & CBCharacteristicProperties.WriteWithoutResponse) != 0)
            {
                characteristicProperties |= CharacteristicProperties.WriteWithoutResponse;
            }

            if ((properties & CBCharacteristicProperties.Write) != 0)
            {
                characteristicProperties |= CharacteristicProperties.Write;
            }

            if ((properties & CBCharacteristicProperties.Notify) != 0)
            {
                characteristicProperties |= CharacteristicProperties.Notify;
            }

            if ((properties & CBCharacteristicProperties.Indicate) != 0)
            {
                characteristicProperties |= CharacteristicProperties.Indicate;
            }

            if ((properties & CBCharacteristicProperties.AuthenticatedSignedWrites) != 0)
            {
                characteristicProperties |= CharacteristicProperties.AuthenticatedSignedWrites;
            }

            if ((properties & CBCharacteristicProperties.ExtendedProperties) != 0)
            {
                characteristicProperties |= CharacteristicProperties.ExtendedProperties;
            }

            if ((properties & CBCharacteristicProperties.NotifyEncryptionRequired) != 0)
            {
                characteristicProperties |= CharacteristicProperties.NotifyEncryptionRequired;
            }

            if ((properties & CBCharacteristicProperties.IndicateEncryptionRequired) != 0)
            {
                characteristicProperties |= CharacteristicProperties.IndicateEncryptionRequired;
            }

            Property = characteristicProperties;
        }

        /// <summary>
        /// Every characteristic of a peripheral subscribes to the same shared queue and peripheral
        /// events, so each handler filters for its own instance. UnregisterEvents must detach
        /// exactly these three handlers, or a disposed characteristic keeps receiving events.
        /// </summary>
        private void RegisterEvents()
        {
            TypedPeripheral.OperationQueue.a += OnOperationStarted;
            TypedPeripheral.OperationQueue.b += OnOperationCompleted;
            CorePeripheral.UpdatedCharacterteristicValue += OnValueUpdated;
        }

        private void UnregisterEvents()
        {
            TypedPeripheral.OperationQueue.a -= OnOperationStarted;
            TypedPeripheral.OperationQueue.b -= OnOperationCompleted;
            CorePeripheral.UpdatedCharacterteristicValue -= OnValueUpdated;
        }

        /// <summary>
        /// Only reads mark a pending state. Writes and notification changes do not touch
        /// readPending.
        /// </summary>
        private void OnOperationStarted(object sender, ItemEventArgs args)
        {
            if (args.Item is ReadCharacteristicOperation readOperation && ((CharacteristicOperation)readOperation).Connection == this)
            {
                readPending = true;
            }
        }

        /// <summary>
        /// The four type checks run independently, and completions for other characteristics match
        /// none of them. A nonzero Result is passed to ux.ErrorFormat with the Uuid, and the event
        /// is raised whether or not the operation succeeded.
        /// </summary>
        private void OnOperationCompleted(object sender, BleResultEventArgs args)
        {
            if (args.Source is ReadCharacteristicOperation readOperation && ((CharacteristicOperation)readOperation).Connection == this)
            {
                readPending = false;

                if (args.Result != 0)
                {
                    ux.ErrorFormat(StringTable.GetString(6888), Uuid, args.Result);
                }

                // After a read completes, subscribers fetch the bytes through Value, which
                // reflects the native characteristic's current value.
                OnDataRead(this, new DataReadEventArgs(args.Result, readOperation.Connection));
            }

            if (args.Source is WriteCharacteristicOperation writeOperation && ((CharacteristicOperation)writeOperation).Connection == this)
            {
                if (args.Result != 0)
                {
                    ux.ErrorFormat(StringTable.GetString(6695), Uuid, args.Result);
                }

                OnDataWritten(this, new DataWrittenEventArgs(args.Result, writeOperation.Connection));
            }

            if (args.Source is NotificationSetOperation notificationOperation && ((CharacteristicOperation)notificationOperation).Connection == this)
            {
                if (args.Result != 0)
                {
                    ux.ErrorFormat(StringTable.GetString(6781), Uuid, args.Result);
                }

                OnNotificationChanged(this, new NotificationChangedEventArgs(args.Result));
            }

            // Written as an early return: anything other than a NotificationToggleOperation for
            // this instance ends the handler here.
            if (!(args.Source is NotificationToggleOperation indicationOperation) || ((CharacteristicOperation)indicationOperation).Connection != this)
            {
                return;
            }

            if (args.Result != 0)
            {
                ux.ErrorFormat(StringTable.GetString(6578), Uuid, args.Result);
            }

            OnIndicationChanged(this, new IndicationChangedEventArgs(args.Result));
        }

        private void OnValueUpdated(object sender, CBCharacteristicEventArgs args)
        {
            // The peripheral raises this event for all of its characteristics, so updates are
            // matched by reference to this native characteristic.
            if (args.Characteristic != CoreCharacteristic)
            {
                return;
            }

            bool flag = readPending;
            // An update that arrives during a read belongs to that read. It is left for OnDataRead
            // on completion, so it is not also reported as a notification.
            if (flag)
            {
                return;
            }

            // Notify and Indicate are checked separately. A characteristic with both flags raises
            // both a notification and an indication event for a single update.
            if ((Property & CharacteristicProperties.Notify) != 0)
            {
                ux.InfoFormat(StringTable.GetString(6641), Uuid, BinaryString.ToString(Value.ToArray()));
                OnNotificationReceived(this, new NotificationReceivedEventArgs(Value.ToArray()));
            }

            if ((Property & CharacteristicProperties.Indicate) == 0)
            {
                return;
            }

            ux.InfoFormat(StringTable.GetString(6426), Uuid, BinaryString.ToString(Value.ToArray()));
            OnIndicationReceived(this, new IndicationReceivedEventArgs(Value.ToArray()));
        }
        /// <summary>
        /// Unsubscribes first so that no queue or peripheral event reaches this instance while the
        /// base is being torn down.
        /// </summary>
        public override void Dispose()
        {
            this.UnregisterEvents();
            base.Dispose();
        }
    }
}
