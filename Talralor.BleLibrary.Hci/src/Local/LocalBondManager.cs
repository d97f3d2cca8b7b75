using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Talralor.BleLibrary.Local;
using Talralor.Bluetooth.Core.Smp;
using Talralor.DotNETLibrary.Utility;
using BleAddress = Talralor.BleLibrary.Remote.BluetoothAddress;
using BleAddressType = Talralor.BleLibrary.Remote.BluetoothAddressType;

namespace Talralor.BleLibrary.Hci.Local
{
    /// <summary>
    /// The bonds of a central, kept under the bond manager's ID: centrals opened with the same ID
    /// (by default the HCI adapter's MAC address) share them for the life of the process.
    /// </summary>
    internal sealed class LocalBondManager : IBondManager
    {
        private static readonly Dictionary<string, List<Bond>> store = new Dictionary<string, List<Bond>>();

        private readonly List<Bond> bonds;

        public string Id { get; }

        public event EventHandler<BondAddedEventArgs> BondAdded = delegate { };
        public event EventHandler<BondRemovedEventArgs> BondRemoved = delegate { };
        public event EventHandler<BondUpdatedEventArgs> BondUpdated = delegate { };

        internal LocalBondManager(Central central, string bondManagerId)
        {
            Id = bondManagerId ?? central.HostAdapter.LocalAddress.ToString();
            lock (store)
            {
                if (!store.TryGetValue(Id, out bonds))
                    store.Add(Id, bonds = new List<Bond>());
            }
        }

        public IEnumerable<IBond> BondList
        {
            get
            {
                lock (bonds)
                    return new List<IBond>(bonds);
            }
        }

        public void DeleteBond(IBond bond)
        {
            lock (bonds)
            {
                if (!bonds.Remove(bond as Bond))
                    return;
            }
            BondRemoved.TriggerEvent(this, new BondRemovedEventArgs(bond));
        }

        public Task DeleteBondAsync(IBond bond)
        {
            return Task.Run(() => DeleteBond(bond));
        }

        /// <summary>
        /// A resolvable private address matches the bond whose identity key resolves it; any other
        /// address matches by value.
        /// </summary>
        public IBond SearchBond(BleAddress address)
        {
            lock (bonds)
            {
                if (address.Type == BleAddressType.RandomResolvable)
                {
                    Talralor.Bluetooth.Core.BluetoothAddress coreAddress = AddressConverter.Convert(address);
                    return bonds.FirstOrDefault(bond => bond.PeerIdKey != null && Talralor.Bluetooth.Core.Utility.AddressResolve(coreAddress, bond.PeerIdKey.IdInfo));
                }
                return bonds.FirstOrDefault(bond => bond.Address.Equals(address));
            }
        }

        /// <summary>
        /// A new pairing with a bonded peripheral replaces its bond.
        /// </summary>
        internal Bond StoreBond(BleAddress address, EncKey localEncKey, EncKey peerEncKey, IdKey peerIdKey)
        {
            Bond bond = new Bond(address, localEncKey, peerEncKey, peerIdKey);
            Bond old;
            lock (bonds)
            {
                old = (Bond)SearchBond(address);
                if (old != null)
                    bonds.Remove(old);
                bonds.Add(bond);
            }

            if (old != null)
                BondUpdated.TriggerEvent(this, new BondUpdatedEventArgs(bond));
            else
                BondAdded.TriggerEvent(this, new BondAddedEventArgs(bond));
            return bond;
        }

        public void Dispose()
        {
        }
    }
}
