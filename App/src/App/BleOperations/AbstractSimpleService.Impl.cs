/*
 * Keeps a service's characteristics in an insertion-ordered list that derived services fill
 * through AddCharacteristic and callers search by UUID. Lookups return the first match or null, so
 * a UUID added twice resolves to the earlier entry. ReleaseCharacteristics disposes and empties
 * the list, while Dispose disposes the entries but leaves them listed.
 */
using System.Collections.Generic;
using System.Linq;
using Talralor.BleLibrary;
using Talralor.BleLibrary.Service;
using Talralor.DotNETLibrary.Log;
namespace App.BleOperations
{
    internal class BleService : IService
    {
        /// <summary>
        /// Protected, so only derived services construct it, and the list starts empty.
        /// </summary>
        protected BleService(Talralor.BleLibrary.Uuid uuid)
        {
            characteristics = new System.Collections.Generic.List<Talralor.BleLibrary.Service.ICharacteristic>();
            Uuid = uuid;
        }
        internal void AddCharacteristic(Talralor.BleLibrary.Service.ICharacteristic characteristic) => characteristics.Add(characteristic);
        internal void ReleaseCharacteristics()
        {
            foreach (Talralor.BleLibrary.Service.ICharacteristic characteristic in Characteristics)
            {
                characteristic.Dispose();
            }
            characteristics.Clear();
        }
        public override string ToString() => string.Format(StringTable.GetString(4984), Uuid);
        public Talralor.BleLibrary.Uuid Uuid { get; private set; }
        public IEnumerable<ICharacteristic> Characteristics => characteristics;
        public ICharacteristic GetCharacteristic(string uuid)
        {
            // Any exception raised while building the Uuid from the text, or during the lookup, is
            // swallowed and reported as null, just like having no match.
            try { return GetCharacteristic(new Uuid(uuid)); }
            catch(System.Exception) {}
            return null;
        }
        public ICharacteristic GetCharacteristic(Talralor.BleLibrary.Uuid uuid)
        {
            var matches = Characteristics.Where(c => c.Uuid == uuid).Select(c => c);
            if (matches.Count() != 0) return matches.First();
            return null;
        }
        public virtual void Dispose()
        {
            foreach (var c in characteristics) c.Dispose();
        }
        protected static readonly ILog Logger = LogManager.GetLogger(typeof(BleService));
        private readonly List<ICharacteristic> characteristics;
    }
}
