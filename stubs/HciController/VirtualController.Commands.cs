// Stand-in for a Bluetooth LE controller (see VirtualController.cs): the HCI commands it
// answers, its scanning, advertising, connection and Direct Test Mode state.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;

namespace HciController
{
    public sealed partial class VirtualController
    {
        private const byte Success = 0x00;
        private const byte UnknownCommand = 0x01;
        private const byte UnknownConnection = 0x02;
        private const byte CommandDisallowed = 0x0C;
        private const byte InvalidParameters = 0x12;
        private const byte LocalHostTerminated = 0x16;

        private enum ScanMode { None, Legacy, Extended }

        private enum TestMode { None, Receiver, Transmitter }

        /// <summary>
        /// A command the controller knows: where it sits in the Supported Commands bitmask (octet
        /// -1: always supported, not listed) and how it is answered. Complete returns status and
        /// return parameters for Command Complete; Start returns the status for Command Status,
        /// the events that follow are sent by the handler.
        /// </summary>
        private sealed class Command
        {
            public int Octet;
            public int Bit;
            public Func<byte[], byte[]> Complete;
            public Func<byte[], byte> Start;
        }

        private readonly Dictionary<ushort, Command> commands = new Dictionary<ushort, Command>();

        private byte[] randomAddress;
        private bool? extendedCommands;
        private ushort advertisingIntervalMin;
        private ushort advertisingIntervalMax;

        private ScanMode scan;
        private bool scanActive;
        private bool scanActiveParameter;
        private bool filterDuplicates;
        private readonly HashSet<byte> reported = new HashSet<byte>();
        private long scanStartedMs;
        private ushort scanDuration;
        private ushort scanPeriod;
        private long scanPeriodIndex;

        private PendingConnection pending;
        private ushort nextHandle;
        private ushort suggestedMaxTxOctets;
        private ushort suggestedMaxTxTime;

        private TestMode test;
        private int testChannel;
        private byte testPhy;
        private long testStartedMs;

        private sealed class PendingConnection
        {
            public byte PeerAddressType;
            public byte[] PeerAddress;
            public byte OwnAddressType;
            public ushort IntervalMin;
            public ushort Latency;
            public ushort SupervisionTimeout;
        }

        #region Command table

        private void Sync(ushort opCode, int octet, int bit, Func<byte[], byte[]> complete)
        {
            commands[opCode] = new Command { Octet = octet, Bit = bit, Complete = complete };
        }

        private void Async(ushort opCode, int octet, int bit, Func<byte[], byte> start)
        {
            commands[opCode] = new Command { Octet = octet, Bit = bit, Start = start };
        }

