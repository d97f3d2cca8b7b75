using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using BgApiDongle;
using Talralor.BleLibrary;
using Talralor.BleLibrary.BlueGiga;
using Talralor.BleLibrary.BlueGiga.Local;
using Talralor.BleLibrary.Local;
using Talralor.BleLibrary.Remote;
using Talralor.BleLibrary.Service;
using Xunit;

namespace Talralor.BleLibrary.BlueGiga.Tests
{
    /// <summary>
    /// The BlueGiga back end's operations, through Central over the BGAPI dongle stand-in.
    /// </summary>
    public sealed class CentralTests : IDisposable
    {
        internal const string PeripheralUuid = "00000000-0000-0000-0000-001122334455";

        private readonly Dongle dongle;
        private readonly Central central;
        private int systemInformationUpdated;

        public CentralTests()
        {
            dongle = new Dongle();
            central = new Central(dongle.Connection);
            central.SystemInformationUpdated += (s, e) => Interlocked.Increment(ref systemInformationUpdated);
            dongle.Boot();
            Assert.True(SpinWait.SpinUntil(() => central.SystemInformation.ContainsKey("Local Address"), 3000));
        }

        public void Dispose()
        {
            central.Dispose();
            dongle.Dispose();
        }

        private IPeripheral Connect()
        {
            IPeripheral peripheral = central.CreatePeripheral(new Uuid(PeripheralUuid), "peripheral");
            peripheral.Connect(3000);
            return peripheral;
        }

        [Fact]
        public void OpenReadsFirmwareAndAddressButTheEventHelperRefusesSystemInformationUpdated()
        {
            Assert.Equal("1.7.0.150", central.SystemInformation["Firmware Version"]);
            Assert.Equal("6", central.SystemInformation["Link Layer Version"]);
            Assert.Equal("1", central.SystemInformation["BGAPI Protocol Version"]);
            Assert.Equal("3", central.SystemInformation["Hardware Version"]);
            Assert.Equal("00:07:80:AB:CD:EF", central.SystemInformation["Local Address"].Substring(0, 17));
            Assert.Equal(1, central.BootEvent.Major);
            // Central raises its events through 019's EnhancedEventHelper, whose licence check refuses.
            Thread.Sleep(200);
            Assert.Equal(0, systemInformationUpdated);
        }

        [Fact]
        public void OpenWithoutTheAddressReplyFailsAndTakesNoSystemInformation()
        {
            using var link = new Stubs.SerialLink("dongle without address reply");
            link.Device.Open();
            // The dongle answers get bonds (class 5, command 5: none) and get info (class 0, command 8:
            // version 1.7.0.150, link layer 6, protocol 1, hardware 3), but not address get.
            byte[] bonds = { 0x00, 1, 0x05, 0x05, 0 };
            byte[] info = { 0x00, 12, 0x00, 0x08, 1, 0, 7, 0, 0, 0, 150, 0, 6, 0, 1, 3 };
            link.Device.DataReceived += (s, e) =>
            {
                byte[] reply = e.Data[2] == 5 && e.Data[3] == 5 ? bonds : e.Data[2] == 0 && e.Data[3] == 8 ? info : null;
                if (reply != null)
                    link.Device.TransmitData(reply, 0, reply.Length);
            };
            using var other = new Central(link.Host);
            Thread.Sleep(1500);
            Assert.Empty(other.SystemInformation);
        }

        [Fact]
        public void StartScanEndsAtTheLicenceRefusalAndStopScanEndsTheProcedure()
        {
            Assert.Throws<KeyExpiredException>(() => central.StartScan());
            Assert.Throws<KeyExpiredException>(() => central.StartScan(new[] { "180F" }));
            Assert.Throws<KeyExpiredException>(() => KeyManager.Unlock("00112233"));
            int endProcedures = dongle.Commands.Count(c => c.Item1 == 6 && c.Item2 == 4);
            central.StopScan();
            Assert.True(SpinWait.SpinUntil(() => dongle.Commands.Count(c => c.Item1 == 6 && c.Item2 == 4) == endProcedures + 1, 2000));
        }

