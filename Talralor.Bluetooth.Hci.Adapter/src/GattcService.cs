/*
 * Holds one remote GATT service found on an HCI connection: its UUID, its attribute handle and end
 * group handle, and the characteristics added through the internal AddCharacteristic. Find
 * performs a linear search of that list by UUID. After Dispose, both Find and AddCharacteristic
 * throw ObjectDisposedException.
 */
namespace Talralor.Bluetooth.Hci.Adapter
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Talralor.Bluetooth.Adapter;
    using Talralor.Bluetooth.Core;

    /// <summary>GATT client service implementation.</summary>
    public sealed class GattcService : IGattcService, IDisposable
    {
        #region public

        private IConnection connection;

        private Uuid uuid;

        /// <summary>
        /// Created empty in the constructor and filled only through AddCharacteristic. The public
        /// getter returns this same list and does not check whether the service is disposed.
        /// </summary>
        private readonly IList<IGattcCharacteristic> characteristics;

        private ushort attributeHandle;

        private ushort endGroupHandle;

        private bool disposed = false;

        /// <inheritdoc />
        public IConnection Connection
        {
            get { return this.connection; }
            private set { this.connection = value; }
        }

        /// <inheritdoc />
        public Uuid Uuid
        {
            get { return this.uuid; }
            private set { this.uuid = value; }
        }

        /// <inheritdoc />
        public IList<IGattcCharacteristic> Characteristics
        {
            get { return this.characteristics; }
        }

        /// <inheritdoc />
        public ushort AttributeHandle
        {
            get { return this.attributeHandle; }
            private set { this.attributeHandle = value; }
        }

        /// <inheritdoc />
        public ushort EndGroupHandle
        {
            get { return this.endGroupHandle; }
            private set { this.endGroupHandle = value; }
        }

        #endregion
        #region internal & private

        internal GattcService(HciConnection connection, Uuid uuid, ushort attributeHandle, ushort endGroupHandle)
        {
            this.Connection = connection;
            this.Uuid = uuid;
            this.characteristics = new List<IGattcCharacteristic>();
            this.AttributeHandle = attributeHandle;
            this.EndGroupHandle = endGroupHandle;
        }

        #endregion

        #region IGattcService

        /// <inheritdoc />
        public IGattcCharacteristic Find(Uuid uuid)
        {
            this.CheckDisposed();
            // Returns the first characteristic in insertion order whose UUID is equal, or null
            // when none matches.
            return this.Characteristics.FirstOrDefault(c => c.Uuid.Equals(uuid));
        }

        #endregion

        #region internal

        internal void AddCharacteristic(IGattcCharacteristic characteristic)
        {
            this.CheckDisposed();
            // There is no duplicate check, so adding a characteristic whose UUID is already
            // present keeps both, but Find returns only the earlier one.
            this.Characteristics.Add(characteristic);
        }

        #endregion

        #region private

        private void CheckDisposed()
        {
            if (this.disposed)
            {
                throw new ObjectDisposedException("GattcService", "Service object already disposed.");
            }
        }

        #endregion

        #region IDisposable

        /// <inheritdoc />
        public void Dispose()
        {
            // consider that this is a re-entrant function
            lock (this)
            {
                if (this.disposed)
                {
                    return;
                }

                // Only the flag changes; this method does not dispose the characteristics in the
                // list.
                this.disposed = true;
            }
        }

        #endregion
    }
}
