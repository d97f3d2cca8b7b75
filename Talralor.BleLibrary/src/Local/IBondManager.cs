/*
 * Exposes the bond list with added, removed and updated events, deletion in blocking and Task
 * forms, and lookup of an IBond by BluetoothAddress.
 */
using Talralor.BleLibrary.Remote;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Talralor.BleLibrary.Local
{
    public interface IBondManager : IDisposable
    {
        IEnumerable<IBond> BondList { get; }

        event EventHandler<BondAddedEventArgs> BondAdded;

        event EventHandler<BondRemovedEventArgs> BondRemoved;

        event EventHandler<BondUpdatedEventArgs> BondUpdated;

        void DeleteBond(IBond bond);

        Task DeleteBondAsync(IBond bond);

        IBond SearchBond(BluetoothAddress address);
    }
}