        private void RegisterCommands()
        {
            Async(0x0406, 0, 5, Disconnect);
            Sync(0x0C01, 5, 6, p => { EventMask = BinaryPrimitives.ReadUInt64LittleEndian(p); return Status(Success); });
            Sync(0x0C03, 5, 7, p => { ResetState(); return Status(Success); });
            Sync(0x1001, 14, 3, p => ReadLocalVersionInformation());
            Sync(0x1002, -1, 0, p => Join(Success, SupportedCommands()));
            Sync(0x1005, 14, 7, p => Join(Success, U16(LeAclDataPacketLength), new byte[] { 0 }, U16(TotalNumLeAclDataPackets), U16(0)));
            Sync(0x1009, 15, 1, p => Join(Success, Reverse(PublicAddress)));
            Sync(0x1405, 15, 5, ReadRssi);
            Sync(0x2001, 25, 0, p => { LeEventMask = BinaryPrimitives.ReadUInt64LittleEndian(p); return Status(Success); });
            Sync(0x2002, 25, 1, p => Join(Success, U16(LeAclDataPacketLength), new[] { TotalNumLeAclDataPackets }));
            Sync(0x2003, 25, 2, p => Join(Success, LeFeatures));
            Sync(0x2005, 25, 4, p => { randomAddress = Reverse(Slice(p, 0, 6)); return Status(Success); });
            Sync(0x2006, 25, 5, SetAdvertisingParameters);
            Sync(0x2008, 25, 7, p => SetData(p, d => AdvertisingData = d));
            Sync(0x2009, 26, 0, p => SetData(p, d => ScanResponseData = d));
            Sync(0x200A, 26, 1, SetAdvertisingEnable);
            Sync(0x200B, 26, 2, SetScanParameters);
            Sync(0x200C, 26, 3, SetScanEnable);
            Async(0x200D, 26, 4, CreateConnection);
            Sync(0x200E, 26, 5, CreateConnectionCancel);
            Async(0x2013, 27, 2, ConnectionUpdate);
            Async(0x2016, 27, 5, ReadRemoteFeatures);
            Sync(0x201D, 28, 4, p => StartTest(TestMode.Receiver, p[0], 1));
            Sync(0x201E, 28, 5, p => p[2] > 7 ? Status(InvalidParameters) : StartTest(TestMode.Transmitter, p[0], 1));
            Sync(0x201F, 28, 6, TestEnd);
            Sync(0x2022, 33, 6, SetDataLength);
            Sync(0x2024, 34, 0, WriteSuggestedDefaultDataLength);
            Sync(0x202F, 35, 3, p => Join(Success, U16(251), U16(2120), U16(251), U16(2120)));
            Async(0x2032, 35, 6, SetPhy);
            Sync(0x2033, 35, 7, p => p[1] < 1 || p[1] > 3 ? Status(InvalidParameters) : StartTest(TestMode.Receiver, p[0], p[1]));
            Sync(0x2034, 36, 0, p => p[2] > 7 || p[3] < 1 || p[3] > 4 ? Status(InvalidParameters) : StartTest(TestMode.Transmitter, p[0], p[3]));
            Sync(0x2041, 37, 5, SetExtendedScanParameters);
            Sync(0x2042, 37, 6, SetExtendedScanEnable);
            RegisterSecurityCommands();
        }

        /// <summary>
        /// The Supported Commands bitmask, built from the command table.
        /// </summary>
        private byte[] SupportedCommands()
        {
            var bitmask = new byte[64];
            foreach (var command in commands.Values)
            {
                if (command.Octet >= 0)
                {
                    bitmask[command.Octet] |= (byte)(1 << command.Bit);
                }
            }
            return bitmask;
        }

        private void OnCommand(ushort opCode, byte[] parameters)
        {
            if (!commands.TryGetValue(opCode, out var command))
            {
                SendCommandComplete(opCode, Status(UnknownCommand));
                return;
            }
            if (command.Complete != null)
            {
                byte[] result;
                try
                {
                    result = command.Complete(parameters);
                }
                catch (IndexOutOfRangeException)
                {
                    result = Status(InvalidParameters);
                }
                SendCommandComplete(opCode, result);
            }
            else
            {
                // The handler queues the events that follow, so Command Status goes out first.
                byte status;
                try
                {
                    status = command.Start(parameters);
                }
                catch (IndexOutOfRangeException)
                {
                    status = InvalidParameters;
                }
                SendCommandStatus(opCode, status);
            }
        }

        /// <summary>
        /// Power-on state, also restored by the Reset command: open connections are dropped
        /// without events.
        /// </summary>
        private void ResetState()
        {
            EventMask = 0x00001FFFFFFFFFFF;
            LeEventMask = 0x1F;
            Advertising = false;
            AdvertisingData = new byte[0];
            ScanResponseData = new byte[0];
            AdvertisingType = 0x00;
            advertisingIntervalMin = 0x0800;
            advertisingIntervalMax = 0x0800;
            randomAddress = null;
            extendedCommands = null;
            scan = ScanMode.None;
            scanActiveParameter = false;
            pending = null;
            connections.Clear();
            Peripheral.Connection = null;
            nextHandle = 0x0040;
            suggestedMaxTxOctets = 27;
            suggestedMaxTxTime = 328;
            test = TestMode.None;
        }

        /// <summary>
        /// Legacy and extended advertising/scanning commands must not be mixed until the next
        /// Reset; the first one used decides.
        /// </summary>
        private bool ModeAllowed(bool extended)
        {
            if (extendedCommands.HasValue && extendedCommands.Value != extended)
            {
                return false;
            }
            extendedCommands = extended;
            return true;
        }

        #endregion

        #region Information and status

        private byte[] ReadLocalVersionInformation()
        {
            // HCI version, HCI revision, LMP version, manufacturer, LMP subversion.
            return Join(Success, new[] { HciVersion }, U16(0x0001), new[] { HciVersion }, U16(ManufacturerCode), U16(0x0001));
        }

