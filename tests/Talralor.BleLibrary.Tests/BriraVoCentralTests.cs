using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using Stubs.BriraVo;
using Talralor.BleLibrary.Extension;
using Talralor.BleLibrary.Local;
using Talralor.BleLibrary.Remote;
using Talralor.BleLibrary.Service.DFU;
using Xunit;
using AdvertiseInfoList = Talralor.Bluetooth.Core.Gap.AdvertiseInfoList;
using BasicDfuController = Talralor.BleLibrary.Service.DFU.Basic.DfuController;
using BasicDfuFile = Talralor.BleLibrary.Service.DFU.Basic.DfuFile;
using CentralFactory = Talralor.BleLibrary.BriraVo.CentralFactory;
using SignedDfuController = Talralor.BleLibrary.Service.DFU.Signed.DfuController;
using SignedDfuFile = Talralor.BleLibrary.Service.DFU.Signed.DfuFile;

namespace Talralor.BleLibrary.Tests
{
    /// <summary>
    /// The BLE library above a back end (004's peripheral manager and peripherals, 009's DFU
    /// controllers), run through the BriraVo back end's Central over its dongle stand-in.
    /// </summary>
    public sealed class BriraVoCentralTests : IDisposable
    {
        private const int Wait = 3000;
        private readonly List<IDisposable> owned = new List<IDisposable>();
        private readonly string bondFolder = Path.Combine(Path.GetTempPath(), "brvjobs_" + Guid.NewGuid().ToString("N"));
        private readonly BriraVoDongle dongle = new BriraVoDongle();

        public BriraVoCentralTests()
        {
            Directory.CreateDirectory(bondFolder);
            owned.Add(dongle);
        }

        public void Dispose()
        {
            for (int i = owned.Count - 1; i >= 0; i--)
                owned[i].Dispose();
            Directory.Delete(bondFolder, true);
        }

        private sealed class Manager<T> : PeripheralManager<T> where T : IManagedPeripheral
        {
            public Manager(ICentral central, Func<IPeripheral, AdvertiseInfoList, int, bool, T> create) : base(central, create)
            {
            }

            protected override bool CheckRemove(T peripheral) => !peripheral.Peripheral.IsConnected;
        }

        private ICentral Open()
        {
            var updated = new ManualResetEventSlim();
            var central = CentralFactory.GetCentral(dongle.Host, bondFolder);
            central.SystemInformationUpdated += (s, e) => updated.Set();
            owned.Add((IDisposable)central);
            Assert.True(updated.Wait(Wait) || central.SystemInformation.Count > 0, "dongle not initialised");
            return central;
        }

        private IPeripheral Discover(ICentral central)
        {
            var found = new BlockingCollection<PeripheralDiscoveredEventArgs>();
            EventHandler<PeripheralDiscoveredEventArgs> handler = (s, e) => found.Add(e);
            central.PeripheralDiscovered += handler;
            try
            {
                central.StartScan();
                Assert.True(found.TryTake(out var e, Wait), "peripheral not discovered");
                var peripheral = central.CreatePeripheral(e);
                owned.Add(peripheral);
                return peripheral;
            }
            finally
            {
                central.PeripheralDiscovered -= handler;
                central.StopScan();
            }
        }

        private static bool Until(Func<bool> condition, int timeout = Wait) => SpinWait.SpinUntil(condition, timeout);

        /// <summary>The write handler a DFU stand-in serves on one of its characteristics.</summary>
        private static Action<byte[]> Served(object service, string method) =>
            (Action<byte[]>)Delegate.CreateDelegate(typeof(Action<byte[]>), service, service.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic));

        /// <summary>An update that keeps the link, such as a change of connection settings.</summary>
        private sealed class LinkKeepingUpdate : IUpdateProvider
        {
            public void Update(IPeripheral peripheral, object source, object options, CancellationToken token) => Assert.True(peripheral.IsConnected);
        }

        // Protocol buffer fields of the secure DFU init packet.
        private static byte[] Varint(long value)
        {
            var bytes = new List<byte>();
            do
            {
                var b = (byte)(value & 0x7F);
                value >>= 7;
                bytes.Add(value != 0 ? (byte)(b | 0x80) : b);
            }
            while (value != 0);
            return bytes.ToArray();
        }