        [Fact]
        public void CreatePeripheralFromUuidConnectReadRssiDisconnect()
        {
            IPeripheral peripheral = central.CreatePeripheral(new Uuid(PeripheralUuid), "peripheral");
            Assert.Equal("00:11:22:33:44:55", peripheral.Address.ToExtendedString().Substring(0, 17));
            var connected = new ManualResetEventSlim();
            peripheral.Connected += (s, e) => connected.Set();
            peripheral.Connect(3000);
            Assert.True(connected.Wait(2000));
            Assert.Equal(State.Connected, peripheral.State);
            Assert.True(dongle.IsConnected);
            Assert.Equal(-58, peripheral.ReadRssi(2000));
            peripheral.Disconnect(2000);
            Assert.True(SpinWait.SpinUntil(() => peripheral.State == State.Disconnected, 2000));
            Assert.False(dongle.IsConnected);
        }

        [Fact]
        public void DiscoverReadWriteAndReceiveNotificationsAndIndications()
        {
            IPeripheral peripheral = Connect();
            List<IService> services = peripheral.DiscoverServices(5000);
            Assert.Equal(new[] { "1800", "180F", "6E400001-B5A3-F393-E0A9-E50E24DCCA9E" }, services.Select(s => s.Uuid.ToStringUpper()).ToArray());
            ICharacteristic battery = peripheral.FindCharacteristic("2A19");
            Assert.True(battery.Descriptors.ContainsKey(DescriptorType.ClientCharacteristicConfiguration));
            Assert.Equal(new byte[] { 87 }, battery.ReadData(2000));

            ICharacteristic data = peripheral.FindCharacteristic("6E400003-B5A3-F393-E0A9-E50E24DCCA9E");
            Assert.Equal(22, data.ReadData(2000).Length);
            BleConfiguration.UseLongRead = true;
            try
            {
                Assert.Equal(Enumerable.Range(0, 60).Select(i => (byte)i).ToArray(), data.ReadData(2000));
            }
            finally
            {
                BleConfiguration.UseLongRead = false;
            }

            ICharacteristic rx = peripheral.FindCharacteristic("6E400002-B5A3-F393-E0A9-E50E24DCCA9E");
            rx.WriteData(new byte[] { 1, 2, 3 }, WriteType.Response, 2000);
            rx.WriteData(new byte[] { 4, 5 }, WriteType.NoResponse, 2000);
            byte[] longValue = Enumerable.Range(0, 50).Select(i => (byte)(i + 100)).ToArray();
            rx.WriteData(longValue, WriteType.Response, 2000);
            Assert.Equal(new[] { new byte[] { 1, 2, 3 }, new byte[] { 4, 5 }, longValue }, dongle.Peripheral.Writes.Select(w => w.Value).ToArray());

            var notified = new BlockingQueue();
            battery.NotificationReceived += (s, e) => notified.Add(e.Data);
            battery.ChangeNotification(true, 2000);
            Assert.True(dongle.Notify("2A19", new byte[] { 42 }));
            Assert.Equal(new byte[] { 42 }, notified.Take());

            var indicated = new BlockingQueue();
            data.IndicationReceived += (s, e) => indicated.Add(e.Data);
            data.ChangeIndication(true, 2000);
            Assert.True(dongle.Notify("6E400003-B5A3-F393-E0A9-E50E24DCCA9E", new byte[] { 9, 8 }, indicate: true));
            Assert.Equal(new byte[] { 9, 8 }, indicated.Take());
            peripheral.Disconnect(2000);
        }

        [Fact]
        public void TwoCharacteristicsWithOneUuidEachGetTheirOwnConfigurationDescriptor()
        {
            dongle.Peripheral.AddService("181A",
                new GattCharacteristic("2A6E", (byte)(SimulatedPeripheral.Read | SimulatedPeripheral.Notify), new byte[] { 1, 0 }),
                new GattCharacteristic("2A6E", (byte)(SimulatedPeripheral.Read | SimulatedPeripheral.Notify), new byte[] { 2, 0 }));
            IPeripheral peripheral = Connect();
            IService service = peripheral.DiscoverServices(5000).Last();
            Assert.Equal(2, service.Characteristics.Count());
            Assert.All(service.Characteristics, c => Assert.True(c.Descriptors.ContainsKey(DescriptorType.ClientCharacteristicConfiguration)));
            peripheral.Disconnect(2000);
        }

