using System;
using System.Text;
using System.Threading;
using System.Collections.Generic;
using Talralor.DotNETLibrary.Log;
using Talralor.DotNETLibrary.Utility;
using Talralor.Bluetooth.Core;
using Talralor.Bluetooth.Core.Gap;
using Talralor.Bluetooth.Core.Gatt;
using Talralor.Bluetooth.Core.Hci;
using Talralor.Bluetooth.Core.Smp;
using Talralor.Bluetooth.Hci.Att;
using Talralor.Bluetooth.Hci.Common;
using Talralor.Bluetooth.Hci.L2cap;
using Talralor.Bluetooth.Hci.Protocol;
using Talralor.Bluetooth.Hci.Smp;

namespace Talralor.Bluetooth.Hci
{
    public class HostController : IDisposable
    {
        #region Fields

        /// <summary>
        /// Prefixes put in front of log lines so received PDUs and transmitted PDUs can be told
        /// apart when reading a trace.
        /// </summary>
        private const string DIRECTION_RX = "<- ";
        private const string DIRECTION_TX = "-> ";

        /// <summary>
        /// Fixed L2CAP channel IDs. They address outgoing PDUs in SendAttData, SendSmpData and
        /// SendL2capSignalingData, and they route reassembled incoming frames in
        /// OnTransportPacketReceived; the same constant serves both directions of a channel.
        /// </summary>
        private const ushort L2CAP_CID_ATTRIBUTE_PROTOCOL = 0x0004;
        private const ushort L2CAP_CID_LE_SIGNALING = 0x0005;
        private const ushort L2CAP_CID_SECURITY_MANGER = 0x0006;

        /// <summary>
        /// Set once in the constructor; every command, ACL fragment and incoming packet passes
        /// through it, and Dispose unsubscribes from its PacketReceived event without disposing the
        /// transport itself.
        /// </summary>
        private readonly ITransport _transport;
        /// <summary>
        /// Queue through which every parsed event is handed to EventReceived subscribers; events
        /// are queued in the order the receive handler produces them, so subscribers see them in
        /// arrival order.
        /// </summary>
        private readonly FifoExecution _fifoExecution;
        /// <summary>
        /// Filled by Initialize; stays null until Initialize has run, and Initialize reads it right
        /// away to choose the LE event mask.
        /// </summary>
        private ILocalVersionInformation _localVersionInformation;
        private ISupportedCommands _localSupportedCommands;
        private ISupportedFeatures _localSupportedFeatures;
        /// <summary>
        /// Controller ACL buffer length and packet count, read in Initialize. GetSendLimits and
        /// IncreaseNumberOfNumberOfPackets read it on every send, so a PDU sent before Initialize
        /// fails with a NullReferenceException.
        /// </summary>
        private IBufferSize _bufferSize;
        private readonly ILog _log;

        /// <summary>
        /// Optional predicate handed to the advertising report decoders in OnLeMeta; a report for
        /// which a decoder returns null is simply not dispatched.
        /// </summary>
        private Func<BluetoothAddress, bool> _advertisingAddressFilter;

        /// <summary>
        /// Set once by Dispose while holding the instance lock, so a second Dispose returns early
        /// instead of unsubscribing and disposing twice.
        /// </summary>
        private bool _disposed;

        /// <summary>
        /// Per-connection state keyed by the HCI connection handle: the reassembly buffer, the
        /// negotiated octet limits and the count of ACL packets sent but not yet reported complete.
        /// Entries are added on a successful connection complete event and removed on a successful
        /// disconnection complete event. Every access locks the dictionary, because the receive
        /// thread and sending callers touch it at the same time.
        /// </summary>
        private readonly Dictionary<ushort, ConnectionData> _connectionList;
        /// <summary>
        /// Signalled whenever ACL buffer credits come back, either through a Number Of Completed
        /// Packets event or when a connection with packets in flight is removed. A sender blocked
        /// in InternalSendL2capData waits on it and then re-checks the credit count, so a stale
        /// signal only causes one more check.
        /// </summary>
        private readonly AutoResetEvent _connectionAvailable;

        #endregion

        #region Properties

        /// <summary>
        /// Exposed so callers can see which transport this controller is bound to; packets should
        /// still be sent through the methods here so the command lock and the ACL credits stay
        /// consistent.
        /// </summary>
        public ITransport Transport => _transport;

        private FifoExecution FifoExecution => _fifoExecution;

        public ILocalVersionInformation LocalVersionInformation
        {
            get => _localVersionInformation;
            private set => _localVersionInformation = value;
        }

        public ISupportedCommands LocalSupportedCommands
        {
            get => _localSupportedCommands;
            private set => _localSupportedCommands = value;
        }

        public ISupportedFeatures LocalSupportedFeatures
        {
            get => _localSupportedFeatures;
            private set => _localSupportedFeatures = value;
        }

        public IBufferSize BufferSize
        {
            get => _bufferSize;
            private set => _bufferSize = value;
        }

        /// <summary>
        /// Same logger the class writes to; its Level also decides whether the debug dumps in the
        /// send and receive paths are built at all.
        /// </summary>
        public ILog Log => _log;

        /// <summary>
        /// This is the time limit, in ms, passed to EnhancedEventHelper.Dispatch for each handler dispatch.
        /// </summary>
        public int EventDispatchDurationLimit { get; set; } = 250; // in ms

        /// <summary>
        /// Milliseconds InternalSendL2capData waits for a free ACL buffer credit before throwing
        /// TimeoutException. The limit applies to each wait, so a PDU of several fragments can take
        /// longer in total.
        /// </summary>
        public int WaitForAclBufferLimit { get; set; } = 2000; // in ms

        /// <summary>
        /// Used by ExecuteCommand and ExecuteAsynchronousCommand whenever their timeout argument is
        /// 0; a positive argument overrides it for that one call.
        /// </summary>
        public int DefaultCommandResponseTimeout { get; set; } = 500; // in ms

        /// <summary>
        /// Read at decode time in OnLeMeta, so a change affects only reports received afterwards.
        /// </summary>
        public Func<BluetoothAddress, bool> AdvertisingAddressFilter
        {
            get => _advertisingAddressFilter;
            set => _advertisingAddressFilter = value;
        }

        #endregion

        #region Events (IUT -> Lower Tester)

        /// <summary>
        /// Starts with an empty delegate, so it is never null when EnhancedEventHelper.Dispatch is
        /// called, even when nothing has subscribed.
        /// </summary>
        public event EventHandler<BleEventReceivedEventArgs> EventReceived = delegate { };

        /// <summary>
        /// Internal notification raised on the receive thread for a successful disconnection,
        /// before the connection entry is deleted. InternalSendL2capData subscribes to it so that a
        /// send blocked on buffer credits ends with the disconnection reason instead of running
        /// into its timeout.
        /// </summary>
        private event EventHandler<DisconnectionCompleteEventArgs> DisconnectionCompleteReceived = delegate { };

        /// <summary>
        /// Carries the handle and reason of a successful disconnection to the internal
        /// DisconnectionCompleteReceived event; it is immutable because it is read from the sending
        /// thread after being created on the receive thread.
        /// </summary>
        private class DisconnectionCompleteEventArgs : EventArgs
        {
            #region Properties

            private readonly ushort _connectionHandle;
            private readonly HciErrorCode _reason;

            public ushort ConnectionHandle => _connectionHandle;

            public HciErrorCode Reason => _reason;

            #endregion Properties

            #region Constructors (Public)

            public DisconnectionCompleteEventArgs(ushort connectionHandle, HciErrorCode reason)
            {
                _connectionHandle = connectionHandle;
                _reason = reason;
            }

            #endregion Constructors (Public)
        }

        #endregion Events (IUT -> Lower Tester)

        #region Constructors (Public)

        /// <summary>
        /// Builds the local state and only then subscribes to the transport, so no packet is
        /// handled before the connection list, the credit wake-up event and the FIFO queue exist.
        /// The transport is null-checked first because its Identifier names the logger. No
        /// controller traffic happens here; Reset and Initialize are separate calls.
        /// </summary>
        public HostController(ITransport transport, ThreadPriority threadPriority = ThreadPriority.Normal)
        {
            if (transport == null)
            {
                throw new ArgumentNullException(nameof(transport), "Transport must not be null");
            }

            _log = LogManager.GetLogger($"Talralor.Bluetooth.Hci.HostController({transport.Identifier})");

            // Refuses construction on a thread that OnTransportPacketReceived has marked as
            // delivering HCI packets.
            ThrowIfHciThread();

            _connectionList = new Dictionary<ushort, ConnectionData>();
            _connectionAvailable = new AutoResetEvent(false);

            _fifoExecution = new FifoExecution(threadPriority);

            _transport = transport;

            Transport.PacketReceived += OnTransportPacketReceived;
        }

        #endregion

        #region Methods (Public)

        /// <summary>
        /// Resets and initializes the Bluetooth Controller from a power-on or reset state to a known state.
        /// </summary>
        public void Reset()
        {
            // Like every public command method, this runs the HCI-thread check first: a command
            // waits for a response that the receive thread has to deliver, so calling it from that
            // thread fails immediately instead of timing out.
            ThrowIfHciThread();

            _log.Info("Reset");

            // Synchronous: waits for Command Complete and discards its parameters. The connection
            // list, BufferSize and the other cached controller values are not cleared here, so
            // Initialize is normally called afterwards.
            ExecuteCommand(OpCodes.Reset);
        }