        private byte[] ReadRssi(byte[] p)
        {
            var handle = BinaryPrimitives.ReadUInt16LittleEndian(p);
            if (!connections.ContainsKey(handle))
            {
                return Join(UnknownConnection, U16(handle), new byte[] { 0 });
            }
            return Join(Success, U16(handle), new[] { (byte)Peripheral.Rssi });
        }

        #endregion

        #region Advertising

        private byte[] SetAdvertisingParameters(byte[] p)
        {
            if (!ModeAllowed(false) || Advertising)
            {
                return Status(CommandDisallowed);
            }
            var min = BinaryPrimitives.ReadUInt16LittleEndian(p);
            var max = BinaryPrimitives.ReadUInt16LittleEndian(p.AsSpan(2));
            var type = p[4];
            // Intervals matter for every type but high duty cycle directed advertising.
            if (type > 0x04 || (type != 0x01 && (min < 0x0020 || max > 0x4000 || min > max)) || (p[13] & 0x07) == 0)
            {
                return Status(InvalidParameters);
            }
            advertisingIntervalMin = min;
            advertisingIntervalMax = max;
            AdvertisingType = type;
            return Status(Success);
        }

        private byte[] SetData(byte[] p, Action<byte[]> store)
        {
            if (!ModeAllowed(false))
            {
                return Status(CommandDisallowed);
            }
            if (p[0] > 31)
            {
                return Status(InvalidParameters);
            }
            store(Slice(p, 1, p[0]));
            return Status(Success);
        }

        private byte[] SetAdvertisingEnable(byte[] p)
        {
            if (!ModeAllowed(false))
            {
                return Status(CommandDisallowed);
            }
            if (p[0] > 1)
            {
                return Status(InvalidParameters);
            }
            Advertising = p[0] == 1;
            return Status(Success);
        }

        #endregion

        #region Scanning

        private byte[] SetScanParameters(byte[] p)
        {
            if (!ModeAllowed(false) || Scanning)
            {
                return Status(CommandDisallowed);
            }
            var interval = BinaryPrimitives.ReadUInt16LittleEndian(p.AsSpan(1));
            var window = BinaryPrimitives.ReadUInt16LittleEndian(p.AsSpan(3));
            if (p[0] > 1 || interval < 0x0004 || interval > 0x4000 || window < 0x0004 || window > interval)
            {
                return Status(InvalidParameters);
            }
            scanActiveParameter = p[0] == 1;
            return Status(Success);
        }

        private byte[] SetScanEnable(byte[] p)
        {
            if (!ModeAllowed(false))
            {
                return Status(CommandDisallowed);
            }
            if (p[0] > 1 || p[1] > 1)
            {
                return Status(InvalidParameters);
            }
            if (p[0] == 1)
            {
                StartScan(ScanMode.Legacy, scanActiveParameter, p[1] == 1, 0, 0);
            }
            else
            {
                scan = ScanMode.None;
            }
            return Status(Success);
        }

        private byte[] SetExtendedScanParameters(byte[] p)
        {
            if (!ModeAllowed(true) || Scanning)
            {
                return Status(CommandDisallowed);
            }
            // Only the LE 1M PHY is scanned: one set of type, interval and window.
            var interval = BinaryPrimitives.ReadUInt16LittleEndian(p.AsSpan(4));
            var window = BinaryPrimitives.ReadUInt16LittleEndian(p.AsSpan(6));
            if (p[2] != 0x01 || p[3] > 1 || interval < 0x0004 || window < 0x0004 || window > interval)
            {
                return Status(InvalidParameters);
            }
            scanActiveParameter = p[3] == 1;
            return Status(Success);
        }

        private byte[] SetExtendedScanEnable(byte[] p)
        {
            if (!ModeAllowed(true))
            {
                return Status(CommandDisallowed);
            }
            var duration = BinaryPrimitives.ReadUInt16LittleEndian(p.AsSpan(2));
            var period = BinaryPrimitives.ReadUInt16LittleEndian(p.AsSpan(4));
            // Duration (10 ms units) must be shorter than the period (1.28 s units).
            if (p[0] > 1 || p[1] > 2 || (p[0] == 1 && period != 0 && (duration == 0 || duration * 10 >= period * 1280)))
            {
                return Status(InvalidParameters);
            }
            if (p[0] == 1)
            {
                StartScan(ScanMode.Extended, scanActiveParameter, p[1] != 0, duration, period);
            }
            else
            {
                scan = ScanMode.None;
            }
            return Status(Success);
        }

