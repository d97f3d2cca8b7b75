using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Stubs.BriraVo;
using Talralor.BleLibrary.BriraVo.Driver;
using Talralor.BleLibrary.BriraVo.Driver.Ceva;
using Talralor.BleLibrary.Local;
using Talralor.BleLibrary.Remote;
using Talralor.BleLibrary.Service;
using AdvertiseInfoType = Talralor.Bluetooth.Core.Gap.AdvertiseInfoType;
using AdvertiseInfoUuid128List = Talralor.Bluetooth.Core.Gap.AdvertiseInfoUuid128List;
using Xunit;
using Central = Talralor.BleLibrary.BriraVo.Local.Central;

namespace Talralor.BleLibrary.BriraVo.Tests
{
    /// <summary>
    /// The back end's operations through CentralFactory and Central over the dongle stand-in.
    /// </summary>
    public sealed class CentralTests : IDisposable
    {
        private const int Wait = 3000;
        private readonly List<IDisposable> owned = new List<IDisposable>();
        private readonly string bondFolder = Path.Combine(Path.GetTempPath(), "brvbonds_" + Guid.NewGuid().ToString("N"));

        public CentralTests()
        {
            Directory.CreateDirectory(bondFolder);
        }

        public void Dispose()
        {
            for (int i = owned.Count - 1; i >= 0; i--)
                owned[i].Dispose();
            Directory.Delete(bondFolder, true);
        }

        private (BriraVoDongle Dongle, ICentral Central) Open(BriraVoDongle dongle = null)
        {
            if (dongle == null)
            {
                dongle = new BriraVoDongle();
                owned.Add(dongle);
            }
            var updated = new ManualResetEventSlim();
            var central = CentralFactory.GetCentral(dongle.Host, bondFolder);
            central.SystemInformationUpdated += (s, e) => updated.Set();
            owned.Add(central);
            Assert.True(updated.Wait(Wait) || central.SystemInformation.Count > 0, "dongle not initialised");
            return (dongle, central);
        }

        private static PeripheralDiscoveredEventArgs Discover(ICentral central, Action startScan)
        {
            var found = new BlockingCollection<PeripheralDiscoveredEventArgs>();
            EventHandler<PeripheralDiscoveredEventArgs> handler = (s, e) => found.Add(e);
            central.PeripheralDiscovered += handler;
            try
            {
                startScan();
                found.TryTake(out var result, Wait);
                return result;
            }
            finally
            {
                central.PeripheralDiscovered -= handler;
                central.StopScan();
            }
        }

        private IPeripheral Connected(ICentral central)
        {
            var e = Discover(central, central.StartScan);
            Assert.NotNull(e);
            var peripheral = central.CreatePeripheral(e);
            peripheral.Name = "Sim Peripheral";
            owned.Add(peripheral);
            peripheral.Connect();
            return peripheral;
        }

        private static bool Until(Func<bool> condition)
        {
            return SpinWait.SpinUntil(condition, Wait);
        }

        // Writes one frame to the host as the dongle's UART would (header, parameters, inverted CRC-16,
        // COBS between zeros), for a dongle answer the stand-in does not give on its own.
        private static void ToHost(BriraVoDongle dongle, MessageId id, TaskType source, params byte[] parameters)
        {
            var raw = new byte[8 + parameters.Length + 2];
            raw[0] = (byte)id;
            raw[1] = (byte)((ushort)id >> 8);
            raw[2] = (byte)TaskType.TASK_ID_APP;
            raw[4] = (byte)source;
            raw[6] = (byte)parameters.Length;
            parameters.CopyTo(raw, 8);
            ushort crc = 0xFFFF;
            for (var i = 0; i < 8 + parameters.Length; i++)
            {
                var d = (byte)(crc ^ raw[i]);
                d = (byte)(d ^ (d << 4));
                crc = (ushort)((crc >> 8) ^ (d >> 4) ^ (d << 3) ^ (d << 8));
            }
            raw[raw.Length - 2] = (byte)~crc;
            raw[raw.Length - 1] = (byte)(~crc >> 8);
            var cobs = Talralor.DotNETLibrary.Communication.Serial.Protocol.CFC.Cobs.Encode(raw);
            dongle.SendRawToHost(new byte[] { 0 }.Concat(cobs).Concat(new byte[] { 0 }).ToArray());
        }

