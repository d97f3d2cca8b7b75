/*
 * Keeps pairing keys per Bluetooth address. Add stores the local and peer encryption keys and the
 * peer identity key, and Search looks a record up by address. An internal folder interface lists,
 * writes and erases DeviceRecord entries.
 */
using System.Collections.Generic;
using Talralor.Bluetooth.Core;
using Talralor.Bluetooth.Core.Smp;

namespace Talralor.Bluetooth.Adapter
{
    public interface IDeviceDatabase
    {
        void Add(BluetoothAddress address, EncKey localEncKey, EncKey peerEncKey, IdKey peerIdKey);
        IDeviceRecord Search(BluetoothAddress address);
    }

    public interface IDeviceRecord
    {
        BluetoothAddress Address { get; }
        EncKey LocalEncKey { get; }
        EncKey PeerEncKey { get; }
        IdKey PeerIdKey { get; }
    }

    internal interface IDeviceDatabaseStorageFolder
    {
        IReadOnlyList<DeviceRecord> GetAllRecords();
        void WriteRecord(DeviceRecord record);
        void EraseRecord(DeviceRecord record);
        void EraseAllRecords();
    }
}
