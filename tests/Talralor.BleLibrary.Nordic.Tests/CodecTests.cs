using System.Linq;
using Xunit;
using V5 = Talralor.Bluetooth.Connectivity.S132v5;
using V7 = Talralor.Bluetooth.Connectivity.S132v7;

namespace Talralor.BleLibrary.Nordic.Tests
{
    /// <summary>
    /// Command parameters are encoded and events decoded by the data model of each softdevice
    /// version; the expected bytes are written from the structures' own layout (little-endian
    /// fields, a presence byte before optional parts). Events start after the 3-byte frame header
    /// (event marker, 16-bit event id), followed by the connection handle.
    /// </summary>
    public class CodecTests
    {
        static readonly byte[] Header = { 2, 0, 0 };
        static readonly byte[] PeerAddress = { 0x66, 0x55, 0x44, 0x33, 0x22, 0x11 };

        static byte[] Event(params byte[][] parts)
        {
            return Header.Concat(parts.SelectMany(p => p)).ToArray();
        }

        [Fact]
        public void GapConnectionParametersEncodeAsFourLittleEndianWords()
        {
            byte[] expected = { 0x06, 0x00, 0x0C, 0x00, 0x01, 0x00, 0x90, 0x01 };
            Assert.Equal(expected, new V7.Gap.BleGapConnParams(6, 12, 1, 400).Encode().ToArray());
            Assert.Equal(expected, new V5.Gap.BleGapConnParams(6, 12, 1, 400).Encode().ToArray());
        }

        [Fact]
        public void GattcWriteParametersEncodeOperationHandleAndValue()
        {
            byte[] expected = { 0x01, 0x00, 0x10, 0x00, 0x00, 0x00, 0x02, 0x00, 0x01, 0xAB, 0xCD };
            var v7 = new V7.Gattc.BleGattcWriteParams { WriteOperation = V7.Gatt.BleGattOp.WriteReq, Handle = 0x0010, Data = new byte[] { 0xAB, 0xCD } };
            var v5 = new V5.Gattc.BleGattcWriteParams { WriteOperation = V5.Gatt.BleGattOp.BLE_GATT_OP_WRITE_REQ, Handle = 0x0010, Data = new byte[] { 0xAB, 0xCD } };
            Assert.Equal(expected, v7.Encode().ToArray());
            Assert.Equal(expected, v5.Encode().ToArray());
        }

        [Fact]
        public void ScanParametersEncodeInTheLayoutOfEachVersion()
        {
            var v7 = new V7.Gap.BleGapScanParams { Active = true, Interval = 0x20, Window = 0x10 };
            // flags (active = bit 2), scan PHYs, interval, window, timeout, channel mask (marker + 5 bytes)
            Assert.Equal(new byte[] { 0x04, 0x01, 0x20, 0x00, 0x10, 0x00, 0x00, 0x00, 0x01, 0, 0, 0, 0, 0 }, v7.Encode().ToArray());

            var v5 = new V5.Gap.BleGapScanParams { Active = true, Interval = 0x20, Window = 0x10 };
            // flags (active = bit 0), interval, window, timeout
            Assert.Equal(new byte[] { 0x01, 0x20, 0x00, 0x10, 0x00, 0x00, 0x00 }, v5.Encode().ToArray());
        }

        [Fact]
        public void SecurityParametersSurviveARoundTrip()
        {
            var sent = new V7.Gap.BleGapSecParams
            {
                Bond = true, Mitm = true, Lesc = true, IoCaps = V7.Gap.BleGapIoCaps.BLE_GAP_IO_CAPS_KEYBOARD_DISPLAY,
                MinKeySize = 7, MaxKeySize = 16,
                KdistOwn = new V7.Gap.BleGapSecKdist(true, true, false, false),
                KdistPeer = new V7.Gap.BleGapSecKdist(true, false, true, false)
            };
            byte[] bytes = sent.Encode().ToArray();
            Assert.Equal(new byte[] { 0x47, 7, 16, 0x03, 0x05 }, bytes);

            int offset = 0;
            var received = new V7.Gap.BleGapSecParams(bytes, ref offset);
            Assert.Equal(5, offset);
            Assert.True(received.Bond && received.Mitm && received.Lesc && !received.Keypress && !received.Oob);
            Assert.Equal(V7.Gap.BleGapIoCaps.BLE_GAP_IO_CAPS_KEYBOARD_DISPLAY, received.IoCaps);
            Assert.True(received.KdistOwn.Enc && received.KdistOwn.Id && !received.KdistOwn.Sign);
            Assert.True(received.KdistPeer.Enc && !received.KdistPeer.Id && received.KdistPeer.Sign);
        }

