using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using AndroidPlatform;
using Talralor.BleLibrary;
using Talralor.BleLibrary.Android;
using Talralor.BleLibrary.Android.Local;
using Talralor.BleLibrary.Android.Remote;
using Talralor.BleLibrary.Android.Service;
using Talralor.BleLibrary.Android.Utility;
using Talralor.BleLibrary.Local;
using Talralor.BleLibrary.Remote;
using Xunit;
using BluetoothAdapter = Android.Bluetooth.BluetoothAdapter;
using State = Talralor.BleLibrary.Remote.State;

// The central is one per process and the stand-in has one radio and one peripheral.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Talralor.BleLibrary.Android.Tests
{
    public class AndroidBackEndTests
    {
        private const int Timeout = 2000;
        private const string BatteryLevel = "00002a19-0000-1000-8000-00805f9b34fb";
        private const string Data = "0000fff1-0000-1000-8000-00805f9b34fb";
        private const string Indicating = "0000fff2-0000-1000-8000-00805f9b34fb";

        private static readonly VirtualPeripheral Peer = VirtualPeripheral.Default;

        private static AndroidCentral Central => (AndroidCentral)CentralFactory.GetCentral();

        private static AndroidPeripheral NewPeripheral(string address = null)
        {
            return (AndroidPeripheral)Central.CreatePeripheral(new Uuid(address ?? Peer.Address), "Stand-in");
        }

        private static AndroidPeripheral Connected()
        {
            var peripheral = NewPeripheral();
            peripheral.TaskController.Run(new ConnectTask(peripheral, new GattCallbackForwarder(peripheral), false), Timeout);
            return peripheral;
        }

        private static List<AndroidService> Discover(AndroidPeripheral peripheral)
        {
            var task = new DiscoverServicesTask(peripheral);
            peripheral.TaskController.Run(task, Timeout);
            return task.Services;
        }

        private static AndroidCharacteristic Find(List<AndroidService> services, string uuid)
        {
            return (AndroidCharacteristic)services.SelectMany(s => s.Characteristics).Single(c => c.Uuid == new Uuid(uuid));
        }

        private static BleResult ResultOf(Action action)
        {
            return Assert.Throws<BleException>(action).Result;
        }

        // Get the central; its Bluetooth state.
        [Fact]
        public void GetCentral_GivesTheOneAndroidCentral_OnTheAdaptersState()
        {
            var central = CentralFactory.GetCentral();

            Assert.Same(central, CentralFactory.GetCentral());
            Assert.Equal("Talralor.BleLibrary.Android", central.Adapter.GetAdapterAssembly().GetName().Name);
            Assert.Equal(BluetoothState.On, central.BluetoothState);
            Assert.True(central.IsEnabled());
            Assert.Equal("Android", central.SystemInformation["Platform"]);
        }

        // A state change from the platform raises BluetoothStateChanged.
        [Fact]
        public void PlatformStateChange_RaisesBluetoothStateChanged()
        {
            var central = CentralFactory.GetCentral();
            var changes = new BlockingCollection<BluetoothStateChangedEventArgs>();
            EventHandler<BluetoothStateChangedEventArgs> handler = (sender, e) => changes.Add(e);
            central.BluetoothStateChanged += handler;
            try
            {
                BluetoothAdapter.DefaultAdapter.Disable();
                ExpectChange(changes, BluetoothState.On, BluetoothState.TurningOff);
                ExpectChange(changes, BluetoothState.TurningOff, BluetoothState.Off);
                Assert.False(central.IsEnabled());

                BluetoothAdapter.DefaultAdapter.Enable();
                ExpectChange(changes, BluetoothState.Off, BluetoothState.TurningOn);
                ExpectChange(changes, BluetoothState.TurningOn, BluetoothState.On);
                Assert.Equal(BluetoothState.On, central.BluetoothState);
            }
            finally
            {
                central.BluetoothStateChanged -= handler;
            }
        }

        private static void ExpectChange(BlockingCollection<BluetoothStateChangedEventArgs> changes, BluetoothState previous, BluetoothState next)
        {
            Assert.True(changes.TryTake(out var change, Timeout));
            Assert.Equal(previous, change.PrevStatus);
            Assert.Equal(next, change.NewStatus);
        }

        // StartScan with and without a UUID filter ends at the licence check; StopScan.
        [Theory]
        [InlineData(null)]
        [InlineData("180f")]
        public void StartScan_EndsAtTheLicenceCheck(string filter)
        {
            var central = CentralFactory.GetCentral();

            Assert.Throws<KeyExpiredException>(() => central.StartScan(filter == null ? null : new[] { new Uuid(filter) }));
            central.StopScan();
        }

        // Below the check: the scanner reports the stand-in peripheral as PeripheralDiscovered.
        [Fact]
        public void ScanController_ReportsTheStandInPeripheral_UntilStopped()
        {
            var central = Central;
            var found = new BlockingCollection<PeripheralDiscoveredEventArgs>();
            EventHandler<PeripheralDiscoveredEventArgs> handler = (sender, e) => found.Add(e);
            central.PeripheralDiscovered += handler;
            var scan = new ScanController(central, central);
            try
            {
                scan.StartScan(null);
                Assert.True(found.TryTake(out var discovered, Timeout));
                Assert.Equal(new Uuid(Peer.Address), discovered.Uuid);
                Assert.Equal(Peer.Address, discovered.Address.ToString().ToUpper());
                Assert.Equal(Peer.Rssi, discovered.Rssi);
                Assert.True(discovered.IsConnectable);
                Assert.Equal("Stand-in", discovered.Name);
                Assert.True(discovered.AdvertiseInfoList.CheckService(new Uuid("180f")));

                scan.StopScan();
                Thread.Sleep(100);
                while (found.TryTake(out _)) { }
                Thread.Sleep(300);
                Assert.Empty(found);
            }
            finally
            {
                scan.Dispose();
                central.PeripheralDiscovered -= handler;
            }
        }

        [Theory]
        [InlineData("180f", true)]
        [InlineData("0000fff0-0000-1000-8000-00805f9b34fb", true)]
        [InlineData("1812", false)]
        public void ScanController_Filter_PassesOnlyPeripheralsAdvertisingTheService(string service, bool reported)
        {
            var central = Central;
            var found = new BlockingCollection<PeripheralDiscoveredEventArgs>();
            EventHandler<PeripheralDiscoveredEventArgs> handler = (sender, e) => found.Add(e);
            central.PeripheralDiscovered += handler;
            var scan = new ScanController(central, central);
            try
            {
                scan.StartScan(new[] { new Uuid(service) });
                Assert.Equal(reported, found.TryTake(out _, reported ? Timeout : 300));
            }
            finally
            {
                scan.Dispose();
                central.PeripheralDiscovered -= handler;
            }
        }

        // CreatePeripheral from a UUID and from a discovery.
        [Fact]
        public void CreatePeripheral_FromUuidAndFromDiscovery()
        {
            var central = Central;
            var byUuid = central.CreatePeripheral(new Uuid(Peer.Address), "Stand-in");
            Assert.Equal(Peer.Address, byUuid.Address.ToString().ToUpper());
            Assert.Equal("Stand-in", byUuid.Name);
            Assert.Equal(State.Disconnected, byUuid.State);

            var found = new BlockingCollection<PeripheralDiscoveredEventArgs>();
            EventHandler<PeripheralDiscoveredEventArgs> handler = (sender, e) => found.Add(e);
            central.PeripheralDiscovered += handler;
            var scan = new ScanController(central, central);
            try
            {
                scan.StartScan(null);
                Assert.True(found.TryTake(out var discovered, Timeout));
                var fromDiscovery = central.CreatePeripheral(discovered);
                Assert.Equal(byUuid.Uuid, fromDiscovery.Uuid);
                Assert.Equal(byUuid.Address, fromDiscovery.Address);
            }
            finally
            {
                scan.Dispose();
                central.PeripheralDiscovered -= handler;
            }

            Assert.Throws<ArgumentException>(() => central.CreatePeripheral((PeripheralDiscoveredEventArgs)null));
        }

        // Connect ends at the licence refusal; so do the other peripheral operations.
        [Theory]
        [InlineData("Connect")]
        [InlineData("DiscoverServices")]
        [InlineData("ReadRssi")]
        [InlineData("ExchangeAttMtu")]
        [InlineData("UpdatePhy")]
        [InlineData("UpdateConnectionPriority")]
        public void PeripheralOperations_EndAtTheLicenceRefusal(string operation)
        {
            var peripheral = NewPeripheral();
            Action call = operation switch
            {
                "Connect" => () => peripheral.Connect(Timeout),
                "DiscoverServices" => () => peripheral.DiscoverServices(Timeout),
                "ReadRssi" => () => peripheral.ReadRssi(Timeout),
                "ExchangeAttMtu" => () => peripheral.ExchangeAttMtu(247),
                "UpdatePhy" => () => peripheral.UpdatePhy(new PhySet(Phy.Le2M, Phy.Le2M)),
                _ => () => peripheral.UpdateConnectionPriority(ConnectionPriority.High)
            };

            Assert.Throws<KeyExpiredException>(call);
            Assert.Equal(State.Disconnected, peripheral.State);
        }

        // KeyManager.Unlock refuses, so the checks stay closed.
        [Fact]
        public void KeyManagerUnlock_Refuses_AndTheChecksStayClosed()
        {
            Assert.Throws<KeyExpiredException>(() => KeyManager.Unlock(new byte[32]));
            Assert.Throws<KeyExpiredException>(() => LicenseProvider.GetValidator().Validate());
            Assert.False(LicenseProvider.GetValidator().IsLimitationAccepted(new Uuid("180f")));
        }

        // Below the check: connect, discover, RSSI, MTU, PHY, connection priority, disconnect.
        [Fact]
        public void Tasks_ConnectDiscoverReadRssiExchangeMtuSetPhy_AgainstTheStandInGatt()
        {
            var peripheral = Connected();
            try
            {
                Assert.Equal(State.Connected, peripheral.State);
                Assert.Equal(23, peripheral.AttMtu);

                var services = Discover(peripheral);
                Assert.Equal(new[] { new Uuid("180f"), new Uuid("fff0") }, services.Select(s => s.Uuid));
                Assert.Equal(3, services.SelectMany(s => s.Characteristics).Count());

                var rssi = new ReadRssiTask(peripheral);
                peripheral.TaskController.Run(rssi, Timeout);
                Assert.Equal(Peer.Rssi, rssi.Rssi);

                var mtu = new ExchangeMtuOperation(peripheral, 512);
                peripheral.TaskController.Run(mtu, Timeout);
                Assert.Equal(Peer.MaxMtu, mtu.NegotiatedMtu);
                Assert.Equal(Peer.MaxMtu, peripheral.AttMtu);

                peripheral.TaskController.Run(new SetPhyTask(peripheral, new PhySet(Phy.Le2M, Phy.Le2M)), Timeout);
                Assert.Equal(new PhySet(Phy.Le2M, Phy.Le2M), peripheral.Phy);

                peripheral.TaskController.Run(new ConnectionPriorityTask(peripheral, ConnectionPriority.High), Timeout);

                peripheral.TaskController.Run(new DisconnectTask(peripheral), Timeout);
                Assert.True(SpinWait.SpinUntil(() => peripheral.State == State.Disconnected, Timeout));
                Assert.Null(peripheral.Gatt);
            }
            finally
            {
                peripheral.Dispose();
            }
        }

        // Below the check: a connect that times out leaves the peripheral disconnected.
        [Fact]
        public void ConnectTask_TimesOutOnAnAbsentPeripheral_AndLeavesItDisconnected()
        {
            var peripheral = NewPeripheral("C0:FF:EE:00:00:02");
            try
            {
                var error = Assert.Throws<BleException>(() => peripheral.TaskController.Run(new ConnectTask(peripheral, new GattCallbackForwarder(peripheral), true), 300));
                Assert.Equal(BleResult.Timeout, error.Result);
                Assert.True(SpinWait.SpinUntil(() => peripheral.State == State.Disconnected, Timeout));
                Assert.Equal(0, peripheral.AttMtu);
            }
            finally
            {
                peripheral.Dispose();
            }
        }

        // Below the check: read and write characteristic operations.
        [Fact]
        public void CharacteristicOperations_ReadAndWriteTheStandInsValues()
        {
            var peripheral = Connected();
            try
            {
                var services = Discover(peripheral);

                var read = new ReadCharacteristicOperation(peripheral, Find(services, BatteryLevel));
                peripheral.TaskController.Run(read, Timeout);
                Assert.Equal(new byte[] { 0x64 }, read.ReadValue);

                var data = Find(services, Data);
                peripheral.TaskController.Run(new WriteCharacteristicOperation(peripheral, data, new byte[] { 1, 2, 3 }, false), Timeout);
                Assert.Equal(new byte[] { 1, 2, 3 }, Peer.Find(Data).Value);
                peripheral.TaskController.Run(new WriteCharacteristicOperation(peripheral, data, new byte[] { 4 }, true), Timeout);

                var readBack = new ReadCharacteristicOperation(peripheral, data);
                peripheral.TaskController.Run(readBack, Timeout);
                Assert.Equal(new byte[] { 4 }, readBack.ReadValue);
                Assert.Equal(new byte[] { 4 }, data.Value);
            }
            finally
            {
                peripheral.Dispose();
            }
        }

        // The peripheral's refusal maps through ToBleResult; a request the platform refuses ends at once.
        [Theory]
        [InlineData(Data, 21, BleResult.AttInvalidAttributeValueLength)]
        [InlineData(BatteryLevel, 1, BleResult.IllegalBluetoothStack)]
        public void WriteCharacteristicOperation_Refused_GivesTheResult(string uuid, int length, BleResult expected)
        {
            var peripheral = Connected();
            try
            {
                var characteristic = Find(Discover(peripheral), uuid);
                Assert.Equal(expected, ResultOf(() => peripheral.TaskController.Run(new WriteCharacteristicOperation(peripheral, characteristic, new byte[length], false), Timeout)));
            }
            finally
            {
                peripheral.Dispose();
            }
        }

        // Below the check: notification and indication operations, and the values that follow.
        [Fact]
        public void NotificationAndIndicationOperations_ConfigureThePeripheral_AndItsValuesArrive()
        {
            var peripheral = Connected();
            try
            {
                var services = Discover(peripheral);
                var battery = Find(services, BatteryLevel);
                var notified = new BlockingCollection<byte[]>();
                battery.NotificationReceived += (sender, e) => notified.Add(e.Data);

                peripheral.TaskController.Run(new ChangeNotificationOperation(peripheral, battery, true), Timeout);
                Assert.Equal(1, Peer.ConfigurationOf(BatteryLevel));
                Peer.SetValue(BatteryLevel, new byte[] { 0x50 });
                Assert.True(notified.TryTake(out var value, Timeout));
                Assert.Equal(new byte[] { 0x50 }, value);

                peripheral.TaskController.Run(new ChangeNotificationOperation(peripheral, battery, false), Timeout);
                Assert.Equal(0, Peer.ConfigurationOf(BatteryLevel));

                var indicating = Find(services, Indicating);
                var changed = new BlockingCollection<byte[]>();
                peripheral.CharacteristicChanged += (sender, e) => { if (e.Characteristic == indicating.PlatformCharacteristic) changed.Add(e.Value); };
                peripheral.TaskController.Run(new ChangeIndicationOperation(peripheral, indicating, true), Timeout);
                Assert.Equal(2, Peer.ConfigurationOf(Indicating));
                Peer.SetValue(Indicating, new byte[] { 7 });
                Assert.True(changed.TryTake(out value, Timeout));
                Assert.Equal(new byte[] { 7 }, value);
            }
            finally
            {
                peripheral.Dispose();
            }
        }

        // The tasks need a connection, and a connect fails on a device out of reach or, when so
        // configured, on one the platform has not seen.
        [Fact]
        public void Tasks_WithoutConnection_AndConnectToAnUnreachableDevice_Fail()
        {
            var peripheral = NewPeripheral();
            Assert.Equal(BleResult.NotConnected, ResultOf(() => peripheral.TaskController.Run(new ReadRssiTask(peripheral), Timeout)));
            Assert.Equal(BleResult.NotConnected, ResultOf(() => peripheral.TaskController.Run(new DiscoverServicesTask(peripheral), Timeout)));

            var absent = NewPeripheral("C0:FF:EE:00:00:02");
            int delay = BleConfiguration.ReconnectDelay;
            try
            {
                BleConfiguration.FailConnectOnUnknownType = true;
                Assert.Equal(BleResult.UnknownDevice, ResultOf(() => absent.TaskController.Run(new ConnectTask(absent, new GattCallbackForwarder(absent), false), Timeout)));

                BleConfiguration.FailConnectOnUnknownType = false;
                BleConfiguration.ReconnectDelay = 10;
                Assert.Equal(BleResult.ConnectionFailed, ResultOf(() => absent.TaskController.Run(new ConnectTask(absent, new GattCallbackForwarder(absent), false), Timeout)));
                Assert.Equal(State.Disconnected, absent.State);
                Assert.Null(absent.Gatt);
            }
            finally
            {
                BleConfiguration.FailConnectOnUnknownType = false;
                BleConfiguration.ReconnectDelay = delay;
            }
        }

        // The radio going off ends a connection as a local module shutdown.
        [Fact]
        public void RadioOff_EndsTheConnection_AsLocalModuleShutdown()
        {
            var peripheral = Connected();
            var disconnected = new BlockingCollection<DisconnectedEventArgs>();
            peripheral.Disconnected += (sender, e) => disconnected.Add(e);
            var on = new ManualResetEventSlim();
            EventHandler<BluetoothStateChangedEventArgs> handler = (sender, e) => { if (e.NewStatus == BluetoothState.On) on.Set(); };
            Central.BluetoothStateChanged += handler;
            try
            {
                BluetoothAdapter.DefaultAdapter.Disable();
                Assert.True(disconnected.TryTake(out var e, Timeout));
                Assert.Equal(DisconnectReason.LocalModuleShutdown, e.Reason);
                Assert.Equal(State.Disconnected, peripheral.State);
            }
            finally
            {
                BluetoothAdapter.DefaultAdapter.Enable();
                Assert.True(on.Wait(Timeout));
                Central.BluetoothStateChanged -= handler;
                peripheral.Dispose();
            }
        }

        // Discovery with ClearServiceCacheBeforeDiscovery first drops the platform's cache through
        // Tweak (JNI refresh); the services found stay behind the licence limitation.
        [Fact]
        public void Discovery_ClearsTheCacheThroughTweak_AndItsServicesStayBehindTheLimitation()
        {
            var peripheral = Connected();
            try
            {
                BleConfiguration.ClearServiceCacheBeforeDiscovery = true;
                Assert.Equal(2, Discover(peripheral).Count);
                Assert.True(SpinWait.SpinUntil(() => peripheral.ServiceList != null && peripheral.Gatt.Services.Count == 2, Timeout));

                Assert.True(Tweak.ResetServiceCache(peripheral));
                Assert.Empty(peripheral.Gatt.Services);

                Assert.Empty(peripheral.ServiceList);
                var limitation = Assert.Throws<Exception>(() => peripheral.FindCharacteristic(new Uuid("2a19")));
                Assert.StartsWith("This library is restricted", limitation.Message);
            }
            finally
            {
                BleConfiguration.ClearServiceCacheBeforeDiscovery = false;
                peripheral.Dispose();
            }
        }
    }
}