        private static byte[] Field(int number, long value) => Varint(number << 3).Concat(Varint(value)).ToArray();

        private static byte[] Field(int number, params byte[][] message)
        {
            var body = message.SelectMany(m => m).ToArray();
            return Varint(number << 3 | 2).Concat(Varint(body.Length)).Concat(body).ToArray();
        }

        /// <summary>A Signed.DfuFile with one application and its init packet (size and SHA-256 hash).</summary>
        private static (SignedDfuFile File, byte[] Firmware) SignedPackage(int size, int announcedSize = 0, bool wrongHash = false, byte[] init = null)
        {
            var firmware = new byte[size];
            new Random(size).NextBytes(firmware);
            var hash = SHA256.HashData(wrongHash ? firmware.Skip(1).ToArray() : firmware).Reverse().ToArray();
            init = init ?? Field(1, Field(1, 1), Field(2, Field(1, 1), Field(2, 52), Field(4, 0), Field(7, announcedSize > 0 ? announcedSize : size), Field(8, Field(1, 3), Field(2, hash))));
            const string manifest = "{\"manifest\":{\"application\":{\"bin_file\":\"app.bin\",\"dat_file\":\"app.dat\"}}}";
            var zip = DfuFileTests.Zip(("manifest.json", DfuFileTests.Text(manifest)), ("app.dat", init), ("app.bin", firmware));
            return (new SignedDfuFile(zip), firmware);
        }

        [Fact]
        public void PeripheralManagerAddsUpdatesAndRemovesAQuietPeripheral()
        {
            var central = Open();
            var manager = new Manager<ManagedPeripheral>(central, (p, a, rssi, connectable) => new ManagedPeripheral(p, a, rssi, connectable)) { PeripheralInvisibleTimeout = 3 };
            owned.Add(manager);
            var added = new BlockingCollection<ManagedPeripheral>();
            var removed = new ManualResetEventSlim();
            manager.PeripheralAdded += (s, e) => added.Add(e.Peripheral);
            manager.PeripheralRemoved += (s, e) => removed.Set();

            manager.StartScan();

            Assert.True(added.TryTake(out var peripheral, Wait), "no peripheral added");
            Assert.Equal("Sim Peripheral", peripheral.Name);
            Assert.Equal(-52, peripheral.AdvertisementRssi);
            Assert.True(peripheral.IsConnectable);
            var firstSeen = peripheral.LastSeen;
            Assert.True(Until(() => peripheral.LastSeen > firstSeen), "LastSeen not updated");

            var notConnectable = new ManualResetEventSlim();
            peripheral.IsConnectableUpdated += (s, e) => { if (!e.IsConnectable) notConnectable.Set(); };
            dongle.Peripheral.Connectable = false;
            Assert.True(notConnectable.Wait(Wait), "IsConnectable not updated");
            Assert.False(peripheral.IsConnectable);

            var inactive = new ManualResetEventSlim();
            peripheral.IsInactiveUpdated += (s, e) => { if (e.IsInactive) inactive.Set(); };
            var inactiveTimeout = ManagedPeripheral.IsInactiveTimeout;
            ManagedPeripheral.IsInactiveTimeout = 1000;
            try
            {
                dongle.Peripheral.Advertising = false;
                Assert.True(inactive.Wait(Wait), "quiet peripheral not inactive");
            }
            finally
            {
                ManagedPeripheral.IsInactiveTimeout = inactiveTimeout;
            }
            Assert.False(removed.IsSet);
            Assert.True(removed.Wait(4000), "quiet peripheral not removed");
            Assert.Empty(manager.Peripherals);
            Assert.True(peripheral.IsDisposed);
        }