        [Fact]
        public void OpenDongleReadsSystemInformationAndSetsTxPower()
        {
            var (dongle, central) = Open();

            Assert.Equal(BluetoothState.Enabled, central.BluetoothState);
            Assert.Equal("1.1.0", central.SystemInformation["App Version"]);
            Assert.Equal("8.4.11.0", central.SystemInformation["RWIP Firmware Version"]);
            Assert.Contains("02:B7:A0:00:00:01", central.SystemInformation["Local Address"]);
            Assert.True(Until(() => dongle.Received.Contains(MessageId.GAPM_CMD)));

            ((Central)central).SetTxPower(-6);

            Assert.True(Until(() => dongle.TxPower == -6), $"TX power {dongle.TxPower}");
        }

        [Fact]
        public void ScanJoinsAdvertisingAndScanResponse()
        {
            var (dongle, central) = Open();

            var e = Discover(central, central.StartScan);

            Assert.NotNull(e);
            Assert.True(e.IsConnectable);
            Assert.Equal(-52, e.Rssi);
            Assert.Equal("Sim Peripheral", e.Name);
            var uuids = (AdvertiseInfoUuid128List)e.AdvertiseInfoList.Find(AdvertiseInfoType.Uuid128CompleteList);
            Assert.True(uuids.Contains(new Uuid(SimulatedPeripheral.CustomServiceUuid)));
        }

        [Fact]
        public void ScanWithUuidFilterReportsOnlyMatchingPeripherals()
        {
            var (dongle, central) = Open();

            var matching = Discover(central, () => central.StartScan(new[] { SimulatedPeripheral.CustomServiceUuid }));
            Assert.NotNull(matching);

            var other = Discover(central, () => central.StartScan(new[] { "180D" }));
            Assert.Null(other);
        }

        [Fact]
        public void CreatePeripheralFromDiscoveryAndFromUuid()
        {
            var (dongle, central) = Open();
            var e = Discover(central, central.StartScan);

            var fromDiscovery = central.CreatePeripheral(e);
            var fromUuid = central.CreatePeripheral(e.Uuid, "named");
            owned.Add(fromDiscovery);
            owned.Add(fromUuid);

            Assert.Equal(e.Address, fromDiscovery.Address);
            Assert.Equal(e.Address, fromUuid.Address);
            Assert.Equal(BluetoothAddressType.RandomStatic, fromUuid.Address.Type);
            Assert.Equal("named", fromUuid.Name);
            Assert.Equal(State.Disconnected, fromUuid.State);
        }

        [Fact]
        public void ConnectReadRssiUpdateLinkAndDisconnect()
        {
            var (dongle, central) = Open();
            var peripheral = Connected(central);
            var disconnected = new ManualResetEventSlim();
            peripheral.Disconnected += (s, e) => disconnected.Set();

            Assert.Equal(State.Connected, peripheral.State);
            Assert.Equal(new ParameterSet(BleConfiguration.ConnectMinInterval, 0, BleConfiguration.ConnectSupervisionTimeout), peripheral.Parameter);
            Assert.Equal(-52, peripheral.ReadRssi());
            Assert.Equal(100, peripheral.ExchangeAttMtu(100));
            Assert.Equal(247, peripheral.AttMtu);
            peripheral.UpdateParameter(new ParameterSet(40, 2, 600));
            Assert.Equal(new ParameterSet(40, 2, 600), peripheral.Parameter);
            peripheral.UpdateDataLength(new DataLengthSet(251, 251));
            Assert.Equal(251, peripheral.DataLength.MaxTxOctets);
            peripheral.UpdatePhy(new PhySet(Phy.TwoMbps, Phy.TwoMbps));
            Assert.True(Until(() => new PhySet(Phy.TwoMbps, Phy.TwoMbps).Equals(peripheral.Phy)));

            peripheral.Disconnect();

            Assert.True(disconnected.Wait(Wait));
            Assert.Equal(State.Disconnected, peripheral.State);
            Assert.False(dongle.Peripheral.IsConnected);
        }

        // Starts a connect that the stand-in cannot finish (the peripheral stops advertising) and reports
        // and confirms its link from the test; the stand-in then answers nothing on that link.
        private (IPeripheral Peripheral, System.Threading.Tasks.Task Connect) PlayedConnection(BriraVoDongle dongle, ICentral central)
        {
            var peripheral = central.CreatePeripheral(Discover(central, central.StartScan));
            owned.Add(peripheral);
            dongle.Peripheral.Advertising = false;
            var connect = System.Threading.Tasks.Task.Run(() => peripheral.Connect());
            Assert.True(Until(() => dongle.Received.Contains(MessageId.GAPM_START_CONNECTION_CMD)));
            ToHost(dongle, MessageId.GAPC_CONNECTION_REQ_IND, TaskType.TASK_ID_GAPC, 0, 0, 24, 0, 0, 0, 0xF4, 1, 0, 1, 1, 0, 0, 0xEE, 0xFF, 0xC0);
            Assert.True(Until(() => dongle.Received.Contains(MessageId.GAPC_CONNECTION_CFM)));
            return (peripheral, connect);
        }

