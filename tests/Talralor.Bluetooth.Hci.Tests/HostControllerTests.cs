using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Talralor.Bluetooth.Core.Gap;
using Talralor.Bluetooth.Core.Hci;
using Talralor.Bluetooth.Hci.Common;
using Talralor.Bluetooth.Hci.Protocol;
using Talralor.DotNETLibrary.Utility;
using Xunit;

namespace Talralor.Bluetooth.Hci.Tests
{
    public class HostControllerTests
    {
        [Theory]
        [InlineData(0x06, 0x1FUL)]
        [InlineData(0x07, 0x3FUL)]
        [InlineData(0x08, 0x07FFUL)]
        [InlineData(0x09, 0x0FFFFFUL)]
        public void ResetAndInitialize_ReadsTheControllerAndSetsEventMasksForItsVersion(byte version, ulong leEventMask)
        {
            using var b = new Bench(initialize: false);
            b.Controller.HciVersion = version;

            b.Host.Reset();
            b.Host.Initialize();

            Assert.Equal((HciVersion)version, b.Host.LocalVersionInformation.HciVersion);
            Assert.Equal(0xFFFF, b.Host.LocalVersionInformation.ManufacturerCode);
            Assert.True(b.Host.LocalSupportedFeatures.LE2MPHY && b.Host.LocalSupportedFeatures.LEExtendedAdvertising);
            Assert.False(b.Host.LocalSupportedFeatures.LEEncryption);
            Assert.True(b.Host.LocalSupportedCommands.LE_Set_Extended_Scan_Enable && b.Host.LocalSupportedCommands.Read_RSSI);
            Assert.False(b.Host.LocalSupportedCommands.LE_Encrypt);
            Assert.Equal(251, b.Host.BufferSize.AclDataPacketLength);
            Assert.Equal(4, b.Host.BufferSize.TotalNumAclDataPackets);
            Assert.Equal(0x20009FFFFFFFFFFFUL, b.Controller.EventMask);
            Assert.Equal(leEventMask, b.Controller.LeEventMask);
        }

        [Fact]
        public void ExecuteCommand_ReturnsParameters_AndBothFormsThrowTheControllerStatus()
        {
            using var b = new Bench();

            Assert.Equal(b.Controller.PublicAddress.Reverse(), b.Host.ExecuteCommand(OpCodes.ReadBdAddr));

            var async = Assert.Throws<HciStatusException>(() => b.Host.ExecuteAsynchronousCommand(OpCodes.Disconnect, new byte[] { 0x01, 0x00, 0x13 }));
            Assert.Equal(HciErrorCode.UnknownConnectionIdentifier, async.Status);
            var sync = Assert.Throws<HciStatusException>(() => b.Host.ExecuteCommand(OpCodes.Build(0x3F, 0x001)));
            Assert.Equal(HciErrorCode.UnknownHciCommand, sync.Status);
        }

        [Fact]
        public void BlockingCallOnTheThreadThatDeliversPackets_Throws()
        {
            using var b = new Bench();
            Exception error = null;
            var done = new ManualResetEventSlim();
            b.Transport.PacketReceived += (s, e) =>
            {
                if (done.IsSet) return;
                try { b.Host.Reset(); } catch (Exception ex) { error = ex; }
                done.Set();
            };

            b.Host.ExecuteCommand(OpCodes.ReadBdAddr);

            Assert.True(done.Wait(2000));
            Assert.IsType<InvalidOperationException>(error);
        }

        /// <summary>
        /// The host parses the peripheral's reports (its address filter sees them), but the
        /// licence check refuses to deliver them: no key can be valid here.
        /// </summary>
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void Scan_ReportsThePeripheral_DeliveryRefusedByTheLicenceCheck(bool extended)
        {
            using var b = new Bench();
            var seen = new ConcurrentBag<string>();
            b.Host.AdvertisingAddressFilter = address => { seen.Add(address.ToString()); return true; };
            byte subEvent = extended ? (byte)0x0D : (byte)0x02;

            if (extended) b.Host.StartScanExtended(); else b.Host.StartScan();
            Assert.True(Bench.Until(() => b.LeMeta(subEvent).Length >= 2));
            if (extended) b.Host.StopScanExtended(); else b.Host.StopScan();

            // The reports, as HostController parses them.
            var reports = b.LeMeta(subEvent).Select(p =>
            {
                var offset = 2;
                return extended
                    ? (BleEvent)ExtendedAdvertisingReportEvent.Read(p.Payload, ref offset, null)
                    : AdvertisingReportEvent.Decode(p.Payload, ref offset, null);
            }).ToArray();
            var types = reports.Select(r => r is ExtendedAdvertisingReportEvent x ? x.Type : ((AdvertisingReportEvent)r).Type).ToArray();
            var data = reports.Select(r => r is ExtendedAdvertisingReportEvent x ? x.Data : ((AdvertisingReportEvent)r).Data).ToArray();
            Assert.Equal(AdvertisingReportEventType.ConnectableUndirectedAdvertising, types[0]);
            Assert.Equal(b.Controller.Peripheral.AdvertisingData, data[0]);
            Assert.Equal(AdvertisingReportEventType.ScanResponse, types[1]);
            Assert.Equal(b.Controller.Peripheral.ScanResponseData, data[1]);

            Assert.Contains(b.PeripheralAddress.ToString(), seen);
            Thread.Sleep(100);
            Assert.Empty(b.Delivered);
        }

