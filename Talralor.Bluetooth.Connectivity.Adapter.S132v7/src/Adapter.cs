/*
 * Drives a BLE controller through an ISoftdevice. The constructor sets per-connection limits under
 * one tag, enables the stack, writes the name, appearance and address, and subscribes HandleEvents
 * to the softdevice event stream. Public operations take lockObject, check disposal, call the
 * softdevice and turn any unaccepted result into a SoftdeviceException. HandleEvents pairs
 * advertising reports with scan responses, builds inbound peripheral connections and retires
 * connections on disconnect. Connect and Disconnect attach short-lived handlers to the same event
 * streams and block on wait handles until the matching event arrives. DeviceDiscovered goes
 * through the FifoExecution queue, while Connected and Disconnected are raised directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using Talralor.Bluetooth.Adapter;
using Talralor.Bluetooth.Connectivity.S132v7;
using Talralor.Bluetooth.Connectivity.S132v7.Cryptography.Ecc;
using Talralor.Bluetooth.Connectivity.S132v7.Gap;
using Talralor.Bluetooth.Connectivity.S132v7.Gatt;
using Talralor.Bluetooth.Connectivity.S132v7.Gattc;
using Talralor.Bluetooth.Connectivity.S132v7.Gatts;
using Talralor.Bluetooth.Connectivity.Transport;
using Talralor.Bluetooth.Core;
using Talralor.Bluetooth.Core.Gap;
using Talralor.Bluetooth.Core.Hci;
using Talralor.DotNETLibrary.Log;
using Talralor.DotNETLibrary.Utility;

namespace Talralor.Bluetooth.Connectivity.Adapter.S132v7
{
    /// <summary>
    /// Holds two kinds of shared state. Public operations serialize on lockObject. The scan cache
    /// has its own lock, because HandleEvents touches it on the softdevice event thread without
    /// taking lockObject.
    /// </summary>
    public class Adapter : IAdapter
    {
        /// <summary>
        /// Tag 1 names the connection configuration written by the four BleCfgSet calls in the
        /// constructor. BleGapAdvStart and BleGapConnect pass the same tag, so links they create
        /// use those settings.
        /// </summary>
        private byte connectionCfgTag = 1;

        private bool disposed;
        private bool isScanning;

        /// <summary>
        /// UUIDs a discovered device must advertise to be reported; null turns the filter off.
        /// StartScan sets it and StopScan clears it.
        /// </summary>
        private Uuid[] filterUuids;
        /// <summary>
        /// Current scan settings. HandleEvents drops reports while this is null and uses Active to
        /// decide whether to wait for scan responses.
        /// </summary>
        private BleGapScanParams scanParameter;

        /// <summary>
        /// Scannable advertising reports waiting for their scan response during active scanning.
        /// CleanupScanCache drops entries older than 10 ms. Every access locks the list itself.
        /// </summary>
        private readonly List<TimedAdvReport> scanDataCache = new List<TimedAdvReport>();
        /// <summary>
        /// 31-byte buffer handed to BleGapScanStart to receive report data.
        /// </summary>
        private BleData scanData = new BleData(new byte[31]);
        private bool scanFilterDuplicates;
        /// <summary>
        /// Addresses already reported in the current scan when duplicate filtering is on. StartScan
        /// clears it, so each address is reported at most once per scan.
        /// </summary>
        private List<BluetoothAddress> scanFilterChecker = new List<BluetoothAddress>();

        /// <summary>
        /// Replaced by SetAdvertisingParameter and passed to every BleGapAdvSetConfigure call.
        /// </summary>
        private BleGapAdvParams advParameter = new BleGapAdvParams();
        private bool isAdvertising;
        /// <summary>
        /// Advertising set handle. It is passed by ref to BleGapAdvSetConfigure, so any value
        /// written back is reused by later stop and start calls.
        /// </summary>
        private byte advHandle;
        /// <summary>
        /// Last advertising and scan response payload. StartAdvertising reuses it, so
        /// SetAdvertisingData has to run first.
        /// </summary>
        private BleGapAdvData advData;

        /// <summary>
        /// Maps a 16-byte vendor UUID base (big-endian, with bytes 2 and 3 zeroed) to the type byte
        /// returned by BleUuidVsAdd. ByteArrayComparer makes keys compare by content rather than by
        /// array reference.
        /// </summary>
        private readonly Dictionary<byte[], byte> mapUuidTypes = new Dictionary<byte[], byte>(new ByteArrayComparer());

        private string name = "Dongle";
        private ushort appearance = 128;
        private ConnectionParameterRequest peripheralPreferredConnectionParameters;
        /// <summary>
        /// Monitor locks are reentrant, so StartScan can call StopScan and RegisterSoftdeviceUuid
        /// can call GetSoftdeviceUuid while already holding this lock.
        /// </summary>
        private readonly object lockObject = new object();

        /// <summary>
        /// Each event starts with an empty delegate, so it can be raised without a null check.
        /// </summary>
        public event EventHandler<DeviceDiscoveredEventArgs> DeviceDiscovered = delegate { };
        public event EventHandler<ConnectedEventArgs> Connected = delegate { };
        public event EventHandler<DisconnectedEventArgs> Disconnected = delegate { };

        private readonly ISoftdevice softdevice;
        private readonly BluetoothAddress localAddress;
        private readonly ConnectionList connections;
        private readonly IDeviceDatabase deviceDatabase;
        private readonly ILocalSupportedFeatures localSupportedFeatures;
        private readonly IMaximumDataLength maximumDataLength;
        private readonly IGatts gatts;

        public ISoftdevice Softdevice { get { return this.softdevice; } }
        public BluetoothAddress LocalAddress { get { return this.localAddress; } }
        public ConnectionList Connections { get { return this.connections; } }
        public IDeviceDatabase DeviceDatabase { get { return this.deviceDatabase; } }
        public ILocalSupportedFeatures LocalSupportedFeatures { get { return this.localSupportedFeatures; } }
        public IMaximumDataLength MaximumDataLength { get { return this.maximumDataLength; } }
        public IGatts Gatts { get { return this.gatts; } }
        public bool IsAdvertising { get { return this.isAdvertising; } }
        public bool IsScanning { get { return this.isScanning; } }
        public string Name
        {
            get
            {
                return this.name;
            }
            set
            {
                // The name is pushed to the softdevice first. The cached field changes only on
                // success, so a failed call leaves Name unchanged.
                var result = this.Softdevice.BleGapDeviceNameSet(
                    new BleGapConnSecMode(0, 0), value);
                if (result != Result.Success)
                {
                    throw new SoftdeviceException("BleGapDeviceNameSet", result);
                }
                this.name = value;
            }
        }
        public ushort Appearance
        {
            get
            {
                return this.appearance;
            }
            set
            {
                // As with Name, the cached value is updated only after the softdevice accepts it.
                // The ushort is cast to BleAppearance, for example the default 128.
                var result = this.Softdevice.BleGapAppearanceSet((BleAppearance)value);
                if (result != Result.Success)
                {
                    throw new SoftdeviceException("BleGapAppearanceSet", result);
                }
                this.appearance = value;
            }
        }
        public ConnectionParameterRequest PeripheralPreferredConnectionParameters
        {
            get { return this.peripheralPreferredConnectionParameters; }
            set
            {
                // Null is rejected before any softdevice call. Until the first successful set, the
                // getter returns null.
                if (value == null)
                {
                    throw new NullReferenceException("The peripheral preferred connection parameters must not be set to null.");
                }

                // Copies the four fields into the softdevice structure. The stored object is
                // replaced only when BleGapPpcpSet succeeds.
                var result = this.Softdevice.BleGapPpcpSet(
                    new BleGapConnParams
                    {
                        MaxInterval = value.MaxInterval,
                        MinInterval = value.MinInterval,
                        SlaveLatency = value.SlaveLatency,
                        SupervisionTimeout = value.SupervisionTimeout
                    });
                if (result != Result.Success)
                {
                    throw new SoftdeviceException("BleGapAppearanceSet", result);
                }
                this.peripheralPreferredConnectionParameters = value;
            }
        }

        /// <summary>
        /// ILog implementation.
        /// </summary>
        public ILog Log
        {
            get; private set;
        }

        /// <summary>
        /// The local LESC private key.
        /// </summary>
        public BleGapLescDhKey LescPrivateKey
        {
            get { return this.lescPrivateKey; }
            private set
            {
                this.lescPrivateKey = value;
            }
        }
        private BleGapLescDhKey lescPrivateKey;

        /// <summary>
        /// The local LESC public key.
        /// </summary>
        public BleGapLescP256Pk LescPublicKey
        {
            get { return this.lescPublicKey; }
            private set
            {
                this.lescPublicKey = value;
            }
        }
        private BleGapLescP256Pk lescPublicKey;

        /// <summary>
        /// Curve arithmetic the constructor uses to derive LescPublicKey from the private key.
        /// </summary>
        public Ecc Ecc { get; set; }
        /// <summary>
        /// RaiseEvent queues handler calls here instead of running them on the softdevice event
        /// thread.
        /// </summary>
        internal FifoExecution ExecutionQueue { get { return this.eventForwarder; } }

        private readonly FifoExecution eventForwarder;

        protected bool IsDisposed { get { return this.disposed; } }

        /// <summary>
        /// Order matters here. HandleEvents is attached and the BleCfgSet calls run before
        /// BleEnable, and the name, appearance and address are written after it. Any unaccepted
        /// result throws SoftdeviceException out of the constructor.
        /// </summary>
        public Adapter(ISoftdevice softdevice, BluetoothAddress localAddress = null, IDeviceDatabase deviceDatabase = null, ThreadPriority threadPriority = ThreadPriority.Normal)
        {
            this.Log = LogManager.GetLogger("Talralor.Bluetooth.Connectivity.Adapter.S132v7.Adapter");

            this.eventForwarder = new FifoExecution(threadPriority);
            this.connections = new ConnectionList(this);

            this.softdevice = softdevice;
            // Sets transport logging to warnings, whatever its previous level.
            this.Softdevice.Transport.Log.Level = LogLevel.WARN;
            this.localSupportedFeatures = new LocalSupportedFeatures();
            // Reports a maximum data length of 251 octets in each direction.
            this.maximumDataLength = new MaximumDataLength(251, 251);
            this.Ecc = new Ecc(new CurveSecP256R1());

            if (Configuration.LescDebugMode)
            {
                var rk = new byte[32];
                var pubk = this.Ecc.ComputePublicKey(rk);

                this.LescPrivateKey = new BleGapLescDhKey(rk);
                this.LescPublicKey = new BleGapLescP256Pk(pubk);
            }
            else
            {
                // Draws a 32-byte private key from the system cryptographic random generator and
                // derives the matching P-256 public key. Each adapter built outside debug mode
                // therefore gets a fresh LESC key pair.
                var rk = new byte[32];
                using (var rd = RandomNumberGenerator.Create())
                {
                    rd.GetBytes(rk);
                }
                var pubk = this.Ecc.ComputePublicKey(rk);

                this.LescPrivateKey = new BleGapLescDhKey(rk);
                this.LescPublicKey = new BleGapLescP256Pk(pubk);
            }

            // Subscribed before BleEnable, so events raised as soon as the stack is enabled reach
            // HandleEvents.
            this.Softdevice.EventReceived += HandleEvents;

            Result result;

            // Allows up to 4 concurrent connections under this tag, with an event length of 320.
            result = this.Softdevice.BleCfgSet(
                BleCfgId.BLE_CONN_CFG_GAP,
                new BleGapConnCfg(this.connectionCfgTag)
                {
                    ConnCount = 4,
                    EventLength = 320,
                });
            if (result != Result.Success)
            {
                throw new SoftdeviceException("BleCfgSet", result);
            }

            // An ATT MTU of 247 matches the 251-octet data length: 247 ATT bytes plus the 4-byte
            // L2CAP header fill exactly one 251-octet link-layer payload.
            result = this.Softdevice.BleCfgSet(
                BleCfgId.BLE_CONN_CFG_GATT,
                new BleGattConnCfg(this.connectionCfgTag)
                {
                    AttMtu = 247,
                });
            if (result != Result.Success)
            {
                throw new SoftdeviceException("BleCfgSet", result);
            }

            // Sets the server-side and client-side transmit queue sizes to 8 entries each for
            // connections with this tag.
            result = this.Softdevice.BleCfgSet(
                 BleCfgId.BLE_CONN_CFG_GATTS, 
                 new BleGattsConnCfg(this.connectionCfgTag)
                 {
                     HvnTxQueueSize = 8
                 });
            if (result != Result.Success)
            {
                throw new SoftdeviceException("BleCfgSet", result);
            }

            result = this.Softdevice.BleCfgSet(
                 BleCfgId.BLE_CONN_CFG_GATTC, 
                 new BleGattcConnCfg(this.connectionCfgTag)
                 {
                     WriteCmdTxQueueSize = 8
                 });
            if (result != Result.Success)
            {
                throw new SoftdeviceException("BleCfgSet", result);
            }

            // Enables the stack with the configuration set above. Name, appearance and address are
            // written only after this call.
            result = this.Softdevice.BleEnable();
            if (result != Result.Success)
            {
                throw new SoftdeviceException("BleEnable", result);
            }

            // Writes the default name and appearance held in the fields. The properties are only
            // read here, so their setters do not make a second softdevice call.
            result = this.Softdevice.BleGapDeviceNameSet(new BleGapConnSecMode(0, 0), this.Name);
            if (result != Result.Success)
            {
                throw new SoftdeviceException("BleGapDeviceNameSet", result);
            }

            result = this.Softdevice.BleGapAppearanceSet((BleAppearance)this.Appearance);
            if (result != Result.Success)
            {
                throw new SoftdeviceException("BleGapAppearanceSet", result);
            }

            // Without an address argument, the stack's current address is read back. A given
            // address must be random: a public one is rejected with an exception before
            // BleGapAddrSet is called.
            if (localAddress == null)
            {
                result = this.Softdevice.BleGapAddrGet(out var address);
                if (result != Result.Success)
                {
                    throw new SoftdeviceException("BleGapAddrGet", result);
                }

                this.localAddress = address;
            }
            else
            {
                if (localAddress.IsPublic)
                {
                    throw new Exception("Given local address must be a random address and not a public one.");
                }

                this.localAddress = localAddress;

                result = this.Softdevice.BleGapAddrSet(new BleGapAddress(this.LocalAddress));
                if (result != Result.Success)
                {
                    throw new SoftdeviceException("BleGapAddrGet", result);
                }
            }
            Log.InfoFormat("Local Address: {0}", this.LocalAddress);


            // Created last, once the stack is enabled and the address is known. The device
            // database may stay null.
            this.gatts = new Gatts(this);
            this.deviceDatabase = deviceDatabase;
        }

        /// <summary>
        /// Always throws NotSupportedException. MaximumDataLength keeps the values set in the
        /// constructor.
        /// </summary>
        public void SetSuggestedDefaultDataLength(int suggestedMaxTxOctets)
        {
            throw new NotSupportedException("The Nordic connectivity adapter doesn't support suggesting default data length settings.");
        }

        /// <summary>
        /// Only stores parameters; nothing is sent to the softdevice. New values take effect at the
        /// next SetAdvertisingData or StartAdvertising.
        /// </summary>
        public void SetAdvertisingParameter(ushort minInterval, ushort maxInterval, AdvertisingType type, BluetoothAddress peerAddress)
        {            
            lock (this.lockObject)
            {
                this.CheckDispose();

                // Interval treats maxInterval as milliseconds and converts it to 0.625 ms units,
                // truncating: 100 becomes 160 and 101 becomes 161 (161.6 cut down). A peer address
                // is kept only for the directed types ConDir and NonConDir; otherwise it is null
                // even if given.
                this.advParameter = new BleGapAdvParams
                {
                    Properties = new BleGapAdvProperties
                    {
                        Type = GapTypeMapper.ToBleGapAdvType(type),
                    },
                    Interval = (ushort)(maxInterval / 0.625m),
                    Duration = 0,
                    PeerAddress = ((peerAddress != null && (type == AdvertisingType.ConDir || type == AdvertisingType.NonConDir)) ?
                        new BleGapAddress(peerAddress) : null)
                };
            }
        }

        public void SetAdvertisingData(AdvertiseInfoList advData, AdvertiseInfoList srData)
        {
            lock (this.lockObject)
            {
                this.CheckDispose();

                // Null lists pass through as null byte arrays to the byte-array overload, which
                // runs under the same reentrant lock.
                SetAdvertisingData(advData?.ToByteArray(), srData?.ToByteArray());
            }
        }

        /// <summary>
        /// Replaces the payload by stopping, reconfiguring and restarting the advertising set.
        /// After a successful call the adapter is advertising, even if StopAdvertising was called
        /// before.
        /// </summary>
        public void SetAdvertisingData(byte[] advData, byte[] srData)
        {
            lock (this.lockObject)
            {
                this.CheckDispose();

                var result = Softdevice.BleGapAdvStop(this.advHandle);
                // InvalidState is accepted alongside Success, so the sequence also runs when
                // nothing was advertising. Any other result throws before the payload is replaced.
                switch (result)
                {
                    case Result.Success:
                    case Result.InvalidState:

                        this.advData = new BleGapAdvData(advData, srData);
                        this.advData.AdvData.DataId = 0xF0000001;
                        this.advData.ScanRspData.DataId = 0xF0000002;

                        result = Softdevice.BleGapAdvSetConfigure(ref this.advHandle, this.advData, this.advParameter);
                        if (result != Result.Success)
                        {
                            throw new SoftdeviceException("BleGapAdvSetConfigure", result);
                        }

                        result = Softdevice.BleGapAdvStart(this.advHandle, connectionCfgTag);
                        if (result != Result.Success)
                        {
                            throw new SoftdeviceException("BleGapAdvStart", result);
                        }

                        this.isAdvertising = true;

                        return;
                    default:
                        throw new SoftdeviceException("BleGapAdvStop", result);
                }
            }
        }

        /// <summary>
        /// Uses the same stop, configure and start sequence as SetAdvertisingData, with the stored
        /// parameters and payload. It throws if no payload was ever set.
        /// </summary>
        public void StartAdvertising()
        {
            lock (this.lockObject)
            {
                this.CheckDispose();

                if (this.advParameter == null)
                {
                    throw new Exception("SetAdvertisingParameter must be called before StartAdvertising");
                }
                if (this.advData == null)
                {
                    throw new Exception("SetAdvertisingData must be called before StartAdvertising");
                }

                var result = Softdevice.BleGapAdvStop(this.advHandle);
                switch (result)
                {
                    case Result.Success:
                    case Result.InvalidState:

                        result = Softdevice.BleGapAdvSetConfigure(ref this.advHandle, this.advData, this.advParameter);
                        if (result != Result.Success)
                        {
                            throw new SoftdeviceException("BleGapAdvSetConfigure", result);
                        }

                        result = Softdevice.BleGapAdvStart(this.advHandle, connectionCfgTag);
                        if (result != Result.Success)
                        {
                            throw new SoftdeviceException("BleGapAdvStart", result);
                        }

                        this.isAdvertising = true;

                        return;
                    default:
                        throw new SoftdeviceException("BleGapAdvStop", result);
                }
            }
        }

        public void StopAdvertising()
        {
            lock (this.lockObject)
            {
                this.CheckDispose();

                // The flag is cleared before the softdevice call, so IsAdvertising reads false
                // even if the stop call throws.
                isAdvertising = false;

                var result = Softdevice.BleGapAdvStop(this.advHandle);
                switch (result)
                {
                    case Result.Success:
                    case Result.InvalidState:
                        return;
                    default:
                        throw new SoftdeviceException("BleGapAdvStop", result);
                }
            }
        }

        /// <summary>
        /// Restarts scanning from a clean state. StopScan clears the old filter, parameters and
        /// cache. The new settings are then stored before BleGapScanStart, so reports arriving
        /// right after the start are filtered with them. The hex defaults are 160 for the interval
        /// and 64 for the window.
        /// </summary>
        public void StartScan(
            ushort interval = 0x0A0,
            ushort window = 0x040,
            bool active = true,
            IList<Uuid> filter = null,
            bool filterDuplicates = false)
        {
            lock (this.lockObject)
            {
                this.CheckDispose();

                StopScan();

                // ToArray copies the filter, so later changes to the caller's list do not affect
                // the running scan.
                this.filterUuids = filter != null ? filter.ToArray() : null;
                this.scanParameter = new BleGapScanParams { Active = active, Interval = interval, Window = window };
                this.scanFilterChecker.Clear();
                this.scanFilterDuplicates = filterDuplicates;

                var result = Softdevice.BleGapScanStart(this.scanParameter, this.scanData);
                // InvalidState counts as success here too and still marks the adapter as scanning.
                switch (result)
                {
                    case Result.Success:
                    case Result.InvalidState:
                        this.isScanning = true;

                        Log.Info("Scan for devices started");

                        break;
                    default:
                        throw new SoftdeviceException("BleGapScanStart", result);
                }
            }
        }

        /// <summary>
        /// Also called by StartScan. Clearing scanParameter and the cache makes HandleEvents drop
        /// any report that arrives after the stop. The cache is cleared under its own lock because
        /// HandleEvents reads it without lockObject.
        /// </summary>
        public void StopScan()
        {
            lock (this.lockObject)
            {
                this.CheckDispose();

                var result = Softdevice.BleGapScanStop();
                switch (result)
                {
                    case Result.Success:
                    case Result.InvalidState:

                        Log.Info("Scan for peripheral stopped");

                        this.isScanning = false;

                        lock (this.scanDataCache)
                        {
                            this.scanDataCache.Clear();
                        }

                        this.filterUuids = null;
                        this.scanParameter = null;

                        break;
                    default:
                        throw new SoftdeviceException("BleGapScanStop", result);
                }
            }
        }

        /// <summary>
        /// Connects as central and holds lockObject for every attempt, so other adapter operations
        /// wait until Connect returns. In each attempt, a temporary handler watches softdevice
        /// events, BleGapConnect starts the link, and the call waits for the connected event and,
        /// optionally, for proof the link works. Only then is the connection added to Connections
        /// and Connected raised.
        /// </summary>
        public IConnection Connect(
            BluetoothAddress address,
            ushort scanInterval,
            ushort scanWindow,
            ushort minInterval,
            ushort maxInterval,
            ushort slaveLatency,
            ushort supervisionTimeout,
            int timeout = 5000,
            bool acknowledge = true,
            int retries = 2,
            CancellationToken cancellationToken = default(CancellationToken))
        {
            lock (this.lockObject)
            {
                this.CheckDispose();

                // With retries = 2, the first failure sees counter 0 and the second sees 1. The
                // third sees 2, which equals retries, so it rethrows: three attempts in total.
                // With retries = 0 there is a single attempt.
                int counter = 0;
                do
                {
                    // Captured by the handler lambda. It is set on the softdevice event thread and
                    // read here after the wait handle fires.
                    IConnection connection = null;

                    try
                    {
                        var waitForConnection = new AutoResetEvent(false);
                        var waitForDisconnection = new AutoResetEvent(false);
                        var waitForRssiValue = new AutoResetEvent(false);

                        // Runs on the softdevice event thread. Only the first central-role
                        // connected event whose peer equals the target creates the connection;
                        // peripheral links and other peers are ignored. Disconnected and
                        // RSSI-changed events count only once the connection exists and they carry
                        // its handle.
                        EventHandler<BleEventReceivedEventArgs> sdEventHandler = (s, e) =>
                        {
                            if (e.Event.EventId == BleEventId.BLE_GAP_EVT_CONNECTED)
                            {
                                var ble_gap_evt_connected = e.Event as BleGapEvtConnected;
                                if (ble_gap_evt_connected != null)
                                {
                                    if (connection == null && ble_gap_evt_connected.Role == BleGapRole.BLE_GAP_ROLE_CENTRAL &&
                                        ble_gap_evt_connected.PeerAddress.Equals(address))
                                    {
                                        // The ConnectionParameter is built from the interval,
                                        // latency and timeout the link actually got, not from the
                                        // requested values.
                                        connection = new BleConnection(this, ble_gap_evt_connected.ConnectionHandle, Role.Central, address,
                                            new ConnectionParameter(ble_gap_evt_connected.ConnectionParameter.MaxInterval,
                                            ble_gap_evt_connected.ConnectionParameter.SlaveLatency,
                                            ble_gap_evt_connected.ConnectionParameter.SupervisionTimeout));

                                        waitForConnection.Set();
                                    }
                                }
                            }

                            if (e.Event.EventId == BleEventId.BLE_GAP_EVT_DISCONNECTED)
                            {
                                var ble_gap_evt_disconnected = e.Event as BleGapEvtDisconnected;
                                if (ble_gap_evt_disconnected != null)
                                {
                                    if (connection != null && connection.Handle == ble_gap_evt_disconnected.ConnectionHandle)
                                    {
                                        waitForDisconnection.Set();
                                    }
                                }
                            }

                            var ble_conn_evt = e.Event as BleConnEvt;
                            if (ble_conn_evt != null)
                            {
                                if (connection != null && ble_conn_evt.ConnectionHandle == connection.Handle &&
                                    e.Event.EventId == BleEventId.BLE_GAP_EVT_RSSI_CHANGED &&
                                    e.Event is BleGapEvtRssiChanged)
                                {
                                    waitForRssiValue.Set();
                                }
                            }
                        };

                        try
                        {
                            Log.Info(String.Format("Connect to {0}...", address));

                            waitForConnection.Reset();

                            // The handler is attached before BleGapConnect so the connected event
                            // cannot arrive before anyone listens. The finally block always
                            // detaches it.
                            Softdevice.EventReceived += sdEventHandler;

                            // Scanning for the peer during connection is passive (Active = false)
                            // and uses the caller's interval and window.
                            var result = Softdevice.BleGapConnect(
                                new BleGapAddress(address),
                                new BleGapScanParams { Interval = scanInterval, Window = scanWindow, Active = false },
                                new BleGapConnParams
                                {
                                    MinInterval = minInterval,
                                    MaxInterval = maxInterval,
                                    SlaveLatency = slaveLatency,
                                    SupervisionTimeout = supervisionTimeout
                                },
                                connectionCfgTag);
                            if (result != Result.Success)
                            {
                                throw new SoftdeviceException("BleGapConnect", result);
                            }

                            var handles = new WaitHandle[] { waitForConnection, cancellationToken.WaitHandle };
                            // Waits timeout plus 500 ms, which is 5500 ms by default. WaitAny
                            // returns the lowest signalled index, so the connection wins if it and
                            // cancellation fire together. On timeout or cancellation, the pending
                            // connect is cancelled before throwing.
                            var index = WaitHandle.WaitAny(handles, timeout + 500);
                            if (index == WaitHandle.WaitTimeout)
                            {
                                Softdevice.BleGapConnectCancel();
                                throw new Exception("Unable to connect peripheral");
                            }
                            else if (handles[index] != waitForConnection && handles[index] == cancellationToken.WaitHandle)
                            {
                                Softdevice.BleGapConnectCancel();
                                throw new Exception("Connect cancelled");
                            }

                            // Acknowledge mode starts RSSI reporting on the new link and waits for
                            // the first RSSI-changed event as a sign the peer is answering. A
                            // disconnect that arrives first means the link was not confirmed.
                            if (acknowledge)
                            {
                                try
                                {
                                    Log.Info(String.Format("Waiting for acknowledge (Connection: 0x{0:X2})", connection.Handle));

                                    result = Softdevice.BleGapRssiStart(connection.Handle, 0, 0);

                                    //[case] Connection lost?
                                    if (result == Result.InvalidConnHandle)
                                    {
                                        throw new Exception("Connection lost before acknowledge!");
                                    }

                                    if (result != Result.Success)
                                    {
                                        throw new SoftdeviceException("BleGapRssiStart", result);
                                    }

                                    // Uses the same timeout + 500 ms budget. Disconnection comes
                                    // first in the array, so it takes priority over an RSSI event
                                    // signalled at the same moment.
                                    handles = new WaitHandle[] { waitForDisconnection, waitForRssiValue, cancellationToken.WaitHandle };
                                    index = WaitHandle.WaitAny(handles, timeout + 500);
                                    if (index == WaitHandle.WaitTimeout)
                                    {
                                        throw new Exception("Unable to connect peripheral");
                                    }
                                    else if (handles[index] == waitForDisconnection)
                                    {
                                        throw new Exception("Connection not acknowledged!");
                                    }
                                    else if (handles[index] == cancellationToken.WaitHandle)
                                    {
                                        throw new Exception("Connect cancelled");
                                    }
                                }
                                catch (Exception)
                                {
                                    // Any failure in the acknowledge step tears the link down and
                                    // rethrows the original exception. InvalidConnHandle means the
                                    // link is already gone and is treated the same way. Other
                                    // disconnect errors replace the original exception with a
                                    // SoftdeviceException.
                                    result = Softdevice.BleGapDisconnect(connection.Handle, HciErrorCode.RemoteUserTerminatedConnection);
                                    switch (result)
                                    {
                                        case Result.Success:
                                        //Already disconnected -> ignore
                                        case Result.InvalidConnHandle:
                                            throw;
                                        default:
                                            throw new SoftdeviceException("BleGapDisconnect", result);
                                    }
                                }
                            }

                            // The connection is published only after every check passes. Connected
                            // runs on this thread before the connection starts its own event
                            // handling.
                            this.Connections.Add(connection);
                            this.Connected(this, new ConnectedEventArgs(connection));

                            (connection as BleConnection).StartEventHandling();
                            Log.Info(String.Format("Connected to {0}", address));

                            return connection;
                        }
                        finally
                        {
                            Softdevice.EventReceived -= sdEventHandler;
                        }
                    }
                    catch (Exception e)
                    {
                        // The attempt is logged and any connection it made is disposed. The loop
                        // then retries until the counter reaches retries.
                        Log.Info(String.Format("Connect to {0} failed ({1})", address, e.Message ?? e.GetType().ToString()));
   
                        if (connection != null)
                        {
                            ((IDisposable)connection).Dispose();
                            connection = null;
                        }

                        if (counter++ >= retries)
                        {
                            throw;
                        }
                    }
                } while (true);
            }
        }

        public Task<IConnection> ConnectAsync(
            BluetoothAddress address,
            ushort scanInterval,
            ushort scanWindow,
            ushort minInterval,
            ushort maxInterval,
            ushort slaveLatency,
            ushort supervisionTimeout,
            int timeout = 5000,
            bool acknowledge = true,
            int retries = 2,
            CancellationToken cancellationToken = default(CancellationToken))
        {
            // Runs the blocking Connect on the thread pool. The token is also given to Task.Run,
            // so an already cancelled token cancels the task without calling Connect.
            return Task.Run(
                () => this.Connect(address, scanInterval, scanWindow, minInterval, maxInterval, slaveLatency,
                    supervisionTimeout, timeout, acknowledge, retries, cancellationToken), cancellationToken);
        }

        public void Disconnect(IConnection connection, HciErrorCode reason = HciErrorCode.RemoteUserTerminatedConnection, CancellationToken cancellationToken = default(CancellationToken))
        {
            lock (this.lockObject)
            {
                this.CheckDispose();

                // Connections not in Connections are ignored, so disconnecting twice returns
                // without a softdevice call.
                if (!connections.Contains(connection))
                {
                    return;
                }

                try
                {
                    Log.Info(String.Format("Disconnect from {0}..", connection.Address));

                    this.Disconnect(connection.Handle, reason, cancellationToken);

                    Log.Info(String.Format("Disconnected from {0}", connection.Address));

                    return;
                }
                catch (Exception e)
                {
                    Log.Info(String.Format("Disconnect from {0} failed ({1})", connection.Address, e.Message ?? e.GetType().ToString()));
                    throw;
                }
            }
        }

        public Task DisconnectAsync(IConnection connection, HciErrorCode reason = HciErrorCode.RemoteUserTerminatedConnection, CancellationToken cancellationToken = default(CancellationToken))
        {
            // Runs the blocking Disconnect on the thread pool; an already cancelled token cancels
            // the task before it starts.
            return Task.Run(() => this.Disconnect(connection, reason, cancellationToken), cancellationToken);
        }

        /// <summary>
        /// Disconnects the given connection.
        /// </summary>
        /// <param name="connectionHandle">The connection handle supposed to disconnect.</param>
        /// <param name="reason">The disconnect reason</param>
        public void Disconnect(ushort connectionHandle, HciErrorCode reason = HciErrorCode.RemoteUserTerminatedConnection, CancellationToken cancellationToken = default(CancellationToken))
        {
            lock (this.lockObject)
            {
                this.CheckDispose();

                // Waits for the Disconnected event that HandleEvents raises after removing the
                // connection; the handler matches on the handle. HandleEvents does not take
                // lockObject, so holding it during the wait does not block that event.
                var connectionFinisher = new AutoResetEvent(false);

                EventHandler<DisconnectedEventArgs> eventHandler = (s, e) =>
                {
                    if (e.Connection.Handle == connectionHandle)
                    {
                        connectionFinisher.Set();
                    }
                };

                try
                {
                    Disconnected += eventHandler;

                    var result = Softdevice.BleGapDisconnect(connectionHandle, reason);
                    if (result != Result.Success)
                    {
                        throw new SoftdeviceException("BleGapDisconnect", result);
                    }

                    var handles = new WaitHandle[] { connectionFinisher, cancellationToken.WaitHandle };
                    // Waits at most 1000 ms. A timeout throws, but cancellation only logs and
                    // returns normally, leaving the disconnect requested but unconfirmed.
                    var index = WaitHandle.WaitAny(handles, 1000);
                    if (index == WaitHandle.WaitTimeout)
                    {
                        throw new Exception("Unable to disconnect peripheral");
                    }
                    else if (handles[index] == connectionFinisher)
                    {
                        Log.Info("Connection disconnected");
                        return;
                    }
                    else if (handles[index] == cancellationToken.WaitHandle)
                    {
                        Log.Info("Disconnection cancelled");
                    }
                    return;

                }
                finally
                {
                    Disconnected -= eventHandler;
                }
            }
        }

        public Task DisconnectAsync(ushort connectionHandle, HciErrorCode reason = HciErrorCode.RemoteUserTerminatedConnection, CancellationToken cancellationToken = default(CancellationToken))
        {
            // Thread-pool wrapper for the handle overload, with the same early-cancellation
            // behaviour as the other async wrappers.
            return Task.Run(() => this.Disconnect(connectionHandle, reason, cancellationToken), cancellationToken);
        }

        public BleUuid GetSoftdeviceUuid(Uuid uuid, bool register)
        {
            lock (this.lockObject)
            {
                // A 16-bit UUID passes through as its value. For a 128-bit UUID, bytes 2 and 3 of
                // the big-endian form are zeroed to get a base. The base is looked up, or added
                // with BleUuidVsAdd when register is true, and its type is paired with bytes 2 and
                // 3 as the 16-bit value. Example: bytes starting 12 34 56 78 give base 12 34 00 00
                // and value 0x5678. Any UUID sharing the other 14 bytes reuses that type.
                if (uuid.Length == 2)
                {
                    return new BleUuid(BufferAccess.ReadUInt16BigEndian(uuid.GetData(Endianness.Big), 0));
                }

                if (uuid.Length == 16)
                {
                    var list = new byte[16];
                    Array.Copy(uuid.GetData(Endianness.Big), 0, list, 0, 16);
                    list[2] = 0x00;
                    list[3] = 0x00;

                    byte type;
                    if (!this.mapUuidTypes.TryGetValue(list, out type))
                    {
                        // Lookup-only mode returns null for an unregistered base instead of adding
                        // it.
                        if (!register)
                        {
                            return null;
                        }

                        // Reverse turns the big-endian base into the little-endian order passed to
                        // the softdevice. The dictionary keeps the big-endian form.
                        var result = Softdevice.BleUuidVsAdd(list.Reverse().ToArray(), out type);
                        if (result != Result.Success)
                        {
                            throw new SoftdeviceException("BleUuidVsAdd", result);
                        }

                        this.mapUuidTypes.Add(list, type);
                    }

                    var uuidValue = BufferAccess.ReadUInt16BigEndian(uuid.GetData(Endianness.Big), 2);

                    return new BleUuid(type, uuidValue);
                }

                // Any other length, such as 4 bytes, throws.
                throw new Exception("Not supported UUID length");
            }
        }

        public Uuid FromSoftdeviceUuid(BleUuid bleUuid)
        {
            lock (this.lockObject)
            {
                // This is the inverse of GetSoftdeviceUuid. A SIG-assigned type expands from its
                // 16-bit value. A vendor type finds its base by type byte and writes the value
                // back into bytes 2 and 3. An unknown or unregistered type yields null. Example:
                // base 12 34 00 00 with value 0x5678 rebuilds 12 34 56 78.
                if (bleUuid.Type == (byte)BleUuidType.Unknown)
                {
                    return null;
                }

                if (bleUuid.Type == (byte)BleUuidType.BluetoothSigAssigned)
                {
                    var data = new byte[2];
                    BufferAccess.WriteUInt16BigEndian(bleUuid.Uuid, data, 0);
                    return new Uuid(data, Endianness.Big);
                }

                //Must be vendor specific uuid
                var matches = this.mapUuidTypes.Where(item => item.Value == bleUuid.Type).Take(1).ToList();
                if (matches.Count == 0)
                {
                    return null;
                }

                var list = new byte[16];
                // The key is copied, so writing the value into the copy leaves the dictionary key
                // unchanged.
                Array.Copy(matches[0].Key, list, 16);
                list[2] = 0x00;
                list[3] = 0x00;
                BufferAccess.WriteUInt16BigEndian(bleUuid.Uuid, list, 2);

                return new Uuid(list, Endianness.Big);
            }
        }

        public BleUuid RegisterSoftdeviceUuid(Uuid uuid)
        {
            lock (this.lockObject)
            {
                // Calling this again for an already registered base returns the cached type
                // without a softdevice call.
                return this.GetSoftdeviceUuid(uuid, true);
            }
        }

        private void ReportDevice(BleGapEvtAdvReport advReport, BleGapEvtAdvReport scanResponse)
        {
            // Runs inside HandleEvents under the cache lock. An address is recorded as seen before
            // the UUID filter runs, so with both filters on, a device rejected once by the UUID
            // filter is not reported again during the same scan.
            if (this.scanFilterDuplicates)
            {
                if (this.scanFilterChecker.Contains(advReport.PeerAddress))
                {
                    return;
                }
                this.scanFilterChecker.Add(advReport.PeerAddress);
            }

            var advData = new AdvertiseInfoList();

            // A malformed payload is logged at debug level and skipped. A device with bad scan
            // response data can therefore still match on its advertising data.
            if (advReport?.Data.Data != null)
            {
                try
                {
                    advData.AddRange(new AdvertiseInfoList(advReport.Data.Data));
                }
                catch (Exception)
                {
                    Log.Debug("Invalid advertising data received");
                }
            }
            if (scanResponse?.Data.Data != null)
            {
                try
                {
                    advData.AddRange(new AdvertiseInfoList(scanResponse.Data.Data));
                }
                catch (Exception)
                {
                    Log.Debug("Invalid scan response data received");
                }
            }


            // The merged list is used only for this check. A device passes if CheckService finds
            // any filter UUID in it. An empty filter array leaves found false and drops every
            // report.
            if (filterUuids != null)
            {
                bool found = false;
                foreach (var item in filterUuids)
                {
                    found = advData.CheckService(item);
                    if (found == true) break;
                }

                if (found == false)
                {
                    return;
                }
            }

            var connectable = advReport.Type.Connectable;
            // Connectable comes from the advertising report, not the scan response. The event
            // carries the raw bytes of both reports rather than the parsed list.
            var args = new DeviceDiscoveredEventArgs(advReport.PeerAddress, advReport.Rssi, advReport.Data.Data, scanResponse?.Data?.Data, connectable);
            this.RaiseEvent(this.DeviceDiscovered, this, args);
        }

        /// <summary>
        /// Removes all cached advertising reports older than 10ms
        /// </summary>
        private void CleanupScanCache()
        {
            // Called after each active-scan report, under the cache lock. Items are collected
            // first and removed afterwards, because removing from a List during foreach throws.
            // Example: an entry received 12 ms ago is removed, while one received 8 ms ago stays
            // to wait for its scan response.
            DateTime now = DateTime.UtcNow;
            var remList = new List<TimedAdvReport>();
            foreach (var item in scanDataCache)
            {
                if (now - item.ReceivedAt > new TimeSpan(0, 0, 0, 0, 10))
                {
                    remList.Add(item);
                }
            }

            foreach (var item in remList)
            {
                this.scanDataCache.Remove(item);
            }
        }

        internal void RaiseEvent<T>(EventHandler<T> handler, object sender, T args)
        {
            if (handler == null)
            {
                return;
            }

            // Handlers run on the FIFO worker, not on the softdevice event thread. A throwing
            // handler is caught and logged with its method and target, so the exception does not
            // reach the queue.
            ExecutionQueue.QueueUserWorkItem(state =>
            {
                try
                {
                    handler.Invoke(sender, args);
                }
                catch (Exception ex)
                {
                    object target = handler.Target != null ? handler.Target : "unknown";
                    string method = handler.Method != null && handler.Method.Name != null ? handler.Method.Name : "unknown";
                    this.Log.Error($"Exception in event handler '{method}' in '{target}'", ex);
                }
            }, null);
        }

        private void CheckDispose()
        {
            if (this.disposed)
            {
                throw new ObjectDisposedException("GattcCharacteristic", "Adapter object already disposed.");
            }
        }

        private void HandleEvents(object sender, BleEventReceivedEventArgs e)
        {
            // Runs for every softdevice event, testing it separately as an advertising report, a
            // connected event and a disconnected event. Central-role connections are created in
            // Connect, not here.
            var ble_gap_evt_adv_report = e.Event as BleGapEvtAdvReport;
            if (ble_gap_evt_adv_report != null)
            {
                // isScanning is read without the cache lock. The null check on the copied
                // scanParameter below catches a stop that races with this event.
                if (!this.isScanning) { return; }                

                lock (this.scanDataCache)
                {
                    var currentScanParameter = this.scanParameter;
                    if (currentScanParameter == null) { return; }

                    // Active scanning pairs each scannable report with the scan response from the
                    // same address. Non-scannable reports are reported at once and scannable ones
                    // are cached. A scan response reports the newest cached entry for its peer and
                    // removes it; a response with no cached partner is dropped.
                    if (currentScanParameter.Active)
                    {
                        if (!ble_gap_evt_adv_report.Type.ScanResponse)
                        {
                            if (!ble_gap_evt_adv_report.Type.Scannable)
                            {
                                ReportDevice(ble_gap_evt_adv_report, null);
                            }
                            else
                            {
                                scanDataCache.Add(new TimedAdvReport(ble_gap_evt_adv_report));
                            }
                        }
                        else
                        {
                            TimedAdvReport found = null;
                            // The loop walks a snapshot array. When several reports from one
                            // address are cached, the newest wins: entries received 7 ms and 3 ms
                            // ago pair with the 3 ms one.
                            TimedAdvReport[] scanItems = scanDataCache.ToArray();

                            for (int i = 0; i < scanItems.Length; i++)
                            {
                                if (scanItems[i].Item.PeerAddress.Equals(ble_gap_evt_adv_report.PeerAddress))
                                {
                                    if (found == null || scanItems[i].ReceivedAt > found.ReceivedAt) found = scanItems[i];
                                }
                            }

                            if (found != null)
                            {
                                scanDataCache.Remove(found);
                                ReportDevice(found.Item, ble_gap_evt_adv_report);
                            }
                        }
                        CleanupScanCache();
                    }
                    else//[case] Just passive scan
                    {
                        // Passive scans report each advertising report alone and ignore scan
                        // responses.
                        if (!ble_gap_evt_adv_report.Type.ScanResponse)
                        {
                            ReportDevice(ble_gap_evt_adv_report, null);
                        }
                    }
                }
            }


            var ble_gap_evt_connected = e.Event as BleGapEvtConnected;
            // Only peripheral-role links are built here, so the role resolves to Peripheral. The
            // connection is added and Connected is raised on this thread before the connection
            // starts its own event handling.
            if (ble_gap_evt_connected != null && ble_gap_evt_connected.Role == BleGapRole.BLE_GAP_ROLE_PERIPH)
            {
                var connection = new BleConnection(this, ble_gap_evt_connected.ConnectionHandle,
                    ble_gap_evt_connected.Role == BleGapRole.BLE_GAP_ROLE_CENTRAL ? Role.Central : Role.Peripheral,
                    ble_gap_evt_connected.PeerAddress, new ConnectionParameter(ble_gap_evt_connected.ConnectionParameter.MaxInterval,
                        ble_gap_evt_connected.ConnectionParameter.SlaveLatency, ble_gap_evt_connected.ConnectionParameter.SupervisionTimeout));

                this.Connections.Add(connection);
                this.Connected(this, new ConnectedEventArgs(connection));

                connection.StartEventHandling();

                Log.Info(String.Format("Connected from {0}", ble_gap_evt_connected.PeerAddress));
            }

            var ble_gap_evt_disconnected = e.Event as BleGapEvtDisconnected;
            if (ble_gap_evt_disconnected != null)
            {
                // Find by handle covers links of both roles. Unknown handles, such as a central
                // attempt that Connect never published, are ignored; Connect's own handler sees
                // the same event separately.
                var connection = Connections.Find(ble_gap_evt_disconnected.ConnectionHandle);
                if (connection != null)
                {
                    Log.Info(String.Format("Disconnected from {0} (Reason:{1})", connection.Address, ble_gap_evt_disconnected.Reason));

                    this.Connections.Remove(connection);
                    // Subscribers, including the waiter in Disconnect(ushort), run before the
                    // connection is disposed.
                    this.Disconnected(this, new DisconnectedEventArgs(connection, ble_gap_evt_disconnected.Reason));

                    ((IDisposable)connection).Dispose();
                }
            }
        }

        /// <summary>
        /// Stamps a report with its UTC arrival time, so CleanupScanCache can age it and scan
        /// response pairing can pick the newest entry.
        /// </summary>
        internal class TimedAdvReport
        {
            internal DateTime ReceivedAt { get; set; }
            internal BleGapEvtAdvReport Item { get; set; }

            internal TimedAdvReport(BleGapEvtAdvReport item)
            {
                this.ReceivedAt = DateTime.UtcNow;
                this.Item = item;
            }
        }

        /// <summary>
        /// Compares UUID base keys by content. The hash starts at 17 and folds each byte as hash *
        /// 31 + byte: {1, 2} gives (17 * 31 + 1) * 31 + 2 = 16370.
        /// </summary>
        private sealed class ByteArrayComparer : IEqualityComparer<byte[]>
        {
            public bool Equals(byte[] x, byte[] y)
            {
                return x == y || (x != null && y != null && x.SequenceEqual(y));
            }

            public int GetHashCode(byte[] obj)
            {
                return obj == null ? 0 : obj.Aggregate(17, (hash, value) => hash * 31 + value);
            }
        }

        public void Dispose()
        {
            lock (this)
            {
                // A second call returns here, so Dispose(true) runs at most once. Once the flag is
                // set, CheckDispose makes the public operations throw.
                if (this.disposed) return;
                this.disposed = true;
            }

            // clean up managed and unmanaged resources
            Dispose(true);

            // take this object off the finalization queue
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // HandleEvents is detached first, so no new softdevice events arrive while
            // connections, the event queue and the log are disposed. With disposing false, nothing
            // is released.
            if (disposing)
            {
                // clean up managed resources
                Softdevice.EventReceived -= HandleEvents;
                Connections.Dispose();
                this.ExecutionQueue.Dispose();
                ((IDisposable)Log)?.Dispose();
            }
        }
        ~Adapter()
        {
            Dispose(false);
        }

    }
}
