/*
 * Process-wide registry holding one implementation per contract type, reached through the static
 * Instance.
 */
using System;
using System.Collections.Generic;

namespace Applications.Shared.ViewModel
{
    public class ServiceContainer
    {
        public static readonly ServiceContainer Instance = new ServiceContainer();

        private readonly Dictionary<Type, object> _dictionary;
        private readonly Object _syncObject;

        private ServiceContainer()
        {
            _dictionary = new Dictionary<Type, object>();
            _syncObject = new Object();
        }


        /// <summary>
        /// Keyed by the generic argument, not the runtime type: a repeat call replaces the entry,
        /// and an object added as an interface is found only through that interface.
        /// </summary>
        public void AddService<TServiceContract>(TServiceContract implementation) where TServiceContract : class
        {
            lock (_syncObject)
                _dictionary[typeof(TServiceContract)] = implementation;
        }


        /// <summary>
        /// Returns null when nothing is registered for the contract.
        /// </summary>
        public TServiceContract GetService<TServiceContract>() where TServiceContract : class
        {
            lock (_syncObject)
            {
                object service;
                _dictionary.TryGetValue(typeof(TServiceContract), out service);
                return service as TServiceContract;
            }
        }
    }
}
