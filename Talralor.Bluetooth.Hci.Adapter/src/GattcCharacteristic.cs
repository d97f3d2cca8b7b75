/*
 * Wraps one characteristic of a remote GATT server reached over an HCI connection. Reads, writes,
 * CCCD configuration and indication confirmations are forwarded to the connection's Gattc client
 * using either the value handle or the CCCD handle. In the other direction, ATT notification and
 * indication events from the host controller are matched to the value handle and raised to
 * subscribers through the connection. The constructor subscribes to the host controller's
 * EventReceived, and Dispose unsubscribes. After Dispose, every public operation throws
 * ObjectDisposedException and late events are dropped.
 */
namespace Talralor.Bluetooth.Hci.Adapter
{
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using System.Threading.Tasks;
    using Talralor.Bluetooth.Adapter;
    using Talralor.Bluetooth.Core;
    using Talralor.Bluetooth.Core.Gatt;
    using Talralor.Bluetooth.Hci.Att;
    using Talralor.Bluetooth.Hci.Common;

    public sealed class GattcCharacteristic : IGattcCharacteristic, IDisposable
    {
        #region private

        /// <summary>
        /// Sentinel that ConfigureCccd and ConfigureCccdAsync compare with HandleCccd; when the two
        /// are equal the characteristic is treated as having no descriptor and both methods throw.
        /// </summary>
        internal ushort NoCccdHandle;

        private IGattcService service;

        private Uuid uuid;

        private ushort handleValue;

        /// <summary>
        /// Starts at 0x0000 from the constructor and is changed only through the internal setter of
        /// HandleCccd.
        /// </summary>
        private ushort handleCccd;

        private CharacteristicProperties properties;

        /// <summary>
        /// Fixed at construction and readonly, unlike the value and CCCD handles, which have
        /// internal setters.
        /// </summary>
        private readonly ushort startHandle;

        /// <summary>
        /// Initialised with an empty delegate, so the field is not null before the first subscriber
        /// and can be passed straight to RaiseAsync.
        /// </summary>
        private EventHandler<GattcCharacteristicNotificationEventArgs> notification = delegate { };

        private EventHandler<GattcCharacteristicIndicationEventArgs> indication = delegate { };

        private bool disposed = false;

        #endregion
        #region public

        /// <inheritdoc />
        public IGattcService Service
        {
            get { return this.service; }
            private set { this.service = value; }
        }

        /// <inheritdoc />
        public Uuid Uuid
        {
            get { return this.uuid; }
            private set { this.uuid = value; }
        }

        /// <inheritdoc />
        public ushort HandleValue
        {
            get { return this.handleValue; }
            internal set { this.handleValue = value; }
        }

        /// <inheritdoc />
        public ushort HandleCccd
        {
            get { return this.handleCccd; }
            internal set { this.handleCccd = value; }
        }

        /// <inheritdoc />
        public CharacteristicProperties Properties
        {
            get { return this.properties; }
            internal set { this.properties = value; }
        }

        /// <inheritdoc />
        public event EventHandler<GattcCharacteristicNotificationEventArgs> Notification
        {
            // Lock-free subscribe: combine the handler with a snapshot, then publish only if the
            // field still holds that snapshot. If another thread swapped the field in between,
            // CompareExchange returns the newer delegate and the loop retries with it, so no
            // concurrent add or remove is lost.
            add
            {
                var comparand = this.notification;

                while (true)
                {
                    var snapshot = comparand;

                    var newMulticast = (EventHandler<GattcCharacteristicNotificationEventArgs>)Delegate.Combine(snapshot, value);

                    comparand = Interlocked.CompareExchange(ref this.notification, newMulticast, snapshot);

                    if (ReferenceEquals(comparand, snapshot))
                    {
                        break;
                    }
                }
            }

            // Same compare-and-swap retry as add, but using Delegate.Remove; removing a handler
            // that was never subscribed leaves the list as it was.
            remove
            {
                var comparand = this.notification;

                while (true)
                {
                    var snapshot = comparand;

                    var newMulticast = (EventHandler<GattcCharacteristicNotificationEventArgs>)Delegate.Remove(snapshot, value);

                    comparand = Interlocked.CompareExchange(ref this.notification, newMulticast, snapshot);

                    if (ReferenceEquals(comparand, snapshot))
                    {
                        break;
                    }
                }
            }
        }

