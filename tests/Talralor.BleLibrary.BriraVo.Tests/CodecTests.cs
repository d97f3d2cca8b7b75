using System;
using System.Linq;
using System.Threading;
using Stubs.BriraVo;
using Talralor.BleLibrary.BriraVo.Driver;
using Talralor.BleLibrary.BriraVo.Driver.App;
using Talralor.BleLibrary.BriraVo.Driver.Ceva;
using Xunit;

namespace Talralor.BleLibrary.BriraVo.Tests
{
    /// <summary>
    /// The codec: messages of each family encoded to and decoded from their wire bytes in memory, and
    /// frames through Dongle's COBS + CRC framing over the dongle stand-in.
    /// </summary>
    public class CodecTests
    {
        private static byte[] Hex(string hex) => Convert.FromHexString(hex.Replace(" ", ""));

        private static string Hex(DataBlock block) => Convert.ToHexString(block.ToArray());

        private static Frame Decode(MessageId id, string hex) =>
            new Frame(id, new TaskId(TaskType.TASK_ID_GAPC), new TaskId(TaskType.TASK_ID_APP), Hex(hex));

        [Fact]
        public void GapmStartScanCommandEncodesTheAirOperationThenTheAlignedScanParameters()
        {
            var command = new GapmStartScanCmd(new GapmAirOperation(GapmOperationFlags.GAPM_SCAN_ACTIVE, GapmOwnAddrSrc.GAPM_STATIC_ADDR, 0),
                0x0060, 0x0030, GapScanMode.GAP_OBSERVER_MODE, ScanFilterPolicy.SCAN_ALLOW_ADV_ALL, ScanDupFilterPolicy.SCAN_FILT_DUPLIC_EN);

            // code, address source, pad, state(2), interval, window, mode, filter, duplicates
            Assert.Equal("11000000" + "6000" + "3000" + "02" + "00" + "01", Hex(command.Encode()));
        }

        [Fact]
        public void GapcEncryptCommandPadsTheOperationToTheLtkAlignment()
        {
            var ltk = new GapcLtk(new GapSecKey(Enumerable.Range(1, 16).Select(i => (byte)i).ToArray()), 0x1234,
                new RandNb(Hex("A1A2A3A4A5A6A7A8")), 16);

            var bytes = Hex(new GapcEncryptCmd(GapcOperation.GAPC_ENCRYPT, ltk).Encode());

            // operation, pad, LTK(16), EDIV(2, little-endian), Rand(8), key size, pad to the LTK's alignment
            Assert.Equal("0B00" + "0102030405060708090A0B0C0D0E0F10" + "3412" + "A1A2A3A4A5A6A7A8" + "10" + "00", bytes);
        }

        [Fact]
        public void GapcDataLengthCommandPadsItsOperationWithOneZeroByte()
        {
            var command = new GapcSetLePktSizeCmd(GapcOperation.GAPC_SET_LE_PKT_SIZE, 251, 2120);

            // operation, one pad byte to the 16-bit alignment, TX octets, TX time
            Assert.Equal("1700" + "FB00" + "4808", Hex(command.Encode()));
        }

        [Fact]
        public void GattcWriteCommandCarriesHandleLengthAndValueAfterTheHeader()
        {
            var command = new GattcWriteCmd(GattcOperation.GATTC_WRITE, 1, 7, 0x000B, 0, 2, 0, new ByteArray(new byte[] { 0x01, 0x00 }));

            // operation, auto execute, sequence number, handle, offset, length, cursor, value
            Assert.Equal("0C01" + "0700" + "0B00" + "0000" + "0200" + "0000" + "0100", Hex(command.Encode()));
        }

        [Theory]
        [InlineData(LedOperation.On, LedOperation.Off, "0102")]
        [InlineData(LedOperation.Toggle, LedOperation.Off, "0103")]
        [InlineData(LedOperation.Off, LedOperation.Toggle, "0203")]
        public void AppLedCommandEncodesOnAndOffMasks(LedOperation red, LedOperation blue, string expected)
        {
            Assert.Equal(expected, Hex(new AppLedCmd(red, blue).Encode()));
        }

        [Fact]
        public void GapmAdvertisingReportDecodesThroughTheFrameAndRoundTrips()
        {
            var data = new byte[] { 0x02, 0x01, 0x06 };
            var report = new AdvReport(AdvType.ADV_SCAN_RESPONSE, 1, new BdAddr(Hex("010000EEFFC0")), (byte)data.Length, new ScanRspDataArray(data), unchecked((byte)-60));

            var frame = new Frame(MessageId.GAPM_ADV_REPORT_IND, new TaskId(TaskType.TASK_ID_GAPM), new TaskId(TaskType.TASK_ID_APP), report.Encode().ToArray());

            var decoded = Assert.IsType<GapmAdvReportInd>(frame.ParameterObject).Report;
            Assert.Equal(AdvType.ADV_SCAN_RESPONSE, decoded.EvtType);
            Assert.Equal(1, decoded.AdvAddrType);
            Assert.Equal(Hex("010000EEFFC0"), decoded.AdvAddr.ArrayInst);
            Assert.Equal(data, decoded.Data.ArrayInst.Take(decoded.DataLen));
            Assert.Equal(-60, (sbyte)decoded.Rssi);
            Assert.Equal(1 + 1 + 6 + 1 + 31 + 1, frame.ParameterData.Length);
        }

