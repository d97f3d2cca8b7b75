using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Talralor.Bluetooth.Adapter;
using Talralor.Bluetooth.Core;
using Talralor.Bluetooth.Core.Smp;
using Xunit;

namespace Talralor.Bluetooth.Hci.Tests
{
    /// <summary>
    /// The bond store the adapter writes after pairing: one record file per peer in a folder.
    /// </summary>
    public sealed class DeviceDatabaseTests : IDisposable
    {
        private readonly string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "devicedb-" + Guid.NewGuid().ToString("N"))).FullName;

        private static IdKey Identity(byte last)
        {
            return new IdKey(new BluetoothAddress(false, new byte[] { 0xC6, 0x5E, 0x00, 0x53, 0x00, last }, Endianness.BigEndian), new Irk(Enumerable.Repeat(last, 16).ToArray()));
        }

        private static EncKey Key(byte seed, bool lesc)
        {
            return new EncKey(new EncryptionInformation(Enumerable.Range(seed, 16).Select(i => (byte)i).ToArray(), true, lesc), new MasterIdentification(new byte[] { seed, 2 }, Enumerable.Repeat(seed, 8).ToArray()));
        }

        [Fact]
        public void Add_KeepsTheRecord_AndANewDatabaseOnTheFolderReloadsIt()
        {
            var identity = Identity(0x02);
            new DeviceDatabase(folder).Add(identity.IdAddrInfo, Key(0x10, true), Key(0x40, false), identity);

            var record = new DeviceDatabase(folder).Search(identity.IdAddrInfo);

            Assert.NotNull(record);
            Assert.Equal(identity.IdAddrInfo, record.Address);
            Assert.Equal(identity.IdInfo.Data, record.PeerIdKey.IdInfo.Data);
            Assert.Equal(Key(0x10, true).EncInfo.LongTermKey, record.LocalEncKey.EncInfo.LongTermKey);
            Assert.True(record.LocalEncKey.EncInfo.Lesc && record.LocalEncKey.EncInfo.Auth);
            Assert.Equal(Key(0x40, false).MasterIdentification.Ediv, record.PeerEncKey.MasterIdentification.Ediv);
            Assert.Equal(Key(0x40, false).MasterIdentification.Rand, record.PeerEncKey.MasterIdentification.Rand);
            Assert.False(record.PeerEncKey.EncInfo.Lesc);
        }

        [Fact]
        public void RemoveAndClear_EraseTheFiles_AndReportEachRemovedRecord()
        {
            var database = new DeviceDatabase(folder);
            foreach (byte last in new byte[] { 1, 2, 3 })
            {
                database.Add(Identity(last).IdAddrInfo, Key(last, false), null, Identity(last));
                // Record files are named after the time, to the millisecond.
                Thread.Sleep(2);
            }
            var removed = new List<IDeviceRecord>();
            database.DeviceRecordRemoved += (s, e) => removed.Add(e.DeviceRecord);

            database.Remove(Identity(1).IdAddrInfo);
            Assert.Equal(2, Directory.GetFiles(folder, "*.record").Length);
            database.Clear();

            Assert.Equal(3, removed.Count);
            Assert.Empty(database.Records);
            Assert.Empty(Directory.GetFiles(folder, "*.record"));
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }
    }
}
