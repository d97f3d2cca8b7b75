using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Talralor.BleLibrary.Nordic.S132v7;
using Talralor.BleLibrary.Nordic.S132v7.Local;
using Talralor.Bluetooth.Core;
using Talralor.Bluetooth.Core.Smp;
using Xunit;

namespace Talralor.BleLibrary.Nordic.Tests
{
    /// <summary>
    /// The front end's bonds: BondManager mirrors each bond to a *.bond file (JSON) in its folder,
    /// loads them when created, finds a peer by its address (a resolvable private address through
    /// the bond's IRK) and deletes bond and file. Its events are raised through the central's
    /// library adapter; the central itself cannot be opened here (licence), so an unopened one
    /// carries the adapter.
    /// </summary>
    public sealed class BondTests : IDisposable
    {
        readonly string folder = Path.Combine(Path.GetTempPath(), "nordic-bonds-" + Guid.NewGuid().ToString("N"));
        readonly Central central;

        public BondTests()
        {
            Directory.CreateDirectory(folder);
            central = (Central)RuntimeHelpers.GetUninitializedObject(typeof(Central));
            typeof(Central).GetProperty("Adapter").SetValue(central, new Talralor.BleLibrary.Nordic.S132v7.Local.Adapter());
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        static EncKey Key(byte seed)
        {
            byte[] ltk = Enumerable.Range(seed, 16).Select(i => (byte)i).ToArray();
            return new EncKey(new EncryptionInformation(ltk, true, true), new MasterIdentification(new byte[] { seed, 0x12 }, new byte[8]));
        }

        [Fact]
        public void BondsAreKeptFoundAndDeletedAsFiles()
        {
            var peer = new BluetoothAddress(BluetoothAddressType.Public, new byte[] { 0x11, 0x22, 0x33, 0x44, 0x55, 0x66 }, Endianness.BigEndian);
            var manager = new BondManager(central, folder);
            int added = 0;
            manager.BondAdded += (s, e) => added++;

            manager.StoreBond(peer, Key(1), Key(2), null);

            Assert.Equal(1, added);
            Assert.Single(Directory.GetFiles(folder, "*.bond"));

            var reloaded = new BondManager(central, folder);
            var found = (Bond)reloaded.SearchBond(BleConverter.Convert(peer));
            Assert.NotNull(found);
            Assert.Equal(Key(2).EncInfo.LongTermKey, found.PeerEncKey.EncInfo.LongTermKey);
            Assert.Equal(Key(1).EncInfo.LongTermKey, found.LocalEncKey.EncInfo.LongTermKey);

            int removed = 0;
            reloaded.BondRemoved += (s, e) => removed++;
            reloaded.DeleteBond(found);

            Assert.Equal(1, removed);
            Assert.Empty(Directory.GetFiles(folder, "*.bond"));
            Assert.Null(reloaded.SearchBond(BleConverter.Convert(peer)));
        }

        [Fact]
        public void StoringAgainReplacesThePeersBond()
        {
            var peer = new BluetoothAddress(BluetoothAddressType.RandomStatic, new byte[] { 0xC1, 0x22, 0x33, 0x44, 0x55, 0x66 }, Endianness.BigEndian);
            var manager = new BondManager(central, folder);

            manager.StoreBond(peer, Key(1), Key(2), null);
            System.Threading.Thread.Sleep(5);
            manager.StoreBond(peer, Key(3), Key(4), null);

            Assert.Single(manager.BondList);
            Assert.Single(Directory.GetFiles(folder, "*.bond"));
            Assert.Equal(Key(4).EncInfo.LongTermKey, manager.FindBond(peer).PeerEncKey.EncInfo.LongTermKey);
        }

        [Fact]
        public void ABondWithOnlyThePeersKeyIsKeptAndShown()
        {
            var peer = new BluetoothAddress(BluetoothAddressType.Public, new byte[] { 0x11, 0x22, 0x33, 0x44, 0x55, 0x66 }, Endianness.BigEndian);
            new BondManager(central, folder).StoreBond(peer, null, Key(2), null);

            var reloaded = new BondManager(central, folder).FindBond(peer);
            Assert.Null(reloaded.LocalEncKey);
            Assert.Equal("Mitm:False Lesc:False Keysize:0", reloaded.Details);
        }

        [Fact]
        public void AResolvablePrivateAddressFindsTheBondOfItsIrk()
        {
            byte[] irk = Enumerable.Range(0x30, 16).Select(i => (byte)i).ToArray();
            var identity = new BluetoothAddress(BluetoothAddressType.Public, new byte[] { 0x11, 0x22, 0x33, 0x44, 0x55, 0x66 }, Endianness.BigEndian);
            var manager = new BondManager(central, folder);
            manager.StoreBond(identity, Key(1), Key(2), new IdKey(identity, new Irk(irk)));

            byte[] prand = { 0x4A, 0xBC, 0xDE };
            byte[] block = new byte[16];
            Array.Copy(prand, 0, block, 13, 3);
            byte[] hash = CryptographicToolbox.Function_e(irk, block).Skip(13).ToArray();
            var resolvable = new BluetoothAddress(BluetoothAddressType.RandomPrivateResolvable, prand.Concat(hash).ToArray(), Endianness.BigEndian);
            var foreign = new BluetoothAddress(BluetoothAddressType.RandomPrivateResolvable, prand.Concat(new byte[] { hash[0], hash[1], (byte)(hash[2] ^ 1) }).ToArray(), Endianness.BigEndian);

            var reloaded = new BondManager(central, folder);
            Assert.NotNull(reloaded.FindBond(resolvable));
            Assert.Null(reloaded.FindBond(foreign));
        }
    }
}
