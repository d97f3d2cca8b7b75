namespace Talralor.Bluetooth.Connectivity.Adapter.S132v7
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Talralor.Bluetooth.Adapter;
    using Talralor.Bluetooth.Core;

    /// <summary>
    /// ServiceTable
    /// </summary>
    public sealed class GattcServiceTable : IGattcServiceTable
    {
        /// <summary>
        /// The connection
        /// </summary>
        private IConnection connection;

        /// <summary>
        /// The services
        /// </summary>
        private readonly IList<IGattcService> services;

        /// <summary>
        /// The is disposed
        /// </summary>
        private bool isDisposed;

        /// <summary>
        /// Initializes a new instance of the <see cref="GattcServiceTable"/> class.
        /// </summary>
        /// <param name="connection">The connection.</param>
        internal GattcServiceTable(BleConnection connection)
        {
            this.isDisposed = false;

            this.Connection = connection;
            this.services = new List<IGattcService>();
        }

        /// <summary>
        /// Gets the underlying <see cref="IConnection"/> connection implementation.
        /// </summary>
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
        /// Gets the list of all discovered <see cref="IGattcService" /> implementations stored in this <see cref="IGattcServiceTable">service table</see>
        /// </summary>
        /// <value>
        /// The service.
        /// </value>
        public IList<IGattcService> Services
        {
            get
            {
                return this.services;
            }
        }

        #region IGattcServiceTable implementation
        /// <summary>
        /// Finds the first <see cref="IGattcService" /> instance whose <see cref="IGattcService.Uuid" /> defines its uuid. If such an instance does not exist then <c>null</c>
        /// is returned instead.
        /// </summary>
        /// <param name="uuid">The uuid.</param>
        /// <returns></returns>
        public IGattcService Find(Uuid uuid)
        {
            this.ThrowIfDisposed();
            // Returns the first service with the UUID in insertion order, or null if none matches.
            return this.Services.FirstOrDefault(x => x.Uuid.Equals(uuid));
        }
        #endregion

        /// <summary>
        /// Adds the service.
        /// </summary>
        /// <param name="service">The service.</param>
        internal void AddService(IGattcService service)
        {
            this.ThrowIfDisposed();
            // Services are appended without a duplicate check; Find then prefers the one added
            // first.
            this.services.Add(service);
        }

        /// <summary>
        /// Checks for being disposed and throws exception if needed.
        /// </summary>
        private void ThrowIfDisposed()
        {
            if (this.isDisposed)
            {
                throw new ObjectDisposedException("GattcServiceTable", "ServiceTable object already disposed.");
            }
        }

        /// <summary>
        /// Disposes this instance.
        /// </summary>
        public void Dispose()
        {
            lock (this)
            {
                if (this.isDisposed)
                {
                    return;
                }

                // The flag is set under the lock before the services are disposed, so a second
                // Dispose returns without disposing them again.
                this.isDisposed = true;
            }

            // dispose of all attached services
            foreach (IGattcService service in this.Services)
            {
                service.Dispose();
            }
        }
    }
}
