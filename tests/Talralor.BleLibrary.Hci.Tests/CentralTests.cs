using System;
using System.Collections.Generic;
using System.Threading;
using Talralor.BleLibrary.Local;
using Talralor.BleLibrary.Remote;
using Talralor.Bluetooth.Hci;
using Xunit;

namespace Talralor.BleLibrary.Hci.Tests
{
    /// <summary>
    /// The HCI back end's operations through its Central over the HCI controller stand-in. What
    /// waits on an HCI event meets the licence check of the HCI stack (019), which refuses to
    /// deliver events without a valid key: those tests show how far each operation gets and the refusal.
    /// </summary>
    public class CentralTests
    {
        /// <summary> The stand-in's peripheral (random static C6:5E:00:53:00:02) in the layout of PeripheralDiscovered's UUIDs. </summary>
        private const string PeripheralUuid = "00000000-0000-0000-0001-C65E00530002";

        [Fact]
        public void Open_InitialisesTheController_FillsSystemInformation_DisposeClosesTheTransport()
        {
            var b = new CentralBench();

            Assert.True(CentralBench.Until(() => b.Central.SystemInformation.ContainsKey("LE Power Class 1")));
            Assert.Equal("00:00:5E:00:53:01", b.Central.Address.ToString());
            Assert.Equal(b.Central.Address.ToExtendedString(), b.Central.SystemInformation["Local Address"]);
            Assert.StartsWith("Bluetooth Core Specification 5.0 - Revision", b.Central.SystemInformation["HCI Version"]);
            Assert.Equal("0xFFFF", b.Central.SystemInformation["Manufacturer Code"]);
            Assert.True(b.Controller.IsOpen);

            b.Dispose();
            Assert.False(b.Controller.IsOpen);
            Assert.Throws<ObjectDisposedException>(() => b.Central.StartScan());
        }

        [Fact]
        public void StartAndStopScan_ReachTheController_NoDiscoveryWhileTheLicenceCheckRefuses()
        {
            using var b = new CentralBench();
            var discovered = new List<PeripheralDiscoveredEventArgs>();
            b.Central.PeripheralDiscovered += (s, e) => discovered.Add(e);

            b.Central.StartScan();
            Assert.True(CentralBench.Until(() => b.Controller.Scanning));
            Thread.Sleep(200); // the peripheral advertises every 50 ms
            b.Central.StopScan();
            Assert.True(CentralBench.Until(() => !b.Controller.Scanning));

            Assert.Empty(discovered);
            Assert.True(b.EventsRefused);
        }

        [Fact]
        public void Connect_TheControllerConnects_ThePeripheralEndsWithTheBackEndsFailure()
        {
            using var b = new CentralBench();
            var peripheral = b.Central.CreatePeripheral(new Uuid(PeripheralUuid), "Peripheral");
            Assert.Equal("C6:5E:00:53:00:02", peripheral.Address.ToString());
            Assert.Equal(BluetoothAddressType.RandomStatic, peripheral.Address.Type);

            var e = Assert.Throws<BleException>(() => peripheral.Connect(200));

            // The create-connection command went to the peripheral's address and the controller
            // made the link, but the connection-complete event never reached the adapter.
            Assert.Equal(BleResult.Exception, e.Result);
            Assert.Equal("Unable to connect peripheral", e.InnerException.Message);
            Assert.NotNull(b.Controller.Peripheral.Connection);
            Assert.Equal(State.Disconnected, peripheral.State);
            Assert.False(peripheral.IsConnected);
            Assert.True(b.EventsRefused);
        }

        [Fact]
        public void KeyManagerUnlock_WithLinkTestsPlaceholderKey_RefusesAs019Does()
        {
            Assert.Throws<KeyInvalidException>(() => KeyManager.Unlock("YOUR_LICENSE_KEY"));
        }

        /// <summary>
        /// Every procedure on a link is a connection task, which is refused before it is queued
        /// when the peripheral has no link.
        /// </summary>
        [Fact]
        public void LinkProcedures_WithoutALink_AreRefusedNotConnected()
        {
            using var b = new CentralBench();
            var peripheral = b.Central.CreatePeripheral(new Uuid(PeripheralUuid), null);

            Assert.Equal(BleResult.NotConnected, Assert.Throws<BleException>(() => peripheral.ReadRssi()).Result);
            Assert.Equal(BleResult.NotConnected, Assert.Throws<BleException>(() => peripheral.DiscoverServices()).Result);
            Assert.Equal(BleResult.NotConnected, Assert.Throws<BleException>(() => peripheral.UpdateParameter(new ParameterSet(24, 0, 400))).Result);
            Assert.Equal(BleResult.NotConnected, Assert.Throws<BleException>(() => peripheral.ExchangeAttMtu(247)).Result);
        }

        [Fact]
        public void StartScan_WithAnInvalidUuid_ThrowsAndLeavesTheControllerIdle()
        {
            using var b = new CentralBench();

            Assert.Throws<ArgumentException>(() => b.Central.StartScan(new[] { "180F", "not a uuid" }));
            Thread.Sleep(100);
            Assert.False(b.Controller.Scanning);
        }
    }
}