        [Fact]
        public void ConnectionCompletingWithAnErrorAfterItsRequestFailsConnect()
        {
            var (dongle, central) = Open();
            var (peripheral, connect) = PlayedConnection(dongle, central);

            ToHost(dongle, MessageId.GAPM_CMP_EVT, TaskType.TASK_ID_GAPM, (byte)GapmOperationFlags.GAPM_CONNECTION_AUTO, (byte)HostStackErrorCode.GAP_ERR_DISCONNECTED);

            Assert.ThrowsAny<BleException>(() => connect.GetAwaiter().GetResult());
            Assert.NotEqual(State.Connected, peripheral.State);
        }

        [Fact]
        public void RssiReadRefusedWithOnlyACompletionFailsWithItsStatus()
        {
            var (dongle, central) = Open();
            var (peripheral, connect) = PlayedConnection(dongle, central);
            ToHost(dongle, MessageId.GAPM_CMP_EVT, TaskType.TASK_ID_GAPM, (byte)GapmOperationFlags.GAPM_CONNECTION_AUTO, (byte)HostStackErrorCode.GAP_ERR_NO_ERROR);
            connect.GetAwaiter().GetResult();
            var read = System.Threading.Tasks.Task.Run(() => peripheral.ReadRssi(2000));
            Assert.True(Until(() => dongle.Received.Contains(MessageId.GAPC_GET_INFO_CMD)));

            ToHost(dongle, MessageId.GAPC_CMP_EVT, TaskType.TASK_ID_GAPC, (byte)GapcOperation.GAPC_GET_CON_RSSI, (byte)HostStackErrorCode.GAP_ERR_NOT_SUPPORTED);

            var failure = Assert.ThrowsAny<BleException>(() => read.GetAwaiter().GetResult());
            Assert.Equal(BleResult.InvalidParameter, failure.Result);
        }

        [Fact]
        public void DiscoverReadWriteNotifyAndIndicate()
        {
            var (dongle, central) = Open();
            var peripheral = Connected(central);

            var services = peripheral.DiscoverServices();

            Assert.Equal(new[] { new Uuid("1800"), new Uuid("180F"), new Uuid(SimulatedPeripheral.CustomServiceUuid) }, services.Select(s => s.Uuid));
            var battery = peripheral.FindCharacteristic("2A19");
            var data = peripheral.FindCharacteristic(SimulatedPeripheral.DataCharacteristicUuid);
            var control = peripheral.FindCharacteristic(SimulatedPeripheral.ControlCharacteristicUuid);
            Assert.True(data.Descriptors.ContainsKey(DescriptorType.ClientCharacteristicConfiguration));
            Assert.Equal(new byte[] { 100 }, battery.ReadData());
            Assert.Equal("Sim Peripheral", System.Text.Encoding.ASCII.GetString(peripheral.FindCharacteristic("2A00").ReadData()));

            var written = new BlockingCollection<KeyValuePair<ushort, byte[]>>();
            dongle.Peripheral.ValueWritten += (s, e) => written.Add(e);
            data.WriteData(new byte[] { 1, 2, 3 }, WriteType.Request);
            Assert.Equal(new byte[] { 1, 2, 3 }, data.ReadData());

            var notifications = new BlockingCollection<byte[]>();
            data.NotificationReceived += (s, e) => notifications.Add(e.Data);
            data.ChangeNotification(true);
            dongle.Peripheral.UpdateValue(dongle.Peripheral.DataHandle, new byte[] { 7 });
            Assert.True(notifications.TryTake(out var notified, Wait));
            Assert.Equal(new byte[] { 7 }, notified);
            data.ChangeNotification(false);
            Assert.Equal(0, dongle.Peripheral.UpdateValue(dongle.Peripheral.DataHandle, new byte[] { 8 }));

            var indications = new BlockingCollection<byte[]>();
            control.IndicationReceived += (s, e) => indications.Add(e.Data);
            control.ChangeIndication(true);
            dongle.Peripheral.UpdateValue(dongle.Peripheral.ControlHandle, new byte[] { 9 });
            Assert.True(indications.TryTake(out var indicated, Wait));
            Assert.Equal(new byte[] { 9 }, indicated);
            Assert.True(Until(() => dongle.Peripheral.IndicationsConfirmed == 1));
            control.ChangeIndication(false);
            Assert.Equal(0, dongle.Peripheral.UpdateValue(dongle.Peripheral.ControlHandle, new byte[] { 10 }));
        }

