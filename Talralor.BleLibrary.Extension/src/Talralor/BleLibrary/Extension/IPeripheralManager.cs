/*
 * Declares a disposable collection of managed peripherals, filled by scanning or by Add and
 * Remove, searched by Uuid, and emptied by Clear. Events announce additions, removals, and
 * Bluetooth being switched off or on. Settings cover the Uuid filter and the timeout for invisible
 * peripherals.
 */
using System;
using System.Collections.Generic;
using Talralor.BleLibrary.Remote;

namespace Talralor.BleLibrary.Extension
{
    public interface IPeripheralManager<TPeripheral> : IDisposable where TPeripheral : IManagedPeripheral
    {
        bool IsScanning { get; }
        Uuid[] UuidFilter { get; set; }
        int PeripheralInvisibleTimeout { get; set; }
        /// <summary>
        /// Decides whether a peripheral is disposed when it leaves the collection.
        /// </summary>
        bool DisposePeripheralOnRemove { get; set; }
        bool UpdateNameByAdvertisedData { get; set; }
        /// <summary>
        /// There are two separate flags, and the interface does not require them to be opposites.
        /// </summary>
        bool IsBluetoothDisabled { get; }
        bool IsBluetoothEnabled { get; }
        IEnumerable<TPeripheral> Peripherals { get; }
        bool IsDisposed { get; }

        event EventHandler<PeripheralAddedEventArgs<TPeripheral>> PeripheralAdded;
        event EventHandler<PeripheralRemovedEventArgs<TPeripheral>> PeripheralRemoved;
        event EventHandler BluetoothDisabled;
        event EventHandler BluetoothEnabled;

        void Clear();
        void Add(TPeripheral peripheral);
        void Remove(TPeripheral peripheral);
        void Remove(IEnumerable<TPeripheral> peripheralsToRemove);
        TPeripheral Find(Uuid uuid);
        void StartScan();
        void StopScan();
    }
}