        [Fact]
        public void PairWithPasskeyBondEncryptAgainAndDeleteTheBond()
        {
            IPeripheral peripheral = Connect();
            peripheral.AuthenticationPasskeyEntry += (s, e) => peripheral.AuthenticationPasskeyEntryReply("123456");
            peripheral.Authenticate(true, true, false, IoCapabilities.KeyboardOnly, 5000);
            Assert.Equal(new SecuritySet(1, 3), peripheral.Security);
            IBond bond = Assert.Single(central.BondManager.BondList);
            Assert.True(bond.Mitm);
            Assert.Single(dongle.Bonds);
            peripheral.Disconnect(2000);
            Assert.True(SpinWait.SpinUntil(() => peripheral.State == State.Disconnected, 2000));

            peripheral.Connect(3000);
            peripheral.Encrypt(bond, 3000);
            Assert.True(dongle.IsEncrypted);
            Assert.Equal(new SecuritySet(1, 3), peripheral.Security);
            peripheral.Disconnect(2000);

            central.BondManager.DeleteBond(bond);
            Assert.Empty(central.BondManager.BondList);
            Assert.True(SpinWait.SpinUntil(() => dongle.Bonds.Count == 0, 2000));
        }

        [Fact]
        public void UpdateConnectionParameters()
        {
            IPeripheral peripheral = Connect();
            peripheral.UpdateParameter(new ParameterSet(80, 2, 600), 2000);
            // The peripheral applies the dongle's status event on the dispatcher thread.
            Assert.True(SpinWait.SpinUntil(() => new ParameterSet(80, 2, 600).Equals(peripheral.Parameter), 2000));
            peripheral.Disconnect(2000);
        }

        [Fact]
        public void ConnectToAnAbsentPeripheralTimesOut()
        {
            IPeripheral peripheral = central.CreatePeripheral(new Uuid("00000000-0000-0000-0000-00AABBCCDDEE"), "absent");
            Assert.Throws<BleException>(() => peripheral.Connect(1000));
            Assert.Equal(State.Disconnected, peripheral.State);
        }

        [Fact]
        public void WrongPasskeyFailsThePairingWithTheSmpError()
        {
            IPeripheral peripheral = Connect();
            peripheral.AuthenticationPasskeyEntry += (s, e) => peripheral.AuthenticationPasskeyEntryReply("111111");
            BleException exception = Assert.Throws<BleException>(() => peripheral.Authenticate(true, true, false, IoCapabilities.KeyboardOnly, 5000));
            Assert.Equal(BleResult.SmpErrorConfirmValueFailed, exception.Result);
            Assert.Empty(central.BondManager.BondList);
            peripheral.Disconnect(2000);
        }

        [Fact]
        public void OperationsNeedAConnection()
        {
            IPeripheral peripheral = Connect();
            ICharacteristic battery = peripheral.DiscoverServices(5000)[1].Characteristics.First();
            dongle.PeripheralDisconnect();
            Assert.True(SpinWait.SpinUntil(() => peripheral.State == State.Disconnected, 2000));
            Assert.Throws<NotConnectedException>(() => battery.ReadData(1000));
            Assert.Throws<NotConnectedException>(() => peripheral.ReadRssi(1000));
        }

        /// <summary>
        /// Values handed over from event threads.
        /// </summary>
        private sealed class BlockingQueue
        {
            private readonly System.Collections.Concurrent.BlockingCollection<byte[]> items = new System.Collections.Concurrent.BlockingCollection<byte[]>();

            internal void Add(byte[] value) => items.Add(value);

            internal byte[] Take()
            {
                Assert.True(items.TryTake(out byte[] value, 2000));
                return value;
            }
        }
    }
}
