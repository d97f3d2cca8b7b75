/*
 * Holds one process-wide registry that maps a contract type to a single implementation. A lock
 * guards it so threads can register and look up services concurrently.
 */
using System.Collections.Generic;

namespace Applications.Shared.ViewModel
{
    public class ServiceContainer
    {
        public static readonly ServiceContainer Instance = new ServiceContainer();

        private readonly Dictionary<System.Type, object> m_ServiceTypes = new Dictionary<System.Type, object>();
        private readonly object m_Lock = new object();

        private ServiceContainer()
        {
            // singleton
        }

        public void AddService<TServiceContract>(TServiceContract implementation) where TServiceContract : class
        {
            lock (m_Lock)
            {
                // Keyed by the generic argument, not the object's runtime type, so registering the
                // same contract again replaces the earlier entry.
                m_ServiceTypes[typeof(TServiceContract)] = implementation;
            }
        }

        public TServiceContract GetService<TServiceContract>() where TServiceContract : class
        {
            lock (m_Lock)
            {
                m_ServiceTypes.TryGetValue(typeof(TServiceContract), out object service);
                // Yields null when nothing is registered for the contract.
                return service as TServiceContract;
            }
        }
    }
}
