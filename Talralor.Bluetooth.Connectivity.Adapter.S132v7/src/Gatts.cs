namespace Talralor.Bluetooth.Connectivity.Adapter.S132v7
{
    using System.Collections.Generic;
    using System.Linq;

    using Talralor.Bluetooth.Adapter;
    using Talralor.Bluetooth.Core;
    using Talralor.Bluetooth.Connectivity.S132v7;
    using System;
    using Talralor.DotNETLibrary.Log;
    using Talralor.DotNETLibrary.Utility;

    /// <summary>
    /// Gatts
    /// </summary>
    public sealed class Gatts : IGatts
    {
        /// <summary>
        /// The adapter
        /// </summary>
        private readonly IAdapter adapter;

        /// <summary>
        /// The services
        /// </summary>
        private readonly IList<IGattsService> services;

        /// <summary>
        /// The log
        /// </summary>
        private readonly ILog log;

        /// <summary>
        /// The characteristic value
        /// </summary>
        private List<GattsCharacteristicValue> characteristicValue;

        /// <summary>
        /// Initializes a new instance of the <see cref="Gatts"/> class.
        /// </summary>
        /// <param name="adapter">The adapter.</param>
        internal Gatts(IAdapter adapter)
        {
            this.adapter = adapter;
            this.services = new List<IGattsService>();
            // The log field is never assigned in this class, so Log returns null.
            this.CharacteristicValue = new List<GattsCharacteristicValue>();
        }

        /// <summary>
        /// Gets the underlying <see cref="IAdapter"/> implementation.
        /// </summary>
        /// <value>
        /// The adapter.
        /// </value>
        public IAdapter Adapter
        {
            get
            {
                return this.adapter;
            }
        }

        /// <summary>
        /// Gets a collection of services offered by the current <see cref="IGatts" /> implementation.
        /// </summary>
        /// <value>
        /// The services.
        /// </value>
        public IList<IGattsService> Services
        {
            get
            {
                return this.services;
            }
        }

        /// <summary>
        /// Gets the log.
        /// </summary>
        /// <value>
        /// The log.
        /// </value>
        public ILog Log
        {
            get
            {
                return this.log;
            }
        }

        /// <summary>
        /// Gets or sets the characteristic value.
        /// </summary>
        /// <value>
        /// The characteristic value.
        /// </value>
        private List<GattsCharacteristicValue> CharacteristicValue
        {
            get
            {
                return this.characteristicValue;
            }

            set
            {
                this.characteristicValue = value;
            }
        }

        /// <summary>
        /// Gets the Softdevice instance.
        /// </summary>
        private ISoftdevice Softdevice
        {
            get
            {
                return ((Adapter)this.Adapter).Softdevice;
            }
        }

        /// <summary>
        /// Adds service to GATT server services definitions. This is an extended version of <see cref="IGatts.Add(Uuid)" />.
        /// </summary>
        /// <param name="uuid">The uuid.</param>
        /// <returns></returns>
        public IGattsService Add(Uuid uuid)
        {
            // Services are only appended; a second service with the same UUID is added too and
            // Find returns the first.
            var serviceImpl = new GattsService(this.Adapter, uuid);
            this.Services.Add(serviceImpl);
            return serviceImpl;
        }

        /// <summary>
        /// Finds <see cref="IGattsService"/> instance having specified uuid.
        /// </summary>
        /// <param name="uuid">The uuid.</param>
        /// <returns></returns>
        public IGattsService Find(Uuid uuid)
        {
            return this.Services.FirstOrDefault(x => x.Uuid.Equals(uuid));
        }

        /// <summary>
        /// Finds the characteristic by value handle.
        /// </summary>
        /// <param name="hvalue">The handle value.</param>
        /// <returns></returns>
        private GattsCharacteristicValue FindCharacteristic(ushort hvalue)
        {
            // Linear search by value handle; returns the first match, or null when no entry has
            // that handle.
            foreach (var cahracteristic in this.CharacteristicValue)
            {
                if (cahracteristic.HandleValue == hvalue)
                {
                    return cahracteristic;
                }
            }

            return null;
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            // Only the services are disposed; the list of characteristic values is left as it is.
            foreach (IGattsService service in this.Services)
            {
                service.Dispose();
            }
        }
    }
}