        [Fact]
        public void AdvertisingReportsDecode()
        {
            byte[] v7 = Event(
                new byte[] { 0xFF, 0xFF },                  // connection handle (none)
                new byte[] { 0x03, 0x00 },                  // report type: connectable, scannable
                new byte[] { 0x00 }, PeerAddress,           // public peer address
                new byte[7],                                // direct address
                new byte[] { 0x01, 0x00 },                  // primary and secondary PHY
                new byte[] { 0x7F, 0xC4, 0x25, 0xFF },      // TX power, RSSI -60, channel 37, set id
                new byte[] { 0x00, 0x00 },                  // data id
                new byte[] { 0x01, 0x00, 0x00, 0x00, 0x03, 0x00, 0x01, 0x02, 0x01, 0x06 }, // data: id, length 3, present, bytes
                new byte[] { 0x00, 0x00, 0x00 });           // aux pointer
            var r7 = new V7.Gap.BleGapEvtAdvReport(V7.BleEventId.BLE_GAP_EVT_ADV_REPORT, v7, 3);
            Assert.True(r7.Type.Connectable && r7.Type.Scannable && !r7.Type.ScanResponse);
            Assert.Equal(PeerAddress, r7.PeerAddress.GetAddress(Talralor.Bluetooth.Core.Endianness.LittleEndian));
            Assert.Equal(-60, r7.Rssi);
            Assert.Equal(37, r7.ChIndex);
            Assert.Equal(new byte[] { 0x02, 0x01, 0x06 }, r7.Data.Data);

            byte[] v5 = Event(
                new byte[] { 0xFF, 0xFF },
                new byte[] { 0x00 }, PeerAddress,
                new byte[7],
                new byte[] { 0xC4 },                        // RSSI -60
                new byte[] { 0x01 },                        // scan response, type ADV_IND
                new byte[] { 0x03, 0x01, 0x02, 0x01, 0x06 }); // length 3, present, bytes
            var r5 = new V5.Gap.BleGapEvtAdvReport(V5.BleEventId.BLE_GAP_EVT_ADV_REPORT, v5, 3);
            Assert.Equal(PeerAddress, r5.PeerAddress.GetAddress(Talralor.Bluetooth.Core.Endianness.LittleEndian));
            Assert.Equal(-60, r5.Rssi);
            Assert.True(r5.ScanResponse);
            Assert.Equal(V5.Gap.BleGapAdvType.ADV_IND, r5.Type);
            Assert.Equal(new byte[] { 0x02, 0x01, 0x06 }, r5.Data);
        }

        [Fact]
        public void ConnectedEventsDecode()
        {
            byte[] common = Event(
                new byte[] { 0x01, 0x00 },                  // connection handle 1
                new byte[] { 0x01 }, PeerAddress,           // id peer, public address
                new byte[] { 0x02 },                        // role: central
                new byte[] { 0x06, 0x00, 0x0C, 0x00, 0x00, 0x00, 0x90, 0x01 });

            var c7 = new V7.Gap.BleGapEvtConnected(V7.BleEventId.BLE_GAP_EVT_CONNECTED, common.Concat(new byte[] { 0x00, 0x00 }).ToArray(), 3);
            Assert.Equal(1, c7.ConnectionHandle);
            Assert.Equal(V7.Gap.BleGapRole.BLE_GAP_ROLE_CENTRAL, c7.Role);
            Assert.True(c7.PeerAddress.IdPeer);
            Assert.Equal(PeerAddress, c7.PeerAddress.GetAddress(Talralor.Bluetooth.Core.Endianness.LittleEndian));
            Assert.Equal(new V7.Gap.BleGapConnParams(6, 12, 0, 400), c7.ConnectionParameter);

            var c5 = new V5.Gap.BleGapEvtConnected(V5.BleEventId.BLE_GAP_EVT_CONNECTED, common, 3);
            Assert.Equal(1, c5.ConnectionHandle);
            Assert.Equal(V5.Gap.BleGapRole.BLE_GAP_ROLE_CENTRAL, c5.Role);
            Assert.Equal(new V5.Gap.BleGapConnParams(6, 12, 0, 400), c5.ConnectionParameter);
        }