        private void StartScan(ScanMode mode, bool active, bool duplicates, ushort duration, ushort period)
        {
            scan = mode;
            scanActive = active;
            filterDuplicates = duplicates;
            reported.Clear();
            scanStartedMs = clock.ElapsedMilliseconds;
            scanDuration = duration;
            scanPeriod = period;
            scanPeriodIndex = 0;
        }

        /// <summary>
        /// Whether an extended scan is inside its scan duration now; a scan with a duration and
        /// no period ends after it with LE Scan Timeout.
        /// </summary>
        private bool ScanWindowOpen()
        {
            if (scan != ScanMode.Extended || scanDuration == 0)
            {
                return true;
            }
            var elapsed = clock.ElapsedMilliseconds - scanStartedMs;
            if (scanPeriod == 0)
            {
                if (elapsed < scanDuration * 10)
                {
                    return true;
                }
                scan = ScanMode.None;
                SendLeMeta(0x11);
                return false;
            }
            var index = elapsed / (scanPeriod * 1280L);
            if (index != scanPeriodIndex)
            {
                // Duplicate filtering mode 0x02 starts afresh in every period.
                scanPeriodIndex = index;
                reported.Clear();
            }
            return elapsed % (scanPeriod * 1280L) < scanDuration * 10;
        }

        /// <summary>
        /// One advertising event of the peripheral: a pending connection to it is established,
        /// otherwise a scan sees it (and, when active and the advertising is scannable, its
        /// scan response).
        /// </summary>
        private void OnAdvertisingEvent()
        {
            if (!Peripheral.Advertising)
            {
                return;
            }
            if (pending != null && Peripheral.Connectable && pending.PeerAddressType == Peripheral.AddressType && AsSpanEqual(pending.PeerAddress, Peripheral.Address))
            {
                Connect(pending);
                return;
            }
            if (scan == ScanMode.None || !ScanWindowOpen())
            {
                return;
            }
            // ADV_IND when connectable, ADV_NONCONN_IND otherwise; only ADV_IND is scannable.
            Report(Peripheral.Connectable ? (byte)0x00 : (byte)0x03, Peripheral.AdvertisingData);
            if (scanActive && Peripheral.Connectable)
            {
                Report(0x04, Peripheral.ScanResponseData);
            }
        }

        private void Report(byte legacyType, byte[] data)
        {
            if (filterDuplicates && !reported.Add(legacyType))
            {
                return;
            }
            var address = Reverse(Peripheral.Address);
            if (scan == ScanMode.Legacy)
            {
                SendLeMeta(0x02, Join(new byte[] { 1, legacyType, Peripheral.AddressType }, address, new[] { (byte)data.Length }, data, new[] { (byte)Peripheral.Rssi }));
            }
            else
            {
                // Extended report of a legacy PDU: bit 4 legacy, bit 0 connectable, bit 1
                // scannable, bit 3 scan response.
                ushort type = legacyType == 0x00 ? (ushort)0x13 : legacyType == 0x04 ? (ushort)0x1B : (ushort)0x10;
                SendLeMeta(0x0D, Join(new byte[] { 1 }, U16(type), new[] { Peripheral.AddressType }, address,
                    new byte[] { 0x01, 0x00, 0xFF, 0x7F, (byte)Peripheral.Rssi }, U16(0), new byte[7], new[] { (byte)data.Length }, data));
            }
        }

        #endregion

        #region Connections

        private static bool ConnectionParametersValid(ushort min, ushort max, ushort latency, ushort timeout)
        {
            // Interval 7.5 ms - 4 s, latency up to 499, timeout 100 ms - 32 s and longer than
            // (1 + latency) * interval * 2.
            return min >= 0x0006 && max <= 0x0C80 && min <= max && latency <= 0x01F3
                && timeout >= 0x000A && timeout <= 0x0C80 && timeout * 10000L > (1L + latency) * max * 2500;
        }