        [Fact]
        public void Advertise_SetsDataAndParametersAndEnables()
        {
            using var b = new Bench();
            var advertising = new byte[] { 0x02, 0x01, 0x06 };
            var scanResponse = new byte[] { 0x03, 0x09, 0x41, 0x42 };

            b.Host.SetAdvertisingData(advertising, scanResponse);
            b.Host.StartAdvertising(0x00A0, 0x00F0, AdvertisingType.ScannableUndirected, 0x00, null);

            Assert.True(b.Controller.Advertising);
            Assert.Equal((byte)AdvertisingType.ScannableUndirected, b.Controller.AdvertisingType);
            Assert.Equal(advertising, b.Controller.AdvertisingData);
            Assert.Equal(scanResponse, b.Controller.ScanResponseData);
            b.Host.StopAdvertising();
            Assert.False(b.Controller.Advertising);
        }

        [Fact]
        public void ConnectAndDisconnect()
        {
            using var b = new Bench();
            var received = new BlockingCollection<byte[]>();
            b.Controller.Peripheral.Channels[0x0040] = (connection, payload) => received.Add(payload);

            var handle = b.Connect();
            b.Host.ReadRemoteFeatures(handle);
            Assert.Equal(b.Controller.Peripheral.LeFeatures, b.WaitForLeMeta(0x04).Payload.Skip(4).ToArray());
            b.Host.SendL2capData(handle, 0x0040, new byte[] { 1, 2, 3 });
            Assert.True(received.TryTake(out var frame, 2000));
            Assert.Equal(new byte[] { 1, 2, 3 }, frame);

            b.Host.Disconnect(handle, HciErrorCode.RemoteUserTerminatedConnection);
            b.WaitForEvent(HciEvent.DisconnectionComplete);
            Assert.Null(b.Controller.Peripheral.Connection);
            Assert.Throws<HciConnectionClosedException>(() => b.Host.SendL2capData(handle, 0x0040, new byte[1]));
        }

        [Fact]
        public void ConnectionParameterPhyAndDataLengthUpdates()
        {
            using var b = new Bench();
            var received = new BlockingCollection<byte[]>();
            b.Controller.Peripheral.Channels[0x0040] = (c, payload) => received.Add(payload);
            var handle = b.Connect();
            var connection = b.Controller.Peripheral.Connection;

            // Three 104-byte L2CAP frames in 27-byte ACL packets: 12 packets through 4 controller
            // buffers, freed by Number Of Completed Packets.
            for (var i = 0; i < 3; i++) b.Host.SendL2capData(handle, 0x0040, new byte[100]);
            Assert.True(Bench.Until(() => received.Count == 3));
            Assert.Equal(12, connection.AclFragmentsReceived);

            b.Host.ConnectionParameterUpdate(handle, 40, 56, 2, 500);
            b.WaitForLeMeta(0x03);
            Assert.Equal((40, 2, 500), (connection.Interval, connection.Latency, connection.SupervisionTimeout));

            b.Host.PhyUpdate(handle, Phy.TwoMbps, Phy.Coded);
            b.WaitForLeMeta(0x0C);
            Assert.Equal((2, 3), (connection.TxPhy, connection.RxPhy));

            // After the data length update a frame fits one ACL packet.
            b.Host.DataLengthUpdate(handle, 251, 2120);
            b.WaitForLeMeta(0x07);
            Assert.Equal(251, connection.MaxTxOctets);
            b.Host.SendL2capData(handle, 0x0040, new byte[100]);
            Assert.True(Bench.Until(() => received.Count == 4));
            Assert.Equal(13, connection.AclFragmentsReceived);
        }

        [Fact]
        public void ReadRssi_OfAConnection()
        {
            using var b = new Bench();
            var handle = b.Connect();
            b.Controller.Peripheral.Rssi = -71;

            Assert.Equal(-71, b.Host.ReadRssi(handle));
            var e = Assert.Throws<HciStatusException>(() => b.Host.ReadRssi((ushort)(handle + 1)));
            Assert.Equal(HciErrorCode.UnknownConnectionIdentifier, e.Status);
        }

        [Theory]
        [InlineData(OpCodes.LeReceiverTest, 19, true)]
        [InlineData(OpCodes.LeReceiverTest, 20, false)]
        [InlineData(OpCodes.LeTransmitterTest, 19, false)]
        public void DirectTestMode_TestEndCountsThePacketsReceived(ushort opCode, byte channel, bool counts)
        {
            using var b = new Bench();
            b.Controller.Peripheral.TestChannel = 19;

            b.Host.ExecuteCommand(opCode, opCode == OpCodes.LeReceiverTest ? new[] { channel } : new byte[] { channel, 37, 0 });
            Thread.Sleep(200);
            var count = BufferAccess.ReadUInt16LittleEndian(b.Host.ExecuteCommand(OpCodes.LeTestEnd), 0);

            // A 37-byte test packet on LE 1M is sent every 625 us.
            if (counts) Assert.InRange(count, 300, 5000); else Assert.Equal(0, count);
        }
    }
}