        /// <summary>
        /// Initializes the Bluetooth Controller to a known state and discovers informations
        /// </summary>
        public void Initialize()
        {
            // Order matters: the version is read first because the LE event mask below depends on
            // it, and the buffer size is read last because it is needed only for data transfer.
            ThrowIfHciThread();

            // ExecuteCommand strips the 4-byte Command Complete header, status included, so data
            // holds only the return parameters that the parsing constructors expect.
            var data = ExecuteCommand(OpCodes.ReadLocalVersionInformation);
            LocalVersionInformation = new LocalVersionInformation(data);

            _log.Info(string.Format("HCI Version       : {0} - Revision {1}", LocalVersionInformation.HciVersion.GetText(), LocalVersionInformation.HciRevision));
            _log.Info(string.Format("LMP Version       : {0} - (Subversion 0x{1:X4})", LocalVersionInformation.LmpVersion.GetText(), LocalVersionInformation.LmpSubversion));
            _log.Info(string.Format("Manufacturer Code : 0x{0:X4}", LocalVersionInformation.ManufacturerCode));

            // The supported-commands result is stored without being logged; callers can inspect
            // LocalSupportedCommands later.
            data = ExecuteCommand(OpCodes.ReadLocalSupportedCommands);
            LocalSupportedCommands = new SupportedCommands(data);

            // The parsed feature set is logged flag by flag below; nothing in this class changes
            // behaviour based on these flags.
            data = ExecuteCommand(OpCodes.LeReadLocalSupportedFeatures);
            LocalSupportedFeatures = new SupportedFeatures(data);

            _log.Info($"LE Encryption                           : {(LocalSupportedFeatures.LEEncryption ? "supported" : "not supported")}");
            _log.Info($"Connection Parameters Request Procedure : {(LocalSupportedFeatures.ConnectionParametersRequestProcedure ? "supported" : "not supported")}");
            _log.Info($"Extended Reject Indication              : {(LocalSupportedFeatures.ExtendedRejectIndication ? "supported" : "not supported")}");
            _log.Info($"Slave-initiated Features Exchange       : {(LocalSupportedFeatures.SlaveInitiatedFeaturesExchange ? "supported" : "not supported")}");
            _log.Info($"LE Ping                                 : {(LocalSupportedFeatures.LEPing ? "supported" : "not supported")}");
            _log.Info($"LE Data Packet Length Extension         : {(LocalSupportedFeatures.LEDataPacketLengthExtension ? "supported" : "not supported")}");
            _log.Info($"LL Privacy                              : {(LocalSupportedFeatures.LLPrivacy ? "supported" : "not supported")}");
            _log.Info($"Extended Scanner Filter Policies        : {(LocalSupportedFeatures.ExtendedScannerFilterPolicies ? "supported" : "not supported")}");
            _log.Info($"LE 2M PHY                               : {(LocalSupportedFeatures.LE2MPHY ? "supported" : "not supported")}");
            _log.Info($"Stable Modulation Index - Transmitter   : {(LocalSupportedFeatures.StableModulationIndexTransmitter ? "supported" : "not supported")}");
            _log.Info($"Stable Modulation Index - Receiver      : {(LocalSupportedFeatures.StableModulationIndexReceiver ? "supported" : "not supported")}");
            _log.Info($"LE Coded PHY                            : {(LocalSupportedFeatures.LECodedPHY ? "supported" : "not supported")}");
            _log.Info($"LE Extended Advertising                 : {(LocalSupportedFeatures.LEExtendedAdvertising ? "supported" : "not supported")}");
            _log.Info($"LE Periodic Advertising                 : {(LocalSupportedFeatures.LEPeriodicAdvertising ? "supported" : "not supported")}");
            _log.Info($"Channel Selection Algorithm #2          : {(LocalSupportedFeatures.ChannelSelectionAlgorithm2 ? "supported" : "not supported")}");
            _log.Info($"LE Power Class 1                        : {(LocalSupportedFeatures.LEPowerClass1 ? "supported" : "not supported")}");

            // Set event mask
            ExecuteCommand(OpCodes.SetEventMask, new byte[] { 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0x9F, 0x00, 0x20 });

            // Set event mask of LE events
            byte[] events;

            // The LE event mask is chosen by the reported HCI version: up to Version4_0 gets the
            // narrowest mask and anything above Version4_2 the widest, and each bracket sets more
            // low-order bits than the one before it.
            if (LocalVersionInformation.HciVersion <= HciVersion.Version4_0)
            {
                events = new byte[] { 0x1F, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
            }
            else if (LocalVersionInformation.HciVersion <= HciVersion.Version4_1)
            {
                events = new byte[] { 0x3F, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
            }
            else if (LocalVersionInformation.HciVersion <= HciVersion.Version4_2)
            {
                events = new byte[] { 0xFF, 0x07, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
            }
            else
            {
                events = new byte[] { 0xFF, 0xFF, 0x0F, 0x00, 0x00, 0x00, 0x00, 0x00 };
            }

            // Sent after the general event mask; both are plain synchronous commands, so a
            // rejected mask surfaces as an HciStatusException from Initialize.
            ExecuteCommand(OpCodes.LeSetEventMask, events);

            // LE Read Buffer Size result; its length caps every ACL fragment and its count limits
            // how many fragments may be outstanding across all connections.
            data = ExecuteCommand(OpCodes.LeReadBufferSize);
            BufferSize = new BufferSize(data);

            // When the LE query reports a zero length or a zero count, the general Read Buffer
            // Size result replaces it; both results are parsed by the same BufferSize constructor.
            if (BufferSize.AclDataPacketLength == 0 || BufferSize.TotalNumAclDataPackets == 0)
            {
                data = ExecuteCommand(OpCodes.ReadBufferSize);
                BufferSize = new BufferSize(data);
            }

            // These two values are what InternalSendL2capData works with; logging them here helps
            // to explain later buffer timeouts.
            _log.Info($"ACL Data Packet Length : {BufferSize.AclDataPacketLength}");
            _log.Info($"ACL Data Packet Count  : {BufferSize.TotalNumAclDataPackets}");
        }

        /// <summary>
        /// Starts the scanning procedure
        /// </summary>
        public void StartScan(ushort scanInterval = 16, ushort scanWindow = 16, bool activeScan = true, byte ownAddressType = 0x00, byte scanningFilterPolicy = 0x00, bool filterDuplicate = false)
        {
            // StartScan always disables scanning before it writes new parameters, so it can be
            // called repeatedly to change settings.
            ThrowIfHciThread();

            // Stop scanning first otherwise the command will fail
            StopScan();

            // The log line shows the intervals converted with Utility.TimeunitToMs for
            // readability; the raw values are what go to the controller.
            var sb = new StringBuilder();

            sb.AppendFormat($"Active:{activeScan}");
            sb.Append(", ");
            sb.AppendFormat($"Interval:{Utility.TimeunitToMs(scanInterval, Timeunit.OnePointSixteenthMillisecond)}ms");
            sb.Append(", ");
            sb.AppendFormat($"Window:{Utility.TimeunitToMs(scanWindow, Timeunit.OnePointSixteenthMillisecond)}ms");
            sb.Append(", ");
            sb.AppendFormat($"Own Address Type:{ownAddressType}");
            sb.Append(", ");
            sb.AppendFormat($"Scan Filter Policy:{scanningFilterPolicy}");
            sb.Append(", ");
            sb.AppendFormat($"Filter Duplicates:{filterDuplicate}");

            _log.Info($"StartScan ({sb})");

            // LE Set Scan Parameters
            var data = new byte[7];

            // LE Set Scan Parameters layout: byte 0 is the scan type (1 for active, 0 for
            // passive), bytes 1-2 and 3-4 are the interval and window in little-endian order, byte
            // 5 is the own address type and byte 6 the filter policy. With the defaults the block
            // is 01 10 00 10 00 00 00.
            data[0] = (byte)(activeScan ? 0x01 : 0x00);
            BufferAccess.WriteUInt16LittleEndian(scanInterval, data, 1);
            BufferAccess.WriteUInt16LittleEndian(scanWindow, data, 3);
            data[5] = ownAddressType;
            data[6] = scanningFilterPolicy;

            // Parameters are written before the enable command; if this call throws, scanning
            // stays disabled because StopScan has already run.
            ExecuteCommand(OpCodes.LeSetScanParameters, data);

            // LE Set Scan Enable
            var data2 = new byte[2];

            // Byte 0 enables scanning and byte 1 carries filterDuplicate as 0 or 1. The call
            // returns once Command Complete arrives; advertising reports arrive later through
            // OnLeMeta.
            data2[0] = 0x01;
            data2[1] = (byte)(filterDuplicate ? 0x01 : 0x00);

            ExecuteCommand(OpCodes.LeSetScanEnable, data2);
        }

        /// <summary>
        /// Starts the extended scanning procedure
        /// </summary>
        public void StartScanExtended(ushort scanInterval = 16, ushort scanWindow = 16,
            bool activeScan = true,
            byte ownAddressType = 0x00, byte scanningFilterPolicy = 0x00, byte filterDuplicate = 0x02)
        {
            // Extended variant of StartScan. It pairs with StopScanExtended, and its duplicate
            // filter is passed as a raw byte (default 0x02) instead of a bool.
            ThrowIfHciThread();

            // Stop scanning first otherwise the command will fail
            StopScanExtended();

            var sb = new StringBuilder();

            sb.AppendFormat($"Active:{activeScan}");
            sb.Append(", ");
            sb.AppendFormat($"Interval:{Utility.TimeunitToMs(scanInterval, Timeunit.OnePointSixteenthMillisecond)}ms");
            sb.Append(", ");
            sb.AppendFormat($"Window:{Utility.TimeunitToMs(scanWindow, Timeunit.OnePointSixteenthMillisecond)}ms");
            sb.Append(", ");
            sb.AppendFormat($"Own Address Type:{ownAddressType}");
            sb.Append(", ");
            sb.AppendFormat($"Scan Filter Policy:{scanningFilterPolicy}");
            sb.Append(", ");
            sb.AppendFormat($"Filter Duplicates:{filterDuplicate}");

            _log.Info($"StartScan ({sb})");

            // LE Set Extended Scan Parameters
            var data = new byte[8];

            // Extended parameter layout: own address type, filter policy, then a PHY bitmask fixed
            // to 0x01, followed by one block of scan type, interval and window; 3 + 1 + 2 + 2
            // gives the 8 bytes.
            data[0] = ownAddressType;
            data[1] = scanningFilterPolicy;
            // Scanning PHYs shall be set to LE 1M Phy only
            data[2] = 0x01;
            // LE_Scan_Type
            data[3] = (byte)(activeScan ? 0x01 : 0x00);
            BufferAccess.WriteUInt16LittleEndian(scanInterval, data, 4);
            BufferAccess.WriteUInt16LittleEndian(scanWindow, data, 6);

            // As with StartScan, the parameters go out before the enable command and a failure
            // leaves scanning disabled.
            ExecuteCommand(OpCodes.LeSetExtendedScanParameters, data);

            // LE Set Extended Scan Enable
            data = new byte[6];

            //Scanning_Enabled, -> enable
            data[0] = 0x01;
            // Filter_Duplicates
            data[1] = filterDuplicate;
            // Duration
            // Period
            BufferAccess.WriteUInt16LittleEndian(0x0032, data, 2);
            // Duration and period are written as the fixed values 0x0032 and 0x0001 and do not
            // depend on the method arguments.
            BufferAccess.WriteUInt16LittleEndian(0x0001, data, 4);

            ExecuteCommand(OpCodes.LeSetExtendedScanEnable, data);
        }

        /// <summary>
        /// Stops the scanning procedure
        /// </summary>
        public void StopScan()
        {
            // Safe to call when scanning is not running, as long as the controller answers with
            // CommandDisallowed; StartScan relies on this when it calls it unconditionally.
            ThrowIfHciThread();

            _log.Info("StopScan");

            // LE Set Scan Enable 
            try
            {
                var data = new byte[2];

                data[0] = 0x00;
                data[1] = 0x00;

                // Two zero bytes: scanning disabled and duplicate filtering off.
                ExecuteCommand(OpCodes.LeSetScanEnable, data);
            }
            catch (HciStatusException e)
            {
                // There's a race condition here and the exception is always thrown from time to time
                if (e.Status != HciErrorCode.CommandDisallowed)
                {
                    // Only CommandDisallowed is swallowed. Every other status still propagates,
                    // and a TimeoutException from ExecuteCommand is not an HciStatusException, so
                    // it is never caught here.
                    throw;
                }
            }
        }

        /// <summary>
        /// Stops the scanning procedure
        /// </summary>
        public void StopScanExtended()
        {
            // Counterpart of StopScan for extended scanning; StartScanExtended calls it before
            // writing new parameters.
            ThrowIfHciThread();

            _log.Info("StopScan");

            // LE Set Extended Scan Enable
            try
            {
                // Six zero bytes: disabled, no duplicate filter, zero duration and zero period.
                var data = new byte[6];

                data[0] = 0x00;
                data[1] = 0x00;
                BufferAccess.WriteUInt16LittleEndian(0x00, data, 2);
                BufferAccess.WriteUInt16LittleEndian(0x00, data, 4);

                ExecuteCommand(OpCodes.LeSetExtendedScanEnable, data);
            }
            catch (HciStatusException e)
            {
                // There's a race condition here and the exception is always thrown from time to time
                if (e.Status != HciErrorCode.CommandDisallowed)
                {
                    // Same filtering as StopScan: only CommandDisallowed is tolerated.
                    throw;
                }
            }
        }

        /// <summary>
        /// Sets the advertising parameter
        /// </summary>
        /// <param name="minInterval">Minimum advertising interval</param>
        /// <param name="maxInterval">Maximum advertising interval</param>
        /// <param name="type">Type of advertising</param>
        /// <param name="ownAddressType">Own address type</param>
        /// <param name="peerAddress">Empty peer address / null</param>
        public void SetAdvertisingParameter(ushort minInterval, ushort maxInterval, AdvertisingType type, byte ownAddressType, BluetoothAddress peerAddress)
        {
            // Advertising is stopped first, so the parameters are written to a controller that is
            // not advertising; the method does not start advertising again.
            ThrowIfHciThread();

            // Stop advertising first
            StopAdvertising();

            var sb = new StringBuilder();

            sb.AppendFormat($"Min:{Utility.TimeunitToMs(minInterval, Timeunit.OnePointSixteenthMillisecond)}ms");
            sb.Append(", ");
            sb.AppendFormat($"Max:{Utility.TimeunitToMs(maxInterval, Timeunit.OnePointSixteenthMillisecond)}ms");
            sb.Append(", ");
            sb.AppendFormat($"Type:{type}");

            _log.Info($"SetAdvertisingParameter ({sb})");

            try
            {
                // LE Set Advertising Parameters
                var data = new byte[15];

                // 15-byte LE Set Advertising Parameters layout: minimum and maximum interval at
                // bytes 0-1 and 2-3, type at 4, own address type at 5, peer address type at 6, the
                // peer address little-endian at 7-12, and two fixed trailing bytes.
                BufferAccess.WriteUInt16LittleEndian(minInterval, data, 0);
                BufferAccess.WriteUInt16LittleEndian(maxInterval, data, 2);
                data[4] = (byte)type;
                data[5] = ownAddressType;

                // A null peer address zero-fills the seven peer bytes (the type plus six address
                // bytes).
                if (peerAddress != null)
                {
                    data[6] = (byte)peerAddress.Type;
                    Array.Copy(peerAddress.GetAddress(Endianness.LittleEndian), 0, data, 7, 6);
                }
                else
                {
                    Array.Clear(data, 6, 7);
                }

                // Fixed trailing parameters that cannot be changed through this method.
                data[13] = 0x07;
                data[14] = 0x00;

                ExecuteCommand(OpCodes.LeSetAdvertisingParameters, data);
            }
            catch (HciStatusException)
            {
                throw;
            }
        }

        /// <summary>
        /// Sets the advertising data to be broadcast during Advertising
        /// </summary>
        /// <param name="advertisingData">Advertising data to broadcast (may be null)</param>
        /// <param name="scanResponseData">Scan response data to broadcast in response to active scan requests (may be null)</param>
        public void SetAdvertisingData(byte[] advertisingData, byte[] scanResponseData)
        {
            // Both length limits are checked before anything is logged or sent, so an oversized
            // argument leaves the controller untouched.
            ThrowIfHciThread();

            if ((advertisingData != null) && (advertisingData.Length > 31))
            {
                throw new ArgumentException("Advertising data must not be more than 31 bytes", nameof(advertisingData));
            }

            if ((scanResponseData != null) && (scanResponseData.Length > 31))
            {
                throw new ArgumentException("Scan response data must not be more than 31 bytes", nameof(scanResponseData));
            }

            var sb = new StringBuilder();

            if (advertisingData != null)
            {
                // Each block is logged as hex, or as "-" when null, before any command is sent.
                sb.AppendFormat($"Advertising:0x" + BinaryString.ToString(advertisingData));
            }
            else
            {
                sb.AppendFormat($"Advertising:-");
            }
            sb.Append(", ");
            if (scanResponseData != null)
            {
                sb.AppendFormat($"ScanResponse:0x" + BinaryString.ToString(scanResponseData));
            }
            else
            {
                sb.AppendFormat($"ScanResponse:-");
            }

            _log.Info($"SetAdvertisingData ({sb})");

            // LE Set Advertising Data
            var data = new byte[32];

            // Each command takes a fixed 32-byte block: a length byte followed by up to 31 data
            // bytes, zero-padded. For example, advertisingData { 0xAA, 0xBB, 0xCC } gives 03 AA BB
            // CC followed by 28 zero bytes.
            Array.Clear(data, 0, data.Length);

            // A null argument still sends the command, with length 0 and all-zero content.
            if (advertisingData != null)
            {
                data[0] = (byte)advertisingData.Length;
                Array.Copy(advertisingData, 0, data, 1, advertisingData.Length);
            }

            // Advertising data goes out before scan response data; if this first command throws,
            // the scan response is not updated.
            ExecuteCommand(OpCodes.LeSetAdvertisingData, data);

            // LE Set Scan Response Data
            var scanResponse = new byte[32];

            Array.Clear(scanResponse, 0, scanResponse.Length);

            if (scanResponseData != null)
            {
                scanResponse[0] = (byte)scanResponseData.Length;
                Array.Copy(scanResponseData, 0, scanResponse, 1, scanResponseData.Length);
            }

            // Same 32-byte framing as the advertising data block.
            ExecuteCommand(OpCodes.LeSetScanResponseData, scanResponse);
        }

        /// <summary>
        /// Begins Advertising using the Advertising_Data, Scan_Response_Data, and Advertising parameters
        /// </summary>
        public void StartAdvertising()
        {
            // Enables advertising with whatever parameters and data were set earlier through
            // SetAdvertisingParameter and SetAdvertisingData.
            ThrowIfHciThread();

            _log.Info("StartAdvertising");

            // LE Set Advertising Enable
            try
            {
                var data = new byte[1];

                // The single parameter byte 0x01 is the enable flag.
                data[0] = 0x01;

                ExecuteCommand(OpCodes.LeSetAdvertisingEnable, data);
            }
            catch (HciStatusException e)
            {
                // Some controller don't allow an advertising request when another one is ongoing
                if (e.Status != HciErrorCode.CommandDisallowed)
                {
                    // Only CommandDisallowed is tolerated; any other status reaches the caller.
                    throw;
                }
            }
        }

        /// <summary>
        /// Stop Advertising using the Advertising_Data, Scan_Response_Data, and Advertising parameters
        /// </summary>
        public void StopAdvertising()
        {
            // Used before every parameter change, so it has to tolerate being called when nothing
            // is advertising.
            ThrowIfHciThread();

            _log.Info("StopAdvertising");

            // LE Set Advertising Enable
            try
            {
                var data = new byte[1];

                // The single parameter byte 0x00 disables advertising.
                data[0] = 0x00;

                ExecuteCommand(OpCodes.LeSetAdvertisingEnable, data);
            }
            catch (HciStatusException e)
            {
                // There's a race condition here and the exception is always thrown from time to time
                if ((e.Status != HciErrorCode.CommandDisallowed) && (e.Status != HciErrorCode.UnknownAdvertisingIdentifier))
                {
                    // Besides CommandDisallowed, UnknownAdvertisingIdentifier is also swallowed
                    // here, so StopAdvertising can run ahead of parameter changes without failing
                    // on either of these two statuses.
                    throw;
                }
            }
        }

        /// <summary>
        /// Start advertising the device
        /// </summary>
        /// <param name="minInterval">Minimum advertise interval</param>
        /// <param name="maxInterval">Maximum advertise interval</param>
        /// <param name="type">Advertising type</param>
        /// <param name="ownAddressType">Own address type</param>
        /// <param name="peerAddress">Peer address (directed advertising only), zeroed address otherwise</param>
        public void StartAdvertising(ushort minInterval, ushort maxInterval, AdvertisingType type, byte ownAddressType, BluetoothAddress peerAddress)
        {
            // Convenience sequence that sets the parameters and then enables advertising, keeping
            // whatever advertising data was set earlier.
            ThrowIfHciThread();

            // Stop advertising first
            StopAdvertising();

            // SetAdvertisingParameter calls StopAdvertising itself as well, so the controller sees
            // disable, disable, parameters and then enable.
            SetAdvertisingParameter(minInterval, maxInterval, type, ownAddressType, peerAddress);
            StartAdvertising();
        }

        /// <summary>
        /// Create a connection to a remote device, using a scan interval and scan window for a matching address
        /// </summary>
        /// <param name="localAddress">Local device address</param>
        /// <param name="peerAddress">Remote device address</param>
        /// <param name="scanInterval">Scan interval used to find a matching advertisement</param>
        /// <param name="scanWindow">Scan window used to find a matching advertisement</param>
        /// <param name="minInterval">Minimum limit for the requested connection interval</param>
        /// <param name="maxInterval">Maximum limit for the requested connection interval</param>
        /// <param name="slaveLatency">Slave latency for the requested connection</param>
        /// <param name="supervisionTimeout">Supervison timeout for the requested connection</param>
        /// <param name="minCELength">Information parameters about the length of connection required</param>
        /// <param name="maxCELength">Information parameters about the length of connection required</param>
        public void Connect(BluetoothAddress localAddress, BluetoothAddress peerAddress, ushort scanInterval,
            ushort scanWindow, ushort minInterval, ushort maxInterval, ushort slaveLatency, ushort supervisionTimeout,
            ushort minCELength = 0x0000, ushort maxCELength = 0xFFFF)
        {
            // Starts a connection attempt; the method returns as soon as the controller accepts
            // the command, not when the link is up.
            ThrowIfHciThread();

            var sb = new StringBuilder();

            sb.AppendFormat($"Scan Interval:{Utility.TimeunitToMs(scanInterval, Timeunit.OnePointSixteenthMillisecond)}ms");
            sb.Append(", ");
            sb.AppendFormat($"Scan Window:{Utility.TimeunitToMs(scanWindow, Timeunit.OnePointSixteenthMillisecond)}ms");
            sb.Append(", ");
            sb.AppendFormat($"Connection Min Interval:{Utility.TimeunitToMs(minInterval, Timeunit.OnePointTwentyFifthMillisecond)}ms");
            sb.Append(", ");
            sb.AppendFormat($"Connection Max Interval:{Utility.TimeunitToMs(maxInterval, Timeunit.OnePointTwentyFifthMillisecond)}ms");
            sb.Append(", ");
            sb.AppendFormat($"Latency:{slaveLatency}");
            sb.Append(", ");
            sb.AppendFormat($"Supervision Timeout:{Utility.TimeunitToMs(supervisionTimeout, Timeunit.TenMilliseconds)}ms");
            sb.Append(", ");
            sb.AppendFormat($"Min CE Length:{Utility.TimeunitToMs(minCELength, Timeunit.OnePointSixteenthMillisecond)}ms");
            sb.Append(", ");
            sb.AppendFormat($"Max CE Length:{Utility.TimeunitToMs(maxCELength, Timeunit.OnePointSixteenthMillisecond)}ms");

            _log.Info($"Connect ({sb})");

            // 25-byte LE Create Connection layout: scan interval and window at 0-3, initiator
            // filter at 4, peer type at 5, peer address at 6-11, own address type at 12, then the
            // minimum and maximum connection interval, latency, supervision timeout and the two CE
            // lengths as little-endian pairs from 13 to 24.
            var data = new byte[25];

            BufferAccess.WriteUInt16LittleEndian(scanInterval, data, 0);
            BufferAccess.WriteUInt16LittleEndian(scanWindow, data, 2);
            // No whitelist used
            data[4] = 0x00;
            // The peer address type is the enum value cast to a byte. The own address type below
            // becomes 0x00 for a Public local address and 0x01 for any other type.
            data[5] = (byte)peerAddress.Type;

            // GetAddress returns the six address bytes in the little-endian order HCI expects, and
            // they are copied as they are.
            var peerAddressArray = peerAddress.GetAddress(Endianness.LittleEndian);
            Array.Copy(peerAddressArray, 0, data, 6, peerAddressArray.Length);

            // Set owner address type
            data[12] = (localAddress.Type == BluetoothAddressType.Public) ? (byte)0x00 : (byte)0x01;

            BufferAccess.WriteUInt16LittleEndian(minInterval, data, 13);
            BufferAccess.WriteUInt16LittleEndian(maxInterval, data, 15);
            BufferAccess.WriteUInt16LittleEndian(slaveLatency, data, 17);
            BufferAccess.WriteUInt16LittleEndian(supervisionTimeout, data, 19);
            BufferAccess.WriteUInt16LittleEndian(minCELength, data, 21);
            BufferAccess.WriteUInt16LittleEndian(maxCELength, data, 23);

            // Returns after Command Status. The outcome arrives later as a connection complete LE
            // meta event, and that is when OnLeMeta creates the connection entry needed before any
            // data can be sent.
            ExecuteAsynchronousCommand(OpCodes.LeCreateConnection, data);
        }

        /// <summary>
        /// Cancels a pending connection attempt to a remote device
        /// </summary>
        public void ConnectCancel()
        {
            // Stops a connection attempt started by Connect.
            ThrowIfHciThread();

            _log.Info("ConnectCancel");

            // Synchronous: waits for Command Complete, unlike Connect itself.
            ExecuteCommand(OpCodes.LeCreateConnectionCancel);
        }

        /// <summary>
        /// Reads the features of specified remote device
        /// </summary>
        /// <param name="connectionHandle"></param>
        public void ReadRemoteFeatures(ushort connectionHandle)
        {
            // The features themselves come back later as a ReadRemoteFeaturesCompleteEvent through
            // EventReceived.
            ThrowIfHciThread();

            var sb = new StringBuilder();

            sb.AppendFormat($"Connection Handle:{connectionHandle}");

            _log.Info($"ReadRemoteFeatures ({sb})");

            var data = new byte[2];

            BufferAccess.WriteUInt16LittleEndian(connectionHandle, data, 0);

            // Only the 2-byte handle is sent; the call returns on Command Status.
            ExecuteAsynchronousCommand(OpCodes.LeReadRemoteFeatures, data);
        }

        /// <summary>
        /// Send a L2CAP disconnection request
        /// </summary>
        public void L2capSignalingDisconnectionRequest(ushort connectionHandle, byte identifier, ushort destinationCid, ushort sourceCid)
        {
            // Signaling PDUs go out as ACL data, so this requires an existing connection entry and
            // may block on buffer credits like any other send.
            ThrowIfHciThread();

            var sb = new StringBuilder();

            sb.AppendFormat($"Connection Handle:{connectionHandle}");
            sb.Append(", ");
            sb.AppendFormat($"Identifier:{identifier}");
            sb.Append(", ");
            sb.AppendFormat($"Destination CID:{destinationCid}");
            sb.Append(", ");
            sb.AppendFormat($"Source CID:{sourceCid}");

            _log.Info($"{DIRECTION_TX}L2CAP Signaling - Disconnection Request ({sb})");

            // Payload is the destination CID followed by the source CID. For destination 0x0040
            // and source 0x0041 it is 40 00 41 00, and SendL2capSignalingData adds code,
            // identifier and length in front.
            var data = new byte[4];

            BufferAccess.WriteUInt16LittleEndian(destinationCid, data, 0);
            BufferAccess.WriteUInt16LittleEndian(sourceCid, data, 2);

            SendL2capSignalingData(connectionHandle, L2capSignalingCode.DisconnectionRequest, identifier, data);
        }

        /// <summary>
        /// Send a L2CAP disconnection response
        /// </summary>
        public void L2capSignalingDisconnectionResponse(ushort connectionHandle, byte identifier, ushort destinationCid, ushort sourceCid)
        {
            // Mirrors the request: the caller supplies the identifier of the request being
            // answered.
            ThrowIfHciThread();

            var sb = new StringBuilder();

            sb.AppendFormat($"Connection Handle:{connectionHandle}");
            sb.Append(", ");
            sb.AppendFormat($"Identifier:{identifier}");
            sb.Append(", ");
            sb.AppendFormat($"Destination CID:{destinationCid}");
            sb.Append(", ");
            sb.AppendFormat($"Source CID:{sourceCid}");

            _log.Info($"{DIRECTION_TX}L2CAP Signaling - Disconnection Response ({sb})");

            // Same 4-byte layout as the request; only the signaling code differs.
            var data = new byte[4];

            BufferAccess.WriteUInt16LittleEndian(destinationCid, data, 0);
            BufferAccess.WriteUInt16LittleEndian(sourceCid, data, 2);

            SendL2capSignalingData(connectionHandle, L2capSignalingCode.DisconnectionResponse, identifier, data);
        }

        /// <summary>
        /// Send a L2CAP connection parameter update request
        /// </summary>
        /// <param name="connectionHandle">Connection handle of the remote device</param>
        /// <param name="identifier">Identifier for proper response matching</param>
        /// <param name="minInterval">Minimum range for connection interval</param>
        /// <param name="maxInterval">Maximum range for connection interval</param>
        /// <param name="slaveLatency">Slave latency</param>
        /// <param name="supervisionTimeout">Supervision timeout to be used</param>
        public void L2capSignalingConnectionParameterUpdateRequest(ushort connectionHandle, byte identifier,
            ushort minInterval, ushort maxInterval, ushort slaveLatency, ushort supervisionTimeout)
        {
            // Sent on the LE signaling channel as L2CAP data, not as an HCI command, so it needs a
            // connection entry and buffer credits.
            ThrowIfHciThread();

            var sb = new StringBuilder();

            sb.AppendFormat($"Connection Handle:{connectionHandle}");
            sb.Append(", ");
            sb.AppendFormat($"Identifier:{identifier}");
            sb.Append(", ");
            sb.AppendFormat($"Connection Min Interval:{Utility.TimeunitToMs(minInterval, Timeunit.OnePointTwentyFifthMillisecond)}ms");
            sb.Append(", ");
            sb.AppendFormat($"Connection Max Interval:{Utility.TimeunitToMs(maxInterval, Timeunit.OnePointTwentyFifthMillisecond)}ms");
            sb.Append(", ");
            sb.AppendFormat($"Latency:{slaveLatency}");
            sb.Append(", ");
            sb.AppendFormat($"Supervision Timeout:{Utility.TimeunitToMs(supervisionTimeout, Timeunit.TenMilliseconds)}ms");
            sb.Append(", ");
            sb.AppendFormat($"Min:{minInterval}");

            _log.Info($"{DIRECTION_TX}L2CAP Signaling - ConnectionParameterUpdateRequest ({sb})");

            // Four little-endian fields in order: minimum interval, maximum interval, latency and
            // supervision timeout.
            var data = new byte[8];

            BufferAccess.WriteUInt16LittleEndian(minInterval, data, 0);
            BufferAccess.WriteUInt16LittleEndian(maxInterval, data, 2);
            BufferAccess.WriteUInt16LittleEndian(slaveLatency, data, 4);
            BufferAccess.WriteUInt16LittleEndian(supervisionTimeout, data, 6);

            SendL2capSignalingData(connectionHandle, L2capSignalingCode.ConnectionParameterUpdateRequest, identifier, data);
        }

        /// <summary>
        /// Send a L2CAP connection parameter update response
        /// </summary>
        /// <param name="connectionHandle">Connection handle of the peer device</param>
        /// <param name="identifier">Identifier for proper response matching</param>
        /// <param name="accept">Accept / Reject the connection parameter update request</param>
        public void L2capSignalingConnectionParameterUpdateResponse(ushort connectionHandle, byte identifier, bool accept)
        {
            // The answer is carried only in the 2-byte result field.
            ThrowIfHciThread();

            var sb = new StringBuilder();

            sb.AppendFormat($"Connection Handle:{connectionHandle}");
            sb.Append(", ");
            sb.AppendFormat($"Identifier:{identifier}");
            sb.Append(", ");
            sb.AppendFormat($"Accept:{accept}");

            _log.Info($"{DIRECTION_TX}L2CAP Signaling - ConnectionParameterUpdateResponse ({sb})");

            // Result 0x0000 (two zero bytes) accepts and 0x0001 (01 00) rejects.
            // OnAclSignalingProtocol reads incoming responses with the same rule, treating only
            // 0x0000 as accepted.
            SendL2capSignalingData(connectionHandle, L2capSignalingCode.ConnectionParameterUpdateResponse, identifier,
                accept ? new byte[2] : new byte[] { 0x01, 0x00 });
        }

        /// <summary>
        /// Send a L2CAP LE credit based connection request
        /// </summary>
        /// <param name="connectionHandle">Connection handle of the remote device</param>
        /// <param name="identifier">Identifier for proper response matching</param>
        /// <param name="lePsm">Defines the LE protocol/service multiplexer (LE_PSM)</param>
        /// <param name="sourceCid">Defines which channel endpoint on the local device</param>
        /// <param name="mtu">Receive MTU the device wants to use with the channel</param>
        /// <param name="mps">Maximum amount of data that can be sent in a single K-Frame</param>
        /// <param name="initialCredits">Initial number of K-Frames</param>
        public void L2capSignalingLeCreditBasedConnectionRequest(ushort connectionHandle, byte identifier,
            ushort lePsm, ushort sourceCid, ushort mtu, ushort mps, ushort initialCredits)
        {
            // Opens an LE credit based channel; data received later on channel IDs 0x0040-0x007F
            // is raised as L2capLeCreditBasedDataReceivedEvent.
            ThrowIfHciThread();

            var sb = new StringBuilder();

            sb.AppendFormat($"Connection Handle:{connectionHandle}");
            sb.Append(", ");
            sb.AppendFormat($"Identifier:{identifier}");
            sb.Append(", ");
            sb.AppendFormat($"PSM:{lePsm}");
            sb.Append(", ");
            sb.AppendFormat($"Source CID:{sourceCid}");
            sb.Append(", ");
            sb.AppendFormat($"Mtu:{mtu}");
            sb.Append(", ");
            sb.AppendFormat($"MPS:{mps}");
            sb.Append(", ");
            sb.AppendFormat($"Initial Credits:{initialCredits}");

            _log.Info($"{DIRECTION_TX}L2CAP Signaling - LE Credit Based Connection Request ({sb})");

            // Ten bytes: PSM, source CID, MTU, MPS and initial credits, each little-endian. For
            // example, PSM 0x0080 and CID 0x0040 begin the payload with 80 00 40 00.
            var data = new byte[10];

            BufferAccess.WriteUInt16LittleEndian(lePsm, data, 0);
            BufferAccess.WriteUInt16LittleEndian(sourceCid, data, 2);
            BufferAccess.WriteUInt16LittleEndian(mtu, data, 4);
            BufferAccess.WriteUInt16LittleEndian(mps, data, 6);
            BufferAccess.WriteUInt16LittleEndian(initialCredits, data, 8);

            SendL2capSignalingData(connectionHandle, L2capSignalingCode.LeCreditBasedConnectionRequest, identifier, data);
        }

        /// <summary>
        /// Send a L2CAP LE credit based connection response
        /// </summary>
        /// <param name="connectionHandle">Connection handle of the peer device</param>
        /// <param name="identifier">Identifier for proper response matching</param>
        /// <param name="destinationCid">Defines which channel endpoint on the receiving device</param>
        /// <param name="mtu">Receive MTU the device wants to use with the channel</param>
        /// <param name="mps">Maximum amount of data that can be sent in a single K-Frame</param>
        /// <param name="initialCredits">Initial number of K-Frames</param>
        /// <param name="result">Result of the request received</param>
        public void L2capSignalingLeCreditBasedConnectionResponse(ushort connectionHandle, byte identifier,
            ushort destinationCid, ushort mtu, ushort mps, ushort initialCredits, LeCreditBasedConnectionResponseResult result)
        {
            // Answers a credit based connection request; the identifier should be the one from the
            // received request.
            ThrowIfHciThread();

            var sb = new StringBuilder();

            sb.AppendFormat($"Connection Handle:{connectionHandle}");
            sb.Append(", ");
            sb.AppendFormat($"Identifier:{identifier}");
            sb.Append(", ");
            sb.AppendFormat($"Destination CID:{destinationCid}");
            sb.Append(", ");
            sb.AppendFormat($"Mtu:{mtu}");
            sb.Append(", ");
            sb.AppendFormat($"MPS:{mps}");
            sb.Append(", ");
            sb.AppendFormat($"Initial Credits:{initialCredits}");
            sb.Append(", ");
            sb.AppendFormat($"Result:{result}");

            _log.Info($"{DIRECTION_TX}L2CAP Signaling - LE Credit Based Connection Response ({sb})");

            var data = new byte[10];

            BufferAccess.WriteUInt16LittleEndian(destinationCid, data, 0);
            BufferAccess.WriteUInt16LittleEndian(mtu, data, 2);
            BufferAccess.WriteUInt16LittleEndian(mps, data, 4);
            BufferAccess.WriteUInt16LittleEndian(initialCredits, data, 6);
            // The result enum is written as a 16-bit value in the last two bytes, after
            // destination CID, MTU, MPS and credits.
            BufferAccess.WriteUInt16LittleEndian((ushort)result, data, 8);

            SendL2capSignalingData(connectionHandle, L2capSignalingCode.LeCreditBasedConnectionResponse, identifier, data);
        }

        /// <summary>
        /// Requests a change of the connection parameters of an open connection
        /// </summary>
        public void ConnectionParameterUpdate(ushort connectionHandle, ushort minInterval, ushort maxInterval,
            ushort slaveLatency, ushort supervisionTimeout, ushort minCELength = 0x0000, ushort maxCELength = 0xFFFF)
        {
            // HCI-level parameter change, unlike the L2CAP signaling request above; the new
            // parameters arrive later as ConnectionParameterUpdateEvent.
            ThrowIfHciThread();

            var sb = new StringBuilder();

            sb.AppendFormat($"Connection Handle:{connectionHandle}");
            sb.Append(", ");
            sb.AppendFormat($"Connection Min Interval:{Utility.TimeunitToMs(minInterval, Timeunit.OnePointTwentyFifthMillisecond)}ms");
            sb.Append(", ");
            sb.AppendFormat($"Connection Max Interval:{Utility.TimeunitToMs(maxInterval, Timeunit.OnePointTwentyFifthMillisecond)}ms");
            sb.Append(", ");
            sb.AppendFormat($"Latency:{slaveLatency}");
            sb.Append(", ");
            sb.AppendFormat($"Supervision Timeout:{Utility.TimeunitToMs(supervisionTimeout, Timeunit.TenMilliseconds)}ms");
            sb.Append(", ");
            sb.AppendFormat($"Min CE Length:{Utility.TimeunitToMs(minCELength, Timeunit.OnePointSixteenthMillisecond)}ms");
            sb.Append(", ");
            sb.AppendFormat($"Max CE Length:{Utility.TimeunitToMs(maxCELength, Timeunit.OnePointSixteenthMillisecond)}ms");

            _log.Info($"Initiate ConnectionParameterUpdate ({sb})");

            // Fourteen bytes: the handle, then the same timing fields and CE lengths as in
            // Connect, each little-endian.
            var data = new byte[14];

            BufferAccess.WriteUInt16LittleEndian(connectionHandle, data, 0);
            BufferAccess.WriteUInt16LittleEndian(minInterval, data, 2);
            BufferAccess.WriteUInt16LittleEndian(maxInterval, data, 4);
            BufferAccess.WriteUInt16LittleEndian(slaveLatency, data, 6);
            BufferAccess.WriteUInt16LittleEndian(supervisionTimeout, data, 8);
            BufferAccess.WriteUInt16LittleEndian(minCELength, data, 10);
            BufferAccess.WriteUInt16LittleEndian(maxCELength, data, 12);

            // Returns on Command Status; the outcome is the LE connection update complete meta
            // event.
            ExecuteAsynchronousCommand(OpCodes.LeConnectionUpdate, data);
        }

        /// <summary>
        /// Send a response to a remote connection parameter request
        /// </summary>
        /// <param name="connectionHandle">Connection handle of the remote device</param>
        /// <param name="minInterval">Minimum range for connection interval</param>
        /// <param name="maxInterval">Maximum range for connection interval</param>
        /// <param name="slaveLatency">Slave latency for the connection in unit of the connection event</param>
        /// <param name="supervisionTimeout">Supervision timeout for the connection</param>
        /// <param name="minCELength">Information parameter about the length of connection required</param>
        /// <param name="maxCELength">Information parameter about the length of connection required</param>
        public void RemoteConnectionParameterRequestReply(ushort connectionHandle, ushort minInterval, ushort maxInterval,
            ushort slaveLatency, ushort supervisionTimeout, ushort minCELength = 0x0000,
            ushort maxCELength = 0xFFFF)
        {
            // Answers a RemoteConnectionParameterRequestEvent that was dispatched from OnLeMeta.
            ThrowIfHciThread();

            var sb = new StringBuilder();

            sb.AppendFormat($"Connection Handle:{connectionHandle}");
            sb.Append(", ");
            sb.AppendFormat($"Connection Min Interval:{Utility.TimeunitToMs(minInterval, Timeunit.OnePointTwentyFifthMillisecond)}ms");
            sb.Append(", ");
            sb.AppendFormat($"Connection Max Interval:{Utility.TimeunitToMs(maxInterval, Timeunit.OnePointTwentyFifthMillisecond)}ms");
            sb.Append(", ");
            sb.AppendFormat($"Latency:{slaveLatency}");
            sb.Append(", ");
            sb.AppendFormat($"Supervision Timeout:{Utility.TimeunitToMs(supervisionTimeout, Timeunit.TenMilliseconds)}ms");
            sb.Append(", ");
            sb.AppendFormat($"Min CE Length:{Utility.TimeunitToMs(minCELength, Timeunit.OnePointSixteenthMillisecond)}ms");
            sb.Append(", ");
            sb.AppendFormat($"Max CE Length:{Utility.TimeunitToMs(maxCELength, Timeunit.OnePointSixteenthMillisecond)}ms");

            _log.Info($"RemoteConnectionParameterRequestReply ({sb})");

            var data = new byte[14];

            BufferAccess.WriteUInt16LittleEndian(connectionHandle, data, 0);
            BufferAccess.WriteUInt16LittleEndian(minInterval, data, 2);
            BufferAccess.WriteUInt16LittleEndian(maxInterval, data, 4);
            BufferAccess.WriteUInt16LittleEndian(slaveLatency, data, 6);
            BufferAccess.WriteUInt16LittleEndian(supervisionTimeout, data, 8);
            BufferAccess.WriteUInt16LittleEndian(minCELength, data, 10);
            BufferAccess.WriteUInt16LittleEndian(maxCELength, data, 12);

            // Same 14-byte layout as ConnectionParameterUpdate, but this one waits for Command
            // Complete.
            ExecuteCommand(OpCodes.LeRemoteConnectionParameterRequestReply, data);
        }

        /// <summary>
        /// Send a negative response to a remote connection parameter request
        /// </summary>
        public void RemoteConnectionParameterRequestNegativeReply(ushort connectionHandle, HciErrorCode reason)
        {
            ThrowIfHciThread();

            var sb = new StringBuilder();

            sb.AppendFormat($"Connection Handle:{connectionHandle}");
            sb.Append(", ");
            sb.AppendFormat($"Reason:{reason}");

            _log.Info($"RemoteConnectionParameterRequestNegativeReply ({sb})");

            // Handle plus one reason byte taken from the HciErrorCode value.
            var data = new byte[3];

            BufferAccess.WriteUInt16LittleEndian(connectionHandle, data, 0);
            data[2] = (byte)reason;

            ExecuteCommand(OpCodes.LeRemoteConnectionParameterRequestNegativeReply, data);
        }

        /// <summary>
        /// Trigger the SM to create the LE Data Length Update LL Control PDU and 
        /// start the LE Data Length Update procedure
        /// </summary>
        public void DataLengthUpdate(ushort connectionHandle, ushort maxTxOctets, ushort maxTxTimeUs)
        {
            // Changes the link-layer data length of one connection; the values the link settles on
            // come back later and change the fragment size used for sending.
            ThrowIfHciThread();

            var sb = new StringBuilder();

            sb.AppendFormat($"Connection Handle:{connectionHandle}");
            sb.Append(", ");
            sb.AppendFormat($"Max TX Octets:{maxTxOctets}");
            sb.Append(", ");

            // The time shall be the time that the local device will take to transmit an over-the-air PDU
            sb.AppendFormat($"Max TX Time:{maxTxTimeUs}us");

            _log.Info($"Initiate DataLengthUpdate ({sb})");

            // Synchronous. The negotiated values arrive later as LEDataLengthChange, which
            // OnLeMeta stores in the connection entry; GetSendLimits then uses the new
            // MaximumTxOctets for later PDUs.
            var data = new byte[6];

            BufferAccess.WriteUInt16LittleEndian(connectionHandle, data, 0);
            BufferAccess.WriteUInt16LittleEndian(maxTxOctets, data, 2);
            BufferAccess.WriteUInt16LittleEndian(maxTxTimeUs, data, 4);

            ExecuteCommand(OpCodes.LeSetDataLength, data);
        }

        /// <summary>
        /// Allows the Host to specify its preferred values for the maximum transmission
        /// number of payload octets and maximum packet transmission time for new connections
        /// </summary>
        public void WriteSuggestedDefaultDataLength(ushort maxTxOctets, ushort maxTxTimeUs)
        {
            // Only changes the controller's default; existing connection entries are not touched.
            ThrowIfHciThread();

            var sb = new StringBuilder();

            sb.AppendFormat($"Max TX Octets:{maxTxOctets}");
            sb.Append(", ");

            // The time shall be the time that the local device will take to transmit an over-the-air PDU
            sb.AppendFormat($"Max TX Time:{maxTxTimeUs}us");

            _log.Info($"WriteSuggestedDefaultDataLength ({sb})");

            // Two little-endian fields: octets, then time in microseconds.
            var data = new byte[4];

            BufferAccess.WriteUInt16LittleEndian(maxTxOctets, data, 0);
            BufferAccess.WriteUInt16LittleEndian(maxTxTimeUs, data, 2);

            ExecuteCommand(OpCodes.LeWriteSuggestedDefaultDataLength, data);
        }

        /// <summary>
        /// Set new PHY's for an ongoing connection
        /// </summary>
        public void PhyUpdate(ushort connectionHandle, Phy txPhy, Phy rxPhy)
        {
            // Requests new PHYs for an open link; the result arrives later as PhyUpdateEvent.
            ThrowIfHciThread();

            var sb = new StringBuilder();

            sb.AppendFormat($"Connection Handle:{connectionHandle}");
            sb.Append(", ");
            sb.AppendFormat($"TX Phy:{txPhy}");
            sb.Append(", ");
            sb.AppendFormat($"RX Phy:{rxPhy}");

            _log.Info($"Initiate PhyUpdate ({sb})");

            // Byte 2 is zero, and bytes 3 and 4 are one-bit masks made by shifting 1 by the Phy
            // enum value: a value of 1 gives 0x02 and a value of 2 gives 0x04. The final two bytes
            // are fixed at 0x0002.
            var data = new byte[7];

            BufferAccess.WriteUInt16LittleEndian(connectionHandle, data, 0);
            data[2] = 0x00;
            data[3] = (byte)(1 << (byte)txPhy);
            data[4] = (byte)(1 << (byte)rxPhy);
            BufferAccess.WriteUInt16LittleEndian(0x0002, data, 5);

            ExecuteAsynchronousCommand(OpCodes.LeSetPhy, data);
        }

        /// <summary>
        /// Disconnect from a remote device
        /// </summary>
        public void Disconnect(ushort connectionHandle, HciErrorCode statusCode)
        {
            // Ends a connection; statusCode is sent as the reason byte.
            ThrowIfHciThread();

            var sb = new StringBuilder();

            sb.AppendFormat($"Connection Handle:{connectionHandle}");
            sb.Append(", ");
            sb.AppendFormat($"Reason:{statusCode}");

            _log.Info($"Disconnect ({sb})");

            var data = new byte[3];

            BufferAccess.WriteUInt16LittleEndian(connectionHandle, data, 0);
            data[2] = (byte)statusCode;

            // Returns on Command Status. The connection entry stays until a DisconnectionComplete
            // event with success status removes it, so sends can still be attempted in the
            // meantime.
            ExecuteAsynchronousCommand(OpCodes.Disconnect, data);
        }

        /// <summary>
        /// Reads the received signal strength indication from a connected device
        /// </summary>
        public sbyte ReadRssi(ushort connectionHandle)
        {
            // One of the few commands whose return parameters are used directly.
            ThrowIfHciThread();

            var sb = new StringBuilder();

            sb.AppendFormat($"Connection Handle:{connectionHandle}");

            _log.Info($"ReadRssi ({sb})");

            var data = new byte[2];

            BufferAccess.WriteUInt16LittleEndian(connectionHandle, data, 0);

            // Returned parameters are the 2-byte handle followed by the RSSI byte; the status has
            // already been checked and stripped by ExecuteCommand.
            var response = ExecuteCommand(OpCodes.ReadRssi, data);

            // Guards against a reply that does not carry the handle that was asked for.
            if (BufferAccess.ReadUInt16LittleEndian(response, 0) != connectionHandle)
            {
                throw new Exception("Connection handle mismatch");
            }

            // The byte is reinterpreted as signed, so 0xC4 becomes -60.
            return (sbyte)response[2];
        }

        /// <summary>
        /// Enable LE encryption with a long term share key
        /// </summary>
        public void StartEncryption(ushort connectionHandle, byte[] rand, byte[] ediv, byte[] ltk)
        {
            // All three arrays are validated before anything is logged or sent.
            ThrowIfHciThread();

            if (rand == null)
            {
                throw new ArgumentNullException(nameof(rand));
            }
            if (rand.Length != 8)
            {
                throw new ArgumentException("Rand must have a length of 8", nameof(rand));
            }

            if (ediv == null)
            {
                throw new ArgumentNullException(nameof(ediv));
            }
            if (ediv.Length != 2)
            {
                throw new ArgumentException("EDiv must have a length of 2", nameof(ediv));
            }

            if (ltk == null)
            {
                throw new ArgumentNullException(nameof(ltk));
            }
            if (ltk.Length != 16)
            {
                throw new ArgumentException("Ltk must have a length of 16", nameof(ltk));
            }

            var sb = new StringBuilder();

            sb.AppendFormat($"Connection Handle:{connectionHandle}");
            sb.Append(", ");
            sb.AppendFormat("Rand:0x" + BinaryString.ToString(rand));
            sb.Append(", ");
            sb.AppendFormat("Ediv:0x" + BinaryString.ToString(ediv));
            sb.Append(", ");
            sb.Append("LTK:<hidden>");

            _log.Info($"StartEncryption ({sb})");

            // 28 bytes: handle at 0-1, Rand at 2-9, EDIV at 10-11 and LTK at 12-27. The LTK is
            // kept out of the log, while Rand and EDIV are logged in hex.
            var data = new byte[28];

            BufferAccess.WriteUInt16LittleEndian(connectionHandle, data, 0);
            Array.Copy(rand, 0, data, 2, rand.Length);
            Array.Copy(ediv, 0, data, 10, ediv.Length);
            Array.Copy(ltk, 0, data, 12, ltk.Length);

            // Returns on Command Status; the result arrives later as an EncryptionChangeEvent
            // through EventReceived.
            ExecuteAsynchronousCommand(OpCodes.LeStartEncryption, data);
        }

        /// <summary>
        /// Reply to an LE_LTK_Request event from the Controller
        /// </summary>
        public void LongTermKeyRequestReply(ushort connectionHandle, byte[] ltk)
        {
            // Answers a LongTermKeyRequestEvent dispatched from OnLeMeta; the key must be exactly
            // 16 bytes.
            ThrowIfHciThread();

            if (ltk == null)
            {
                throw new ArgumentNullException(nameof(ltk));
            }
            if (ltk.Length != 16)
            {
                throw new ArgumentException("Ltk must have a length of 16", nameof(ltk));
            }

            var sb = new StringBuilder();

            sb.AppendFormat($"Connection Handle:{connectionHandle}");
            sb.Append(", ");
            sb.Append("LTK:<hidden>");

            _log.Info($"LongTermKeyRequestReply ({sb})");

            // 18 bytes: the handle followed by the 16-byte LTK, sent synchronously.
            var data = new byte[18];

            BufferAccess.WriteUInt16LittleEndian(connectionHandle, data, 0);
            Array.Copy(ltk, 0, data, 2, ltk.Length);

            ushort opCode = OpCodes.LeLongTermKeyRequestReply;

            ExecuteCommand(opCode, data);
        }

        /// <summary>
        /// Reply to an LE_LTK_Request event from the Controller
        /// </summary>
        public void LongTermKeyRequestNegativeReply(ushort connectionHandle)
        {
            ThrowIfHciThread();

            var sb = new StringBuilder();

            sb.AppendFormat($"Connection Handle:{connectionHandle}");

            _log.Info($"LongTermKeyRequestNegativeReply ({sb})");

            // Only the handle is sent; the controller is told that no key is available.
            var data = new byte[2];

            BufferAccess.WriteUInt16LittleEndian(connectionHandle, data, 0);

            ushort opCode = OpCodes.LeLongTermKeyRequestNegativeReply;

            ExecuteCommand(opCode, data);
        }

        /// <summary>
        /// Read the local P-256 public key
        /// </summary>
        public void ReadLocalP256PublicKey()
        {
            // No parameters; the key itself arrives later as ReadLocalP256PublicKeyCompleteEvent.
            ThrowIfHciThread();

            _log.Info("ReadLocalP256PublicKey");

            ushort opCode = OpCodes.LeReadLocalP256PublicKey;

            ExecuteAsynchronousCommand(opCode);
        }

        /// <summary>
        /// Generate the Diffie Hellman key set for the current connection establishment
        /// </summary>
        public void GenerateDHKey(byte[] publicKey)
        {
            // publicKey is passed unchanged as the command parameters; the result arrives later as
            // GenerateDHKeyCompleteEvent.
            ThrowIfHciThread();

            _log.Info("GenerateDHKey");

            ushort opCode = OpCodes.LeGenerateDHKey;

            ExecuteAsynchronousCommand(opCode, publicKey);
        }

        /// <summary>
        /// Send a SMP pairing request
        /// </summary>
        public void SmpPairingRequest(ushort connectionHandle, SecurityParameter parameter)
        {
            // SMP PDUs travel on the fixed security manager channel through SendSmpData.
            ThrowIfHciThread();

            var sb = new StringBuilder();

            sb.AppendFormat($"Connection Handle:{connectionHandle}");
            sb.Append(", ");
            sb.AppendFormat($"Bond:{parameter.Bond}");
            sb.Append(", ");
            sb.AppendFormat($"Mitm:{parameter.Mitm}");
            sb.Append(", ");
            sb.AppendFormat($"Lesc:{parameter.Lesc}");
            sb.Append(", ");
            sb.AppendFormat($"IOCaps:{parameter.IoCaps}");
            sb.Append(", ");
            sb.AppendFormat($"Min Keysize:{parameter.MinKeySize}");
            sb.Append(", ");
            sb.AppendFormat($"Max Keysize:{parameter.MaxKeySize}");
            sb.Append(", ");
            sb.AppendFormat($"Key Distribution Initiator:({parameter.KdistInitiator})");
            sb.Append(", ");
            sb.AppendFormat($"Key Distribution Responder:({parameter.KdistResponder})");

            _log.Info($"{DIRECTION_TX}SmpPairingRequest ({sb})");

            // The Raw bytes of the parameter object follow the code byte unchanged; the individual
            // fields above are read only for the log.
            SendSmpData(connectionHandle, SmpCode.PairingRequest, parameter.Raw);
        }

        /// <summary>
        /// Send a SMP pairing response
        /// </summary>
        public void SmpPairingResponse(ushort connectionHandle, SecurityParameter parameter)
        {
            // Same framing as SmpPairingRequest with a different code; the responder normally
            // sends it after receiving a pairing request event.
            ThrowIfHciThread();

            var sb = new StringBuilder();

            sb.AppendFormat($"Connection Handle:{connectionHandle}");
            sb.Append(", ");
            sb.AppendFormat($"Bond:{parameter.Bond}");
            sb.Append(", ");
            sb.AppendFormat($"Mitm:{parameter.Mitm}");
            sb.Append(", ");
            sb.AppendFormat($"Lesc:{parameter.Lesc}");
            sb.Append(", ");
            sb.AppendFormat($"IOCaps:{parameter.IoCaps}");
            sb.Append(", ");
            sb.AppendFormat($"Min Keysize:{parameter.MinKeySize}");
            sb.Append(", ");
            sb.AppendFormat($"Max Keysize:{parameter.MaxKeySize}");
            sb.Append(", ");
            sb.AppendFormat($"Key Distribution Initiator:({parameter.KdistInitiator})");
            sb.Append(", ");
            sb.AppendFormat($"Key Distribution Responder:({parameter.KdistResponder})");

            _log.Info($"{DIRECTION_TX}SmpPairingResponse ({sb})");

            SendSmpData(connectionHandle, SmpCode.PairingResponse, parameter.Raw);
        }

        /// <summary>
        /// Send a SMP pairing confirm
        /// </summary>
        public void SmpPairingConfirm(ushort connectionHandle, byte[] confirmValue)
        {
            ThrowIfHciThread();

            var sb = new StringBuilder();

            sb.AppendFormat($"Connection Handle:{connectionHandle}");
            sb.Append(", ");
            sb.AppendFormat("Confirm Value:0x" + BinaryString.ToString(confirmValue));

            _log.Info($"{DIRECTION_TX}SmpPairingConfirm ({sb})");

            // The confirm value is sent as given, with no length check in this method.
            SendSmpData(connectionHandle, SmpCode.PairingConfirm, confirmValue);
        }

        /// <summary>
        /// Send a SMP pairing random
        /// </summary>
        public void SmpPairingRandom(ushort connectionHandle, byte[] randomValue)
        {
            ThrowIfHciThread();

            var sb = new StringBuilder();

            sb.AppendFormat($"Connection Handle:{connectionHandle}");
            sb.Append(", ");
            sb.AppendFormat("Random Value:0x" + BinaryString.ToString(randomValue));

            _log.Info($"{DIRECTION_TX}SmpPairingRandom ({sb})");

            // Sent unchanged after the code byte, like the confirm value.
            SendSmpData(connectionHandle, SmpCode.PairingRandom, randomValue);
        }

        /// <summary>
        /// Send a SMP encryption information
        /// </summary>
        public void SmpEncryptionInformation(ushort connectionHandle, byte[] ltk)
        {
            // The key is sent in full but shown only as hidden in the log.
            ThrowIfHciThread();

            var sb = new StringBuilder();

            sb.AppendFormat($"Connection Handle:{connectionHandle}");
            sb.Append(", ");
            sb.Append("LTK:<hidden>");

            _log.Info($"{DIRECTION_TX}SmpEncryptionInformation ({sb})");

            SendSmpData(connectionHandle, SmpCode.EncryptionInformation, ltk);
        }

        /// <summary>
        /// Send a SMP master identification
        /// </summary>
        public void SmpMasterIdentification(ushort connectionHandle, byte[] ediv, byte[] rand)
        {
            ThrowIfHciThread();

            var sb = new StringBuilder();

            sb.AppendFormat($"Connection Handle:{connectionHandle}");
            sb.Append(", ");
            sb.AppendFormat("Rand:0x" + BinaryString.ToString(rand));
            sb.Append(", ");
            sb.AppendFormat("Ediv:0x" + BinaryString.ToString(ediv));

            _log.Info($"{DIRECTION_TX}SmpMasterIdentification ({sb})");

            // Ten bytes with EDIV first and Rand second, the reverse of the log order. Array.Copy
            // throws ArgumentException if either array is shorter than 2 or 8 bytes.
            var data = new byte[2 + 8];

            Array.Copy(ediv, 0, data, 0, 2);
            Array.Copy(rand, 0, data, 2, 8);

            SendSmpData(connectionHandle, SmpCode.MasterIdentification, data);
        }

        /// <summary>
        /// Send a SMP identity information
        /// </summary>
        public void SmpIdentityInformation(ushort connectionHandle, byte[] irk)
        {
            // The IRK is sent as given and hidden in the log.
            ThrowIfHciThread();

            var sb = new StringBuilder();

            sb.AppendFormat($"Connection Handle:{connectionHandle}");
            sb.Append(", ");
            sb.Append("IRK:<hidden>");

            _log.Info($"{DIRECTION_TX}SmpIdentityInformation ({sb})");

            SendSmpData(connectionHandle, SmpCode.IdentityInformation, irk);
        }

        /// <summary>
        /// Send a SMP identity address information
        /// </summary>
        public void SmpIdentityAddressInformation(ushort connectionHandle, BluetoothAddress address)
        {
            ThrowIfHciThread();

            var sb = new StringBuilder();

            sb.AppendFormat($"Connection Handle:{connectionHandle}");
            sb.Append(", ");
            sb.AppendFormat($"Address:{address}");

            _log.Info($"{DIRECTION_TX}SmpIdentityAddressInformation ({sb})");

            // Address type byte followed by the six address bytes in little-endian order.
            var data = new byte[7];

            data[0] = (byte)address.Type;
            Array.Copy(address.GetAddress(Endianness.LittleEndian), 0, data, 1, 6);

            SendSmpData(connectionHandle, SmpCode.IdentityAddressInformation, data);
        }

        /// <summary>
        /// Send a SMP signing information
        /// </summary>
        public void SmpSigningInformation(ushort connectionHandle, byte[] signingKey)
        {
            // The signing key is sent as given and hidden in the log.
            ThrowIfHciThread();

            var sb = new StringBuilder();

            sb.AppendFormat($"Connection Handle:{connectionHandle}");
            sb.Append(", ");
            sb.Append("Signkey:<hidden>");

            _log.Info($"{DIRECTION_TX}SmpSigningInformation ({sb})");

            SendSmpData(connectionHandle, SmpCode.SigningInformation, signingKey);
        }

        /// <summary>
        /// Send a SMP pairing failed
        /// </summary>
        public void SmpPairingFailed(ushort connectionHandle, SmpPairingFailedReason reason)
        {
            ThrowIfHciThread();

            var sb = new StringBuilder();

            sb.AppendFormat($"Connection Handle:{connectionHandle}");
            sb.Append(", ");
            sb.AppendFormat($"Reason:{reason}");

            _log.Info($"{DIRECTION_TX}SmpPairingFailed ({sb})");

            // A single reason byte after the code.
            SendSmpData(connectionHandle, SmpCode.PairingFailed, new byte[] { (byte)reason });
        }

        /// <summary>
        /// Send a SMP pairing public key
        /// </summary>
        public void SmpPairingPublicKey(ushort connectionHandle, byte[] publicKey)
        {
            ThrowIfHciThread();

            var sb = new StringBuilder();

            sb.AppendFormat($"Connection Handle:{connectionHandle}");
            sb.Append(", ");
            sb.AppendFormat("Public Key:0x" + BinaryString.ToString(publicKey));

            _log.Info($"{DIRECTION_TX}SmpPairingPublicKey ({sb})");

            SendSmpData(connectionHandle, SmpCode.PairingPublicKey, publicKey);
        }

        /// <summary>
        /// Send a SMP pairing DHKey check
        /// </summary>
        public void SmpPairingDHKeyCheck(ushort connectionHandle, byte[] e)
        {
            ThrowIfHciThread();

            var sb = new StringBuilder();

            sb.AppendFormat($"Connection Handle:{connectionHandle}");
            sb.Append(", ");
            sb.AppendFormat("e:0x" + BinaryString.ToString(e));

            _log.Info($"{DIRECTION_TX}SmpPairingDHKeyCheck ({sb})");

            SendSmpData(connectionHandle, SmpCode.PairingDHKeyCheck, e);
        }

        /// <summary>
        /// Send a SMP security request
        /// </summary>
        public void SmpSecurityRequest(ushort connectionHandle, bool bond, bool mitm, bool lesc)
        {
            ThrowIfHciThread();

            var sb = new StringBuilder();

            sb.AppendFormat($"Connection Handle:{connectionHandle}");
            sb.Append(", ");
            sb.AppendFormat($"Bond:{bond}");
            sb.Append(", ");
            sb.AppendFormat($"Mitm:{mitm}");
            sb.Append(", ");
            sb.AppendFormat($"Lesc:{lesc}");

            _log.Info($"{DIRECTION_TX}SmpSecurityRequest ({sb})");

            // Flag bits: bond sets 0x01, mitm 0x04 and lesc 0x08. For example, bond and mitm
            // without lesc give 0x05, and all three give 0x0D.
            byte flags = 0;

            if (bond)
            {
                flags |= 0x01;
            }

            if (mitm)
            {
                flags |= 0x04;
            }

            if (lesc)
            {
                flags |= 0x08;
            }

            SendSmpData(connectionHandle, SmpCode.SecurityRequest, new byte[] { flags });
        }

        /// <summary>
        /// Send an ATT find information request
        /// </summary>
        public void AttFindInformationRequest(ushort connectionHandle, ushort startHandle, ushort endHandle)
        {
            // Asks for handle and type pairs in the inclusive handle range.
            ThrowIfHciThread();

            var sb = new StringBuilder();

            sb.AppendFormat($"Connection Handle:{connectionHandle}");
            sb.Append(", ");
            sb.AppendFormat($"Start Handle:{startHandle}");
            sb.Append(", ");
            sb.AppendFormat($"End Handle:{endHandle}");

            _log.Info($"{DIRECTION_TX}AttFindInformationRequest ({sb})");

            // Start and end handle, each little-endian.
            var data = new byte[4];

            BufferAccess.WriteUInt16LittleEndian(startHandle, data, 0);
            BufferAccess.WriteUInt16LittleEndian(endHandle, data, 2);

            SendAttData(connectionHandle, AttOpCode.FindInformationRequest, data);
        }

        /// <summary>
        /// Send an ATT find information response
        /// </summary>
        public void AttFindInformationResponse(ushort connectionHandle, List<AttFindInformationData> elementList)
        {
            ThrowIfHciThread();

            // the lists must not be empty or null
            if ((elementList == null) || (elementList.Count == 0))
            {
                throw new ArgumentException("Find information list invalid", nameof(elementList));
            }

            // the whole list must have the same length!
            byte uuidLength = (byte)elementList[0].Uuid.Length;

            foreach (var e in elementList)
            {
                if (e.Uuid.Length != uuidLength)
                {
                    throw new ArgumentException("All attributes must have the same number of data", nameof(elementList));
                }
            }

            // only 2 or 16 byte UUIDs are allowed
            switch (uuidLength)
            {
                case 2:
                case 16:
                    {
                        var sb = new StringBuilder();

                        sb.AppendFormat($"Connection Handle:{connectionHandle}");
                        sb.Append(", ");
                        sb.Append("List:");
                        foreach (var e in elementList)
                        {
                            sb.Append($"[Handle:{e.AttributeHandle}, Uuid:{e.Uuid}]");
                        }

                        _log.Info($"{DIRECTION_TX}AttFindInformationResponse ({sb})");

                        int position = 0;
                        // For example, three 2-byte UUIDs give 1 + 3 * 4 = 13 bytes.
                        var data = new byte[1 + (elementList.Count * (2 + uuidLength))]; // 1 + n * (Handle + Length)

                        // Format byte: 0x01 for 2-byte UUIDs and 0x02 for 16-byte UUIDs.
                        data[position++] = (uuidLength == 2) ? (byte)0x01 : (byte)0x02;

                        foreach (var e in elementList)
                        {
                            BufferAccess.WriteUInt16LittleEndian(e.AttributeHandle, data, position);
                            position += 2;

                            // UUIDs are converted to little-endian through GetData, unlike the raw
                            // type arrays in the request methods.
                            Array.Copy(e.Uuid.GetData(Endianness.LittleEndian), 0, data, position, uuidLength);
                            position += uuidLength;
                        }

                        SendAttData(connectionHandle, AttOpCode.FindInformationResponse, data);
                    }
                    return;

                default:
                    // Any UUID length other than 2 or 16 is rejected before anything is logged or
                    // sent.
                    throw new ArgumentException("Find information only supports UUID's with length of 2 or 16 bytes", nameof(elementList));
            }
        }

        /// <summary>
        /// Send an ATT read by group type request
        /// </summary>
        public void AttReadByGroupTypeRequest(ushort connectionHandle, ushort startHandle, ushort endHandle, byte[] attributeGroupType)
        {
            ThrowIfHciThread();

            if (attributeGroupType == null)
            {
                throw new ArgumentNullException(nameof(attributeGroupType));
            }

            // Only 2- or 16-byte group types are accepted; the bytes are copied as given, with no
            // change of byte order.
            if ((attributeGroupType.Length != 2) && (attributeGroupType.Length != 16))
            {
                throw new ArgumentOutOfRangeException(nameof(attributeGroupType), "Attribute group type must have a length of 2 or 16");
            }

            var sb = new StringBuilder();

            sb.AppendFormat($"Connection Handle:{connectionHandle}");
            sb.Append(", ");
            sb.AppendFormat($"Start Handle:{startHandle}");
            sb.Append(", ");
            sb.AppendFormat($"End Handle:{endHandle}");
            sb.Append(", ");
            sb.Append("Group Type:0x" + BinaryString.ToString(attributeGroupType));

            _log.Info($"{DIRECTION_TX}AttReadByGroupTypeRequest ({sb})");

            // Four handle bytes plus the group type; a 2-byte type gives a 6-byte payload.
            var data = new byte[4 + attributeGroupType.Length];

            BufferAccess.WriteUInt16LittleEndian(startHandle, data, 0);
            BufferAccess.WriteUInt16LittleEndian(endHandle, data, 2);
            Array.Copy(attributeGroupType, 0, data, 4, attributeGroupType.Length);

            SendAttData(connectionHandle, AttOpCode.ReadByGroupTypeRequest, data);
        }

        /// <summary>
        /// Send an ATT read by group type response
        /// </summary>
        public void AttReadByGroupTypeResponse(ushort connectionHandle, List<AttGroupTypeAttributeData> attributeData)
        {
            ThrowIfHciThread();

            // the lists must not be empty or null
            if ((attributeData == null) || (attributeData.Count == 0))
            {
                throw new ArgumentException("Attribute list invalid", nameof(attributeData));
            }

            // the whole list must have the same length
            byte valueLength = (byte)attributeData[0].Value.Length;

            foreach (var attribute in attributeData)
            {
                if (attribute.Value.Length != valueLength)
                {
                    throw new ArgumentException("All attributes must have the same number of data", nameof(attributeData));
                }
            }

            var sb = new StringBuilder();

            sb.AppendFormat($"Connection Handle:{connectionHandle}");
            sb.Append(", ");
            sb.Append("List:");
            foreach (var d in attributeData)
            {
                sb.Append($"[Handle:{d.AttributeHandle}, End Group Handle:{d.EndGroupHandle}, Value:0x{BinaryString.ToString(d.Value)}]");
            }

            _log.Info($"{DIRECTION_TX}AttReadByGroupTypeResponse ({sb})");

            int position = 0;
            var data = new byte[1 + (attributeData.Count * (4 + valueLength))]; // 1 + n * (Handle + End Group Handle + Length)

            // Length byte of each entry: two handles plus the value. With 2-byte values it is 6,
            // so two entries give 1 + 2 * 6 = 13 bytes.
            data[position++] = (byte)(4 + valueLength);

            foreach (var d in attributeData)
            {
                BufferAccess.WriteUInt16LittleEndian(d.AttributeHandle, data, position);
                position += 2;

                BufferAccess.WriteUInt16LittleEndian(d.EndGroupHandle, data, position);
                position += 2;

                Array.Copy(d.Value, 0, data, position, valueLength);
                position += valueLength;
            }

            SendAttData(connectionHandle, AttOpCode.ReadByGroupTypeResponse, data);
        }

        /// <summary>
        /// Send an ATT by type request
        /// </summary>
        public void AttReadByTypeRequest(ushort connectionHandle, ushort startHandle, ushort endHandle, byte[] attributeType)
        {
            ThrowIfHciThread();

            if (attributeType == null)
            {
                throw new ArgumentNullException(nameof(attributeType));
            }

            // Same rule as the group type request: the type is a 2- or 16-byte array copied as
            // given.
            if ((attributeType.Length != 2) && (attributeType.Length != 16))
            {
                throw new ArgumentOutOfRangeException(nameof(attributeType), "Attribute type must have a length of 2 or 16");
            }

            var sb = new StringBuilder();

            sb.AppendFormat($"Connection Handle:{connectionHandle}");
            sb.Append(", ");
            sb.AppendFormat($"Start Handle:{startHandle}");
            sb.Append(", ");
            sb.AppendFormat($"End Handle:{endHandle}");
            sb.Append(", ");
            sb.Append("Attribute Type:0x" + BinaryString.ToString(attributeType));

            _log.Info($"{DIRECTION_TX}AttReadByTypeRequest ({sb})");

            // Four handle bytes plus the attribute type.
            var data = new byte[4 + attributeType.Length];

            BufferAccess.WriteUInt16LittleEndian(startHandle, data, 0);
            BufferAccess.WriteUInt16LittleEndian(endHandle, data, 2);
            Array.Copy(attributeType, 0, data, 4, attributeType.Length);

            SendAttData(connectionHandle, AttOpCode.ReadByTypeRequest, data);
        }

        /// <summary>
        /// Send an ATT by type response
        /// </summary>
        public void AttReadByTypeResponse(ushort connectionHandle, List<AttTypeAttributeData> attributeData)
        {
            ThrowIfHciThread();

            // the list itself must not be empty or null
            if ((attributeData == null) || (attributeData.Count == 0))
            {
                throw new ArgumentException("Attribute list invalid", nameof(attributeData));
            }

            // the whole list must have the same length
            var valueLength = (byte)attributeData[0].Value.Length;

            foreach (var attribute in attributeData)
            {
                if (attribute.Value.Length != valueLength)
                {
                    throw new ArgumentException("All attributes must have the same number of data", nameof(attributeData));
                }
            }

            var sb = new StringBuilder();

            sb.AppendFormat($"Connection Handle:{connectionHandle}");
            sb.Append(", ");
            sb.Append("List:");
            foreach (var d in attributeData)
            {
                sb.Append($"[Handle:{d.AttributeHandle}, Value:0x{BinaryString.ToString(d.Value)}]");
            }

            _log.Info($"{DIRECTION_TX}AttReadByTypeResponse ({sb})");

            var position = 0;

            var data = new byte[1 + (attributeData.Count * (2 + valueLength))]; // 1 + n * (Handle + Length)

            // Length byte of each entry: the handle plus the value. With 3-byte values it is 5,
            // and two entries give 1 + 2 * 5 = 11 bytes.
            data[position++] = (byte)(2 + valueLength);

            foreach (var at in attributeData)
            {
                BufferAccess.WriteUInt16LittleEndian(at.AttributeHandle, data, position);
                position += 2;

                Array.Copy(at.Value, 0, data, position, valueLength);
                position += valueLength;
            }

            SendAttData(connectionHandle, AttOpCode.ReadByTypeResponse, data);
        }

        /// <summary>
        /// Send an ATT read request
        /// </summary>
        public void AttReadRequest(ushort connectionHandle, ushort handle)
        {
            ThrowIfHciThread();

            var sb = new StringBuilder();

            sb.AppendFormat($"Connection Handle:{connectionHandle}");
            sb.Append(", ");
            sb.AppendFormat($"Handle:{handle}");

            _log.Info($"{DIRECTION_TX}AttReadRequest ({sb})");

            // Only the 2-byte attribute handle follows the opcode.
            var data = new byte[2];

            BufferAccess.WriteUInt16LittleEndian(handle, data, 0);

            SendAttData(connectionHandle, AttOpCode.ReadRequest, data);
        }

        /// <summary>
        /// Send an ATT read response
        /// </summary>
        public void AttReadResponse(ushort connectionHandle, byte[] attributeValue)
        {
            ThrowIfHciThread();

            var sb = new StringBuilder();

            sb.AppendFormat($"Connection Handle:{connectionHandle}");
            sb.Append(", ");
            sb.AppendFormat("Data:0x" + BinaryString.ToString(attributeValue));

            _log.Info($"{DIRECTION_TX}AttReadResponse ({sb})");

            // The value goes out as given after the opcode; nothing here limits it to an MTU.
            SendAttData(connectionHandle, AttOpCode.ReadResponse, attributeValue);
        }

        /// <summary>
        /// Send an ATT read blob request
        /// </summary>
        public void AttReadBlobRequest(ushort connectionHandle, ushort handle, ushort offset)
        {
            ThrowIfHciThread();

            var sb = new StringBuilder();

            sb.AppendFormat($"Connection Handle:{connectionHandle}");
            sb.Append(", ");
            sb.AppendFormat($"Handle:{handle}");
            sb.Append(", ");
            sb.AppendFormat($"Offset:{offset}");

            _log.Info($"{DIRECTION_TX}AttReadBlobRequest ({sb})");

            // Handle then offset, each little-endian.
            var data = new byte[4];

            BufferAccess.WriteUInt16LittleEndian(handle, data, 0);
            BufferAccess.WriteUInt16LittleEndian(offset, data, 2);

            SendAttData(connectionHandle, AttOpCode.ReadBlobRequest, data);
        }

        /// <summary>
        /// Send an ATT read blob response
        /// </summary>
        public void AttReadBlobResponse(ushort connectionHandle, byte[] attributeBlobValue)
        {
            ThrowIfHciThread();

            var sb = new StringBuilder();

            sb.AppendFormat($"Connection Handle:{connectionHandle}");
            sb.Append(", ");
            sb.AppendFormat("Data:0x" + BinaryString.ToString(attributeBlobValue));

            _log.Info($"{DIRECTION_TX}AttReadBlobResponse ({sb})");

            // The blob part goes out as given after the opcode.
            SendAttData(connectionHandle, AttOpCode.ReadBlobResponse, attributeBlobValue);
        }

        /// <summary>
        /// Send an ATT write request
        /// </summary>
        public void AttWriteRequest(ushort connectionHandle, ushort handle, byte[] data)
        {
            ThrowIfHciThread();

            var sb = new StringBuilder();

            sb.AppendFormat($"Connection Handle:{connectionHandle}");
            sb.Append(", ");
            sb.AppendFormat($"Handle:{handle}");
            sb.Append(", ");
            sb.AppendFormat("Data:0x" + BinaryString.ToString(data));

            _log.Info($"{DIRECTION_TX}AttWriteRequest ({sb})");

            // Handle followed by the value. Handle 0x0021 with data { 0x01 } gives 21 00 01, and
            // SendAttData adds the opcode in front.
            var d = new byte[2 + data.Length];

            BufferAccess.WriteUInt16LittleEndian(handle, d, 0);
            Array.Copy(data, 0, d, 2, data.Length);

            SendAttData(connectionHandle, AttOpCode.WriteRequest, d);
        }

        /// <summary>
        /// Send an ATT write response
        /// </summary>
        public void AttWriteResponse(ushort connectionHandle)
        {
            ThrowIfHciThread();

            var sb = new StringBuilder();

            sb.AppendFormat($"Connection Handle:{connectionHandle}");

            _log.Info($"{DIRECTION_TX}AttWriteResponse ({sb})");

            // Empty payload, so the ATT PDU is the opcode alone and the L2CAP length is 1.
            var data = new byte[0];

            SendAttData(connectionHandle, AttOpCode.WriteResponse, data);
        }

        /// <summary>
        /// Send an ATT write command
        /// </summary>
        public void AttWriteCommand(ushort connectionHandle, ushort handle, byte[] data)
        {
            ThrowIfHciThread();

            var sb = new StringBuilder();

            sb.AppendFormat($"Connection Handle:{connectionHandle}");
            sb.Append(", ");
            sb.AppendFormat($"Handle:{handle}");
            sb.Append(", ");
            sb.AppendFormat("Data:0x" + BinaryString.ToString(data));

            _log.Info($"{DIRECTION_TX}AttWriteCommand ({sb})");

            // Same layout as a write request, with a different opcode, so the peer sends no
            // response.
            var d = new byte[2 + data.Length];

            BufferAccess.WriteUInt16LittleEndian(handle, d, 0);
            Array.Copy(data, 0, d, 2, data.Length);

            SendAttData(connectionHandle, AttOpCode.WriteCommand, d);
        }

        /// <summary>
        /// Send an ATT prepare write
        /// </summary>
        public void AttPrepareWrite(ushort connectionHandle, ushort handle, ushort offset, byte[] data)
        {
            ThrowIfHciThread();

            var sb = new StringBuilder();

            sb.AppendFormat($"Connection Handle:{connectionHandle}");
            sb.Append(", ");
            sb.AppendFormat($"Handle:{handle}");
            sb.Append(", ");
            sb.AppendFormat($"Offset:{offset}");
            sb.Append(", ");
            sb.AppendFormat("Data:0x" + BinaryString.ToString(data));

            _log.Info($"{DIRECTION_TX}AttPrepareWrite ({sb})");

            // Handle, then offset, then the value part. Execute it later with AttExecuteWrite.
            var d = new byte[4 + data.Length];

            BufferAccess.WriteUInt16LittleEndian(handle, d, 0);
            BufferAccess.WriteUInt16LittleEndian(offset, d, 2);
            Array.Copy(data, 0, d, 4, data.Length);

            SendAttData(connectionHandle, AttOpCode.PrepareWriteRequest, d);
        }

        /// <summary>
        /// Send an ATT execute write
        /// </summary>
        public void AttExecuteWrite(ushort connectionHandle, byte flags)
        {
            ThrowIfHciThread();

            var sb = new StringBuilder();

            sb.AppendFormat($"Connection Handle:{connectionHandle}");
            sb.Append(", ");
            sb.AppendFormat($"Flags:0x{flags:X2}");

            _log.Info($"{DIRECTION_TX}AttExecuteWrite ({sb})");

            var data = new byte[1];

            // The flags byte is sent unchanged.
            data[0] = flags;

            SendAttData(connectionHandle, AttOpCode.ExecuteWriteRequest, data);
        }

        /// <summary>
        /// Send an ATT notification
        /// </summary>
        public void AttNotification(ushort connectionHandle, ushort handle, byte[] data)
        {
            ThrowIfHciThread();

            var sb = new StringBuilder();

            sb.AppendFormat($"Connection Handle:{connectionHandle}");
            sb.Append(", ");
            sb.AppendFormat($"Handle:{handle}");
            sb.Append(", ");
            sb.AppendFormat("Data:0x" + BinaryString.ToString(data));

            _log.Info($"{DIRECTION_TX}AttHandleValueNotification ({sb})");

            // Handle followed by the value, like a write request.
            var d = new byte[2 + data.Length];

            BufferAccess.WriteUInt16LittleEndian(handle, d, 0);
            Array.Copy(data, 0, d, 2, data.Length);

            SendAttData(connectionHandle, AttOpCode.HandleValueNotification, d);
        }

        /// <summary>
        /// Send an ATT indication
        /// </summary>
        public void AttIndication(ushort connectionHandle, ushort handle, byte[] data)
        {
            ThrowIfHciThread();

            var sb = new StringBuilder();

            sb.AppendFormat($"Connection Handle:{connectionHandle}");
            sb.Append(", ");
            sb.AppendFormat($"Handle:{handle}");
            sb.Append(", ");
            sb.AppendFormat("Data:0x" + BinaryString.ToString(data));

            _log.Info($"{DIRECTION_TX}AttHandleValueIndication ({sb})");

            // Same layout as a notification, with a different opcode; the peer is expected to
            // answer with a confirmation.
            var d = new byte[2 + data.Length];

            BufferAccess.WriteUInt16LittleEndian(handle, d, 0);
            Array.Copy(data, 0, d, 2, data.Length);

            SendAttData(connectionHandle, AttOpCode.HandleValueIndication, d);
        }

        /// <summary>
        /// Send an ATT indication confirmation
        /// </summary>
        public void AttIndicationConfirmation(ushort connectionHandle)
        {
            ThrowIfHciThread();

            var sb = new StringBuilder();

            sb.AppendFormat($"Connection Handle:{connectionHandle}");

            _log.Info($"{DIRECTION_TX}AttHandleValueConfirmation ({sb})");

            // Opcode-only PDU.
            var data = new byte[0];

            SendAttData(connectionHandle, AttOpCode.HandleValueConfirmation, data);
        }

        /// <summary>
        /// Send an ATT exchange MTU request
        /// </summary>
        public void AttExchangeMtuRequest(ushort connectionHandle, ushort clientRxMtu)
        {
            ThrowIfHciThread();

            var sb = new StringBuilder();

            sb.AppendFormat($"Connection Handle:{connectionHandle}");
            sb.Append(", ");
            sb.AppendFormat($"Client RX Mtu:{clientRxMtu}");

            _log.Info($"{DIRECTION_TX}AttExchangeMtuRequest ({sb})");

            // The proposed receive MTU, little-endian.
            var data = new byte[2];

            BufferAccess.WriteUInt16LittleEndian(clientRxMtu, data, 0);

            SendAttData(connectionHandle, AttOpCode.ExchangeMtuRequest, data);
        }

        /// <summary>
        /// Send an ATT exchange MTU response
        /// </summary>
        public void AttExchangeMtuResponse(ushort connectionHandle, ushort serverRxMtu)
        {
            ThrowIfHciThread();

            var sb = new StringBuilder();

            sb.AppendFormat($"Connection Handle:{connectionHandle}");
            sb.Append(", ");
            sb.AppendFormat($"Server RX Mtu:{serverRxMtu}");

            _log.Info($"{DIRECTION_TX}AttExchangeMtuResponse ({sb})");

            // The server's receive MTU, little-endian.
            var data = new byte[2];

            BufferAccess.WriteUInt16LittleEndian(serverRxMtu, data, 0);

            SendAttData(connectionHandle, AttOpCode.ExchangeMtuResponse, data);
        }

        /// <summary>
        /// Send an ATT Error
        /// </summary>
        public void AttErrorResponse(ushort connectionHandle, AttOpCode opCode, ushort handle, AttErrorCode errorCode)
        {
            ThrowIfHciThread();

            var sb = new StringBuilder();

            sb.AppendFormat($"Connection Handle:{connectionHandle}");
            sb.Append(", ");
            sb.AppendFormat($"Opcode:{opCode}");
            sb.Append(", ");
            sb.AppendFormat($"Handle:{handle}");
            sb.Append(", ");
            sb.AppendFormat($"Error:{errorCode}");

            _log.Info($"{DIRECTION_TX}AttErrorResponse ({sb})");

            // Four bytes: the opcode of the failing request, the handle little-endian and the
            // error code. For example, handle 0x0005 gives op 05 00 err.
            var data = new byte[4];

            data[0] = (byte)opCode;
            BufferAccess.WriteUInt16LittleEndian(handle, data, 1);
            data[3] = (byte)errorCode;

            SendAttData(connectionHandle, AttOpCode.ErrorResponse, data);
        }

        /// <summary>
        /// Send data to a specified connection handle via Attribute Protocol (ATT)
        /// </summary>
        public void SendAttData(ushort handle, AttOpCode opCode, byte[] data)
        {
            // A null payload is replaced by an empty array, so an opcode-only PDU can be sent.
            if (data == null)
            {
                data = new byte[0];
            }

            if (Log.Level >= LogLevel.Debug)
            {
                Log.Debug($"Send ATT data - Handle:0x{handle:X4} OpCode:{opCode}(0x{(byte)opCode:X2}) Data:0x{BinaryString.ToString(data)}");
            }

            // The ATT PDU is the opcode byte followed by the payload. A read request for handle
            // 0x0010 becomes op 10 00, which SendL2capData frames as 03 00 04 00 op 10 00.
            var newData = new byte[1 + data.Length];

            newData[0] = (byte)opCode;
            Array.Copy(data, 0, newData, 1, data.Length);

            SendL2capData(handle, L2CAP_CID_ATTRIBUTE_PROTOCOL, newData);
        }

        /// <summary>
        /// Send data to a specified connection handle via Security Manager Protocol (SMP)
        /// </summary>
        public void SendSmpData(ushort handle, SmpCode code, byte[] data)
        {
            if (Log.Level >= LogLevel.Debug)
            {
                Log.Debug($"Send SMP data - Handle:0x{handle:X4} Code:{code}(0x{(byte)code:X2}) Data:0x{BinaryString.ToString(data)}");
            }

            // The SMP PDU is the code byte followed by the payload, sent on the security manager
            // channel.
            var newData = new byte[1 + data.Length];

            newData[0] = (byte)code;
            Array.Copy(data, 0, newData, 1, data.Length);

            SendL2capData(handle, L2CAP_CID_SECURITY_MANGER, newData);
        }

        /// <summary>
        /// Send data to a specified connection handle via L2CAP LE Signaling Channel
        /// </summary>
        public void SendL2capSignalingData(ushort handle, L2capSignalingCode code, byte identifier, byte[] data)
        {
            if (Log.Level >= LogLevel.Debug)
            {
                Log.Debug($"Send L2CAP signaling data - Handle:0x{handle:X4} Code:{code}(0x{(byte)code:X2}) Data:0x{BinaryString.ToString(data)}");
            }

            // Signaling header: code, identifier, then the payload length without this 4-byte
            // header. A 4-byte payload gives length bytes 04 00 and an 8-byte frame.
            var completeData = new byte[4 + data.Length];

            completeData[0] = (byte)code;
            completeData[1] = identifier;
            BufferAccess.WriteUInt16LittleEndian((ushort)data.Length, completeData, 2);
            Array.Copy(data, 0, completeData, 4, data.Length);

            SendL2capData(handle, L2CAP_CID_LE_SIGNALING, completeData);
        }

        /// <summary>
        /// Send data to a specified connection handle via L2CAP
        /// </summary>
        public void SendL2capData(ushort handle, ushort channelId, byte[] data)
        {
            if (Log.Level >= LogLevel.Debug)
            {
                Log.Debug($"Send L2CAP data - Channel ID:0x{channelId:X4} | Data:0x{BinaryString.ToString(data)}");
            }

            // L2CAP basic header: payload length (not counting the header) and then the channel
            // ID, both little-endian. A 3-byte payload on the ATT channel starts with 03 00 04 00.
            var completeData = new byte[4 + data.Length];

            BufferAccess.WriteUInt16LittleEndian((ushort)data.Length, completeData, 0);
            BufferAccess.WriteUInt16LittleEndian(channelId, completeData, 2);
            Array.Copy(data, 0, completeData, 4, data.Length);

            InternalSendL2capData(handle, completeData);
        }

        /// <summary>
        /// Splits one complete L2CAP frame into ACL packets and transmits them under the
        /// controller's buffer credits. Before each fragment it claims a credit; when none is free
        /// it waits on either this call's disconnection signal or _connectionAvailable, for up to
        /// WaitForAclBufferLimit, and then tries again. Because it holds the instance lock, no
        /// command can run while fragments are going out.
        /// </summary>
        private void InternalSendL2capData(ushort handle, byte[] completeData)
        {
            // on this context only one ongoing send is allowed at the same time!
            lock (this)
            {
                // Copied into locals so the disconnection lambda captures this call's handle.
                var channelHandle = handle;
                // Replaced by the disconnection reason when the handler fires; it stays
                // UnspecifiedError only if no matching disconnection was seen.
                var hciStatus = HciErrorCode.UnspecifiedError;

                // Created per call, so a disconnection wakes only the send that is waiting for
                // that connection.
                var waitEvent = new AutoResetEvent(false);

                // Runs on the receive thread. It filters by handle, so the disconnection of
                // another connection does not cut this send short.
                EventHandler<DisconnectionCompleteEventArgs> disconnectionHandler = (sender, args) =>
                {
                    if (args.ConnectionHandle == channelHandle)
                    {
                        hciStatus = args.Reason;
                        waitEvent.Set();
                    }
                };

                try
                {
                    // Make sure you unsubscribe from the event when leaving this function
                    DisconnectionCompleteReceived += disconnectionHandler;

                    if (Log.Level >= LogLevel.Debug)
                    {
                        Log.Debug($"Send ACL data - 0x" + BinaryString.ToString(completeData));
                    }

                    {
                        // Connection exists ?
                        if (!ConnectionExists(channelHandle))
                        {
                            if (Log.Level >= LogLevel.Debug)
                            {
                                Log.Debug("Packet could not be sent because connection not exists");
                            }

                            // A handle with no entry, either never connected or already removed
                            // after a disconnection, fails at once without waiting.
                            throw new HciConnectionClosedException(channelHandle);
                        }

                        // Fragment size is the smaller of the negotiated MaximumTxOctets and the
                        // controller's ACL buffer length; for example, 251 and 27 give 27. A
                        // connection without an entry would get 27.
                        GetSendLimits(channelHandle, out var aclDataPacketLength);

                        var position = 0;

                        // For a 60-byte frame and a 27-byte limit, the loop sends 27, 27 and 6
                        // bytes. Each fragment takes one credit, and a wait can happen before any
                        // of them.
                        while (position < completeData.Length)
                        {
                            // Buffer available ?
                            if (!IncreaseNumberOfNumberOfPackets(channelHandle))
                            {
                                // When several handles are signalled, WaitAny returns the lowest
                                // index, so a disconnection (index 0) wins over the credit event.
                                // This matters because DeleteConnectionData may set
                                // _connectionAvailable for the same disconnection.
                                var i = WaitHandle.WaitAny(new WaitHandle[]{waitEvent, _connectionAvailable}, WaitForAclBufferLimit);

                                // Timeout on buffer allocation
                                if (i == WaitHandle.WaitTimeout)
                                {
                                    _log.Warn("Packet could not be sent because no ACL buffer available");

                                    throw new TimeoutException("Packet could not be sent because no ACL buffer available");
                                }

                                // HCI disconnection ?
                                if (i == 0)
                                {
                                    if (Log.Level >= LogLevel.Debug)
                                    {
                                        Log.Debug("Packet could not be sent because connection is lost");
                                    }

                                    throw new HciConnectionLostException(channelHandle, hciStatus);
                                }

                                // A wake-up does not reserve a credit, so the loop checks again
                                // and can wait a full WaitForAclBufferLimit once more.
                                continue;
                            }

                            // The last fragment takes whatever is left, so it can be shorter than
                            // the limit.
                            var packetSize = Math.Min(completeData.Length - position, aclDataPacketLength);

                            if (Log.Level >= LogLevel.Debug)
                            {
                                Log.Debug($"Transmit ACL fragment of {packetSize} bytes");
                            }

                            // The first fragment is flagged with boundary 0x00 and every later one
                            // with 0x01; the packet is given completeData together with the
                            // fragment's offset and size.
                            Transport.Transmit(new HciAclDataPacket(channelHandle, (position == 0) ? (byte)0x00 : (byte)0x01, 0x00,
                                completeData, position, packetSize));

                            position += packetSize;
                        }
                    }

                    return;
                }
                finally
                {
                    // Make sure you unsubscribe from the event when leaving this function
                    DisconnectionCompleteReceived -= disconnectionHandler;
                }
            }
        }

        /// <summary>
        /// Execute a host controller command asynchronously
        /// </summary>
        /// <param name="opCode">OpCode to execute</param>
        /// <param name="payload">Additional parameter</param>
        /// <param name="timeout">Timeout time for the waiting event (default 0)</param>
        /// <param name="cancellationToken"></param>
        public void ExecuteAsynchronousCommand(ushort opCode, byte[] payload = null, int timeout = 0, CancellationToken cancellationToken = default)
        {
            // on this context only one command is allowed at the same time!
            lock (this)
            {
                // Sends a command whose result comes later as its own event, and waits only for
                // the matching Command Status. A nonzero status becomes HciStatusException; no
                // response within the timeout becomes TimeoutException; a cancelled token becomes
                // OperationCanceledException. The instance lock keeps other commands and ACL sends
                // from running in between.
                HciEventPacket response = null;

                var waitResponse = new AutoResetEvent(false);

                // A timeout of 0 means DefaultCommandResponseTimeout, so callers cannot ask for a
                // zero wait.
                var commandTimeout = (timeout == 0) ? DefaultCommandResponseTimeout : timeout;

                EventHandler<PacketReceivedEventArgs> packetHandler = (sender, e) =>
                {
                    // Command Status payload: status at byte 0, a command count at byte 1 and the
                    // opcode at bytes 2-3, so at least 4 bytes are needed before the opcode can be
                    // read.
                    if ((e.Packet is HciEventPacket p) &&
                        (p.Event == HciEvent.CommandStatus) &&
                        (p.Payload.Length >= 4) &&
                        (BufferAccess.ReadUInt16LittleEndian(p.Payload, 2) == opCode))
                    {
                        response = p;

                        waitResponse.Set();
                    }
                };

                try
                {
                    // Make sure you unsubscribe from the event when leaving this function
                    Transport.PacketReceived += packetHandler;

                    Transport.Transmit(new HciCommandPacket(opCode, payload));

                    // With the default token only the response or the timeout can end the wait.
                    var events = new[] { waitResponse, cancellationToken.WaitHandle };

                    var i = WaitHandle.WaitAny(events, commandTimeout);

                    // Timeout
                    if (i == WaitHandle.WaitTimeout)
                    {
                        _log.Warn("Response timeout");

                        throw new TimeoutException("Response timeout");
                    }
                    // Cancelled ?
                    else if (events[i] == cancellationToken.WaitHandle)
                    {
                        throw new OperationCanceledException();
                    }

                    // Check status
                    var status = (HciErrorCode)response.Payload[0];

                    if (status != HciErrorCode.Success)
                    {
                        throw new HciStatusException($"Command ({OpCodes.GetText(opCode)}) failed with status '{status}'", status);
                    }
                }
                finally
                {
                    // Make sure you unsubscribe from the event when leaving this function
                    Transport.PacketReceived -= packetHandler;
                }
            }
        }

        /// <summary>
        /// Execute a host controller command
        /// </summary>
        /// <param name="opCode">OpCode to execute</param>
        /// <param name="payload">Additional parameter</param>
        /// <param name="timeout">Timeout time for the waiting event in ms (default 0)</param>
        /// <param name="cancellationToken"></param>
        public byte[] ExecuteCommand(ushort opCode, byte[] payload = null, int timeout = 0, CancellationToken cancellationToken = default)
        {
            // on this context only one command is allowed at the same time!
            lock (this)
            {
                // Sends a command and waits for its Command Complete. It returns the return
                // parameters after the status byte; the error handling is the same as in
                // ExecuteAsynchronousCommand. Most public methods that configure or query the
                // controller go through here.
                HciEventPacket response = null;

                var waitResponse = new AutoResetEvent(false);

                // Same timeout rule as ExecuteAsynchronousCommand: 0 selects
                // DefaultCommandResponseTimeout.
                var commandTimeout = (timeout == 0) ? DefaultCommandResponseTimeout : timeout;

                EventHandler<PacketReceivedEventArgs> packetHandler = (sender, e) =>
                {
                    // Command Complete payload: command count at byte 0, opcode at bytes 1-2,
                    // status at byte 3 and return parameters from byte 4 on. Matching is by opcode
                    // alone.
                    if ((e.Packet is HciEventPacket p) &&
                        (p.Event == HciEvent.CommandComplete) &&
                        (p.Payload.Length >= 4) &&
                        (BufferAccess.ReadUInt16LittleEndian(p.Payload, 1) == opCode))
                    {
                        response = p;

                        waitResponse.Set();
                    }
                };

                try
                {
                    // Make sure you unsubscribe from the event when leaving this function
                    Transport.PacketReceived += packetHandler;

                    // The handler is already attached, so even a reply delivered before Transmit
                    // returns is seen.
                    Transport.Transmit(new HciCommandPacket(opCode, payload));

                    var events = new[] { waitResponse, cancellationToken.WaitHandle };

                    var i = WaitHandle.WaitAny(events, commandTimeout);

                    // Timeout
                    if (i == WaitHandle.WaitTimeout)
                    {
                        _log.Warn("Response timeout");

                        throw new TimeoutException("Response timeout");
                    }
                    // Cancelled ?
                    else if (events[i] == cancellationToken.WaitHandle)
                    {
                        throw new OperationCanceledException();
                    }

                    // Check status
                    var status = (HciErrorCode)response.Payload[3];

                    if (status != HciErrorCode.Success)
                    {
                        throw new HciStatusException($"Command ({OpCodes.GetText(opCode)}) failed with status '{status}'", status);
                    }

                    // The first four bytes (count, opcode and status) are dropped. A 7-byte
                    // payload yields 3 returned bytes, and a status-only reply yields an empty
                    // array.
                    var data = new byte[response.Payload.Length - 4];

                    Array.Copy(response.Payload, 4, data, 0, data.Length);

                    return data;
                }
                finally
                {
                    // Make sure you unsubscribe from the event when leaving this function
                    Transport.PacketReceived -= packetHandler;
                }
            }
        }

        /// <summary>
        /// Creates a new connection data
        /// </summary>
        private void CreateConnectionData(ushort handle)
        {
            // Called from the receive thread on a successful connection complete event. A
            // duplicate handle is only logged, and the existing entry with its counters and buffer
            // is kept.
            lock (_connectionList)
            {
                if (_connectionList.ContainsKey(handle))
                {
                    _log.Warn($"HostController already has a connection data for the handle {handle}");
                    return;
                }

                var connectionData = new ConnectionData();

                _connectionList.Add(handle, connectionData);
            }
        }

        /// <summary>
        /// Deletes an existing connection data
        /// </summary>
        private void DeleteConnectionData(ushort handle)
        {
            // Called from the receive thread after the internal disconnection event has been
            // raised, so a blocked sender is woken before its entry disappears.
            lock (_connectionList)
            {
                if (_connectionList.TryGetValue(handle, out var connectionData))
                {
                    // Credits still held by this connection go back to the pool together with the
                    // entry, so a sender waiting for credits on another connection is woken.
                    if (connectionData.NumberOfCompletePackets > 0)
                    {
                        // Free wait handle
                        _connectionAvailable.Set();
                    }
                }

                // Remove is a no-op for a handle that has no entry.
                _connectionList.Remove(handle);
            }
        }

        /// <summary>
        /// Checks if the connection data for the specified handle exists
        /// </summary>
        private bool ConnectionExists(ushort handle)
        {
            // Checked once per PDU before fragmentation starts; a disconnection after this point
            // is caught by the credit loop.
            lock (_connectionList)
            {
                return _connectionList.ContainsKey(handle);
            }
        }

        /// <summary>
        /// Sets the negotiated data lengths of a connection
        /// </summary>
        private void SetNegotiateData(ushort handle, ushort maxTxOctets, ushort maxRxOctets)
        {
            // Stored from LEDataLengthChange; an unknown handle is ignored. Only MaximumTxOctets
            // is read back in this class, by GetSendLimits.
            lock (_connectionList)
            {
                if (_connectionList.TryGetValue(handle, out var connectionData))
                {
                    connectionData.MaximumTxOctets = maxTxOctets;
                    connectionData.MaximumRxOctets = maxRxOctets;
                }
            }
        }

        /// <summary>
        /// Gets the sending limits
        /// </summary>
        private void GetSendLimits(ushort handle, out int aclDataPacketLength)
        {
            // Read once per PDU, so a data length change takes effect from the next PDU onward.
            lock (_connectionList)
            {
                if (_connectionList.TryGetValue(handle, out var connectionData))
                {
                    // Capped by BufferSize, which is why Initialize has to run first.
                    aclDataPacketLength = Math.Min(connectionData.MaximumTxOctets, BufferSize.AclDataPacketLength);
                }
                else
                {
                    // Set default here
                    aclDataPacketLength = 27;
                }
            }
        }

        /// <summary>
        /// Adds a data fragment to the data assembly
        /// </summary>
        private bool Defragmentation(ushort handle, byte[] transportData, bool isStart, out byte[] sduData)
        {
            // Feeds one ACL payload into the connection's reassembly buffer. It returns true with
            // a copy of the complete frame, then resets the buffer so the next start fragment
            // begins a new frame. Data for an unknown handle is dropped and reported as
            // incomplete.
            sduData = null;

            lock (_connectionList)
            {
                if (_connectionList.TryGetValue(handle, out var connectionData))
                {
                    // Add fragment and check if SDU is complete
                    if (connectionData.UpdateBuffer(transportData, 0, transportData.Length, isStart))
                    {
                        sduData = new byte[connectionData.DataBufferValidCount];
                        // The copy is taken before DataProcessed resets the buffer, so the caller
                        // keeps the frame after the buffer is reused.
                        Array.Copy(connectionData.DataBuffer, 0, sduData, 0, connectionData.DataBufferValidCount);

                        // Reset defragmentation
                        connectionData.DataProcessed();

                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Increase the number of number of packets
        ///
        /// Returns true if there's still space to send packet
        /// </summary>
        /// <param name="handle">Connection</param>
        /// <returns>true if there's still space to send packet</returns>
        private bool IncreaseNumberOfNumberOfPackets(ushort handle)
        {
            // Not exists (disconnected during transmission ?
            lock (_connectionList)
            {
                // Claims one controller buffer credit for the connection. It returns false when
                // the handle is gone or when the packets outstanding on all connections already
                // reach TotalNumAclDataPackets.
                if (!_connectionList.TryGetValue(handle, out var connectionData))
                {
                    return false;
                }

                // Check for buffer overflow
                var total = 0;

                // The limit is shared by all connections: with a total of 8 and connections
                // holding 5 and 3, the sum is 8, so no connection may send until a completion
                // arrives.
                foreach (var entry in _connectionList)
                {
                    total += entry.Value.NumberOfCompletePackets;
                }

                if (total >= BufferSize.TotalNumAclDataPackets)
                {
                    return false;
                }

                // Counted as outstanding until a Number Of Completed Packets event or removal of
                // the connection gives the credit back.
                connectionData.NumberOfCompletePackets++;
                return true;
            }
        }

        /// <summary>
        /// Decreases the number of number of packets
        /// </summary>
        /// <param name="handle"></param>
        /// <param name="subtract"></param>
        private void DecreaseNumberOfNumberOfPackets(ushort handle, int subtract)
        {
            // Returns credits reported by the controller for one handle. An unknown handle is
            // ignored and wakes nobody.
            lock (_connectionList)
            {
                if (!_connectionList.TryGetValue(handle, out var connectionData))
                {
                    return;
                }

                // Clamped at 0, so a reported count larger than the outstanding number cannot push
                // the counter below zero.
                connectionData.NumberOfCompletePackets = Math.Max(0, connectionData.NumberOfCompletePackets - subtract);

                // Wakes one sender blocked in InternalSendL2capData; it checks the totals again
                // itself.
                _connectionAvailable.Set();
            }
        }

        /// <summary>
        /// Called when a packet over transport has been received
        /// </summary>
        private void OnTransportPacketReceived(object sender, PacketReceivedEventArgs e)
        {
            // Controller responses arrive on this thread, so it must not block waiting for one.
            HciThreadContext.Current().MarkAsHciThread();

            // Entry point for every packet from the transport, on the transport's delivery thread.
            // ACL data is reassembled and routed by L2CAP channel. Events update flow control and
            // connection entries or become BleEvent objects. Command Complete and Command Status
            // are left to the per-command handlers attached to the same event.
            switch (e.Packet.PacketType)
            {
                case HciPacketType.AclDataPacket:
                    if (e.Packet is HciAclDataPacket acl)
                    {
                        // Boundary 0x02 starts a new frame and 0x01 continues one; the isStart
                        // argument below is true only for 0x02.
                        if ((acl.PacketBoundary != 0x02) && (acl.PacketBoundary != 0x01))
                        {
                            _log.Info($"Ignored unexpected ACL packet with packet boundary {acl.PacketBoundary}");
                        }

                        // assembly holds the whole L2CAP frame, basic header included, once the
                        // last fragment has arrived.
                        if (Defragmentation(acl.ConnectionHandle, acl.Payload, acl.PacketBoundary == 0x02, out var assembly))
                        {
                            // A frame shorter than the 4-byte basic header cannot be routed, so it
                            // is dropped.
                            if (assembly.Length < 4)
                            {
                                _log.Info($"Ignored L2CAP packet without complete basic header ({assembly.Length} bytes)");
                                break;
                            }

                            var length = BufferAccess.ReadUInt16LittleEndian(assembly, 0);
                            var channelId = BufferAccess.ReadUInt16LittleEndian(assembly, 2);

                            // A declared length longer than the received data drops the frame.
                            // Bytes beyond the declared length are accepted but never passed on,
                            // because handlers receive only length.
                            if (length > assembly.Length - 4)
                            {
                                _log.Info($"Ignored L2CAP packet on Channel Id 0x{channelId:X4} with length {length} exceeding received data ({assembly.Length - 4} bytes)");
                                break;
                            }

                            switch (channelId)
                            {
                                case L2CAP_CID_ATTRIBUTE_PROTOCOL:
                                    // Handlers get the frame with offset 4, so their payload
                                    // starts right after the basic header.
                                    OnAclAttributeProtocol(acl.ConnectionHandle, assembly, 4, length);
                                    break;
                                case L2CAP_CID_LE_SIGNALING:
                                    OnAclSignalingProtocol(acl.ConnectionHandle, assembly, 4, length);
                                    break;
                                case L2CAP_CID_SECURITY_MANGER:
                                    OnAclSecurityManager(acl.ConnectionHandle, assembly, 4, length);
                                    break;
                                default:
                                {
                                    // LE credit based connection mode
                                    if ((channelId >= 0x0040) && (channelId <= 0x007F))
                                    {
                                        // Frames on the LE credit based channel range are copied
                                        // unparsed and raised with their channel ID.
                                        var data = new byte[length];

                                        Array.Copy(assembly, 4, data, 0, length);

                                        var l2capData = new L2capLeCreditBasedDataReceivedEvent(acl.ConnectionHandle, channelId, data);

                                        if (_log.Level >= LogLevel.Info)
                                        {
                                            _log.Info($"{DIRECTION_RX}{l2capData}");
                                        }

                                        // Queued on the same FIFO as every other event, so channel
                                        // data keeps its order relative to ATT, SMP and HCI
                                        // events.
                                        _fifoExecution.QueueUserWorkItem(_ =>
                                        {
                                            EnhancedEventHelper.Dispatch(EventReceived, this, new BleEventReceivedEventArgs(l2capData), EventDispatchDurationLimit);
                                        }, null);
                                    }
                                    else
                                    {
                                        // Frames on any other channel are only logged, with their
                                        // payload in hex.
                                        _log.Info($"Unhandled packet on L2CAP Channel Id 0x{channelId:X4} received (0x{BinaryString.ToString(assembly, 4, length)})");
                                    }
                                }
                                    break;
                            }
                        }
                    }
                    break;

                case HciPacketType.Command:
                    // n.a. here
                    break;

                case HciPacketType.Event:
                    if (e.Packet is HciEventPacket hep)
                    {
                        BleEvent ev = null;

                        switch (hep.Event)
                        {
                            case HciEvent.NumberOfCompletedPackets:
                                var position = 0;

                                // Payload layout: a handle count byte, then a 4-byte entry per
                                // handle, each a 12-bit handle plus two flag bits and a 16-bit
                                // completed count. For example, 01 40 00 02 00 returns two credits
                                // to handle 0x0040.
                                var h = hep.Payload[position++];

                                for (var i = 0; i < h; i++)
                                {
                                    // Contains ACL handle
                                    var handle = (ushort)(BufferAccess.ReadUInt16LittleEndian(hep.Payload, position) & 0x0FFF);
                                    var count = BufferAccess.ReadUInt16LittleEndian(hep.Payload, position + 2);

                                    // Advances to the next 4-byte entry.
                                    position += 4;

                                    DecreaseNumberOfNumberOfPackets(handle, count);

                                    if (_log.Level >= LogLevel.Debug)
                                    {
                                        _log.Debug($"NumberOfCompletedPackets (Handle:0x{handle:X4}, Count:{count})");
                                    }
                                }
                                break;

                            case HciEvent.DisconnectionComplete:
                                // Parsed and dispatched whatever the status; only a successful
                                // disconnection touches the connection state.
                                var disconnectionCompleteEvent = new DisconnectedEvent(hep.Payload, 0, hep.Payload.Length);

                                ev = disconnectionCompleteEvent;

                                if (disconnectionCompleteEvent.Status == HciErrorCode.Success)
                                {
                                    // Raised before the entry is deleted, so a blocked sender sees
                                    // index 0 in its WaitAny and reports the connection as lost
                                    // with this reason.
                                    DisconnectionCompleteReceived?.Invoke(this, new DisconnectionCompleteEventArgs(disconnectionCompleteEvent.ConnectionHandle, disconnectionCompleteEvent.Reason));

                                    DeleteConnectionData(disconnectionCompleteEvent.ConnectionHandle);
                                }
                                break;

                            case HciEvent.EncryptionChange:
                                ev = new EncryptionChangeEvent(hep.Payload, 0, hep.Payload.Length);
                                break;

                            case HciEvent.EncryptionKeyRefreshComplete:
                                ev = new BleEvent(BleEventId.EncryptionKeyRefresh);
                                break;

                            case HciEvent.HardwareError:
                                ev = new HardwareErrorEvent(hep.Payload, 0, hep.Payload.Length);
                                break;

                            case HciEvent.DataBufferOverflow:
                                ev = new DataBufferOverflowEvent(hep.Payload, 0, hep.Payload.Length);
                                break;

                            case HciEvent.LeMeta:
                                // LE meta events are parsed and dispatched inside OnLeMeta, so ev
                                // stays null here.
                                OnLeMeta(hep.Payload);
                                break;

                            case HciEvent.VendorSpecific:
                                ev = new VendorSpecificEvent(hep.Payload, 0, hep.Payload.Length);
                                break;

                            // Command Complete and Command Status go to the handlers attached by
                            // ExecuteCommand and ExecuteAsynchronousCommand.
                            case HciEvent.CommandComplete:
                                // n.a. here
                                break;

                            case HciEvent.CommandStatus:
                                // n.a. here
                                break;

                            default:
                                // Unknown events are logged with their raw code and not
                                // dispatched.
                                _log.Info($"Unexpected HCI event '{hep.Event}' (0x{(byte)hep.Event:X2}) received");

                                break;
                        }

                        if (ev != null)
                        {
                            if (_log.Level >= LogLevel.Info)
                            {
                                _log.Info($"{ev}");
                            }

                            // The event is handed to the FIFO queue instead of being raised here,
                            // so a slow subscriber does not hold up the receive thread and events
                            // keep their order.
                            _fifoExecution.QueueUserWorkItem(_ =>
                            {
                                EnhancedEventHelper.Dispatch(EventReceived, this, new BleEventReceivedEventArgs(ev), EventDispatchDurationLimit);
                            }, null);
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Called when a le meta event has been received
        /// </summary>
        private void OnLeMeta(byte[] data)
        {
            // An empty payload has no subevent code, so it is ignored.
            if ((data == null) || (data.Length == 0))
            {
                return;
            }

            // Byte 0 is the subevent code. Most parsers receive the rest of the payload, starting
            // at byte 1.
            switch (data[0])
            {
                case (byte)LeMetaSubEvent.LEAdvertisingReport:
                    // Byte 1 holds the report count, and reports start at byte 2; Decode moves
                    // offset past each report it reads.
                    var count = data[1];

                    var offset = 2;

                    for (var i = 0; i < count; i++)
                    {
                        var tmp = AdvertisingReportEvent.Decode(data, ref offset, AdvertisingAddressFilter);

                        if (tmp != null)
                        {
                            // Reports are dispatched at Debug log level, so frequent advertising
                            // does not fill Info logs.
                            DispatchLeMetaEvent(tmp, LogLevel.Debug);
                        }
                    }
                    break;

                case (byte)LeMetaSubEvent.LEConnectionUpdateComplete:
                    DispatchLeMetaEvent(new ConnectionParameterUpdateEvent(data, 1, data.Length - 1), LogLevel.Info);
                    break;

                case (byte)LeMetaSubEvent.LEReadRemoteFeaturesComplete:
                    DispatchLeMetaEvent(new ReadRemoteFeaturesCompleteEvent(data, 1, data.Length - 1), LogLevel.Info);
                    break;

                case (byte)LeMetaSubEvent.LELongTermKeyRequest:
                    DispatchLeMetaEvent(new LongTermKeyRequestEvent(data, 1, data.Length - 1), LogLevel.Info);
                    break;

                case (byte)LeMetaSubEvent.LERemoteConnectionParameterRequest:
                    DispatchLeMetaEvent(new RemoteConnectionParameterRequestEvent(data, 1, data.Length - 1), LogLevel.Info);
                    break;

                case (byte)LeMetaSubEvent.LEDataLengthChange:
                    // The event is queued before the entry is updated, but it is dispatched later
                    // on the FIFO, while the new limits apply as soon as SetNegotiateData returns.
                    var dataLengthUpdateEvent = new DataLengthUpdateEvent(data, 1, data.Length - 1);

                    DispatchLeMetaEvent(dataLengthUpdateEvent, LogLevel.Info);

                    // The stored MaximumTxOctets caps the fragment size of PDUs sent after this.
                    SetNegotiateData(dataLengthUpdateEvent.ConnectionHandle, dataLengthUpdateEvent.MaxTxOctets, dataLengthUpdateEvent.MaxRxOctets);
                    break;

                case (byte)LeMetaSubEvent.LEReadLocalP256PublicKeyComplete:
                    DispatchLeMetaEvent(new ReadLocalP256PublicKeyCompleteEvent(data, 1, data.Length - 1), LogLevel.Info);
                    break;

                case (byte)LeMetaSubEvent.LEGenerateDHKeyComplete:
                    DispatchLeMetaEvent(new GenerateDHKeyCompleteEvent(data, 1, data.Length - 1), LogLevel.Info);
                    break;

                case (byte)LeMetaSubEvent.LEConnectionComplete:
                case (byte)LeMetaSubEvent.LEEnhancedConnectionComplete:
                    var connectionComplete = new ConnectedEvent(data, 1, data.Length - 1);

                    // Only a successful connection gets an entry; without one every send on that
                    // handle throws HciConnectionClosedException.
                    if (connectionComplete.Status == HciErrorCode.Success)
                    {
                        // Created before the event is queued, so a subscriber that reacts by
                        // sending data finds the entry already in place.
                        CreateConnectionData(connectionComplete.ConnectionHandle);
                    }

                    DispatchLeMetaEvent(connectionComplete, LogLevel.Info);
                    break;

                case (byte)LeMetaSubEvent.LEPhyUpdateComplete:
                    DispatchLeMetaEvent(new PhyUpdateEvent(data, 1, data.Length - 1), LogLevel.Info);
                    break;

                case (byte)LeMetaSubEvent.LEExtendedAdvertisingReport:
                    // Same counted loop as legacy reports, with the report count in byte 1; Read
                    // advances position.
                    var c = data[1];

                    var position = 2;

                    for (var i = 0; i < c; i++)
                    {
                        var tmp = ExtendedAdvertisingReportEvent.Read(data, ref position, AdvertisingAddressFilter);

                        if (tmp != null)
                        {
                            DispatchLeMetaEvent(tmp, LogLevel.Debug);
                        }
                    }
                    break;

                case (byte)LeMetaSubEvent.LEChannelSelectionAlgorithm:
                    DispatchLeMetaEvent(new ChannelSelectionAlgorithmEvent(data, 1, data.Length - 1), LogLevel.Info);
                    break;

                default:
                    // Unknown subevents are logged with their code and not dispatched.
                    _log.Info($"Unexpected LE Meta event received (ID:0x{data[0]:X2})");

                    break;
            }
        }

        /// <summary>
        /// Called on ACL data for attribute protocol
        /// </summary>
        private void OnAclAttributeProtocol(ushort handle, byte[] data, int offset, int length)
        {
            // Turns one ATT PDU into a typed event; data and offset point at the opcode byte and
            // length covers the whole PDU. Prepare write, execute write and signed write requests
            // become plain AttEvent objects tagged with their event ID.
            BleEvent ev = null;

            // An ATT PDU needs at least its opcode byte.
            if (length < 1)
            {
                _log.Info($"{DIRECTION_RX}Ignored empty ATT packet - Handle:0x{handle}");
                return;
            }

            var opCode = (AttOpCode)data[offset];

            if (_log.Level >= LogLevel.Debug)
            {
                _log.Debug($"Received ATT data - Handle:0x{handle:X2}, OpCode:{opCode}(0x{(byte)opCode:X2}), Data:0x{BinaryString.ToString(data, offset + 1, length - 1)}");
            }

            switch (opCode)
            {
                case AttOpCode.ErrorResponse:
                    ev = new AttErrorResponseEvent(BleEventId.AttErrorResponse, handle, data, offset, length);
                    break;
                case AttOpCode.FindInformationRequest:
                    ev = new AttFindInformationRequestEvent(BleEventId.AttFindInformationRequest, handle, data, offset, length);
                    break;
                case AttOpCode.FindInformationResponse:
                    ev = new AttFindInformationResponseEvent(BleEventId.AttFindInformationResponse, handle, data, offset, length);
                    break;
                case AttOpCode.ReadByGroupTypeRequest:
                    ev = new AttReadByGroupTypeRequestEvent(BleEventId.AttReadByGroupTypeRequest, handle, data, offset, length);
                    break;
                case AttOpCode.ReadByGroupTypeResponse:
                    ev = new AttReadByGroupTypeResponseEvent(BleEventId.AttReadByGroupTypeResponse, handle, data, offset, length);
                    break;
                case AttOpCode.ReadByTypeRequest:
                    ev = new AttReadByTypeRequestEvent(BleEventId.AttReadByTypeRequest, handle, data, offset, length);
                    break;
                case AttOpCode.ReadByTypeResponse:
                    ev = new AttReadByTypeResponseEvent(BleEventId.AttReadByTypeResponse, handle, data, offset, length);
                    break;
                case AttOpCode.ReadRequest:
                    ev = new AttReadRequestEvent(BleEventId.AttReadRequest, handle, data, offset, length);
                    break;
                case AttOpCode.ReadResponse:
                    ev = new AttReadResponseEvent(BleEventId.AttReadResponse, handle, data, offset, length);
                    break;
                case AttOpCode.ReadBlobRequest:
                    ev = new AttReadBlobRequestEvent(BleEventId.AttReadBlobRequest, handle, data, offset, length);
                    break;
                case AttOpCode.ReadBlobResponse:
                    ev = new AttReadBlobResponseEvent(BleEventId.AttReadBlobResponse, handle, data, offset, length);
                    break;
                case AttOpCode.WriteRequest:
                    ev = new AttWriteRequestEvent(BleEventId.AttWriteRequest, handle, data, offset, length);
                    break;
                case AttOpCode.WriteResponse:
                    ev = new AttWriteResponseEvent(BleEventId.AttWriteResponse, handle, data, offset, length);
                    break;
                case AttOpCode.WriteCommand:
                    ev = new AttWriteCommandEvent(BleEventId.AttWriteCommand, handle, data, offset, length);
                    break;
                case AttOpCode.SignedWriteCommand:
                    ev = new AttEvent(BleEventId.AttSignedWriteCommand, handle, data, offset, length);
                    break;
                case AttOpCode.PrepareWriteRequest:
                    ev = new AttEvent(BleEventId.AttPrepareWriteRequest, handle, data, offset, length);
                    break;
                case AttOpCode.PrepareWriteResponse:
                    ev = new AttPrepareWriteResponseEvent(BleEventId.AttPrepareWriteResponse, handle, data, offset, length);
                    break;
                case AttOpCode.ExecuteWriteRequest:
                    ev = new AttEvent(BleEventId.AttExecuteWriteRequest, handle, data, offset, length);
                    break;
                case AttOpCode.ExecuteWriteResponse:
                    ev = new AttExecuteWriteResponseEvent(BleEventId.AttExecuteWriteResponse, handle, data, offset, length);
                    break;
                case AttOpCode.HandleValueNotification:
                    ev = new AttHandleValueNotificationEvent(BleEventId.AttHandleValueNotification, handle, data, offset, length);
                    break;
                case AttOpCode.HandleValueIndication:
                    ev = new AttHandleValueIndicationEvent(BleEventId.AttHandleValueIndication, handle, data, offset, length);
                    break;
                case AttOpCode.HandleValueConfirmation:
                    ev = new AttHandleValueConfirmationEvent(BleEventId.AttHandleValueConfirmation, handle, data, offset, length);
                    break;
                case AttOpCode.ExchangeMtuRequest:
                    ev = new AttExchangeMtuRequestEvent(BleEventId.AttExchangeMtuRequest, handle, data, offset, length);
                    break;
                case AttOpCode.ExchangeMtuResponse:
                    ev = new AttExchangeMtuResponseEvent(BleEventId.AttExchangeMtuResponse, handle, data, offset, length);
                    break;
                default:
                    _log.Info($"{DIRECTION_RX}Unhandled ATT packet - Handle:0x{handle}, OpCode:{opCode}(0x{(byte)opCode:X2}), Data:0x{BinaryString.ToString(data, offset + 1, length - 1)}");
                    break;
            }

            // Unhandled opcodes leave ev null and are only logged in the switch above.
            if (ev != null)
            {
                DispatchLeMetaEvent(ev, LogLevel.Info, DIRECTION_RX);
            }
        }

        /// <summary>
        /// Called on ACL data for signaling protocol
        /// </summary>
        private void OnAclSignalingProtocol(ushort handle, byte[] data, int offset, int length)
        {
            // Parses one LE signaling PDU into a typed event. A PDU whose payload is shorter than
            // its code needs is dropped without a log line.
            BleEvent ev = null;

            // The signaling header is code, identifier and a 2-byte payload length.
            if (length < 4)
            {
                _log.Info($"{DIRECTION_RX}Ignored L2CAP signaling packet without complete header - Handle:0x{handle}");
                return;
            }

            var code = (L2capSignalingCode)data[offset];
            var identifier = data[offset + 1];
            var dataLength = BufferAccess.ReadUInt16LittleEndian(data, offset + 2);

            // A payload length beyond the received bytes drops the PDU.
            if (dataLength > length - 4)
            {
                _log.Info($"{DIRECTION_RX}Ignored L2CAP signaling packet with length {dataLength} exceeding received data - Handle:0x{handle}");
                return;
            }

            if (_log.Level >= LogLevel.Debug)
            {
                _log.Debug($"Received L2CAP signaling data - Handle:0x{handle}, Code:{code}(0x{(byte)code:X2}), Data:0x{BinaryString.ToString(data, offset + 4, (int)dataLength)}");
            }

            switch (code)
            {
                case L2capSignalingCode.DisconnectionRequest:
                    {
                        // Needs destination and source CID, 4 bytes.
                        if (dataLength < 4)
                        {
                            break;
                        }

                        var destinationCid = BufferAccess.ReadUInt16LittleEndian(data, offset + 4);
                        var sourceCid = BufferAccess.ReadUInt16LittleEndian(data, offset + 6);

                        ev = new L2capSignalingDisconnectionRequestEvent(handle, identifier, destinationCid, sourceCid);
                    }
                    break;

                case L2capSignalingCode.DisconnectionResponse:
                    {
                        if (dataLength < 4)
                        {
                            break;
                        }

                        var destinationCid = BufferAccess.ReadUInt16LittleEndian(data, offset + 4);
                        var sourceCid = BufferAccess.ReadUInt16LittleEndian(data, offset + 6);

                        ev = new L2capSignalingDisconnectionResponseEvent(handle, identifier, destinationCid, sourceCid);
                    }
                    break;

                case L2capSignalingCode.ConnectionParameterUpdateRequest:
                    {
                        // Needs four 16-bit fields, 8 bytes, read from offset + 4 to offset + 11.
                        if (dataLength < 8)
                        {
                            break;
                        }

                        var minInterval = BufferAccess.ReadUInt16LittleEndian(data, offset + 4);
                        var maxInterval = BufferAccess.ReadUInt16LittleEndian(data, offset + 6);
                        var slaveLatency = BufferAccess.ReadUInt16LittleEndian(data, offset + 8);
                        var supervisionTimeout = BufferAccess.ReadUInt16LittleEndian(data, offset + 10);

                        ev = new L2capSignalingConnectionParameterUpdateRequestEvent(handle, identifier, minInterval, maxInterval, slaveLatency, supervisionTimeout);
                    }
                    break;

                case L2capSignalingCode.ConnectionParameterUpdateResponse:
                    {
                        if (dataLength < 2)
                        {
                            break;
                        }

                        // Only result 0x0000 counts as accepted, matching what
                        // L2capSignalingConnectionParameterUpdateResponse sends.
                        var accept = (BufferAccess.ReadUInt16LittleEndian(data, offset + 4) == 0x0000);

                        ev = new L2capSignalingConnectionParameterUpdateResponseEvent(handle, identifier, accept);
                    }
                    break;

                case L2capSignalingCode.LeCreditBasedConnectionRequest:
                    {
                        // Needs five 16-bit fields, 10 bytes.
                        if (dataLength < 10)
                        {
                            break;
                        }

                        var lePsm = BufferAccess.ReadUInt16LittleEndian(data, offset + 4);
                        var sourceCid = BufferAccess.ReadUInt16LittleEndian(data, offset + 6);
                        var mtu = BufferAccess.ReadUInt16LittleEndian(data, offset + 8);
                        var mps = BufferAccess.ReadUInt16LittleEndian(data, offset + 10);
                        var initialCredits = BufferAccess.ReadUInt16LittleEndian(data, offset + 12);

                        ev = new L2capSignalingLeCreditBasedConnectionRequestEvent(handle, identifier, lePsm, sourceCid, mtu, mps, initialCredits);
                    }
                    break;

                case L2capSignalingCode.LeCreditBasedConnectionResponse:
                    {
                        // Needs five 16-bit fields, the last one being the result.
                        if (dataLength < 10)
                        {
                            break;
                        }

                        var destinationCid = BufferAccess.ReadUInt16LittleEndian(data, offset + 4);
                        var mtu = BufferAccess.ReadUInt16LittleEndian(data, offset + 6);
                        var mps = BufferAccess.ReadUInt16LittleEndian(data, offset + 8);
                        var initialCredits = BufferAccess.ReadUInt16LittleEndian(data, offset + 10);
                        var result = (LeCreditBasedConnectionResponseResult)BufferAccess.ReadUInt16LittleEndian(data, offset + 12);

                        ev = new L2capSignalingLeCreditBasedConnectionResponseEvent(handle, identifier, destinationCid, mtu, mps, initialCredits, result);
                    }
                    break;

                default:
                    _log.Info($"{DIRECTION_RX}Unhandled L2CAP signaling packet - Handle:0x{handle}, Code:{code}(0x{(byte)code:X2}), Data:0x{BinaryString.ToString(data, offset + 4, (int)dataLength)}");
                    break;
            }

            if (ev != null)
            {
                DispatchLeMetaEvent(ev, LogLevel.Info, DIRECTION_RX);
            }
        }

        /// <summary>
        /// Called on ACL data for security manager protocol
        /// </summary>
        private void OnAclSecurityManager(ushort handle, byte[] data, int offset, int length)
        {
            // Turns one SMP PDU into a typed event; like the ATT handler, data and offset point at
            // the code byte and length covers the whole PDU.
            BleEvent ev = null;

            // An SMP PDU needs at least its code byte.
            if (length < 1)
            {
                _log.Info($"{DIRECTION_RX}Ignored empty SMP packet - Handle:0x{handle}");
                return;
            }

            var code = (SmpCode)data[offset];

            if (_log.Level >= LogLevel.Debug)
            {
                _log.Debug($"Received SMP data - Handle:0x{handle}, Code:{code}(0x{(byte)code:X2}), Data:0x{BinaryString.ToString(data, offset + 1, length - 1)}");
            }

            switch (code)
            {
                case SmpCode.PairingRequest:
                    ev = new SmpPairingRequestEvent(BleEventId.SmpPairingRequest, handle, data, offset, length);
                    break;
                case SmpCode.PairingResponse:
                    ev = new SmpPairingResponseEvent(BleEventId.SmpPairingResponse, handle, data, offset, length);
                    break;
                case SmpCode.PairingConfirm:
                    ev = new SmpPairingConfirmEvent(BleEventId.SmpPairingConfirm, handle, data, offset, length);
                    break;
                case SmpCode.PairingRandom:
                    ev = new SmpPairingRandomEvent(BleEventId.SmpPairingRandom, handle, data, offset, length);
                    break;
                case SmpCode.PairingFailed:
                    ev = new SmpPairingFailedEvent(BleEventId.SmpPairingFailed, handle, data, offset, length);
                    break;
                case SmpCode.PairingPublicKey:
                    ev = new SmpPairingPublicKeyEvent(BleEventId.SmpPairingPublicKey, handle, data, offset, length);
                    break;
                case SmpCode.PairingDHKeyCheck:
                    ev = new SmpPairingDHKeyCheckEvent(BleEventId.SmpPairingDHKeyCheck, handle, data, offset, length);
                    break;
                case SmpCode.EncryptionInformation:
                    ev = new SmpEncryptionInformationEvent(BleEventId.SmpEncryptionInformation, handle, data, offset,
                        length);
                    break;
                case SmpCode.MasterIdentification:
                    ev = new SmpMasterIdentificationEvent(BleEventId.SmpMasterIdentification, handle, data, offset, length);
                    break;
                case SmpCode.IdentityInformation:
                    ev = new SmpIdentityInformationEvent(BleEventId.SmpIdentityInformation, handle, data, offset, length);
                    break;
                case SmpCode.IdentityAddressInformation:
                    ev = new SmpIdentityAddressInformationEvent(BleEventId.SmpIdentityAddressInformation, handle, data, offset, length);
                    break;
                case SmpCode.SigningInformation:
                    ev = new SmpSigningInformationEvent(BleEventId.SmpSigningInformation, handle, data, offset, length);
                    break;
                case SmpCode.SecurityRequest:
                    ev = new SmpSecurityRequestEvent(BleEventId.SmpSecurityRequest, handle, data, offset, length);
                    break;
                default:
                    _log.Info($"{DIRECTION_RX}Unhandled SMP packet - Handle:0x{handle}, Code:{code}(0x{(byte)code:X2}), Data:0x{BinaryString.ToString(data, offset + 1, length - 1)}");
                    break;
            }

            // Unknown codes leave ev null and are only logged.
            if (ev != null)
            {
                DispatchLeMetaEvent(ev, LogLevel.Info, DIRECTION_RX);
            }
        }

        /// <summary>
        /// Dispatches a LE event
        /// </summary>
        private void DispatchLeMetaEvent(BleEvent e, LogLevel level = LogLevel.Info, string logPrefix = "")
        {
            // Used for every parsed event, not only LE meta ones. The event is logged at the
            // requested level only if the logger is set to that level or finer; Error, Warn, Info
            // and Debug are the only levels written.
            if (_log.Level >= level)
            {
                if (level == LogLevel.Error)
                {
                    _log.Error($"{logPrefix}{e}");
                }
                else if (level == LogLevel.Warn)
                {
                    _log.Warn($"{logPrefix}{e}");
                }
                else if (level == LogLevel.Info)
                {
                    _log.Info($"{logPrefix}{e}");
                }
                else if (level == LogLevel.Debug)
                {
                    _log.Debug($"{logPrefix}{e}");
                }
            }

            // Always queued, even when nothing is logged; each subscriber call is bounded by
            // EventDispatchDurationLimit.
            _fifoExecution.QueueUserWorkItem(_ =>
            {
                EnhancedEventHelper.Dispatch(
                    EventReceived, this, new BleEventReceivedEventArgs(e), EventDispatchDurationLimit);
            }, null);
        }

        /// <summary>
        /// Throws an exception when called on the HCI thread context
        /// </summary>
        private void ThrowIfHciThread()
        {
            // Pairs with MarkAsHciThread in OnTransportPacketReceived: public methods throw when
            // called on a thread marked as delivering HCI packets.
            HciThreadContext.Current().EnsureExternalExecutionContext();
        }

        /// <summary>
        /// Throws an exception when the method was called and the object is already disposed
        /// </summary>
        protected void CheckDisposed()
        {
            // Throws ObjectDisposedException once Dispose has set the flag.
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }
        }

        /// <summary>
        /// Releases all resources used by this instance
        /// </summary>
        public void Dispose()
        {
            // Uses the same lock as ExecuteCommand and InternalSendL2capData, so Dispose waits for
            // a command or send in progress to finish before setting the flag.
            lock (this)
            {
                if (_disposed)
                {
                    return;
                }

                _disposed = true;
            }

            // Unsubscribes so that no more packets are parsed; the transport itself is left for
            // its owner to dispose.
            Transport.PacketReceived -= OnTransportPacketReceived;
            // The FIFO queue and the logger are disposed after the transport subscription ends, so
            // no new work is queued onto a disposed queue from this class.
            _fifoExecution?.Dispose();
            ((IDisposable)_log)?.Dispose();
        }

        #endregion
    }
}
