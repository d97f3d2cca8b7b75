/*
 * Keeps the list of known bonds in memory and mirrors each bond to its own JSON "*.bond" file in
 * Bondpath, but only when that directory exists. The constructor loads every readable file.
 * StoreBond first removes any bond already matching the address, then adds the new one, writes its
 * file and raises BondAdded through Central.Adapter. DeleteBond removes the bond from the list,
 * deletes its file and raises BondRemoved. Changes to the list and the BondList snapshot take a
 * lock on the list.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using Talralor.BleLibrary.Local;
using Talralor.Bluetooth.Adapter;
using Talralor.Bluetooth.Core;
using Talralor.Bluetooth.Core.Smp;
using Talralor.DotNETLibrary.Log;
using Newtonsoft.Json;
using System.Threading.Tasks;

namespace Talralor.BleLibrary.Nordic.S132v7.Local
{
    internal sealed class BondManager : IBondManager, IDisposable
    {
        private readonly List<Bond> _bonds;
        private readonly ILog _log;

        public ILog Log { get { return _log; } }

        public IEnumerable<IBond> BondList
        {
            get
            {
                lock (_bonds)
                {
                    // A copy is returned so callers can enumerate while bonds are added or
                    // removed.
                    return new List<IBond>(_bonds);
                }
            }
        }

        private Central Central { get; set; }
        public string Bondpath { get; private set; }

        public event EventHandler<BondAddedEventArgs> BondAdded = delegate { };
        public event EventHandler<BondRemovedEventArgs> BondRemoved = delegate { };
        public event EventHandler<BondUpdatedEventArgs> BondUpdated = delegate { };

        public BondManager(Central central, string bondpath)
        {
            _log = LogManager.GetLogger("Talralor.BleLibrary.Nordic.S132v7.Local.BondManager");
            Central = central;
            Bondpath = bondpath;
            _bonds = new List<Bond>();

            Load();
        }

        private void Load()
        {
            if (!IsValidBondpath())
                return;
            try
            {
                foreach (var file in Directory.GetFiles(Bondpath, "*.bond"))
                {
                    try
                    {
                        // Each file is read inside its own try, so a corrupt file is logged and
                        // skipped without stopping the others from loading.
                        var bond = Deserialize(file);
                        bond.Filename = file;
                        _bonds.Add(bond);
                    }
                    catch (Exception ex)
                    {
                        Log.Error("Failed to read bonding file '" + file + "'", ex);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error("Failed to search bonding files", ex);
            }
        }

        public void DeleteBond(IBond bond)
        {
            lock (_bonds)
            {
                // The cast means only Bond instances can be deleted. A bond that is not in the
                // list causes no file deletion and no event.
                if (!_bonds.Remove((Bond)bond))
                    return;
            }
            if (IsValidBondpath())
            {
                try
                {
                    File.Delete(((Bond)bond).Filename);
                }
                catch (Exception ex)
                {
                    Log.Error("Failed to delete bonding file '" + ((Bond)bond).Filename + "'", ex);
                }
            }
            // The event is raised after the file is handled and outside the lock, so handlers see
            // the list without this bond.
            Central.Adapter.TriggerEvent(BondRemoved, this, new BondRemovedEventArgs(bond));
        }

        public async Task DeleteBondAsync(IBond bond)
        {
            // The synchronous delete runs on a thread-pool thread, so file I/O and event dispatch
            // stay off the caller's thread.
            await Task.Run(() => DeleteBond(bond));
        }

        public IBond SearchBond(Talralor.BleLibrary.Remote.BluetoothAddress address)
        {
            return FindBond(BleConverter.ToCoreAddress(address));
        }

        private bool IsValidBondpath()
        {
            return Bondpath != null && Directory.Exists(Bondpath);
        }

        internal void StoreBond(BluetoothAddress address, EncKey localEncKey, EncKey remoteEncKey, IdKey remoteIdKey)
        {
            // Storing a bond for an address that is already known replaces the old bond. The old
            // one goes through DeleteBond, so its file is removed and BondRemoved fires before
            // BondAdded.
            var bond0 = FindBond(address);
            if (null != bond0)
                DeleteBond(bond0);

            var bond = new Bond(address, address.ToString(Endianness.LittleEndian), localEncKey, remoteEncKey, remoteIdKey);
            lock (_bonds)
            {
                _bonds.Add(bond);
            }
            if (IsValidBondpath())
            {
                try
                {
                    // Filename is set only after the write succeeds. If writing fails, the bond
                    // stays in memory for this session but has no file.
                    var filename = Path.Combine(Bondpath, GetBondingFilename());
                    Serialize(filename, bond);
                    bond.Filename = filename;
                }
                catch (Exception ex)
                {
                    Log.Warn("Failed to store bonding information", ex);
                }
            }
            Central.Adapter.TriggerEvent(BondAdded, this, new BondAddedEventArgs(bond));
        }

        internal Bond FindBond(BluetoothAddress address)
        {
            foreach (var bond in _bonds)
            {
                // Public and static random addresses must equal the stored address. A resolvable
                // private address matches when it resolves against a bond's peer IRK. Any other
                // address type matches no bond.
                switch (address.Type)
                {
                    case BluetoothAddressType.Public:
                    case BluetoothAddressType.StaticRandom:
                        if (address.Equals(bond.Address))
                            return bond;
                        break;

                    case BluetoothAddressType.ResolvablePrivate:
                        if (bond.PeerIdKey != null && Talralor.Bluetooth.Core.Utility.AddressResolve(address, bond.PeerIdKey.IdInfo))
                            return bond;
                        break;
                }
            }
            return null;
        }

        private string GetBondingFilename()
        {
            // The name comes from the local time down to milliseconds; it does not depend on the
            // peer address.
            return "bonding_" + DateTime.Now.ToString("yyyyMMdd_HHmmssfff") + ".bond";
        }

        public void Dispose()
        {
        }

        private Bond Deserialize(string file)
        {
            Bond bond = null;
            using (var sr = File.OpenText(file))
            {
                var serializer = new JsonSerializer()
                {
                    Formatting = Formatting.Indented
                };
                bond = (Bond)serializer.Deserialize(sr, typeof(Bond));
            }
            // Records without a stored address take the identity address from the peer's identity
            // key.
            if (bond.Address == null && bond.PeerIdKey != null)
                bond.Address = bond.PeerIdKey.IdAddrInfo;
            return bond;
        }

        private void Serialize(string file, Bond bond)
        {
            using (var sw = File.CreateText(file))
            {
                var serializer = new JsonSerializer()
                {
                    Formatting = Formatting.Indented
                };
                serializer.Serialize(sw, bond);
            }
        }
    }
}