        [Fact]
        public void GapcConnectionRequestAndBondIndicationDecode()
        {
            var connection = Assert.IsType<GapcConnectionReqInd>(Decode(MessageId.GAPC_CONNECTION_REQ_IND,
                "0000 1800 0000 C800 00 01 010000EEFFC0").ParameterObject);
            Assert.Equal(0x18, connection.ConInterval);
            Assert.Equal(0xC8, connection.SupTo);
            Assert.Equal(1, connection.PeerAddrType);
            Assert.Equal(Hex("010000EEFFC0"), connection.PeerAddr.ArrayInst);

            // info LTK_EXCH, pad to the union's alignment, LTK, EDIV, Rand, key size
            var bond = Assert.IsType<GapcBondInd>(Decode(MessageId.GAPC_BOND_IND,
                "07 00 0102030405060708090A0B0C0D0E0F10 3412 A1A2A3A4A5A6A7A8 10 00").ParameterObject);
            Assert.Equal(GapcBond.GAPC_LTK_EXCH, bond.Info);
            Assert.Equal(0x1234, bond.Data.Ltk.Ediv);
            Assert.Equal(Hex("A1A2A3A4A5A6A7A8"), bond.Data.Ltk.Randnb.ArrayInst);
            Assert.Equal(16, bond.Data.Ltk.KeySize);
        }

        [Fact]
        public void GattcReadAndCharacteristicIndicationsDecode()
        {
            var read = Assert.IsType<GattcReadInd>(Decode(MessageId.GATTC_READ_IND, "0600 0000 0100 64").ParameterObject);
            Assert.Equal(6, read.Handle);
            Assert.Equal(new byte[] { 0x64 }, read.Value.ArrayInst.Take(read.Length));

            var characteristic = Assert.IsType<GattcDiscCharInd>(Decode(MessageId.GATTC_DISC_CHAR_IND, "0500 0600 12 02 192A").ParameterObject);
            Assert.Equal(5, characteristic.AttrHdl);
            Assert.Equal(6, characteristic.PointerHdl);
            Assert.Equal(0x12, characteristic.Prop);
            Assert.Equal(new byte[] { 0x19, 0x2A }, characteristic.Uuid.ArrayInst);
        }

        [Fact]
        public void AppVersionResponseDecodesThePackedVersions()
        {
            var version = Assert.IsType<AppVersionResp>(Decode(MessageId.APP_VERSION_RESP,
                "425256444746 0011 000B0408 00020009 0032 0201 03020100").ParameterObject);

            Assert.Equal("BRVDGF", version.AppId);
            Assert.Equal("1.1.0", version.AppVersion);
            Assert.Equal("8.4.11.0", version.RwipFirmwareVersion);
            Assert.Equal("3.2.0", version.SystemLibraryVersion);
            Assert.Equal("0x0102", version.RSL10ChipId);
            Assert.Equal("0x00010203", version.RSL10RomVersion);
        }

        [Fact]
        public void LocalTimeInfoEncodesTheTimeZoneInTheOneByteItIsReadFrom()
        {
            // time zone -4 (one signed byte), DST offset
            Assert.Equal("FC" + "01", Hex(new TipLocTimeInfo(-4, 1).Encode()));
        }

        [Fact]
        public void ArraysWithoutACountDecodeEveryEntryUpToTheEndOfTheBuffer()
        {
            var key = new GapSecKey(Enumerable.Range(1, 16).Select(i => (byte)i).ToArray());
            var address = new BdAddr(Hex("010000EEFFC0"));
            var uuid = new FixLengthUuid(new byte[] { 0x19, 0x2A });

            var peers = new GapBdaddrArray(new[] { new GapBdaddr(address, 0), new GapBdaddr(address, 1) }).Encode().ToArray();
            var reads = new GattcReadMultipleArray(new[] { new GattcReadMultiple(3, 0), new GattcReadMultiple(5, 2) }).Encode().ToArray();
            var atts = new GattmAttDescArray(new[] { new GattmAttDesc(uuid, 1, 20, 0), new GattmAttDesc(uuid, 2, 4, 0) }).Encode().ToArray();
            var devices = new GapRalDevInfoArray(new[] { new GapRalDevInfo(0, address, key, key), new GapRalDevInfo(1, address, key, key) }).Encode().ToArray();
            var keys = new GapSecKeyArray(new[] { key, key }).Encode().ToArray();

            int offset = 0;
            Assert.Equal(1, new GapBdaddrArray(peers, ref offset).ArrayInst[1].AddrType);
            offset = 0;
            Assert.Equal(5, new GattcReadMultipleArray(reads, ref offset).ArrayInst[1].Handle);
            offset = 0;
            Assert.Equal(4, new GattmAttDescArray(atts, ref offset).ArrayInst[1].MaxLen);
            offset = 0;
            Assert.Equal(1, new GapRalDevInfoArray(devices, ref offset).ArrayInst[1].AddrType);
            offset = 0;
            Assert.Equal(2, new GapSecKeyArray(keys, ref offset).ArrayInst.Length);
            Assert.Equal(keys.Length, offset);
        }

