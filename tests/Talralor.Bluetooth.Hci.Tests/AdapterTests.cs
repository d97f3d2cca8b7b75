using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using HciController;
using Talralor.Bluetooth.Adapter;
using Talralor.Bluetooth.Core;
using Talralor.Bluetooth.Core.Gap;
using Talralor.Bluetooth.Core.Gatt;
using Talralor.Bluetooth.Core.Hci;
using Talralor.Bluetooth.Core.Smp;
using Talralor.Bluetooth.Hci.Adapter;
using Xunit;
using ConnectionParameter = Talralor.Bluetooth.Adapter.ConnectionParameter;

namespace Talralor.Bluetooth.Hci.Tests
{
    /// <summary>
    /// The HCI adapter's operations. Every operation that waits for an HCI event meets the licence check
    /// of the HCI library, which refuses to deliver events without a valid key (none can be valid
    /// here): those tests show how far each operation gets and the refusal.
    /// </summary>
    public class AdapterTests
    {
        [Fact]
        public void SetAdvertisingData_ProgramsAndStartsTheController()
        {
            using var b = new AdapterBench();
            var advertising = new AdvertiseInfoList { new AdvertiseInfoFlags(AdvertiseInfoType.Flags, 0x06), new AdvertiseInfoUuid16List(AdvertiseInfoType.Uuid16CompleteList, new[] { new Uuid("180F") }) };
            var scanResponse = new AdvertiseInfoList { new AdvertiseInfoUtf8(AdvertiseInfoType.LongLocalName, System.Text.Encoding.UTF8.GetBytes("Dongle")) };

            b.Adapter.SetAdvertisingParameter(0x00A0, 0x00F0, AdvertisingType.ConnectableScannableUndirected, null);
            b.Adapter.SetAdvertisingData(advertising, scanResponse);
            b.Adapter.StartAdvertising();

            Assert.True(b.Controller.Advertising && b.Adapter.IsAdvertising);
            Assert.Equal(advertising.ToByteArray(), b.Controller.AdvertisingData);
            Assert.Equal(scanResponse.ToByteArray(), b.Controller.ScanResponseData);
            b.Adapter.StopAdvertising();
            Assert.False(b.Controller.Advertising || b.Adapter.IsAdvertising);
        }

        [Fact]
        public void ScanWithServiceFilter_ReportsReachTheHost_DiscoveryRefusedByTheLicenceCheck()
        {
            using var b = new AdapterBench();
            var reports = 0;
            b.Host.AdvertisingAddressFilter = address => { Interlocked.Increment(ref reports); return true; };
            var discovered = new List<DeviceDiscoveredEventArgs>();
            b.Adapter.DeviceDiscovered += (s, e) => discovered.Add(e);

            b.Adapter.StartScan(filter: new[] { new Uuid("180F") });
            Assert.True(Bench.Until(() => reports >= 2));
            b.Adapter.StopScan();

            Thread.Sleep(100);
            Assert.Empty(discovered);
            Assert.True(b.EventsRefused);
        }

        /// <summary>
        /// Connecting is where the GATT client and server, pairing, bonding and the credit-based
        /// channels start; the adapter never learns of the link the controller made.
        /// </summary>
        [Fact]
        public void Connect_TheControllerConnects_TheAdapterIsRefusedTheEvent()
        {
            using var b = new AdapterBench();

            var e = Assert.Throws<HciStatusException>(() => b.Adapter.Connect(b.PeripheralAddress, 16, 16, 24, 40, 0, 400, timeout: 300, retries: 0));

            // The connection was made, so cancelling the attempt is refused too.
            Assert.Equal(HciErrorCode.CommandDisallowed, e.Status);
            Assert.NotNull(b.Peripheral.Connection);
            Assert.Empty(b.Adapter.Connections);
            Assert.True(b.EventsRefused);
        }

        /// <summary>
        /// The GATT client on the link the controller reports, as Adapter.Connect builds it: a
        /// write command needs no answer and changes the peripheral's value; a read waits for an
        /// answer the licence check keeps from it.
        /// </summary>
        [Fact]
        public void GattClient_WriteWithoutResponseReachesThePeripheral_ReadRefused()
        {
            using var b = new AdapterBench();
            using var connection = new HciConnection(b.Adapter, b.ConnectLink(), Role.Central, b.PeripheralAddress, new ConnectionParameter(24, 0, 400));
            var handle = b.Peripheral.Gatt.ValueHandleOf(PeerGatt.DataCharacteristic);

            connection.Gattc.WriteAttribute(handle, new byte[] { 1, 2, 3 }, WriteType.WithoutResponse);
            Assert.True(Bench.Until(() => b.Peripheral.Gatt.GetValue(handle).SequenceEqual(new byte[] { 1, 2, 3 })));

            ((Gattc)connection.Gattc).GattcTransactionTimeout = 300;
            Assert.Throws<TimeoutException>(() => connection.Gattc.ReadAttribute(handle));
            Assert.True(b.EventsRefused);
        }

        /// <summary>
        /// The ATT MTU exchange and the credit-based channel setup on such a link: the peripheral
        /// takes the request and answers, the connection waits for an answer it is refused.
        /// </summary>
        [Theory]
        [InlineData("mtu")]
        [InlineData("channel")]
        public void ConnectionRequests_ReachThePeripheral_AnswersRefused(string request)
        {
            using var b = new AdapterBench();
            using var connection = new HciConnection(b.Adapter, b.ConnectLink(), Role.Central, b.PeripheralAddress, new ConnectionParameter(24, 0, 400));

            if (request == "mtu")
            {
                Assert.Throws<Exception>(() => connection.ExchangeAttMtu(247, 300));
                Assert.Equal(185, b.Peripheral.Gatt.Mtu);
            }
            else
            {
                Assert.Throws<Exception>(() => connection.LeCreditBasedConnectionSetup(b.Peripheral.Signaling.Psm, 100, 100, 5, 300));
                Assert.Equal((ushort)0x0040, b.Peripheral.Signaling.Channels.Single().HostCid);
            }
            Assert.Equal(23, connection.AttMtu);
            Assert.True(b.EventsRefused);
        }

        /// <summary>
        /// After the GAP and GATT services the adapter builds (handles 1 to 13), a service takes
        /// the next handle and its characteristic declaration, value and client configuration the
        /// three after it.
        /// </summary>
        [Fact]
        public void GattServer_AddServiceAndCharacteristic_NumbersTheLocalAttributes()
        {
            using var b = new AdapterBench();

            var service = b.Adapter.Gatts.Add(new Uuid("AB00"));
            var characteristic = service.Add(new Uuid("AB01"), CharacteristicProperties.Read | CharacteristicProperties.Write | CharacteristicProperties.Notify, null, null, new byte[] { 1 }, 20);
            characteristic.SetValue(new byte[] { 2 }, null);

            Assert.Same(service, b.Adapter.Gatts.Find(new Uuid("AB00")));
            Assert.Equal((16, 17), (characteristic.HandleValue, characteristic.HandleCccd));
            Assert.Equal(new byte[] { 2 }, characteristic.GetValue());
        }
    }
}
