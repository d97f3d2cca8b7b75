/*
 * Keeps the bonding records of remote devices in an in-memory list and, when a storage folder is
 * given, mirrors every change to that folder. The list is loaded once from the folder in the
 * constructor. Add, Remove and Clear change the list first, then the folder, and then raise
 * DeviceRecordAdded, DeviceRecordUpdated or DeviceRecordRemoved. Search is the lookup behind both
 * Add and Remove(address): public and static addresses are matched against a record's identity
 * address, and private ones are resolved with the record's identity resolving key. The list object
 * itself serves as the lock.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Talralor.Bluetooth.Core;
using Talralor.Bluetooth.Core.Smp;
using Talralor.DotNETLibrary.Log;
using Talralor.DotNETLibrary.Utility;

namespace Talralor.Bluetooth.Adapter
{
    // ##### SHORT DESCRIPTION #####
    // The DeviceDatabase stores data, which are needed to reestablish a secure 
    // connection to a already bonded remote device. This includes as minimum the
    // Ltk, Ediv, Rand and the remote address.
    // After a successful bonding procedure all needed data is translated into the
    // DeviceRecord and is added to the DeviceDatabase using the Add method where
    // it is stored in volatile memory and - if a DeviceDatabaseStorageFolder is 
    // configured - additionally in the specified folder.
    public class DeviceDatabase : IDeviceDatabase
    {
        /// <summary>
        /// Each event starts with an empty handler, so the field is never null when the event is
        /// raised.
        /// </summary>
        public event EventHandler<DeviceRecordAddedEventArgs> DeviceRecordAdded = delegate { };
        public event EventHandler<DeviceRecordRemovedEventArgs> DeviceRecordRemoved = delegate { };
        public event EventHandler<DeviceRecordUpdatedEventArgs> DeviceRecordUpdated = delegate { };

        private readonly List<DeviceRecord> _recordList;
        protected List<DeviceRecord> RecordList
        {
            get
            {
                return _recordList;
            }
        }

        private readonly IDeviceDatabaseStorageFolder _storageFolder;
        internal IDeviceDatabaseStorageFolder StorageFolder
        {
            get
            {
                return _storageFolder;
            }
        }

        /// <summary>
        /// This wraps the live list instead of copying it, so later adds and removes show through
        /// the returned view. The lock covers only the wrapping, not later reads through the view.
        /// </summary>
        public IReadOnlyList<DeviceRecord> Records
        {
            get
            {
                lock (RecordList)
                {
                    return new ReadOnlyCollection<DeviceRecord>(RecordList);
                }
            }
        }

        private readonly ILog _log;
        public ILog Log
        {
            get
            {
                return _log;
            }
        }

        /// <summary>
        /// The cast picks the internal overload, since a bare null would be ambiguous with the
        /// string constructor. Without a folder the database lives only in memory.
        /// </summary>
        public DeviceDatabase() : this ((IDeviceDatabaseStorageFolder)null)
        {
        }

        /// <summary>
        /// Records already in the folder at folderPath are loaded at once by the chained
        /// constructor.
        /// </summary>
        public DeviceDatabase(string folderPath) : this(new DeviceDatabaseStorageFolder(folderPath))
        {
        }

        internal DeviceDatabase(IDeviceDatabaseStorageFolder storageFolder = null)
        {
            _log = LogManager.GetLogger("Talralor.Bluetooth.Adapter.DeviceDatabase");

            _storageFolder = storageFolder;
            _recordList = new List<DeviceRecord>();
            if (StorageFolder != null)
            {
                try
                {
                    // read records from disk
                    RecordList.AddRange(StorageFolder.GetAllRecords());
                }
                catch (Exception ex)
                {
                    // Any failure while loading is logged and rethrown, so construction fails
                    // instead of yielding a database built from a partly read folder.
                    Log.Warn("Failed to load device records", ex);
                    throw;
                }
            }
        }

        /// <summary>
        /// The list is copied before it is emptied, so that one DeviceRecordRemoved per former
        /// record can be raised after the lock is released. If erasing the folder throws, the error
        /// is logged and rethrown after the in-memory list is already empty, and then no removed
        /// events are raised.
        /// </summary>
        public virtual void Clear()
        {
            // backup the device records, for later raising the event
            ReadOnlyCollection<DeviceRecord> deletedDeviceRecords = null;
            lock (RecordList)
            {
                deletedDeviceRecords = new ReadOnlyCollection<DeviceRecord>(new List<DeviceRecord>(RecordList));
                RecordList.Clear();
                if (StorageFolder != null)
                {
                    try
                    {
                        // erase records
                        StorageFolder.EraseAllRecords();
                    }
                    catch (Exception ex)
                    {
                        Log.Warn("Failed to erase device records", ex);
                        throw;
                    }
                }
            }

            for (int i = 0; i < deletedDeviceRecords.Count; i++)
            {
                DeviceRecord deletedDeviceRecord = deletedDeviceRecords[i];
                DeviceRecordRemoved.TriggerEvent(this, new DeviceRecordRemovedEventArgs(deletedDeviceRecord));
            }
        }

        /// <summary>
        /// Records are matched on the peer identity address, so peerIdKey must not be null. A
        /// device bonded again is updated in place and keeps its record file; otherwise a new
        /// record is appended. Storage errors here are only logged, so the in-memory change and the
        /// event happen either way.
        /// </summary>
        public virtual void Add(BluetoothAddress address, EncKey localEncKey, EncKey peerEncKey, IdKey peerIdKey)
        {
            DeviceRecord deviceRecord = Search(peerIdKey.IdAddrInfo);
            if (deviceRecord != null)
            {
                // update device record
                deviceRecord.Update(address, localEncKey, peerEncKey, peerIdKey);
                if (StorageFolder != null)
                {
                    try
                    {
                        // update record file
                        StorageFolder.WriteRecord(deviceRecord);
                    }
                    catch (Exception ex)
                    {
                        Log.Warn("Failed to update device record", ex);
                    }
                }
                DeviceRecordUpdated.TriggerEvent(this, new DeviceRecordUpdatedEventArgs(deviceRecord));
                return;
            }

            // store new device record
            deviceRecord = new DeviceRecord(address, localEncKey, peerEncKey, peerIdKey);
            lock (RecordList)
            {
                RecordList.Add(deviceRecord);
            }
            
            if (StorageFolder != null)
            {
                try
                {
                    // store record
                    StorageFolder.WriteRecord(deviceRecord);
                }
                catch (Exception ex)
                {
                    Log.Warn("Failed to write device record", ex);
                }
            }

            DeviceRecordAdded.TriggerEvent(this, new DeviceRecordAddedEventArgs(deviceRecord));
        }

        public virtual void Remove(BluetoothAddress address)
        {
            // A null result from Search makes the record overload return without effect.
            Remove(Search(address));
        }

        /// <summary>
        /// DeviceRecord does not override Equals, so List.Remove matches by reference. A null or
        /// unknown record returns without an event. The file is erased under the lock, while the
        /// event is raised after the lock is released.
        /// </summary>
        public virtual void Remove(DeviceRecord record)
        {
            lock (RecordList)
            {
                if (record == null)
                {
                    return;
                }
                if (!RecordList.Remove(record))
                {
                    return;
                }

                if (StorageFolder != null)
                {
                    try
                    {
                        // erase record
                        StorageFolder.EraseRecord(record);
                    }
                    catch (Exception ex)
                    {
                        Log.Warn("Failed to erase device record", ex);
                    }
                }
            }

            DeviceRecordRemoved.TriggerEvent(this, new DeviceRecordRemovedEventArgs(record));
        }

        /// <summary>
        /// Explicit interface member that forwards to the public Search, so callers through
        /// IDeviceDatabase get the record typed as IDeviceRecord.
        /// </summary>
        IDeviceRecord IDeviceDatabase.Search(BluetoothAddress address)
        {
            return Search(address);
        }

        /// <summary>
        /// Returns the first record in list order whose identity matches, or null. The lock guards
        /// only reading the reference; the loop then walks the same live list without it.
        /// </summary>
        public virtual DeviceRecord Search(BluetoothAddress address)
        {
            IReadOnlyList<DeviceRecord> recordList;
            lock (RecordList)
            {
                recordList = RecordList;
            }
            DeviceRecord deviceRecord;
            for (int i = 0; i < recordList.Count; i++)
            {
                deviceRecord = recordList[i];
                BluetoothAddressType addressKind = address.Type;
                // Example: a private address is tried against each record's identity resolving key
                // in turn, and the first key that resolves it wins. An address of any other type
                // never matches, so the result is null.
                switch (addressKind)
                {
                    case BluetoothAddressType.Public:
                    case BluetoothAddressType.Static:
                        // search for record
                        if (address.Equals(deviceRecord.PeerIdKey.IdAddrInfo))
                        {
                            // bingo
                            return deviceRecord;
                        }
                        break;
                    case BluetoothAddressType.Private:
                        // search for record
                        if (Utility.AddressResolve(address, deviceRecord.PeerIdKey.IdInfo))
                        {
                            // bingo
                            return deviceRecord;
                        }
                        break;
                    default:
                        break;
                }
            }
            return null;
        }
    }
}