        private byte CreateConnection(byte[] p)
        {
            if (!ModeAllowed(false) || pending != null)
            {
                return CommandDisallowed;
            }
            var min = BinaryPrimitives.ReadUInt16LittleEndian(p.AsSpan(13));
            var max = BinaryPrimitives.ReadUInt16LittleEndian(p.AsSpan(15));
            var latency = BinaryPrimitives.ReadUInt16LittleEndian(p.AsSpan(17));
            var timeout = BinaryPrimitives.ReadUInt16LittleEndian(p.AsSpan(19));
            if (p[4] != 0x00 || p[5] > 0x03 || !ConnectionParametersValid(min, max, latency, timeout))
            {
                return InvalidParameters;
            }
            // Public/random identity types (2, 3) are the same device here.
            pending = new PendingConnection
            {
                PeerAddressType = (byte)(p[5] & 0x01),
                PeerAddress = Reverse(Slice(p, 6, 6)),
                OwnAddressType = p[12],
                IntervalMin = min,
                Latency = latency,
                SupervisionTimeout = timeout
            };
            return Success;
        }

        private byte[] CreateConnectionCancel(byte[] p)
        {
            if (pending == null)
            {
                return Status(CommandDisallowed);
            }
            var cancelled = pending;
            pending = null;
            Post(() => SendConnectionComplete(UnknownConnection, 0, cancelled.PeerAddressType, cancelled.PeerAddress, 0, 0, 0));
            return Status(Success);
        }

        private void Connect(PendingConnection request)
        {
            pending = null;
            var connection = new VirtualConnection(this, nextHandle++)
            {
                Interval = request.IntervalMin,
                Latency = request.Latency,
                SupervisionTimeout = request.SupervisionTimeout,
                InitiatorAddressType = (byte)(request.OwnAddressType & 0x01),
                InitiatorAddress = (request.OwnAddressType & 0x01) == 0 || randomAddress == null ? PublicAddress : randomAddress
            };
            connections.Add(connection.Handle, connection);
            Peripheral.Connection = connection;
            SendConnectionComplete(Success, connection.Handle, Peripheral.AddressType, Peripheral.Address, connection.Interval, connection.Latency, connection.SupervisionTimeout);
            // A suggested default data length above the minimum is negotiated at once.
            if (suggestedMaxTxOctets != 27 || suggestedMaxTxTime != 328)
            {
                UpdateDataLength(connection, suggestedMaxTxOctets, suggestedMaxTxTime);
            }
        }

        /// <summary>
        /// LE Enhanced Connection Complete when the host enabled it, LE Connection Complete
        /// otherwise; the controller is central.
        /// </summary>
        private void SendConnectionComplete(byte status, ushort handle, byte peerAddressType, byte[] peerAddress, ushort interval, ushort latency, ushort timeout)
        {
            var address = Reverse(peerAddress);
            var parameters = Join(U16(interval), U16(latency), U16(timeout), new byte[] { 0x00 });
            if (((LeEventMask >> 9) & 1) != 0)
            {
                SendLeMeta(0x0A, Join(new[] { status }, U16(handle), new byte[] { 0x00, peerAddressType }, address, new byte[12], parameters));
            }
            else
            {
                SendLeMeta(0x01, Join(new[] { status }, U16(handle), new byte[] { 0x00, peerAddressType }, address, parameters));
            }
        }

        private byte Disconnect(byte[] p)
        {
            var handle = BinaryPrimitives.ReadUInt16LittleEndian(p);
            var reason = p[2];
            if (Array.IndexOf(new byte[] { 0x05, 0x13, 0x14, 0x15, 0x1A, 0x29, 0x3B }, reason) < 0)
            {
                return InvalidParameters;
            }
            if (!connections.ContainsKey(handle))
            {
                return UnknownConnection;
            }
            Post(() =>
            {
                connections.Remove(handle);
                Peripheral.Connection = null;
                if (EventEnabled(4))
                {
                    SendEvent(EventDisconnectionComplete, Join(new[] { Success }, U16(handle), new[] { LocalHostTerminated }));
                }
            });
            return Success;
        }