        [Fact]
        public void PairWithPasskeyBondsAndEncryptsAgainWithTheStoredKey()
        {
            var (dongle, central) = Open();
            var peripheral = Connected(central);
            peripheral.AuthenticationPasskeyEntry += (s, e) => peripheral.AuthenticationPasskeyEntryReply("123456");
            var secure = (ICharacteristic)null;
            peripheral.DiscoverServices();
            secure = peripheral.FindCharacteristic(SimulatedPeripheral.SecureCharacteristicUuid);
            var denied = Assert.ThrowsAny<BleException>(() => secure.ReadData());

            peripheral.Authenticate(true, true, false, IoCapabilities.KeyboardOnly);

            Assert.Equal(new byte[] { 0x5A }, secure.ReadData());
            Assert.Equal(3, peripheral.Security.Level);
            Assert.Single(Directory.GetFiles(bondFolder, "*.bond"));
            Assert.NotNull(peripheral.Bond);
            Assert.True(peripheral.Bond.Mitm);
            peripheral.Disconnect();

            // A new central loads the bond from the folder and encrypts with its key.
            central.Dispose();
            dongle.Host.Open();
            var (_, second) = Open(dongle);
            var again = Connected(second);
            Assert.NotNull(again.Bond);
            again.Encrypt(again.Bond);
            again.DiscoverServices();
            Assert.Equal(new byte[] { 0x5A }, again.FindCharacteristic(SimulatedPeripheral.SecureCharacteristicUuid).ReadData());
        }

        [Fact]
        public void BondStoreLoadsFindsResolvesPrivateAddressAndDeletes()
        {
            var (dongle, central) = Open();
            dongle.Peripheral.UsePrivateAddress = true;
            var peripheral = Connected(central);
            Assert.Equal(BluetoothAddressType.RandomResolvable, peripheral.Address.Type);
            peripheral.AuthenticationPasskeyEntry += (s, e) => peripheral.AuthenticationPasskeyEntryReply("123456");
            peripheral.Authenticate(true, true, false, IoCapabilities.KeyboardOnly);
            peripheral.Disconnect();
            central.Dispose();
            dongle.Host.Open();

            var (_, loaded) = Open(dongle);
            var bond = Assert.Single(loaded.BondManager.BondList);
            var identity = new BluetoothAddress(dongle.Peripheral.IdentityAddress, true);
            Assert.Same(bond, loaded.BondManager.SearchBond(identity));
            // A fresh private address of the same peripheral resolves to the bond through its IRK.
            dongle.Peripheral.UsePrivateAddress = true;
            var resolved = Discover(loaded, loaded.StartScan);
            Assert.NotEqual(peripheral.Address, resolved.Address);
            var again = loaded.CreatePeripheral(resolved.Uuid);
            owned.Add(again);
            Assert.Same(bond, again.Bond);

            var removed = new ManualResetEventSlim();
            loaded.BondManager.BondRemoved += (s, e) => removed.Set();
            loaded.BondManager.DeleteBond(bond);

            Assert.True(removed.Wait(Wait));
            Assert.Empty(loaded.BondManager.BondList);
            Assert.Empty(Directory.GetFiles(bondFolder, "*.bond"));
            Assert.Null(again.Bond);
        }

        [Fact]
        public void PrivateAddressOfAnotherIrkDoesNotResolve()
        {
            var (dongle, central) = Open();
            dongle.Peripheral.UsePrivateAddress = true;
            var peripheral = Connected(central);
            peripheral.AuthenticationPasskeyEntry += (s, e) => peripheral.AuthenticationPasskeyEntryReply("123456");
            peripheral.Authenticate(true, true, false, IoCapabilities.KeyboardOnly);
            peripheral.Disconnect();

            dongle.Peripheral.Irk = Enumerable.Range(1, 16).Select(i => (byte)i).ToArray();
            dongle.Peripheral.UsePrivateAddress = true;
            var e = Discover(central, central.StartScan);

            Assert.Equal(BluetoothAddressType.RandomResolvable, e.Address.Type);
            Assert.Null(central.CreatePeripheral(e).Bond);
        }

        [Fact]
        public void JustWorksPairingBondsWithoutMitm()
        {
            var (dongle, central) = Open();
            dongle.Peripheral.RequireMitm = false;
            var peripheral = Connected(central);

            peripheral.Authenticate(true, false, false, IoCapabilities.None);

            Assert.False(peripheral.Bond.Mitm);
            Assert.Equal(new SecuritySet(1, 2), peripheral.Security);
        }