        [Fact]
        public void BasicPeripheralEstablishesTearsDownAndRunsAnUpdate()
        {
            var secureDfu = dongle.Peripheral.AddSecureDfuService();
            var central = Open();
            var manager = new Manager<BasicPeripheral>(central, (p, a, rssi, connectable) => new BasicPeripheral(p, a, rssi, connectable));
            owned.Add(manager);
            var added = new BlockingCollection<BasicPeripheral>();
            manager.PeripheralAdded += (s, e) => added.Add(e.Peripheral);
            manager.StartScan();
            Assert.True(added.TryTake(out var peripheral, Wait), "no peripheral added");
            manager.StopScan();
            peripheral.EstablishAttMtu = 247;
            var states = new List<PeripheralState>();
            peripheral.StateChanged += (s, e) => states.Add(e.NewState);

            peripheral.Establish();

            Assert.Equal(PeripheralState.Ready, peripheral.State);
            Assert.True(dongle.Peripheral.IsConnected);
            Assert.NotNull(peripheral.Peripheral.FindService(SimulatedPeripheral.CustomServiceUuid.ToLower()));
            Assert.Equal(new[] { PeripheralState.EstablishLink, PeripheralState.DiscoveringServices, PeripheralState.Negotiations, PeripheralState.Initialize, PeripheralState.Ready }, states);

            peripheral.Teardown();

            Assert.Equal(PeripheralState.Idle, peripheral.State);
            Assert.True(Until(() => !dongle.Peripheral.IsConnected));
            Assert.False(peripheral.Peripheral.IsConnected);

            var (file, firmware) = SignedPackage(300);
            peripheral.Update(new UpdateSetup(new SignedDfuController(), file, null));

            Assert.Contains(PeripheralState.Update, states);
            Assert.Equal(PeripheralState.Idle, peripheral.State);
            Assert.Equal(firmware, secureDfu.Firmware);
        }

        [Fact]
        public void BasicPeripheralStaysReadyAfterAnUpdateThatKeepsTheLink()
        {
            var central = Open();
            var manager = new Manager<BasicPeripheral>(central, (p, a, rssi, connectable) => new BasicPeripheral(p, a, rssi, connectable));
            owned.Add(manager);
            var added = new BlockingCollection<BasicPeripheral>();
            manager.PeripheralAdded += (s, e) => added.Add(e.Peripheral);
            manager.StartScan();
            Assert.True(added.TryTake(out var peripheral, Wait), "no peripheral added");
            manager.StopScan();
            peripheral.Establish();

            peripheral.Update(new UpdateSetup(new LinkKeepingUpdate()));

            Assert.Equal(PeripheralState.Ready, peripheral.State);
            Assert.True(dongle.Peripheral.IsConnected);
        }

        [Fact]
        public void BasicDfuUpdatesTheApplicationFromAHexPackage()
        {
            var legacyDfu = dongle.Peripheral.AddLegacyDfuService();
            var central = Open();
            var peripheral = Discover(central);
            // 480 bytes at 0x1F000 in records of 16 bytes.
            var records = Enumerable.Range(0, 30).Select(i => DfuFileTests.Record(0, (ushort)(0xF000 + 16 * i), Enumerable.Range(0, 16).Select(b => (byte)(i * 16 + b)).ToArray()));
            var hex = string.Join("\r\n", new[] { DfuFileTests.Record(4, 0, 0x00, 0x01) }.Concat(records).Concat(new[] { DfuFileTests.Record(1, 0) }));
            const string options = "{\"FileVersion\":1,\"CompatibleSoftdevices\":[140],\"CompatibleServices\":[{\"ServiceUuid\":\"00001530-1212-efde-1523-785feabcd123\"}]}";
            var file = new BasicDfuFile(DfuFileTests.Zip(("options.json", DfuFileTests.Text(options)), ("app.hex", DfuFileTests.Text(hex))), null, "app");
            var controller = new BasicDfuController();
            var progress = new List<DfuProgressEventArgs>();
            DfuCompletedEventArgs completed = null;
            controller.Progress += (s, e) => progress.Add(e);
            controller.Completed += (s, e) => completed = e;

            controller.Update(peripheral, file, null, CancellationToken.None);

            Assert.NotNull(completed);
            Assert.Equal(DfuFailure.None, completed.Failure);
            Assert.Equal(new[] { DfuStatus.ConnectingDevice, DfuStatus.DiscoverServices, DfuStatus.PrepareService, DfuStatus.StartUpdate, DfuStatus.ReadDfuRevision, DfuStatus.InitializeUpdateParameters, DfuStatus.TransmitApplication, DfuStatus.ValidateFirmware, DfuStatus.ActivateImageAndReset },
                progress.Select(p => p.Status).Distinct());
            Assert.Contains(progress, p => p.BytesSent == 480 && p.BytesTotal == 480);
            Assert.Equal(file.Application.Data, legacyDfu.Application);
            Assert.Null(legacyDfu.Bootloader);
            Assert.False(peripheral.IsConnected);
        }

