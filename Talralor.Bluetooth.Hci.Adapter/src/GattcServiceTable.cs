/*
 * Keeps the list of remote GATT services for one HCI connection. The list is filled through the
 * internal AddService and searched by UUID with Find. Dispose marks the table disposed and then
 * disposes every service in the list.
 */
namespace Talralor.Bluetooth.Hci.Adapter
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Talralor.Bluetooth.Adapter;
    using Talralor.Bluetooth.Core;

    /// <summary>GATT client service table implementation.</summary>
    public sealed class GattcServiceTable : IGattcServiceTable, IDisposable
    {
        #region public

        private IConnection connection;

        private readonly IList<IGattcService> services;

        private bool disposed = false;

        /// <inheritdoc />
        public IConnection Connection
        {
            get { return this.connection; }
            private set { this.connection = value; }
        }

        /// <inheritdoc />
        public IList<IGattcService> Services
        {
            get { return this.services; }
        }

        #endregion
        #region internal & private

        internal GattcServiceTable(HciConnection connection)
        {
            this.Connection = connection;
            this.services = new List<IGattcService>();
        }

        #endregion

        #region IGattcServiceTable

        /// <inheritdoc />
        public IGattcService Find(Uuid uuid)
        {
            this.CheckDisposed();
            // Linear search in insertion order, returning null when no service has an equal UUID.
            return this.Services.FirstOrDefault(s => s.Uuid.Equals(uuid));
        }

        #endregion

        #region internal

        internal void AddService(IGattcService service)
        {
            this.CheckDisposed();
            // Appends without checking whether a service with the same UUID is already present.
            this.Services.Add(service);
        }

        #endregion

        #region private

        private void CheckDisposed()
        {
            if (this.disposed)
            {
                throw new ObjectDisposedException("GattcServiceTable", "ServiceTable object already disposed.");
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

                this.disposed = true;
            }

            // Runs outside the lock, but only on the first call. Each service is cast to
            // IDisposable, so a service that lacks the interface throws InvalidCastException, and
            // the services after it are not disposed.
            foreach (var service in this.Services)
            {
                ((IDisposable)service).Dispose();
            }
        }

        #endregion
    }
}
