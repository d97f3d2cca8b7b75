using System;
using System.Collections.Generic;

namespace Applications.Shared.ViewModel
{
    /// <summary>
    /// Object <see cref="ServiceContainer.Instance">Instance</see> of this class implements the service container pattern.
    /// This object is used to register and aquire services analogical to IoC.
    /// </summary>
    public class ServiceContainer
    {
        /// <summary>
        /// The shared service container object.
        /// </summary>
        public static readonly ServiceContainer Instance = new ServiceContainer();

        private readonly Dictionary<Type, Object> services;

        private readonly Object lockServices;

        private ServiceContainer()
        {
            this.services = new Dictionary<Type, Object>();
            this.lockServices = new Object();
        }

        /// <summary>
        /// Method to add a service onto the service container.
        /// </summary>
        /// <typeparam name="TServiceContract">Type of the service interface.</typeparam>
        /// <param name="implementation">The interface object of the service to be added.</param>
        public void AddService<TServiceContract>(TServiceContract implementation) where TServiceContract : class
        {
            // Dictionary is not safe for concurrent reads and writes, so every access goes through
            // this lock.
            lock (this.lockServices)
            {
                // Assigning through the indexer replaces any earlier registration for the same
                // contract type instead of throwing.
                this.services[typeof(TServiceContract)] = implementation;
            }
        }

        /// <summary>
        /// Method to get a service object from the service container.
        /// </summary>
        /// <typeparam name="TServiceContract"> The service interface type.</typeparam>
        /// <returns><see cref="TServiceContract">TServiceContract</see> object instance.</returns>
        public TServiceContract GetService<TServiceContract>() where TServiceContract : class
        {
            lock (this.lockServices)
            {
                Object service;
                // The TryGetValue result is ignored: for an unregistered type the out value stays
                // null, so callers get null rather than an exception.
                this.services.TryGetValue(typeof(TServiceContract), out service);
                return service as TServiceContract;
            }
        }
    }
}