        [Fact]
        public void BasicDfuFailsWhenThePeerRefusesTheValidation()
        {
            var legacyDfu = dongle.Peripheral.AddLegacyDfuService();
            var control = Served(legacyDfu, "OnControlPoint");
            // The bootloader answers the validation with a CRC error (status 5).
            dongle.Peripheral.Serve(legacyDfu.ControlPointHandle, v =>
            {
                if (v.Length > 0 && v[0] == 0x04)
                    dongle.Peripheral.UpdateValue(legacyDfu.ControlPointHandle, new byte[] { 0x10, 0x04, 0x05 });
                else
                    control(v);
            });
            var central = Open();
            var peripheral = Discover(central);
            var file = new BasicDfuFile(DfuFileTests.Zip(("options.json", DfuFileTests.Text("{\"FileVersion\":1}")),
                ("app.hex", DfuFileTests.Text(string.Join("\n", DfuFileTests.Record(4, 0, 0x00, 0x01), DfuFileTests.Record(0, 0xF000, 1, 2, 3, 4), DfuFileTests.Record(1, 0))))));
            var progress = new List<DfuStatus>();
            var controller = new BasicDfuController();
            controller.Progress += (s, e) => progress.Add(e.Status);

            var exception = Assert.Throws<DfuFailureException>(() => controller.UpdateAsync(peripheral, file, null, CancellationToken.None).GetAwaiter().GetResult());

            Assert.Equal(DfuFailure.InvalidResponse, exception.Failure);
            Assert.DoesNotContain(DfuStatus.ActivateImageAndReset, progress);
            Assert.Null(legacyDfu.Application);
        }

        [Fact]
        public void SignedDfuUpdatesTheApplicationInObjects()
        {
            var secureDfu = dongle.Peripheral.AddSecureDfuService();
            secureDfu.MaxDataObjectSize = 512;
            var central = Open();
            var peripheral = Discover(central);
            var (file, firmware) = SignedPackage(1000);
            var controller = new SignedDfuController();
            var progress = new List<DfuProgressEventArgs>();
            DfuCompletedEventArgs completed = null;
            controller.Progress += (s, e) => progress.Add(e);
            controller.Completed += (s, e) => completed = e;

            controller.Update(peripheral, file);

            Assert.Equal(DfuFailure.None, completed.Failure);
            Assert.Contains(progress, p => p.Status == DfuStatus.TransmitInitialization);
            Assert.Equal(1000, progress.Last(p => p.Status == DfuStatus.TransmitApplication).BytesSent);
            Assert.Equal(firmware, secureDfu.Firmware);
            Assert.False(peripheral.IsConnected);
        }

        [Fact]
        public void SignedDfuEndsInCrcErrorWhenThePeerHoldsOtherBytes()
        {
            var secureDfu = dongle.Peripheral.AddSecureDfuService();
            secureDfu.CorruptOffset = 100;
            var central = Open();
            var peripheral = Discover(central);
            var (file, _) = SignedPackage(300);
            var controller = new SignedDfuController();
            DfuCompletedEventArgs completed = null;
            controller.Completed += (s, e) => completed = e;

            var exception = Assert.Throws<DfuFailureException>(() => controller.Update(peripheral, file));

            Assert.Equal(DfuFailure.CrcError, exception.Failure);
            Assert.Equal(DfuFailure.CrcError, completed.Failure);
            Assert.Null(secureDfu.Firmware);
            Assert.True(Until(() => !peripheral.IsConnected));
        }
    
