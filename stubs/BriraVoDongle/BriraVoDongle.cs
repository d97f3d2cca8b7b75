// Stand-in: the BriraVo USB dongle (an RSL10 running the Ceva RW BLE host stack and an app task) behind
// its serial port. Not part of the project. The host side is an in-memory IConnection (Host) in place of
// the OS port. The stand-in plays the dongle side of the bytes: it splits the stream at the 0x00
// delimiters, un-COBSes each frame (023's Cobs), checks its inverted CRC-16, reads the header
// (id, destination task, source task, parameter length) and answers each message from its own state,
// reading the host's commands at the offsets the codec's classes encode them and building its
// indications with the codec's own structures where they have encoders:
// - GAPM: reset, device address, device configuration, scan start and cancel (advertising reports and
//   scan responses of the simulated peripheral), connection start (auto connection establishment).
// - GAPC: connection confirmation, disconnection, RSSI, parameter update (both ways), data length,
//   PHY, bonding (legacy pairing, passkey entry, numeric comparison, key distribution), encryption
//   with a stored LTK.
// - GATTC: MTU exchange, discovery of services, characteristics and descriptors, read, write,
//   notifications and indications (and their confirmations).
// - App task: version, TX power (mixer setting), ping.
// The remote side is one SimulatedPeripheral with its GattTable; it can also host the DFU services of a
// bootloader (LegacyDfuService, SecureDfuService), which act on the values written to them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Talralor.BleLibrary.BriraVo.Driver;
using Talralor.BleLibrary.BriraVo.Driver.Ceva;
using Talralor.DotNETLibrary.Communication.Serial.Driver;
using Talralor.DotNETLibrary.Communication.Serial.Protocol.CFC;
using Talralor.DotNETLibrary.Log;

namespace Stubs.BriraVo
{
    public sealed partial class BriraVoDongle : IDisposable
    {
        private const int HeaderLength = 8;
        private const int CrcLength = 2;
        private const byte LocalHostTerminated = 0x16;
        private const byte GapAuthBond = 0x01;
        private const byte GapAuthMitm = 0x04;
        private const byte GapAuthSecureConnections = 0x08;
        // The local SMP error for a numeric comparison that failed (0xD0 plus SMP reason 0x0C).
        private const HostStackErrorCode SmpErrorLocalNumericComparisonFailed = (HostStackErrorCode)0xDC;

        private readonly SerialLink link;
        private readonly object sync = new object();
        private readonly List<byte> rxBuffer = new List<byte>();
        private readonly Dictionary<byte, Link> links = new Dictionary<byte, Link>();
        private readonly ILog log = LogManager.GetLogger("BriraVoDongle");
        private Timer scanTimer;
        private GapmOperationFlags scanOperation;
        private bool scanFiltersDuplicates;
        private bool scanReported;
        private DateTime scanEnd;
        private GapmOperationFlags connectOperation;
        private List<byte[]> connectPeers;
        private ushort[] connectParameters;
        private bool configured;
        private byte role;
        private ushort maxMtu = 23;
        private ushort suggestedTxOctets = 27;

        public BriraVoDongle()
        {
            link = new SerialLink("BriraVo dongle");
            link.Device.DataReceived += OnDeviceDataReceived;
            link.Device.Open();
            link.Host.Open();
            Peripheral = new SimulatedPeripheral { Dongle = this };
        }

        /// <summary>The host end of the serial line: an open IConnection in place of the OS port.</summary>
        public IConnection Host => link.Host;

        public SimulatedPeripheral Peripheral { get; }

        /// <summary>The dongle's public address, most significant byte first.</summary>
        public byte[] Address { get; set; } = { 0x02, 0xB7, 0xA0, 0x00, 0x00, 0x01 };

        /// <summary>App id (6 ASCII bytes), app version 1.1.0 and RWIP firmware 8.4.11.0, as the app task reports them.</summary>
        public string AppId { get; set; } = "BRVDGL";

        public ushort AppVersion { get; set; } = 0x1100;

        public byte[] RwipFirmwareVersion { get; set; } = { 8, 4, 11, 0 };

        public byte[] RwipHardwareVersion { get; set; } = { 9, 0, 2, 0 };