        /// <inheritdoc />
        public event EventHandler<GattcCharacteristicIndicationEventArgs> Indication
        {
            // Same retry loop as Notification's add, applied to the indication field.
            add
            {
                var comparand = this.indication;

                while (true)
                {
                    var snapshot = comparand;

                    var newMulticast = (EventHandler<GattcCharacteristicIndicationEventArgs>)Delegate.Combine(snapshot, value);

                    comparand = Interlocked.CompareExchange(ref this.indication, newMulticast, snapshot);

                    if (ReferenceEquals(comparand, snapshot))
                    {
                        break;
                    }
                }
            }

            remove
            {
                var comparand = this.indication;

                while (true)
                {
                    var snapshot = comparand;

                    var newMulticast = (EventHandler<GattcCharacteristicIndicationEventArgs>)Delegate.Remove(snapshot, value);

                    comparand = Interlocked.CompareExchange(ref this.indication, newMulticast, snapshot);

                    if (ReferenceEquals(comparand, snapshot))
                    {
                        break;
                    }
                }
            }
        }

        #endregion

        #region internal & private

        internal ushort StartHandle
        {
            get { return this.startHandle; }
        }

        /// <summary>
        /// Explicit cast, so this throws InvalidCastException if the connection's adapter is not an
        /// Adapter.
        /// </summary>
        private HostController HostController
        {
            get { return ((Adapter)this.Service.Connection.Adapter).HostController; }
        }

        private HciConnection Connection
        {
            // The as-cast gives null when the connection is not an HciConnection, and in that case
            // the event handler raises nothing.
            get { return this.Service.Connection as HciConnection; }
        }

        internal GattcCharacteristic(GattcService service, Uuid uuid, CharacteristicProperties properties, ushort startHandle, ushort handleValue)
        {
            // Service must be assigned before the subscription below, because HostController
            // reaches the adapter through Service.Connection.
            this.Service = service;
            this.Uuid = uuid;
            this.Properties = properties;
            this.startHandle = startHandle;
            this.HandleValue = handleValue;
            this.HandleCccd = 0x0000;

            // From here on, the characteristic receives every host-controller event, not only
            // those for its own connection; ConnectionEventReceived does the filtering. Dispose
            // removes this handler.
            this.HostController.EventReceived += this.ConnectionEventReceived;
        }

        #endregion

        #region IGattcCharacteristic

        /// <inheritdoc />
        public void SetValue(byte[] data, CancellationToken cancellationToken = default(CancellationToken))
        {
            this.CheckDisposed();
            // WriteWithoutResponse takes precedence: any Properties value that includes that flag
            // sends an unacknowledged write, and any other value waits for the server's response.
            var writeType = this.Properties.HasFlag(CharacteristicProperties.WriteWithoutResponse) ? WriteType.WithoutResponse : WriteType.WithResponse;
            this.Service.Connection.Gattc.WriteAttribute(this.HandleValue, data, writeType, cancellationToken);
        }

        /// <inheritdoc />
        public Task SetValueAsync(byte[] data, CancellationToken cancellationToken = default(CancellationToken))
        {
            this.CheckDisposed();
            var writeType = this.Properties.HasFlag(CharacteristicProperties.WriteWithoutResponse) ? WriteType.WithoutResponse : WriteType.WithResponse;
            return this.Service.Connection.Gattc.WriteAttributeAsync(this.HandleValue, data, writeType, cancellationToken);
        }

        /// <inheritdoc />
        public void SetValue(byte[] data, WriteType writeType, CancellationToken cancellationToken = default(CancellationToken))
        {
            // The caller-chosen write type is sent as given, without consulting Properties.
            this.CheckDisposed();
            this.Service.Connection.Gattc.WriteAttribute(this.HandleValue, data, writeType, cancellationToken);
        }

        /// <inheritdoc />
        public Task SetValueAsync(byte[] data, WriteType writeType, CancellationToken cancellationToken = default(CancellationToken))
        {
            this.CheckDisposed();
            return this.Service.Connection.Gattc.WriteAttributeAsync(this.HandleValue, data, writeType, cancellationToken);
        }

        /// <inheritdoc />
        public void ConfigureCccd(ClientCharacteristicConfiguration configuration, CancellationToken cancellationToken = default(CancellationToken))
        {
            this.CheckDisposed();
            // The check runs before any ATT traffic, and it raises a plain Exception rather than
            // ObjectDisposedException.
            if (this.HandleCccd == this.NoCccdHandle)
            {
                throw new Exception("Characteristic has no CCCD handle");
            }

            // The configuration is sent as a two-byte little-endian value, and the
            // write is always acknowledged.
            this.Service.Connection.Gattc.WriteAttribute(this.HandleCccd, new[] { (byte)configuration, (byte)((ushort)configuration >> 8) }, WriteType.WithResponse, cancellationToken);
        }

