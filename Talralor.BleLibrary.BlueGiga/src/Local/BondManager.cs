/*
 * Keeps a local list of bonds that mirrors the dongle. The constructor subscribes to the host's
 * bond status events and queues a get-bonds command. Each bonding result then reaches OnBonded,
 * which updates the entry with the same index or appends a new one. DeleteBond removes the local
 * entry first, then queues the delete command, then raises BondRemoved. Both changes run under a
 * lock on the list.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Talralor.BleLibrary.Local;
using Talralor.BleLibrary.BlueGiga.BGAPI.BLE.Events.SM;
using Talralor.BleLibrary.Remote;
using Talralor.DotNETLibrary.Log;

namespace Talralor.BleLibrary.BlueGiga.Local
{
	internal sealed class BondManager : IBondManager, IDisposable
	{
		private readonly List<Bond> mBondList;
		private Central mCentral;
		private readonly ILog mLog;
		
		#region IBondManager Members
		public ILog Log
		{
			get { return mLog; }
		}

		public IEnumerable<IBond> BondList
		{
			get
			{
				lock (mBondList)
				{
					// Callers get a copy, so they can enumerate it while OnBonded or DeleteBond
					// change the list.
					return new List<IBond>(mBondList);
				}
			}
		}
		#endregion

		private Central Central
		{
			get { return mCentral; }
			set { mCentral = value; }
		}

		public event EventHandler<BondAddedEventArgs> BondAdded;
		public event EventHandler<BondRemovedEventArgs> BondRemoved;
		public event EventHandler<BondUpdatedEventArgs> BondUpdated;

		public BondManager(Central parent)
		{
			mLog = LogManager.GetLogger("Talralor.BleLibrary.BlueGiga.Local.BondManager");

			Central = parent;
			mBondList = new List<Bond>();
			// Subscribed before the request below is queued, so its replies are handled by
			// OnBonded.
			Central.BGAPIHostInternal.BondStatus += new BondStatusEventHandler(OnBonded);

			//get list of already-stored bonds
			Central.EnqueuePacket(Central.BGAPIHostInternal.BuildGetBondsCommand(), true);
		}

		public void DeleteBond(IBond bond)
		{
			lock (mBondList)
			{
				// A bond that is not in the list sends no command and raises no event.
				if (!mBondList.Remove((Bond) bond))
				{
					return;
				}
			}
			Central.EnqueuePacket(Central.BGAPIHostInternal.BuildDeleteBondingCommand(((Bond) bond).Index), true);
			Central.Adapter.TriggerEvent(BondRemoved, this, new BondRemovedEventArgs(bond));
		}

		public async Task DeleteBondAsync(IBond bond)
		{
			await Task.Run(() => DeleteBond(bond));
		}

		public IBond SearchBond(BluetoothAddress address)
		{
			throw new NotSupportedException("The BlueGiga/SiliconLabs dongle doesn't support bond search.");
		}

		public void Dispose()
		{
			// Removing with a new delegate instance works because delegate equality compares
			// target and method.
			Central.BGAPIHostInternal.BondStatus -= new BondStatusEventHandler(OnBonded);
		}

		/// <summary>
		/// Takes no lock itself; OnBonded calls it while holding the mBondList lock.
		/// </summary>
		internal Bond FindBond(byte index)
		{
			foreach (var bond in mBondList)
			{
				if (bond.Index == index)
				{
					return bond;
				}
			}
			return null;
		}

		private void OnBonded(object sender, BondingResultEvent eventArgs)
		{
			Bond bond = null;

			lock (mBondList)
			{
				bond = FindBond(eventArgs.Bond);
				if (bond != null)
				{
					// Mitm arrives as a number, and any nonzero value counts as true.
					bond.Update(eventArgs.Mitm != 0, eventArgs.KeySize);
					Central.Adapter.TriggerEvent(BondUpdated, this, new BondUpdatedEventArgs(bond));
					return;
				}

				bond = new Bond(eventArgs.Bond, eventArgs.Mitm != 0, eventArgs.KeySize);
				mBondList.Add(bond);
				Central.Adapter.TriggerEvent(BondAdded, this, new BondAddedEventArgs(bond));
			}
		}
	}
}