        public ushort SystemLibraryVersion { get; set; } = 0x3200;

        public ushort ChipId { get; set; } = 0x0102;

        public uint RomVersion { get; set; } = 0x00010203;

        /// <summary>The TX power the host set last, in dBm.</summary>
        public double TxPower { get; private set; }

        public bool IsScanning { get { lock (sync) return scanTimer != null; } }

        /// <summary>How often the simulated peripheral's advertising reaches a running scan, in ms.</summary>
        public int AdvertisingIntervalMs { get; set; } = 20;

        /// <summary>
        /// How long a scan runs before it ends with GAP_ERR_TIMEOUT (the host starts it again while it
        /// still wants to scan), in ms.
        /// </summary>
        public int ScanDurationMs { get; set; } = 1000;

        /// <summary>Frames dropped for a wrong CRC or length.</summary>
        public int FramesDropped { get; private set; }

        /// <summary>The id of every message the dongle received, in order.</summary>
        public List<MessageId> Received { get; } = new List<MessageId>();

        /// <summary>Writes raw bytes to the host, as the dongle's UART would (no framing added).</summary>
        public void SendRawToHost(byte[] bytes) => link.Device.TransmitData(bytes, 0, bytes.Length);

        public void Dispose()
        {
            lock (sync)
                StopScan();
            link.Dispose();
        }

        #region Framing

        private void OnDeviceDataReceived(object sender, DataReceivedEventArgs e)
        {
            foreach (var b in e.Data)
            {
                if (b != 0)
                {
                    rxBuffer.Add(b);
                    continue;
                }
                if (rxBuffer.Count == 0)
                    continue;
                var encoded = rxBuffer.ToArray();
                rxBuffer.Clear();
                byte[] raw;
                try
                {
                    raw = Cobs.Decode(encoded);
                }
                catch (Exception)
                {
                    FramesDropped++;
                    continue;
                }
                if (raw.Length < HeaderLength + CrcLength
                    || (ushort)~Crc(raw, raw.Length - CrcLength) != Utility.ReadUInt16LittleEndian(raw, raw.Length - CrcLength)
                    || raw.Length < HeaderLength + Utility.ReadUInt16LittleEndian(raw, 6) + CrcLength)
                {
                    FramesDropped++;
                    log.Warn("Dropped a frame with a wrong CRC or length");
                    continue;
                }
                var id = (MessageId)Utility.ReadUInt16LittleEndian(raw, 0);
                var destination = new TaskId((TaskType)raw[2], raw[3]);
                var parameters = new byte[Utility.ReadUInt16LittleEndian(raw, 6)];
                Array.Copy(raw, HeaderLength, parameters, 0, parameters.Length);
                try
                {
                    lock (sync)
                    {
                        Received.Add(id);
                        Dispatch(id, destination, parameters);
                    }
                }
                catch (Exception ex)
                {
                    log.Warn("Message " + id + " could not be handled", ex);
                }
            }
        }

        private void Send(MessageId id, TaskType sourceType, byte sourceInstance, byte[] parameters)
        {
            // The codec's Frame decodes dongle-to-host parameters, so what is sent is checked by the
            // host's own decoders before it leaves.
            var frame = new Frame(id, new TaskId(sourceType, sourceInstance), new TaskId(TaskType.TASK_ID_APP), parameters);
            var raw = new byte[HeaderLength + parameters.Length + CrcLength];
            Utility.WriteUInt16LittleEndian((ushort)frame.Id, raw, 0);
            raw[2] = (byte)frame.DestinationTask.Type;
            raw[3] = frame.DestinationTask.Instance;
            raw[4] = (byte)frame.SourceTask.Type;
            raw[5] = frame.SourceTask.Instance;
            Utility.WriteUInt16LittleEndian((ushort)parameters.Length, raw, 6);
            Array.Copy(parameters, 0, raw, HeaderLength, parameters.Length);
            Utility.WriteUInt16LittleEndian((ushort)~Crc(raw, HeaderLength + parameters.Length), raw, HeaderLength + parameters.Length);
            var encoded = Cobs.Encode(raw);
            var wire = new byte[encoded.Length + 2];
            Array.Copy(encoded, 0, wire, 1, encoded.Length);
            link.Device.TransmitData(wire, 0, wire.Length);
        }