        [Theory]
        [InlineData(MessageId.GAPC_CONNECTION_REQ_IND, "000018")]
        [InlineData(MessageId.APP_VERSION_RESP, "4252564447")]
        [InlineData(MessageId.GATTC_CMP_EVT, "08")]
        public void ShortParametersLeaveTheFrameUndecodedButKeepTheBytes(MessageId id, string hex)
        {
            var frame = Decode(id, hex);

            Assert.Null(frame.ParameterObject);
            Assert.Equal(Hex(hex), frame.ParameterData);
        }

        [Theory]
        [InlineData(0)]
        [InlineData(5)]
        [InlineData(300)]
        public void FrameTravelsThroughCobsAndCrcFramingBothWays(int length)
        {
            // Zeros inside the payload and a payload longer than one COBS block (254 bytes).
            var payload = Enumerable.Range(0, length).Select(i => (byte)(i % 7 == 0 ? 0 : i)).ToArray();
            using var stand = new BriraVoDongle();
            using var dongle = new Dongle(stand.Host);
            Frame received = null;
            using var done = new ManualResetEventSlim();
            dongle.FrameReceived += (s, e) => { received = e.Frame; done.Set(); };

            dongle.TransmitFrame(new Frame(MessageId.APP_PING_REQ, new TaskId(TaskType.TASK_ID_APP), new TaskId(TaskType.TASK_ID_APP), payload));

            Assert.True(done.Wait(TimeSpan.FromSeconds(3)));
            Assert.Equal(MessageId.APP_PING_RESP, received.Id);
            Assert.Equal(TaskType.TASK_ID_APP, received.SourceTask.Type);
            Assert.Equal(payload, received.ParameterData);
            Assert.Equal(new[] { MessageId.APP_PING_REQ }, stand.Received);
        }

        [Fact]
        public void DongleDropsAFrameWithAWrongCrcAndReadsTheNextOne()
        {
            using var stand = new BriraVoDongle();
            using var dongle = new Dongle(stand.Host);
            using var done = new ManualResetEventSlim();
            var frames = new System.Collections.Concurrent.ConcurrentQueue<Frame>();
            dongle.FrameReceived += (s, e) => { frames.Enqueue(e.Frame); done.Set(); };
            // An APP_PING_RESP frame {01 02} as the dongle would send it, with its CRC's last byte changed.
            var raw = Hex("070F 0F00 0F00 0200 0102 0000");
            var crc = (ushort)~Crc(raw, raw.Length - 2);
            raw[raw.Length - 2] = (byte)crc;
            raw[raw.Length - 1] = (byte)((crc >> 8) ^ 0xFF);
            var cobs = Talralor.DotNETLibrary.Communication.Serial.Protocol.CFC.Cobs.Encode(raw);
            stand.SendRawToHost(new byte[] { 0 }.Concat(cobs).Concat(new byte[] { 0 }).ToArray());

            dongle.TransmitFrame(new Frame(MessageId.APP_PING_REQ, new TaskId(TaskType.TASK_ID_APP), new TaskId(TaskType.TASK_ID_APP), new byte[] { 9 }));

            Assert.True(done.Wait(TimeSpan.FromSeconds(3)));
            Thread.Sleep(50);
            var frame = Assert.Single(frames);
            Assert.Equal(new byte[] { 9 }, frame.ParameterData);
        }

        // The frame check the dongle firmware uses (CRC-16, reflected CCITT polynomial, start 0xFFFF).
        private static ushort Crc(byte[] buffer, int length)
        {
            ushort crc = 0xFFFF;
            for (var i = 0; i < length; i++)
            {
                var d = (byte)(crc ^ buffer[i]);
                d = (byte)(d ^ (d << 4));
                crc = (ushort)((crc >> 8) ^ (d >> 4) ^ (d << 3) ^ (d << 8));
            }
            return crc;
        }
    }
}
