using System;
using System.Collections.Generic;
using System.Linq;
using Talralor.BleLibrary.Service;
using Talralor.DotNETLibrary.Log;

namespace Talralor.BleLibrary.Hci.Service
{
    /// <summary>
    /// Shared logic for services: the characteristic list, lookup by UUID and disposal.
    /// </summary>
    internal abstract class ServiceBase : IService, IDisposable
    {
        private readonly List<ICharacteristic> characteristics = new List<ICharacteristic>();
        private readonly ILog log;

        protected ServiceBase(Uuid uuid, string logPrefix)
        {
            log = LogManager.GetLogger(string.Format("{0} [{1}]", logPrefix, uuid));
            Uuid = uuid;
        }

        public Uuid Uuid { get; private set; }

        public IEnumerable<ICharacteristic> Characteristics => characteristics;

        public ILog Log => log;

        internal void AddCharacteristic(ICharacteristic characteristic)
        {
            characteristics.Add(characteristic);
        }

        public override string ToString()
        {
            return string.Format("UUID:{0}", Uuid);
        }

        /// <summary>
        /// A string that does not parse as a UUID gives null, as no match does.
        /// </summary>
        public ICharacteristic GetCharacteristic(string uuid)
        {
            try
            {
                return GetCharacteristic(new Uuid(uuid));
            }
            catch (Exception)
            {
                return null;
            }
        }

        public ICharacteristic GetCharacteristic(Uuid uuid)
        {
            return characteristics.FirstOrDefault(characteristic => characteristic.Uuid == uuid);
        }

        public virtual void Dispose()
        {
            foreach (ICharacteristic characteristic in characteristics)
                characteristic.Dispose();
        }
    }
}