        private void Send(MessageId id, TaskType sourceType, byte sourceInstance, DataBlock parameters) =>
            Send(id, sourceType, sourceInstance, parameters.ToArray());

        // CRC-16 with the reflected CCITT polynomial, start 0xFFFF; the frame carries it inverted.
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

        #endregion

        private void Dispatch(MessageId id, TaskId destination, byte[] p)
        {
            switch (destination.Type)
            {
                case TaskType.TASK_ID_GAPM:
                    HandleGapm(id, p);
                    break;
                case TaskType.TASK_ID_APP:
                    HandleApp(id, p);
                    break;
                case TaskType.TASK_ID_GAPC:
                case TaskType.TASK_ID_GATTC:
                    if (links.TryGetValue(destination.Instance, out var l))
                    {
                        if (destination.Type == TaskType.TASK_ID_GAPC)
                            HandleGapc(l, id, p);
                        else
                            HandleGattc(l, id, p);
                    }
                    else
                    {
                        log.WarnFormat("{0} for connection {1}, which does not exist", id, destination.Instance);
                    }
                    break;
                default:
                    log.WarnFormat("{0} to unknown task {1}", id, destination);
                    break;
            }
        }

        #region App task

        private void HandleApp(MessageId id, byte[] p)
        {
            switch (id)
            {
                case MessageId.APP_VERSION_REQ:
                {
                    var b = new DataBlock();
                    b.Add(System.Text.Encoding.ASCII.GetBytes(AppId.PadRight(6).Substring(0, 6)));
                    b.Add(AppVersion);
                    b.Add(RwipFirmwareVersion.Reverse().ToArray());
                    b.Add(RwipHardwareVersion.Reverse().ToArray());
                    b.Add(SystemLibraryVersion);
                    b.Add(ChipId);
                    b.Add(RomVersion);
                    Send(MessageId.APP_VERSION_RESP, TaskType.TASK_ID_APP, 0, b);
                    break;
                }
                case MessageId.APP_SET_MIXER_REQ:
                {
                    // Two bytes: level (0, 3 or 6 dBm) and attenuation (steps of 1.5 dB up to 18 dB);
                    // one byte: the power in dBm, signed.
                    var ok = false;
                    if (p.Length == 2 && p[0] <= 2 && p[1] <= 12)
                    {
                        TxPower = 3 * p[0] - 1.5 * p[1];
                        ok = true;
                    }
                    else if (p.Length == 1 && (sbyte)p[0] >= -18 && (sbyte)p[0] <= 6)
                    {
                        TxPower = (sbyte)p[0];
                        ok = true;
                    }
                    Send(MessageId.APP_TX_PWR_RESP, TaskType.TASK_ID_APP, 0, new[] { ok ? (byte)1 : (byte)0 });
                    break;
                }
                case MessageId.APP_PING_REQ:
                    Send(MessageId.APP_PING_RESP, TaskType.TASK_ID_APP, 0, p);
                    break;
                default:
                    log.WarnFormat("Unknown app message {0}", id);
                    break;
            }
        }

        #endregion

        #region GAPM

        private void GapmComplete(GapmOperationFlags operation, HostStackErrorCode status) =>
            Send(MessageId.GAPM_CMP_EVT, TaskType.TASK_ID_GAPM, 0, new[] { (byte)operation, (byte)status });