        private byte ConnectionUpdate(byte[] p)
        {
            var handle = BinaryPrimitives.ReadUInt16LittleEndian(p);
            var min = BinaryPrimitives.ReadUInt16LittleEndian(p.AsSpan(2));
            var max = BinaryPrimitives.ReadUInt16LittleEndian(p.AsSpan(4));
            var latency = BinaryPrimitives.ReadUInt16LittleEndian(p.AsSpan(6));
            var timeout = BinaryPrimitives.ReadUInt16LittleEndian(p.AsSpan(8));
            if (!connections.TryGetValue(handle, out var connection))
            {
                return UnknownConnection;
            }
            if (!ConnectionParametersValid(min, max, latency, timeout))
            {
                return InvalidParameters;
            }
            Post(() =>
            {
                connection.Interval = min;
                connection.Latency = latency;
                connection.SupervisionTimeout = timeout;
                SendLeMeta(0x03, Join(new[] { Success }, U16(handle), U16(min), U16(latency), U16(timeout)));
            });
            return Success;
        }

        private byte ReadRemoteFeatures(byte[] p)
        {
            var handle = BinaryPrimitives.ReadUInt16LittleEndian(p);
            if (!connections.ContainsKey(handle))
            {
                return UnknownConnection;
            }
            var connection = connections[handle];
            Post(() =>
            {
                SendLeMeta(0x04, Join(new[] { Success }, U16(handle), Peripheral.LeFeatures));
                RequestPreferredConnectionParameters(connection);
            });
            return Success;
        }

        private byte[] SetDataLength(byte[] p)
        {
            var handle = BinaryPrimitives.ReadUInt16LittleEndian(p);
            var octets = BinaryPrimitives.ReadUInt16LittleEndian(p.AsSpan(2));
            var time = BinaryPrimitives.ReadUInt16LittleEndian(p.AsSpan(4));
            if (!connections.TryGetValue(handle, out var connection))
            {
                return Join(UnknownConnection, U16(handle));
            }
            if (octets < 27 || octets > 251 || time < 328 || time > 17040)
            {
                return Join(InvalidParameters, U16(handle));
            }
            Post(() => UpdateDataLength(connection, octets, time));
            return Join(Success, U16(handle));
        }

        private byte[] WriteSuggestedDefaultDataLength(byte[] p)
        {
            var octets = BinaryPrimitives.ReadUInt16LittleEndian(p);
            var time = BinaryPrimitives.ReadUInt16LittleEndian(p.AsSpan(2));
            if (octets < 27 || octets > 251 || time < 328 || time > 17040)
            {
                return Status(InvalidParameters);
            }
            suggestedMaxTxOctets = octets;
            suggestedMaxTxTime = time;
            return Status(Success);
        }

        /// <summary>
        /// The data length update procedure with the peripheral: each direction takes the
        /// smaller of what the sender may send and the receiver may take. LE Data Length Change
        /// is reported only when something changed.
        /// </summary>
        private void UpdateDataLength(VirtualConnection connection, ushort maxTxOctets, ushort maxTxTime)
        {
            var txOctets = Math.Min(maxTxOctets, Peripheral.MaxRxOctets);
            var txTime = Math.Min(maxTxTime, Peripheral.MaxRxTime);
            var rxOctets = Math.Min((ushort)251, Peripheral.MaxTxOctets);
            var rxTime = Math.Min((ushort)2120, Peripheral.MaxTxTime);
            if (txOctets == connection.MaxTxOctets && txTime == connection.MaxTxTime && rxOctets == connection.MaxRxOctets && rxTime == connection.MaxRxTime)
            {
                return;
            }
            connection.MaxTxOctets = txOctets;
            connection.MaxTxTime = txTime;
            connection.MaxRxOctets = rxOctets;
            connection.MaxRxTime = rxTime;
            SendLeMeta(0x07, Join(U16(connection.Handle), U16(txOctets), U16(txTime), U16(rxOctets), U16(rxTime)));
        }