        [Fact]
        public void WrongPasskeyFailsPairingAndStoresNoBond()
        {
            var (dongle, central) = Open();
            var peripheral = Connected(central);
            peripheral.AuthenticationPasskeyEntry += (s, e) => peripheral.AuthenticationPasskeyEntryReply("654321");

            Assert.ThrowsAny<BleException>(() => peripheral.Authenticate(true, true, false, IoCapabilities.KeyboardOnly));

            Assert.Null(peripheral.Bond);
            Assert.Empty(Directory.GetFiles(bondFolder, "*.bond"));
        }

        [Fact]
        public void NumericComparisonRejectedByTheUserFailsPairing()
        {
            var (dongle, central) = Open();
            dongle.Peripheral.SecureConnections = true;
            var peripheral = Connected(central);
            peripheral.AuthenticationPasskeyDisplay += (s, e) => peripheral.AuthenticationDisplayMatchReply(false);

            Assert.ThrowsAny<BleException>(() => peripheral.Authenticate(true, true, true, IoCapabilities.DisplayYesNo));

            Assert.Null(peripheral.Bond);
            Assert.Empty(Directory.GetFiles(bondFolder, "*.bond"));
        }

        [Fact]
        public void EncryptWithABondThePeripheralLostFails()
        {
            var (dongle, central) = Open();
            var peripheral = Connected(central);
            peripheral.AuthenticationPasskeyEntry += (s, e) => peripheral.AuthenticationPasskeyEntryReply("123456");
            peripheral.Authenticate(true, true, false, IoCapabilities.KeyboardOnly);
            peripheral.Disconnect();
            dongle.Peripheral.ClearBonds();
            peripheral.Connect();

            Assert.ThrowsAny<BleException>(() => peripheral.Encrypt(peripheral.Bond));
        }

        [Fact]
        public void PeerDisconnectIsReportedWithItsReason()
        {
            var (dongle, central) = Open();
            var peripheral = Connected(central);
            var reasons = new BlockingCollection<DisconnectReason>();
            peripheral.Disconnected += (s, e) => reasons.Add(e.Reason);

            dongle.Peripheral.Disconnect();

            Assert.True(reasons.TryTake(out var reason, Wait));
            Assert.Equal(DisconnectReason.RemoteUserTerminatedConnection, reason);
            Assert.Equal(State.Disconnected, peripheral.State);
            Assert.Throws<NotConnectedException>(() => peripheral.ReadRssi());
        }

        [Theory]
        [InlineData(false, false)]
        [InlineData(true, true)]
        public void PeerParameterRequestIsAnsweredByTheApplication(bool handled, bool accept)
        {
            var (dongle, central) = Open();
            var peripheral = Connected(central);
            if (handled)
                peripheral.ParameterChangeRequest += (s, e) => peripheral.ParameterChangeRequestReply(e.ParameterChangeRequest, accept);
            else
                accept = true; // no handler: the request is accepted

            var answer = dongle.Peripheral.RequestConnectionParameters(30, 30, 0, 500);

            Assert.True(answer.Wait(Wait));
            Assert.Equal(accept, answer.Result);
            if (accept)
                Assert.True(Until(() => new ParameterSet(30, 0, 500).Equals(peripheral.Parameter)));
        }

        [Fact]
        public void NotificationsOnACharacteristicWithoutNotifyAreRefused()
        {
            var (dongle, central) = Open();
            var peripheral = Connected(central);
            peripheral.DiscoverServices();

            var exception = Assert.ThrowsAny<BleException>(() => peripheral.FindCharacteristic("2A00").ChangeNotification(true));

            Assert.Equal(BleResult.NotSupported, exception.Result);
        }

        [Fact]
        public void KeyManagerRefusesEveryKey()
        {
            Assert.Throws<KeyExpiredException>(() => KeyManager.Unlock("YOUR_LICENSE_KEY"));
        }

        [Theory]
        [InlineData(0x00, BleResult.Success)]
        [InlineData(0x05, BleResult.AuthenticationFailure)]
        [InlineData(0x0A, BleResult.AttErrorAttributeNotFound)]
        [InlineData(0x80, BleResult.AttErrorApplicationError01)]
        [InlineData(0x9F, BleResult.AttErrorApplicationError32)]
        [InlineData(0xA0, BleResult.Failure)]
        public void HostStackErrorCodesMapToBleResults(byte code, BleResult expected)
        {
            Assert.Equal(expected, Central.ConvertHostStackErrorCode((Driver.Ceva.HostStackErrorCode)code));
        }
    }
}
