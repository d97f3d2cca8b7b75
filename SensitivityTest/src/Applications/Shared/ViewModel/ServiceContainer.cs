/*
 * A single process-wide registry that maps a contract type to one implementation object.
 * GetService looks up the same type that AddService stored and returns null when nothing is
 * registered for it.
 */
using System;
using System.Collections.Generic;

namespace Applications.Shared.ViewModel
{
    public class ServiceContainer
    {
        public static readonly ServiceContainer Instance = new ServiceContainer();

        private readonly  Dictionary<Type, Object> _services;
        private readonly Object _lock;

        private ServiceContainer()
        {
            _services = new Dictionary<Type, Object>();
            _lock = new Object();
        }

        /// <summary>
        /// The key is the generic argument, so an implementation registered with an inferred
        /// concrete type is stored under that concrete type, not under its interface. A second
        /// registration for the same type replaces the first.
        /// </summary>
        public void AddService<TServiceContract>(TServiceContract  implementation) where TServiceContract : class
        {
            lock (_lock)
                _services[typeof(TServiceContract)] = implementation;
        }

        public TServiceContract  GetService<TServiceContract>() where TServiceContract : class
        {
            // Both methods lock the same object, so registrations and lookups from different
            // threads never touch the dictionary at the same time.
            lock (_lock)
            {
                Object service;

                _services.TryGetValue(typeof(TServiceContract), out service);

                return service as TServiceContract;
            }
        }
    }
}