        private byte SetPhy(byte[] p)
        {
            var handle = BinaryPrimitives.ReadUInt16LittleEndian(p);
            var allPhys = p[2];
            if (!connections.TryGetValue(handle, out var connection))
            {
                return UnknownConnection;
            }
            if (((allPhys & 0x01) == 0 && (p[3] & 0x07) == 0) || ((allPhys & 0x02) == 0 && (p[4] & 0x07) == 0))
            {
                return InvalidParameters;
            }
            Post(() =>
            {
                if ((allPhys & 0x01) == 0)
                {
                    connection.TxPhy = ChoosePhy(p[3], connection.TxPhy);
                }
                if ((allPhys & 0x02) == 0)
                {
                    connection.RxPhy = ChoosePhy(p[4], connection.RxPhy);
                }
                SendLeMeta(0x0C, Join(new[] { Success }, U16(handle), new[] { connection.TxPhy, connection.RxPhy }));
            });
            return Success;
        }

        /// <summary>
        /// The fastest PHY both the host's preference and the peripheral allow (2M, then 1M,
        /// then Coded); the current one when there is none.
        /// </summary>
        private byte ChoosePhy(byte preferred, byte current)
        {
            var common = preferred & Peripheral.SupportedPhys;
            if ((common & 0x02) != 0) return 2;
            if ((common & 0x01) != 0) return 1;
            if ((common & 0x04) != 0) return 3;
            return current;
        }

        #endregion

        #region Direct Test Mode

        private byte[] StartTest(TestMode mode, byte channel, byte phy)
        {
            if (channel > 39)
            {
                return Status(InvalidParameters);
            }
            if (test != TestMode.None || connections.Count > 0)
            {
                return Status(CommandDisallowed);
            }
            test = mode;
            testChannel = channel;
            testPhy = phy;
            testStartedMs = clock.ElapsedMilliseconds;
            return Status(Success);
        }

        /// <summary>
        /// Ends the test. A receiver test counts the peripheral's test packets sent on its
        /// channel and PHY meanwhile; a transmitter test reports 0.
        /// </summary>
        private byte[] TestEnd(byte[] p)
        {
            if (test == TestMode.None)
            {
                return Status(CommandDisallowed);
            }
            var count = 0L;
            var coded = testPhy == 3 && (Peripheral.TestPhy == 3 || Peripheral.TestPhy == 4);
            if (test == TestMode.Receiver && Peripheral.TestChannel == testChannel && (Peripheral.TestPhy == testPhy || coded))
            {
                count = (clock.ElapsedMilliseconds - testStartedMs) * 1000 / TestPacketInterval(Peripheral.TestPacketLength, Peripheral.TestPhy);
            }
            test = TestMode.None;
            return Join(Success, U16((ushort)Math.Min(count, 0xFFFF)));
        }

        /// <summary>
        /// Test packet spacing in microseconds for a payload length and PHY:
        /// ceil((L + 249) / 625) * 625, L being the packet's air time.
        /// </summary>
        private static long TestPacketInterval(int length, byte phy)
        {
            long airTime;
            switch (phy)
            {
                case 2: airTime = (length + 11) * 4; break;
                case 3: airTime = 376 + (length * 8 + 43) * 8; break;
                case 4: airTime = 376 + (length * 8 + 43) * 2; break;
                default: airTime = (length + 10) * 8; break;
            }
            return (airTime + 249 + 624) / 625 * 625;
        }

        #endregion

        #region Encoding

        private static byte[] Status(byte status)
        {
            return new[] { status };
        }

        private static byte[] U16(ushort value)
        {
            return new[] { (byte)value, (byte)(value >> 8) };
        }

        private static byte[] Join(byte status, params byte[][] parts)
        {
            var all = new byte[parts.Length + 1][];
            all[0] = new[] { status };
            Array.Copy(parts, 0, all, 1, parts.Length);
            return Join(all);
        }

        private static byte[] Join(params byte[][] parts)
        {
            var result = new List<byte>();
            foreach (var part in parts)
            {
                result.AddRange(part);
            }
            return result.ToArray();
        }

        private static byte[] Slice(byte[] data, int offset, int count)
        {
            var result = new byte[count];
            Array.Copy(data, offset, result, 0, count);
            return result;
        }

        /// <summary>
        /// Between most-significant-first addresses and the little-endian wire order.
        /// </summary>
        private static byte[] Reverse(byte[] data)
        {
            var result = (byte[])data.Clone();
            Array.Reverse(result);
            return result;
        }

        private static bool AsSpanEqual(byte[] a, byte[] b)
        {
            return a.AsSpan().SequenceEqual(b);
        }

        #endregion
    }
}
