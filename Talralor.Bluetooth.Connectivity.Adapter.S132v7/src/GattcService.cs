namespace Talralor.Bluetooth.Connectivity.Adapter.S132v7
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Talralor.Bluetooth.Adapter;
    using Talralor.Bluetooth.Core;

    /// <summary>
    /// GattcService
    /// </summary>
    public sealed class GattcService : IGattcService
    {
        /// <summary>
        /// The connection
        /// </summary>
        private IConnection connection;

        /// <summary>
        /// The UUID
        /// </summary>
        private Uuid uuid;

        /// <summary>
        /// The characteristics
        /// </summary>
        private readonly IList<IGattcCharacteristic> characteristics;

        /// <summary>
        /// The attribute handle
        /// </summary>
        private ushort attributeHandle;

        /// <summary>
        /// The end group handle
        /// </summary>
        private ushort endGroupHandle;

        /// <summary>
        /// IsDisposed
        /// </summary>
        private bool isDisposed;

        /// <summary>
        /// Initializes a new instance of the <see cref="GattcService"/> class.
        /// </summary>
        /// <param name="connection">The connection.</param>
        /// <param name="uuid">The UUID.</param>
        /// <param name="attributeHandle">The attribute handle.</param>
        /// <param name="endGroupHandle">The end group handle.</param>
        internal GattcService(BleConnection connection, Uuid uuid, ushort attributeHandle, ushort endGroupHandle)
        {
            // The lookup and add methods check this flag; the Characteristics list itself stays
            // readable after Dispose.
            this.isDisposed = false;

            this.Connection = connection;
            this.Uuid = uuid;
            // Characteristics keep the order they were added in, and Find returns the first match,
            // so with duplicate UUIDs the earliest added wins.
            this.characteristics = new List<IGattcCharacteristic>();
            this.AttributeHandle = attributeHandle;
            this.EndGroupHandle = endGroupHandle;
        }

        /// <summary>
        /// Gets the underlying <see cref="IConnection"/> connection implementation.
        /// </summary>
        /// <value>
        /// The connection.
        /// </value>
        public IConnection Connection
        {
            get
            {
                return this.connection;
            }

            private set
            {
                this.connection = value;
            }
        }

        /// <summary>
        /// Gets the UUID of this <see cref="IGattcService"/> instance.
        /// </summary>
        /// <value>
        /// The UUID.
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
        /// Gets list of characteristics available within the current instance of the <see cref="IGattcService" />. The returned <see cref="IList{T}" /> instance is an arbitrary
        /// one which can be used to iterate over all the characteristics available in the current instance of <see cref="IGattcService" />.
        /// </summary>
        /// <value>
        /// The characteristics.
        /// </value>
        public IList<IGattcCharacteristic> Characteristics
        {
            get
            {
                return this.characteristics;
            }
        }

        /// <summary>
        /// Gets the attribute handle.
        /// </summary>
        /// <value>
        /// The attribute handle.
        /// </value>
        public ushort AttributeHandle
        {
            get
            {
                return this.attributeHandle;
            }

            private set
            {
                this.attributeHandle = value;
            }
        }

        /// <summary>
        /// Gets the end group handle.
        /// </summary>
        /// <value>
        /// The end group handle.
        /// </value>
        public ushort EndGroupHandle
        {
            get
            {
                return this.endGroupHandle;
            }

            private set
            {
                this.endGroupHandle = value;
            }
        }

        #region IGattcService interface implementation

        /// <summary>
        /// Finds the first <see cref="IGattcCharacteristic" /> instance whose <see cref="Uuid" /> defines its uuid. If such an instance does not exist then <c>null</c>
        /// is returned instead.
        /// </summary>
        /// <param name="uuid">The uuid.</param>
        /// <returns></returns>
        public IGattcCharacteristic Find(Uuid uuid)
        {
            this.ThrowIfDisposed();
            // Returns null when nothing matches or the list is empty; duplicates of a UUID beyond
            // the first can only be reached through Characteristics.
            return this.Characteristics.FirstOrDefault(x => x.Uuid.Equals(uuid));
        }
        #endregion

        /// <summary>
        /// Adds the characteristic.
        /// </summary>
        /// <param name="characteristic">The characteristic.</param>
        internal void AddCharacteristic(IGattcCharacteristic characteristic)
        {
            this.ThrowIfDisposed();
            // No duplicate check is made; the same characteristic or UUID can be added more than
            // once.
            this.characteristics.Add(characteristic);
        }

        /// <summary>
        /// Checks for being disposed and throws exception if needed.
        /// </summary>
        private void ThrowIfDisposed()
        {
            if (this.isDisposed)
            {
                throw new ObjectDisposedException("GattcService", "Service object already disposed.");
            }
        }

        /// <summary>
        /// Disposes this instance.
        /// </summary>
        public void Dispose()
        {
            // Dispose only marks this service; it does not dispose its characteristics, which stay
            // subscribed to Softdevice events until each is disposed itself.
            lock (this)
            {
                if (this.isDisposed)
                {
                    return;
                }

                this.isDisposed = true;
            }
        }
    }
}