        [Fact]
        public void SignedDfuResendsAnObjectWhosePacketWasLost()
        {
            var secureDfu = dongle.Peripheral.AddSecureDfuService();
            var data = Served(secureDfu, "OnData");
            var (file, firmware) = SignedPackage(300);
            // The first firmware packet is lost once, so the device's offset stays below the object end.
            var lost = 0;
            dongle.Peripheral.Serve(secureDfu.DataHandle, v =>
            {
                if (!v.SequenceEqual(firmware.Take(v.Length)) || Interlocked.Exchange(ref lost, 1) == 1)
                    data(v);
            });
            var central = Open();
            var peripheral = Discover(central);
            var controller = new SignedDfuController();

            var update = Task.Run(() => controller.Update(peripheral, file));

            Assert.True(update.Wait(15000), "transfer hangs");
            Assert.Equal(firmware, secureDfu.Firmware);
        }

        [Theory]
        [InlineData("init", DfuFailure.InvalidInitCommand)]
        [InlineData("size", DfuFailure.OperationNotPermited)]
        [InlineData("hash", DfuFailure.HashFailed)]
        public void SignedDfuEndsInTheFailureThePeerAnswers(string fault, DfuFailure failure)
        {
            var secureDfu = dongle.Peripheral.AddSecureDfuService();
            var central = Open();
            var peripheral = Discover(central);
            var (file, _) = SignedPackage(300, fault == "size" ? 200 : 0, fault == "hash", fault == "init" ? new byte[] { 0x0A, 0x05, 0x01 } : null);
            var controller = new SignedDfuController();
            DfuCompletedEventArgs completed = null;
            controller.Completed += (s, e) => completed = e;

            var exception = Assert.Throws<DfuFailureException>(() => controller.Update(peripheral, file));

            Assert.Equal(failure, exception.Failure);
            Assert.Equal(failure, completed.Failure);
            Assert.Null(secureDfu.Firmware);
        }

        [Fact]
        public void DfuWithoutTheDfuServiceEndsInItsFailure()
        {
            var central = Open();
            var peripheral = Discover(central);
            var (signedFile, _) = SignedPackage(100);
            var basicFile = new BasicDfuFile(DfuFileTests.Zip(("options.json", DfuFileTests.Text("{\"FileVersion\":1}")),
                ("app.hex", DfuFileTests.Text(string.Join("\n", DfuFileTests.Record(4, 0, 0x00, 0x01), DfuFileTests.Record(0, 0xF000, 1, 2, 3, 4), DfuFileTests.Record(1, 0))))));

            var basic = Assert.Throws<DfuFailureException>(() => new BasicDfuController().UpdateAsync(peripheral, basicFile, null, CancellationToken.None).GetAwaiter().GetResult());
            var signed = Assert.Throws<DfuFailureException>(() => new SignedDfuController().Update(peripheral, signedFile));

            Assert.Equal(DfuFailure.NoCompatibleServiceFound, basic.Failure);
            // Without the DFU service the signed controller tries to reboot the peripheral into its bootloader.
            Assert.Equal(DfuFailure.UnableToEnterBootloader, signed.Failure);
            Assert.False(peripheral.IsConnected);
        }

        [Fact]
        public void BasicDfuRetriesAStartTheBootloaderRefuses()
        {
            var legacyDfu = dongle.Peripheral.AddLegacyDfuService();
            legacyDfu.Capacity = 2;
            var central = Open();
            var peripheral = Discover(central);
            var file = new BasicDfuFile(DfuFileTests.Zip(("options.json", DfuFileTests.Text("{\"FileVersion\":1}")),
                ("app.hex", DfuFileTests.Text(string.Join("\n", DfuFileTests.Record(4, 0, 0x00, 0x01), DfuFileTests.Record(0, 0xF000, 1, 2, 3, 4), DfuFileTests.Record(1, 0))))));
            var progress = new List<DfuStatus>();
            var controller = new BasicDfuController();
            controller.Progress += (s, e) => progress.Add(e.Status);

            var exception = Assert.Throws<DfuFailureException>(() => controller.UpdateAsync(peripheral, file, null, CancellationToken.None).GetAwaiter().GetResult());

            Assert.Equal(DfuFailure.InvalidResponse, exception.Failure);
            Assert.Equal(3, progress.Count(s => s == DfuStatus.StartUpdate));
            Assert.Null(legacyDfu.Application);
        }
    }
}