        private void HandleGapm(MessageId id, byte[] p)
        {
            var operation = (GapmOperationFlags)p[0];
            switch (id)
            {
                case MessageId.GAPM_RESET_CMD:
                    StopScan();
                    connectPeers = null;
                    links.Clear();
                    configured = false;
                    maxMtu = 23;
                    GapmComplete(GapmOperationFlags.GAPM_RESET, HostStackErrorCode.GAP_ERR_NO_ERROR);
                    break;
                case MessageId.GAPM_GET_DEV_INFO_REQ:
                    if (operation != GapmOperationFlags.GAPM_GET_DEV_BDADDR)
                    {
                        GapmComplete(operation, HostStackErrorCode.GAP_ERR_NOT_SUPPORTED);
                        break;
                    }
                    Send(MessageId.GAPM_DEV_BDADDR_IND, TaskType.TASK_ID_GAPM, 0, new GapBdaddr(new BdAddr(Address.Reverse().ToArray()), GapAddrType.ADDR_PUBLIC).Encode());
                    GapmComplete(operation, HostStackErrorCode.GAP_ERR_NO_ERROR);
                    break;
                case MessageId.GAPM_CMD:
                {
                    if (operation != GapmOperationFlags.GAPM_SET_DEV_CONFIG)
                    {
                        GapmComplete(operation, HostStackErrorCode.GAP_ERR_NOT_SUPPORTED);
                        break;
                    }
                    if (scanTimer != null || connectPeers != null || links.Count > 0)
                    {
                        GapmComplete(operation, HostStackErrorCode.GAP_ERR_COMMAND_DISALLOWED);
                        break;
                    }
                    // op, role, renew duration, address, IRK, address type, pairing mode, GAP and GATT
                    // start handles, attribute configuration, suggested TX octets and time, max MTU.
                    var r = new Reader(p, 1);
                    role = r.U8();
                    r.U16();
                    r.Bytes(6);
                    r.Bytes(16);
                    r.U8();
                    r.U8();
                    r.U16();
                    r.U16();
                    r.Align(GapmAttCfgFlag.Alignment);
                    r.U16();
                    suggestedTxOctets = r.U16();
                    r.U16();
                    maxMtu = r.U16();
                    configured = true;
                    GapmComplete(operation, HostStackErrorCode.GAP_ERR_NO_ERROR);
                    break;
                }
                case MessageId.GAPM_START_SCAN_CMD:
                {
                    var r = new Reader(p, 0);
                    var air = new GapmAirOperation(p, ref r.Offset);
                    r.U16();
                    r.U16();
                    r.U8();
                    r.U8();
                    var duplicates = (ScanDupFilterPolicy)r.U8();
                    if (!configured || (role & 0x01) == 0 || scanTimer != null || connectPeers != null)
                    {
                        GapmComplete(air.Code, HostStackErrorCode.GAP_ERR_COMMAND_DISALLOWED);
                        break;
                    }
                    scanOperation = air.Code;
                    scanFiltersDuplicates = duplicates == ScanDupFilterPolicy.SCAN_FILT_DUPLIC_EN;
                    scanReported = false;
                    scanEnd = DateTime.UtcNow.AddMilliseconds(ScanDurationMs);
                    scanTimer = new Timer(_ => ScanTick(), null, 0, AdvertisingIntervalMs);
                    break;
                }
                case MessageId.GAPM_CANCEL_CMD:
                    // The cancelled air operation completes with GAP_ERR_CANCELED; with nothing to
                    // cancel, the cancel itself is refused.
                    if (scanTimer != null)
                    {
                        StopScan();
                        GapmComplete(scanOperation, HostStackErrorCode.GAP_ERR_CANCELED);
                    }
                    else if (connectPeers != null)
                    {
                        connectPeers = null;
                        GapmComplete(connectOperation, HostStackErrorCode.GAP_ERR_CANCELED);
                    }
                    else
                    {
                        GapmComplete(GapmOperationFlags.GAPM_CANCEL, HostStackErrorCode.GAP_ERR_COMMAND_DISALLOWED);
                    }
                    break;
                case MessageId.GAPM_START_CONNECTION_CMD:
                {
                    var r = new Reader(p, 0);
                    var air = new GapmAirOperation(p, ref r.Offset);
                    r.U16();
                    r.U16();
                    var parameters = new[] { r.U16(), r.U16(), r.U16(), r.U16() };
                    r.U16();
                    r.U16();
                    var count = r.U8();
                    var peers = new List<byte[]>();
                    for (var i = 0; i < count; i++)
                    {
                        r.Align(GapBdaddr.Alignment);
                        var peer = new GapBdaddr(p, ref r.Offset);
                        peers.Add(peer.Addr.ArrayInst.Concat(new[] { peer.AddrType }).ToArray());
                    }
                    if (!configured || (role & 0x04) == 0 || scanTimer != null || connectPeers != null || links.Count > 0)
                    {
                        GapmComplete(air.Code, HostStackErrorCode.GAP_ERR_COMMAND_DISALLOWED);
                        break;
                    }
                    connectOperation = air.Code;
                    connectPeers = peers;
                    connectParameters = parameters;
                    TryConnect();
                    break;
                }
                default:
                    log.WarnFormat("Unsupported GAPM message {0}", id);
                    GapmComplete(operation, HostStackErrorCode.GAP_ERR_NOT_SUPPORTED);
                    break;
            }
        }