        [Fact]
        public void GattcReadResponsesDecode()
        {
            byte[] data = Event(
                new byte[] { 0x01, 0x00 },                  // connection handle 1
                new byte[] { 0x00, 0x00, 0x00, 0x00 },      // GATT status success, error handle
                new byte[] { 0x2A, 0x00, 0x00, 0x00 },      // attribute handle 0x2A, offset 0
                new byte[] { 0x02, 0x00, 0x64, 0x00 });     // length 2, value

            var r7 = new V7.Gattc.BleGattcEvtReadRsp(V7.BleEventId.BLE_GATTC_EVT_READ_RSP, data, 3);
            Assert.Equal(V7.Gatt.BleGattStatus.Success, r7.GattStatus);
            Assert.Equal(0x2A, r7.Handle);
            Assert.Equal(new byte[] { 0x64, 0x00 }, r7.Data);

            var r5 = new V5.Gattc.BleGattcEvtReadRsp(V5.BleEventId.BLE_GATTC_EVT_READ_RSP, data, 3);
            Assert.Equal(V5.Gatt.BleGattStatus.BLE_GATT_STATUS_SUCCESS, r5.GattStatus);
            Assert.Equal(0x2A, r5.Handle);
            Assert.Equal(new byte[] { 0x64, 0x00 }, r5.Data);
        }

        [Fact]
        public void GattsAuthorizeRequestsDecodeTheRequestThatFollowsTheType()
        {
            byte[] write = Event(
                new byte[] { 0x01, 0x00 },                  // connection handle 1
                new byte[] { 0x02 },                        // type: write
                new byte[] { 0x2A, 0x00 },                  // attribute handle 0x2A
                new byte[] { 0x0D, 0x18, 0x01 },            // UUID 0x180D, type 1
                new byte[] { 0x01, 0x00 },                  // write request, no authorization flag
                new byte[] { 0x00, 0x00, 0x02, 0x00, 0xAB, 0xCD }); // offset 0, length 2, value
            byte[] read = Event(
                new byte[] { 0x01, 0x00 },                  // connection handle 1
                new byte[] { 0x01 },                        // type: read
                new byte[] { 0x2A, 0x00 },                  // attribute handle 0x2A
                new byte[] { 0x0D, 0x18, 0x01 },            // UUID 0x180D, type 1
                new byte[] { 0x04, 0x00 });                 // offset 4

            var w7 = new V7.Gatts.BleGattsEvtRwAuthorizeRequest(V7.BleEventId.BLE_GATTS_EVT_RW_AUTHORIZE_REQUEST, write, 3).Write;
            var w5 = new V5.Gatts.BleGattsEvtRwAuthorizeRequest(V5.BleEventId.BLE_GATTS_EVT_RW_AUTHORIZE_REQUEST, write, 3).Write;
            Assert.Equal<(ushort, ushort, ushort)>((1, 0x2A, 0x180D), (w7.ConnectionHandle, w7.AttributeHandle, w7.Uuid.Uuid));
            Assert.Equal(V7.Gatts.BleGattsOp.BLE_GATTS_OP_WRITE_REQ, w7.Operation);
            Assert.Equal(new byte[] { 0xAB, 0xCD }, w7.Data);
            Assert.Equal<(ushort, ushort, ushort)>((1, 0x2A, 0x180D), (w5.ConnectionHandle, w5.AttributeHandle, w5.Uuid.Uuid));
            Assert.Equal(new byte[] { 0xAB, 0xCD }, w5.Data);

            var r7 = new V7.Gatts.BleGattsEvtRwAuthorizeRequest(V7.BleEventId.BLE_GATTS_EVT_RW_AUTHORIZE_REQUEST, read, 3).Read;
            var r5 = new V5.Gatts.BleGattsEvtRwAuthorizeRequest(V5.BleEventId.BLE_GATTS_EVT_RW_AUTHORIZE_REQUEST, read, 3).Read;
            Assert.Equal<(ushort, ushort, ushort, ushort)>((1, 0x2A, 0x180D, 4), (r7.ConnectionHandle, r7.AttributeHandle, r7.Uuid.Uuid, r7.Offset));
            Assert.Equal<(ushort, ushort, ushort, ushort)>((1, 0x2A, 0x180D, 4), (r5.ConnectionHandle, r5.AttributeHandle, r5.Uuid.Uuid, r5.Offset));
        }
    }
}
