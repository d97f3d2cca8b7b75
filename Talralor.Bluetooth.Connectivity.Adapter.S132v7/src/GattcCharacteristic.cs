namespace Talralor.Bluetooth.Connectivity.Adapter.S132v7
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;

    using Talralor.Bluetooth.Adapter;
    using Talralor.Bluetooth.Core;
    using Talralor.Bluetooth.Core.Gatt;
    using Talralor.Bluetooth.Connectivity.S132v7;
    using Talralor.Bluetooth.Connectivity.S132v7.Gatt;
    using Talralor.Bluetooth.Connectivity.S132v7.Gattc;

    /// <summary>
    /// GattcCharacteristic
    /// </summary>
    public sealed class GattcCharacteristic : IGattcCharacteristic
    {
        /// <summary>
        /// The CCCD handle value which marks a characteristic without CCCD
        /// </summary>
        internal ushort NoCccdHandle;

        /// <summary>
        /// The service containing this characteristic
        /// </summary>
        private IGattcService service;

        /// <summary>
        /// The UUID of the characteristic
        /// </summary>
        private Uuid uuid;

        /// <summary>
        /// The value handle
        /// </summary>
        private ushort handleValue;

        /// <summary>
        /// The CCCD handle
        /// </summary>
        private ushort handleCccd;

        /// <summary>
        /// The characteristic properties
        /// </summary>
        private CharacteristicProperties properties;

        /// <summary>
        /// The attribute handle
        /// </summary>
        private readonly ushort attributeHandle;

        /// <summary>
        /// Notification event handler
        /// </summary>
        private EventHandler<GattcCharacteristicNotificationEventArgs> notification;

        /// <summary>
        /// Indication event handler
        /// </summary>
        private EventHandler<GattcCharacteristicIndicationEventArgs> indication;

        /// <summary>
        /// IsDisposed
        /// </summary>
        private bool isDisposed;

        /// <summary>
        /// Initializes a new instance of the <see cref="GattcCharacteristic"/> class.
        /// </summary>
        /// <param name="service">The service which owns the characteristic.</param>
        /// <param name="uuid">The UUID.</param>
        /// <param name="properties">The propertys.</param>
        /// <param name="attributeHandle">The attribute handle.</param>
        /// <param name="handleValue">The value handle.</param>
        internal GattcCharacteristic(GattcService service, Uuid uuid, CharacteristicProperties properties, ushort attributeHandle, ushort handleValue)
        {
            // Both event fields start with an empty delegate so they are never null; the
            // add/remove loops and the raise in HandleEventReceived rely on this and need no null
            // check.
            this.notification = delegate
            {
            };

            this.indication = delegate
            {
            };

            // Every public operation calls ThrowIfDisposed first, so this flag gates all reads,
            // writes and CCCD configuration of the characteristic.
            this.isDisposed = false;

            // Service must be set before the subscription at the end of the constructor, because
            // the Softdevice property reaches the adapter through Service.Connection.
            this.Service = service;
            this.Uuid = uuid;
            this.Properties = properties;
            this.attributeHandle = attributeHandle;
            this.HandleValue = handleValue;

            // A CCCD handle of 0 equals the default of NoCccdHandle, so until the discovery code
            // sets HandleCccd, ConfigureCccd throws "no CCCD handle".
            this.HandleCccd = 0;

            // subscribe to ble events
            this.Softdevice.EventReceived += this.HandleEventReceived;
        }

        /// <summary>
        /// Gets the underlying <see cref="IGattcService"/> service implementation.
        /// </summary>
        /// <value>
        /// The service implementation.
        /// </value>
        public IGattcService Service
        {
            get
            {
                return this.service;
            }

            private set
            {
                this.service = value;
            }
        }

        /// <summary>
        /// Gets the UUID of the current <see cref="IGattcCharacteristic"/> instance.
        /// </summary>
        /// <value>
        /// The uuid.
        /// </value>
        public Uuid Uuid
        {
            get
            {
                return this.uuid;
            }

            private set
            {
                this.uuid = value;
            }
        }

        /// <summary>
        /// The handle of characteristic's <c>value</c>. It can be used to access or set the characteristic's value via the <see cref="IGattc" />
        /// interface of the corresponding <see cref="IConnection" />.
        /// </summary>
        /// <value>
        /// The value handle.
        /// </value>
        public ushort HandleValue
        {
            get
            {
                return this.handleValue;
            }

            internal set
            {
                this.handleValue = value;
            }
        }

        /// <summary>
        /// The handle of characteristic's client characteristic configuration descriptor. It can be used to configure the characteristic via <see>ConfigureCccd(ClientCharacteristicConfiguration)</see>
        /// or the <see cref="IGattc" /> interface of the corresponding <see cref="IConnection" />.
        /// </summary>
        /// <value>
        /// The cccd handle.
        /// </value>
        public ushort HandleCccd
        {
            get
            {
                return this.handleCccd;
            }

            internal set
            {
                this.handleCccd = value;
            }
        }

        /// <summary>
        /// Gets characteristic properties. These properties can be used to understand what kind of operations are allowed with respect to this <see cref="IGattcCharacteristic" />.
        /// </summary>
        /// <value>The properties.</value>
        public CharacteristicProperties Properties
        {
            get
            {
                return this.properties;
            }

            internal set
            {
                this.properties = value;
            }
        }

        /// <summary>
        /// Gets the attribute handle of the characteristic declaration.
        /// </summary>
        /// <value>The attribute handle.</value>
        internal ushort AttributeHandle
        {
            get
            {
                return this.attributeHandle;
            }
        }

        /// <summary>
        /// Gets the Softdevice instance.
        /// </summary>
        private ISoftdevice Softdevice
        {
            get
            {
                // Casts to the concrete Adapter, so this characteristic only works when the
                // connection's adapter is that type; any other type throws InvalidCastException.
                return ((Adapter)this.Service.Connection.Adapter).Softdevice;
            }
        }

        /// <summary>
        /// Gets the connection.
        /// </summary>
        private BleConnection Connection
        {
            get
            {
                // Yields null when the connection is not a BleConnection; HandleEventReceived uses
                // the null-conditional call, so events are then dropped instead of throwing.
                return this.Service.Connection as BleConnection;
            }
        }

        /// <summary>
        /// This event is fired whenever a notification has been received.
        /// </summary>
        public event EventHandler<GattcCharacteristicNotificationEventArgs> Notification
        {
            add
            {
                EventHandler<GattcCharacteristicNotificationEventArgs> handler = this.notification;

                EventHandler<GattcCharacteristicNotificationEventArgs> assumed;

                // Lock-free add: combine with the handler last seen and retry if another thread
                // replaced the field in between, so concurrent subscriptions are never lost.
                do
                {
                    assumed = handler;
                    EventHandler<GattcCharacteristicNotificationEventArgs> newHandler = (EventHandler<GattcCharacteristicNotificationEventArgs>)Delegate.Combine(assumed, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref this.notification, newHandler, assumed);
                }
                while (handler != assumed);
            }

            remove
            {
                EventHandler<GattcCharacteristicNotificationEventArgs> handler = this.notification;

                EventHandler<GattcCharacteristicNotificationEventArgs> assumed;

                // Same compare-and-swap retry as add; removing a handler that was never added
                // leaves the list unchanged and the loop ends after one pass.
                do
                {
                    assumed = handler;
                    EventHandler<GattcCharacteristicNotificationEventArgs> newHandler = (EventHandler<GattcCharacteristicNotificationEventArgs>)Delegate.Remove(assumed, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref this.notification, newHandler, assumed);
                }
                while (handler != assumed);
            }
        }

        /// <summary>
        /// This event is fired whenever a indication has been received.
        /// </summary>
        public event EventHandler<GattcCharacteristicIndicationEventArgs> Indication
        {
            add
            {
                EventHandler<GattcCharacteristicIndicationEventArgs> handler = this.indication;

                EventHandler<GattcCharacteristicIndicationEventArgs> assumed;

                do
                {
                    assumed = handler;
                    EventHandler<GattcCharacteristicIndicationEventArgs> newHandler = (EventHandler<GattcCharacteristicIndicationEventArgs>)Delegate.Combine(assumed, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref this.indication, newHandler, assumed);
                }
                while (handler != assumed);
            }

            remove
            {
                EventHandler<GattcCharacteristicIndicationEventArgs> handler = this.indication;

                EventHandler<GattcCharacteristicIndicationEventArgs> assumed;

                do
                {
                    assumed = handler;
                    EventHandler<GattcCharacteristicIndicationEventArgs> newHandler = (EventHandler<GattcCharacteristicIndicationEventArgs>)Delegate.Remove(assumed, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref this.indication, newHandler, assumed);
                }
                while (handler != assumed);
            }
        }

        #region IGattcCharacteristic implementation

        /// <summary>
        /// Sets this instance value.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        public void SetValue(byte[] data, CancellationToken cancellationToken = default(CancellationToken))
        {
            this.ThrowIfDisposed();

            // all of that the mess with writes to see if characteristic demands write without response
            WriteType writeType;

            // Write without response wins whenever the characteristic allows it, even if it also
            // allows writes with response; use the overload with WriteType to force an
            // acknowledged write.
            if (this.Properties.HasFlag(CharacteristicProperties.WriteWithoutResponse))
            {
                writeType = WriteType.WithoutResponse;
            }
            else
            {
                writeType = WriteType.WithResponse;
            }

            this.Service.Connection.Gattc.WriteAttribute(this.HandleValue, data, writeType, cancellationToken);
        }

        /// <summary>
        /// Sets this instance value.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        public Task SetValueAsync(byte[] data, CancellationToken cancellationToken = default(CancellationToken))
        {
            this.ThrowIfDisposed();

            // all of that the mess with writes to see if characteristic demands write without response
            WriteType writeType;

            // Same choice as the synchronous SetValue: write without response is preferred
            // whenever the property flag is present.
            if (this.Properties.HasFlag(CharacteristicProperties.WriteWithoutResponse))
            {
                writeType = WriteType.WithoutResponse;
            }
            else
            {
                writeType = WriteType.WithResponse;
            }

            return this.Service.Connection.Gattc.WriteAttributeAsync(this.HandleValue, data, writeType, cancellationToken);
        }

        /// <summary>
        /// Sets the value.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <param name="writeType">Type of the write.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        public void SetValue(byte[] data, WriteType writeType, CancellationToken cancellationToken = default(CancellationToken))
        {
            this.ThrowIfDisposed();
            this.Service.Connection.Gattc.WriteAttribute(this.HandleValue, data, writeType, cancellationToken);
        }

        /// <summary>
        /// Sets the value.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <param name="writeType">Type of the write.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns></returns>
        public Task SetValueAsync(byte[] data, WriteType writeType, CancellationToken cancellationToken = default(CancellationToken))
        {
            this.ThrowIfDisposed();
            return this.Service.Connection.Gattc.WriteAttributeAsync(this.HandleValue, data, writeType, cancellationToken);
        }

        /// <summary>
        /// Configures the CCCD.
        /// </summary>
        /// <param name="configuration">The configuration.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        public void ConfigureCccd(ClientCharacteristicConfiguration configuration, CancellationToken cancellationToken = default(CancellationToken))
        {
            this.ThrowIfDisposed();

            // The check runs before any data is sent, so a characteristic without a descriptor
            // fails locally and never reaches the peer.
            if (this.HandleCccd == this.NoCccdHandle)
            {
                throw new Exception("Characteristic has no CCCD handle");
            }

            // The configuration is sent as two bytes, least significant byte first.
            var data = new byte[2];
            data[0] = (byte)configuration;
            data[1] = (byte)((int)configuration >> 8);
            // CCCD writes always use WriteType.WithResponse, whatever the characteristic's
            // properties.
            this.Service.Connection.Gattc.WriteAttribute(this.HandleCccd, data, WriteType.WithResponse, cancellationToken);
        }

        /// <summary>
        /// Configures the CCCD async.
        /// </summary>
        /// <param name="configuration">The configuration.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns></returns>
        /// <exception cref="Exception">Characteristic has no CCCD handle</exception>
        public Task ConfigureCccdAsync(ClientCharacteristicConfiguration configuration, CancellationToken cancellationToken = default(CancellationToken))
        {
            this.ThrowIfDisposed();

            // Same local check as ConfigureCccd; the exception is thrown at the call itself,
            // before a Task exists.
            if (this.HandleCccd == this.NoCccdHandle)
            {
                throw new Exception("Characteristic has no CCCD handle");
            }

            // Same two-byte encoding as ConfigureCccd, e.g. a configuration value of 2 is sent as
            // the bytes 0x02 0x00.
            var data = new byte[2];
            data[0] = (byte)configuration;
            data[1] = (byte)((int)configuration >> 8);
            return this.Service.Connection.Gattc.WriteAttributeAsync(this.HandleCccd, data, WriteType.WithResponse, cancellationToken);
        }

        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns></returns>
        public byte[] GetValue(CancellationToken cancellationToken = default(CancellationToken))
        {
            this.ThrowIfDisposed();
            return this.Service.Connection.Gattc.ReadAttribute(this.HandleValue, cancellationToken);
        }

        /// <summary>
        /// Gets the value asynchronous.
        /// </summary>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns></returns>
        public Task<byte[]> GetValueAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            this.ThrowIfDisposed();
            return this.Service.Connection.Gattc.ReadAttributeAsync(this.HandleValue, cancellationToken);
        }

        /// <summary>
        /// Confirms an indication.
        /// </summary>
        /// <param name="cancellationToken">The cancellation token.</param>
        public void ConfirmIndication(CancellationToken cancellationToken = default(CancellationToken))
        {
            this.ThrowIfDisposed();
            this.Service.Connection.Gattc.ConfirmIndication(this.HandleValue, cancellationToken);
        }

        /// <summary>
        /// Confirms an indication.
        /// </summary>
        /// <param name="cancellationToken">The cancellation token.</param>
        public Task ConfirmIndicationAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            this.ThrowIfDisposed();
            return this.Service.Connection.Gattc.ConfirmIndicationAsync(this.HandleValue, cancellationToken);
        }
        #endregion

        /// <summary>
        /// Handles the SoftDevice event.
        /// </summary>
        private void HandleEventReceived(object sender, BleEventReceivedEventArgs e)
        {
            // Events may still arrive after Dispose has set the flag but before the handler is
            // unsubscribed; they are ignored here.
            if (this.isDisposed)
            {
                return;
            }

            // Events without a connection handle are not filtered out here; only HVX events
            // addressed to this value handle are acted on below.
            var conn = e.Event as BleConnEvt;
            if (conn != null && conn.ConnectionHandle != this.Service.Connection.Handle)
            {
                // connection-specific events, but with an ohter handle than ours, discard
                return;
            }

            if (e.Event.EventId == BleEventId.EvtGattcHvx)
            {
                var hvx = e.Event as BleGattcEvtHvx;

                if (hvx == null)
                {
                    return;
                }

                // Matching is by value handle only; the connection filter above keeps handles on
                // other links from matching.
                if (hvx.Handle != this.HandleValue)
                {
                    return;
                }

                if (hvx.Type == BleGattHvx.Indication)
                {
                    // The indication is raised for subscribers but not confirmed here; a caller
                    // must call ConfirmIndication.
                    this.Connection?.InvokeEventOnCallerThread<GattcCharacteristicIndicationEventArgs>(this.indication, this, new GattcCharacteristicIndicationEventArgs(hvx.Data));
                    return;
                }

                if (hvx.Type == BleGattHvx.Notification)
                {
                    this.Connection?.InvokeEventOnCallerThread<GattcCharacteristicNotificationEventArgs>(this.notification, this, new GattcCharacteristicNotificationEventArgs(hvx.Data));
                    return;
                }
            }
        }

        /// <summary>
        /// Checks if disposed and throws exception
        /// </summary>
        private void ThrowIfDisposed()
        {
            if (this.isDisposed)
            {
                throw new ObjectDisposedException("GattcCharacteristic", "Characteristic object already disposed.");
            }
        }

        /// <summary>
        /// Disposes this instance.
        /// </summary>
        public void Dispose()
        {
            // The lock makes the flag test-and-set atomic, so a second or concurrent Dispose
            // returns early and does not unsubscribe twice.
            lock (this)
            {
                if (this.isDisposed)
                {
                    return;
                }

                this.isDisposed = true;
            }

            // unsubscribe from ble events
            this.Softdevice.EventReceived -= this.HandleEventReceived;
        }
    }
}