        /// <inheritdoc />
        public Task ConfigureCccdAsync(ClientCharacteristicConfiguration configuration, CancellationToken cancellationToken = default(CancellationToken))
        {
            this.CheckDisposed();
            if (this.HandleCccd == this.NoCccdHandle)
            {
                throw new Exception("Characteristic has no CCCD handle");
            }

            // Same encoding as the synchronous version. For example, a configuration of 0x0102
            // becomes the bytes {0x02, 0x01}, because the byte cast keeps only the lowest 8 bits
            // of each part.
            return this.Service.Connection.Gattc.WriteAttributeAsync(this.HandleCccd, new[] { (byte)configuration, (byte)((ushort)configuration >> 8) }, WriteType.WithResponse, cancellationToken);
        }

        /// <inheritdoc />
        public byte[] GetValue(CancellationToken cancellationToken = default(CancellationToken))
        {
            this.CheckDisposed();
            return this.Service.Connection.Gattc.ReadAttribute(this.HandleValue, cancellationToken);
        }

        /// <inheritdoc />
        public Task<byte[]> GetValueAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            this.CheckDisposed();
            return this.Service.Connection.Gattc.ReadAttributeAsync(this.HandleValue, cancellationToken);
        }

        /// <inheritdoc />
        public void ConfirmIndication(CancellationToken cancellationToken = default(CancellationToken))
        {
            this.CheckDisposed();
            // Uses the value handle, which is the same handle that ConnectionEventReceived matches
            // indications against.
            this.Service.Connection.Gattc.ConfirmIndication(this.HandleValue, cancellationToken);
        }

        /// <inheritdoc />
        public Task ConfirmIndicationAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            this.CheckDisposed();
            return this.Service.Connection.Gattc.ConfirmIndicationAsync(this.HandleValue, cancellationToken);
        }

        #endregion

        #region event handling

        private void ConnectionEventReceived(object sender, BleEventReceivedEventArgs args)
        {
            // An event dispatched before Dispose removed this handler can still arrive afterwards,
            // so it is dropped here.
            if (this.disposed)
            {
                return;
            }

            // only trigger for own connection
            var connectionEvent = args.Event as ConnectionEvent;
            // Events that are not ConnectionEvent instances skip this filter and go straight on to
            // the EventId checks below.
            if ((connectionEvent != null) && (connectionEvent.ConnectionHandle != this.Service.Connection.Handle))
            {
                return;
            }

            // check for indication
            if (args.Event.EventId == BleEventId.AttHandleValueIndication)
            {
                var hviEvent = args.Event as AttHandleValueIndicationEvent;
                // Matched on the value handle only. An event whose id says indication but whose
                // object is another type casts to null and is ignored.
                if ((hviEvent != null) && (hviEvent.AttributeHandle == this.HandleValue))
                {
                    // The delegate is read once here, so handlers added after this point do not
                    // see this event; delivery is handed to the connection's RaiseAsync.
                    this.Connection?.RaiseAsync(this.indication, this, new GattcCharacteristicIndicationEventArgs(hviEvent.Data));
                }
            }

            // check for notification
            if (args.Event.EventId == BleEventId.AttHandleValueNotification)
            {
                var hvnEvent = args.Event as AttHandleValueNotificationEvent;
                if ((hvnEvent != null) && (hvnEvent.AttributeHandle == this.HandleValue))
                {
                    // Same dispatch as for indications, using the notification delegate and event
                    // args.
                    this.Connection?.RaiseAsync(this.notification, this, new GattcCharacteristicNotificationEventArgs(hvnEvent.Data));
                }
            }
        }

        #endregion

        #region private

        private void CheckDisposed()
        {
            if (this.disposed)
            {
                throw new ObjectDisposedException("GattcCharacteristic", "Characteristic object already disposed.");
            }
        }
        #endregion

        /// <inheritdoc />
        public void Dispose()
        {
            // consider that this is a re-entrant function
            lock (this)
            {
                // The flag is tested and set under the lock, so only the first of several
                // concurrent calls goes on to unsubscribe.
                if (this.disposed)
                {
                    return;
                }

                this.disposed = true;
            }

            // Runs outside the lock, and only once, because every later call returned above.
            this.HostController.EventReceived -= this.ConnectionEventReceived;
        }
    }
}