        private void StopScan()
        {
            scanTimer?.Dispose();
            scanTimer = null;
        }

        private void ScanTick()
        {
            lock (sync)
            {
                var peripheral = Peripheral;
                if (scanTimer != null && DateTime.UtcNow >= scanEnd)
                {
                    StopScan();
                    GapmComplete(scanOperation, HostStackErrorCode.GAP_ERR_TIMEOUT);
                    return;
                }
                if (scanTimer == null || !peripheral.Advertising || LinkOf(peripheral) != null || (scanFiltersDuplicates && scanReported))
                    return;
                scanReported = true;
                var address = new BdAddr(peripheral.AirAddress.Reverse().ToArray());
                var type = peripheral.Connectable ? AdvType.ADV_CONN_UNDIR : AdvType.ADV_NONCONN_UNDIR;
                SendAdvReport(type, peripheral.AirAddressType, address, peripheral.AdvertisingData, peripheral.Rssi);
                // Active scanning asks a scannable advertiser for its scan response.
                if (scanOperation == GapmOperationFlags.GAPM_SCAN_ACTIVE && peripheral.Connectable)
                    SendAdvReport(AdvType.ADV_SCAN_RESPONSE, peripheral.AirAddressType, address, peripheral.ScanResponseData, peripheral.Rssi);
            }
        }

        private void SendAdvReport(AdvType type, byte addressType, BdAddr address, byte[] data, sbyte rssi) =>
            Send(MessageId.GAPM_ADV_REPORT_IND, TaskType.TASK_ID_GAPM, 0,
                new AdvReport(type, addressType, address, (byte)data.Length, new ScanRspDataArray(data), (byte)rssi).Encode());

        private void TryConnect()
        {
            var peripheral = Peripheral;
            var air = peripheral.AirAddress.Reverse().Concat(new[] { peripheral.AirAddressType }).ToArray();
            if (connectPeers == null || !peripheral.Advertising || !peripheral.Connectable || !connectPeers.Any(peer => peer.SequenceEqual(air)))
                return;
            connectPeers = null;
            var l = new Link
            {
                Index = 0,
                Peripheral = peripheral,
                Interval = connectParameters[0],
                Latency = connectParameters[2],
                Timeout = connectParameters[3],
            };
            links[l.Index] = l;
            var b = new DataBlock { l.Index, (byte)0, l.Interval, l.Latency, l.Timeout, (byte)0, peripheral.AirAddressType };
            b.Add(new BdAddr(peripheral.AirAddress.Reverse().ToArray()));
            Send(MessageId.GAPC_CONNECTION_REQ_IND, TaskType.TASK_ID_GAPC, l.Index, b);
            GapmComplete(connectOperation, HostStackErrorCode.GAP_ERR_NO_ERROR);
        }

        #endregion

        internal Link LinkOf(SimulatedPeripheral peripheral)
        {
            lock (sync)
                return links.Values.FirstOrDefault(l => l.Peripheral == peripheral);
        }

        /// <summary>Reads the host's little-endian fields, each at its natural alignment, as the codec encodes them.</summary>
        private sealed class Reader
        {
            private readonly byte[] data;
            public int Offset;

            public Reader(byte[] data, int offset)
            {
                this.data = data;
                Offset = offset;
            }

            public void Align(int alignment) => Offset = (Offset + alignment - 1) / alignment * alignment;

            public byte U8() => data[Offset++];

            public ushort U16()
            {
                Align(2);
                var value = Utility.ReadUInt16LittleEndian(data, Offset);
                Offset += 2;
                return value;
            }

            public byte[] Bytes(int count)
            {
                var value = new byte[count];
                Array.Copy(data, Offset, value, 0, count);
                Offset += count;
                return value;
            }

            public byte[] Rest() => Bytes(data.Length - Offset);
        }
    }
}
