/*
 * Wraps an HCI host controller as a Bluetooth LE adapter that advertises, scans, connects as
 * central, accepts peripheral connections and hosts a GATT database. The constructor resets and
 * initializes the controller, then fixes the local address, reads data-length limits, builds the
 * GAP and GATT services and finally subscribes to controller events. OnHostControllerEventReceived
 * is the single event path: it pairs advertising reports with scan responses, registers incoming
 * peripheral connections and removes disconnected ones from Connections. Public operations
 * serialize on one lock and reject calls after disposal, and DeviceDiscovered is raised on a FIFO
 * worker so handlers never block event intake.
 */
namespace Talralor.Bluetooth.Hci.Adapter
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;
    using Talralor.Bluetooth.Adapter;
    using Talralor.Bluetooth.Core;
    using Talralor.Bluetooth.Core.Gap;
    using Talralor.Bluetooth.Core.Gatt;
    using Talralor.Bluetooth.Core.Hci;
    using Talralor.Bluetooth.Hci.Common;
    using Talralor.Bluetooth.Hci.Protocol;
    using Talralor.DotNETLibrary.Log;
    using Talralor.DotNETLibrary.Utility;
    using ConnectionParameter = Talralor.Bluetooth.Adapter.ConnectionParameter;

    public class Adapter : IAdapter, IDisposable
    {
        const ushort ReadBdAddrOpCode = 0x1009;

        const ushort LESetRandomAddressOpCode = 0x2005;

        const ushort LEReadRemoteFeaturesOpCode = 0x2016;

        const ushort LEReadMaximumDataLengthOpCode = 0x202F;

        public event EventHandler<DeviceDiscoveredEventArgs> DeviceDiscovered = delegate { };

        public event EventHandler<ConnectedEventArgs> Connected = delegate { };

        public event EventHandler<DisconnectedEventArgs> Disconnected = delegate { };

        /// <summary>
        /// Shared by every method through the Log property, and disposed together with the adapter.
        /// </summary>
        private readonly ILog _log = LogManager.GetLogger("Talralor.Bluetooth.Hci.Adapter.Adapter");

        /// <summary>
        /// Set once under lock(this) in Dispose; every public operation checks it through
        /// ThrowIfDisposed before touching the controller.
        /// </summary>
        private bool _disposed;

        public HostController HostController { get; }

        public BluetoothAddress LocalAddress { get; }

        public ConnectionList Connections { get; }

        public IDeviceDatabase DeviceDatabase { get; }

        public ILocalSupportedFeatures LocalSupportedFeatures { get; }

        public IMaximumDataLength MaximumDataLength { get; }

        public IGatts Gatts { get; }

        public bool IsAdvertising => _isAdvertising;

        public bool IsScanning
        {
            get => _isScanning;
        }

        public string Name
        {
            get => _name;
            // The characteristic is updated before the field, so if SetValue throws, Name keeps
            // returning the previous value that remote readers still see.
            set
            {
                _nameCharacteristic.SetValue(Encoding.UTF8.GetBytes(value));
                _name = value;
            }
        }

        public ushort Appearance
        {
            get => _appearance;
            // Stored as two little-endian bytes, so the default 128 becomes { 0x80, 0x00 } in the
            // characteristic.
            set
            {
                var data = new byte[2];
                BufferAccess.WriteUInt16LittleEndian(value, data, 0);
                _appearanceCharacteristic.SetValue(data);
                _appearance = value;
            }
        }

        public ConnectionParameterRequest PeripheralPreferredConnectionParameters
        {
            get => _peripheralPreferredConnectionParameters;
            // Null is rejected before anything is written, so the characteristic keeps its
            // previous eight bytes.
            set
            {
                if (value == null)
                    throw new NullReferenceException("The peripheral preferred connection parameters must not be set to null.");

                // Layout is four little-endian ushorts in this order: min interval, max interval,
                // slave latency, supervision timeout.
                var data = new byte[8];
                BufferAccess.WriteUInt16LittleEndian(value.MinInterval, data, 0);
                BufferAccess.WriteUInt16LittleEndian(value.MaxInterval, data, 2);
                BufferAccess.WriteUInt16LittleEndian(value.SlaveLatency, data, 4);
                BufferAccess.WriteUInt16LittleEndian(value.SupervisionTimeout, data, 6);

                _ppcpCharacteristic.SetValue(data);
                _peripheralPreferredConnectionParameters = value;
            }
        }

        public ILog Log => _log;

        /// <summary>
        /// Both keys start as 16-byte arrays and may be replaced during construction by
        /// RetrieveLocalBluetoothAddress when the controller reports non-zero key material.
        /// </summary>
        public byte[] ErKey { get; set; }

        public byte[] IrKey { get; set; }

        /// <summary>
        /// Plain fields that are written under _lock and read without it by the properties and by
        /// the event handler.
        /// </summary>
        bool _isAdvertising = false;

        bool _isScanning = false;

        /// <summary>
        /// Null means report every device; a non-null array, even an empty one, lets through only
        /// reports that advertise one of these UUIDs.
        /// </summary>
        Uuid[] _scanFilters = null;

        /// <summary>
        /// Null until the first StartScan; the event handler reads it only after seeing
        /// _isScanning, which StartScan sets after assigning this.
        /// </summary>
        ScanParameters _scanParameters;

        /// <summary>
        /// Holds active-scan reports that are waiting for their scan response; guarded by locking
        /// the list itself, not _lock.
        /// </summary>
        readonly List<ScanReport> _devices = new List<ScanReport>();

        string _name = "Dongle";

        ushort _appearance = 128;

        ConnectionParameterRequest _peripheralPreferredConnectionParameters = null;

        readonly IGattsCharacteristic _nameCharacteristic;

        readonly IGattsCharacteristic _appearanceCharacteristic;

        readonly IGattsCharacteristic _ppcpCharacteristic;

        /// <summary>
        /// Guards every public controller operation; Connect and Disconnect hold it for their whole
        /// wait, so they cannot overlap with each other or with scan and advertising calls.
        /// </summary>
        readonly object _lock = new object();

        /// <summary>
        /// Single FIFO worker used by RaiseEvent, so queued event handlers run one at a time in the
        /// order they were raised.
        /// </summary>
        readonly DotNETLibrary.Utility.FifoExecution workerThread;

        internal FifoExecution WorkQueue => this.workerThread;

        protected bool IsDisposed => _disposed;

        /// <summary>
        /// Steps run in a fixed order: reset and initialize the controller, settle the local
        /// address, read features and data length, build the GATT services, and only then subscribe
        /// to controller events, so no event is handled before Gatts and Connections exist.
        /// </summary>
        public Adapter(HostController hostController, BluetoothAddress localAddress = null, IDeviceDatabase deviceDatabase = null, ThreadPriority threadPriority = ThreadPriority.Normal)
        {
            this.workerThread = new DotNETLibrary.Utility.FifoExecution(threadPriority);

            this.Connections = new ConnectionList(this);
            this.ErKey = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
            this.IrKey = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };

            HostController = hostController;
            this.HostController.Transport.Log.Level = DotNETLibrary.Log.LogLevel.Info;

            // The controller must be reset and initialized before any of the commands below are
            // sent.
            this.HostController.Reset();

            this.HostController.Initialize();

            //Local address
            if (localAddress == null)
            {
                // With no address given, the controller's own address is used; if that turns out
                // not to be public, it is written back as the random address so advertising and
                // scanning use it.
                this.LocalAddress = RetrieveLocalBluetoothAddress();
                if (!this.LocalAddress.IsPublic)
                    this.HostController.ExecuteCommand(LESetRandomAddressOpCode, this.LocalAddress.GetAddress(Endianness.LittleEndian));
            }
            else
            {
                // A caller-supplied address must be random, since it is always written to the
                // controller with the set-random-address command.
                if (localAddress.IsPublic)
                    throw new Exception("Given local address must be a random address and not a public one.");

                this.LocalAddress = localAddress;

                this.HostController.ExecuteCommand(LESetRandomAddressOpCode, this.LocalAddress.GetAddress(Endianness.LittleEndian));
            }

            this.Log.InfoFormat("Local Address: {0}", this.LocalAddress.ToString());

            //Local supported features
            this.LocalSupportedFeatures = new LocalSupportedFeaturesAdapter(this.HostController);

            //Maximum data length
            if (this.HostController.LocalSupportedFeatures.LEDataPacketLengthExtension)
            {
                byte[] data = this.HostController.ExecuteCommand(LEReadMaximumDataLengthOpCode);

                // The reply holds four little-endian ushorts at offsets 0, 2, 4 and 6.
                this.MaximumDataLength = new MaximumDataLength(BufferAccess.ReadUInt16LittleEndian(data, 0), BufferAccess.ReadUInt16LittleEndian(data, 2), BufferAccess.ReadUInt16LittleEndian(data, 4), BufferAccess.ReadUInt16LittleEndian(data, 6));

                this.Log.Info($"Supported Max Tx Octets : {this.MaximumDataLength.MaxSupportedTxOctets}");
                this.Log.Info($"Supported Max Tx Time   : {this.MaximumDataLength.MaxSupportedTxTime}us");
                this.Log.Info($"Supported Max Rx Octets : {this.MaximumDataLength.MaxSupportedRxOctets}");
                this.Log.Info($"Supported Max Rx Time   : {this.MaximumDataLength.MaxSupportedRxTime}us");
            }
            else
            {
                this.MaximumDataLength = new MaximumDataLength();
            }


            //GATT database
            this.Gatts = new Gatts(this);

            // May be null when no database was passed in.
            this.DeviceDatabase = deviceDatabase;

            // The first service holds the name, appearance and preferred-parameter characteristics
            // that the Name, Appearance and PeripheralPreferredConnectionParameters setters later
            // overwrite through the stored characteristic references.
            var gapService = Gatts.Add(new Uuid("1800"));
            // Initial value is the UTF-8 of the default "Dongle"; 248 is passed as the
            // characteristic's size limit.
            _nameCharacteristic = gapService.Add(new Uuid("2A00"),
                                                 CharacteristicProperties.Read,
                                                 null, null,
                                                 Encoding.UTF8.GetBytes(Name), 248);

            var appearance = new byte[2];
            BufferAccess.WriteUInt16LittleEndian(Appearance, appearance, 0);
            _appearanceCharacteristic = gapService.Add(new Uuid("2A01"),
                                                       CharacteristicProperties.Read,
                                                       null, null,
                                                       appearance, 2);


            // Starts as eight 0xFF bytes and keeps them until
            // PeripheralPreferredConnectionParameters is first set.
            _ppcpCharacteristic = gapService.Add(new Uuid("2A04"),
                                                 CharacteristicProperties.Read,
                                                 null, null,
                                                 new byte[] { 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF }, 8);

            // A fixed one-byte read-only value; no reference is kept, so it cannot be changed
            // later.
            gapService.Add(new Uuid("2AA6"),
                           CharacteristicProperties.Read,
                           null, null,
                           new byte[] { 0x01 }, 1);

            var gattService = Gatts.Add(new Uuid("1801"));
            // Indicate-only characteristic with a four-byte zeroed initial value.
            gattService.Add(new Uuid("2A05"), CharacteristicProperties.Indicate, null, null, new byte[4], 4);

            // Events
            this.HostController.EventReceived += OnHostControllerEventReceived;
        }

        /// <summary>
        /// Handles three kinds of controller events in turn: advertising reports while scanning,
        /// connection completions where the local side is peripheral, and successful disconnections
        /// of tracked connections. Central connections are not registered here; Connect builds and
        /// registers those itself.
        /// </summary>
        void OnHostControllerEventReceived(object sender, BleEventReceivedEventArgs e)
        {
            AdvertisingReportEvent advertisingReportEvent = e.Event as AdvertisingReportEvent;

            if (advertisingReportEvent != null)
            {
                // Reports that arrive after StopScan are dropped, even if the controller still
                // delivers some.
                if (!_isScanning)
                    return;

                lock (_devices)
                {
                    // In active scanning a connectable scannable report is held until its scan
                    // response arrives, so DeviceDiscovered can carry both payloads together.
                    if (_scanParameters.Active)
                    {
                        // Only connectable scannable undirected reports are stored to wait for
                        // their response. Every other advertising report is passed on at once,
                        // with no scan response.
                        if (advertisingReportEvent.ScanResponse == false)
                            if (advertisingReportEvent.Type != AdvertisingReportEventType.ConScanableUndirected)
                            {
                                OnAdvertisingReportReceived(advertisingReportEvent, null);
                            }
                            else
                            {
                                _devices.Add(new ScanReport(advertisingReportEvent));
                            }
                        else
                        {
                            // A scan response is matched to the newest stored report with the same
                            // peer address; for example, with stored reports from the same peer at
                            // 5 ms and 8 ms, the 8 ms one is taken. A response with no stored
                            // match is dropped without raising an event.
                            ScanReport tempDevice = null;

                            // Iterates a snapshot copy, leaving the list itself free to be changed
                            // by the Remove below.
                            var array = _devices.ToArray();

                            for (int i = 0; i < array.Length; i++)
                            {
                                if (array[i].Report.PeerAddress.Equals(advertisingReportEvent.PeerAddress))
                                    if (tempDevice == null || array[i].ReceivedAt > tempDevice.ReceivedAt)
                                        tempDevice = array[i];
                            }

                            if (tempDevice != null)
                            {
                                _devices.Remove(tempDevice);
                                OnAdvertisingReportReceived(tempDevice.Report, advertisingReportEvent);
                            }
                        }

                        // Runs after every report in active mode, so a stored report older than 10
                        // ms is dropped and its later scan response finds no match.
                        RemoveOutdated();
                    }
                    else
                    {
                        // In passive mode scan responses are ignored and each advertising report
                        // is passed on alone.
                        if (advertisingReportEvent.ScanResponse == false)
                            OnAdvertisingReportReceived(advertisingReportEvent, null);
                    }
                }
            }

            var connectedEvent = e.Event as ConnectedEvent;
            if (connectedEvent != null)
            {
                // Only connections where the local side is peripheral are created here; central
                // connections come from Connect's own handler.
                if (connectedEvent.Role == Role.Peripheral)
                {
                    HciConnection connection = new HciConnection(this, connectedEvent.ConnectionHandle, connectedEvent.Role, connectedEvent.PeerAddress, new ConnectionParameter(connectedEvent.ConnectionParameter.Interval, connectedEvent.ConnectionParameter.SlaveLatency, connectedEvent.ConnectionParameter.SupervisionTimeout));
                    Connections.Add(connection);

                    // The connection is added to Connections before Connected is raised, and its
                    // buffered events are flushed only after subscribers have seen it.
                    Connected?.Invoke(this, new ConnectedEventArgs(connection));

                    connection.FlushPendingEvents();

                    Log.Info($"Connected from {connectedEvent.PeerAddress}");
                }
            }

            var disconnectedEvent = e.Event as DisconnectedEvent;

            // Failed disconnection events are ignored, and handles not found in Connections are
            // skipped.
            if ((disconnectedEvent != null) &&
                (disconnectedEvent.Status == HciErrorCode.Success))
            {
                var connection = Connections.Find(disconnectedEvent.ConnectionHandle);

                if (connection != null)
                {
                    Log.Info($"Disconnected from {connection.Address} (Reason:{disconnectedEvent.Reason})");

                    // Removed before Disconnected is raised so handlers no longer find it in
                    // Connections; Disconnected is invoked directly on this thread, which lets
                    // Disconnect(ushort) be woken without waiting for the worker queue.
                    Connections.Remove(connection);

                    Disconnected?.Invoke(this, new DisconnectedEventArgs(connection, disconnectedEvent.Reason));

                    ((IDisposable)connection).Dispose();
                }
            }
        }

        /// <summary>
        /// Reads the controller's public address; if it is all zero, tries the extra commands for
        /// two manufacturer codes and otherwise falls back to a fixed random static address. May
        /// also replace IrKey and ErKey as a side effect.
        /// </summary>
        BluetoothAddress RetrieveLocalBluetoothAddress()
        {
            byte[] address = this.HostController.ExecuteCommand(ReadBdAddrOpCode);

            ushort identifierCommand;
            ushort buildInformationCommand;
            ushort readAddressCommand;
            ushort readKeysCommand;

            byte[] response;
            byte[] buildInformation;
            byte[] keys;
            byte[] lk;
            byte[] ltk;
            byte[] irk;
            byte[] res;
            string cmd;

            // An empty reply also counts as all zero, since AllZero returns true for an empty
            // array.
            if (AllZero(address))
            {
                if (this.HostController.LocalVersionInformation.ManufacturerCode == 1521 || this.HostController.LocalVersionInformation.ManufacturerCode == 89)
                {
                    identifierCommand = OpCodes.Build(0x3f, 0x0002);
                    buildInformationCommand = OpCodes.Build(0x3f, 0x0008);
                    readAddressCommand = OpCodes.Build(0x3f, 0x0009);
                    readKeysCommand = OpCodes.Build(0x3f, 0x000a);

                    // The first reply's byte 0 bit 7 and byte 1 bits 1 and 0 decide which of the
                    // three further commands are sent.
                    response = this.HostController.ExecuteCommand(identifierCommand);
                    if (response.Length >= 1)
                        if ((response[0] & 0x80) != 0)
                        {
                            buildInformation = this.HostController.ExecuteCommand(buildInformationCommand);
                            cmd = Encoding.UTF8.GetString(buildInformation).Trim('\0').Trim();

                            Log.Info("Build Information: " + cmd);
                        }

                    if (response.Length >= 2)
                        if ((response[1] & (1 << 1)) != 0)
                        {
                            // Needs at least 32 bytes: the first 16 become IrKey and the next 16
                            // become ErKey, each only if not all zero.
                            keys = this.HostController.ExecuteCommand(readKeysCommand);

                            if (keys.Length >= 32)
                            {
                                lk = new byte[16];
                                Array.Copy(keys, 0, lk, 0, 16);

                                ltk = new byte[16];
                                Array.Copy(keys, 16, ltk, 0, 16);

                                if (!Array.TrueForAll(lk, o => o == 0))
                                    this.IrKey = lk;

                                if (!Array.TrueForAll(ltk, o => o == 0))
                                    this.ErKey = ltk;
                            }
                        }

                    // Runs after the key read, so when both bits are set the 16 bytes from this
                    // reply override the IrKey taken above.
                    if (response.Length >= 2)
                        if ((response[1] & (1 << 0)) != 0)
                        {
                            // The reply must be at least 23 bytes long: the address starts at
                            // offset 1 and the key is copied from offsets 7 to 22, and a shorter
                            // reply makes Array.Copy throw.
                            res = this.HostController.ExecuteCommand(readAddressCommand);

                            irk = new byte[16];
                            Array.Copy(res, 7, irk, 0, 16);

                            if (!Array.TrueForAll(irk, o => o == 0))
                                this.IrKey = irk;

                            // Returned as non-public, so the constructor writes it to the
                            // controller as the random address.
                            return new BluetoothAddress(false, res, 1, Endianness.LittleEndian);
                        }
                }

                // Reached when the manufacturer does not match or the address bit is not set; the
                // fixed address is written to the controller before it is returned.
                var randomAddress = new BluetoothAddress(BluetoothAddressType.RandomStatic, new byte[] { 0x54, 0x76, 0x98, 0xBA, 0xDC, 0xFE }, Endianness.LittleEndian);
                this.HostController.ExecuteCommand(LESetRandomAddressOpCode, randomAddress.GetAddress(Endianness.LittleEndian));
                return randomAddress;
            }

            // A non-zero reply is returned as the public address.
            return new BluetoothAddress(true, address, Endianness.LittleEndian);
        }

        /// <summary>
        /// Accepts 27 to 251 octets, capped further by what the controller reported; for example,
        /// 200 passes when 251 is supported but throws when only 27 is supported. The transmit time
        /// sent is always the reported maximum.
        /// </summary>
        public void SetSuggestedDefaultDataLength(int suggestedMaxTxOctets)
        {
            if ((suggestedMaxTxOctets < 27) || (suggestedMaxTxOctets > 251) || (suggestedMaxTxOctets > this.MaximumDataLength.MaxSupportedTxOctets))
                throw new ArgumentOutOfRangeException("suggestedMaxTxOctets", suggestedMaxTxOctets, "The suggested value is not withing the allowed/supported range.");

            this.HostController.WriteSuggestedDefaultDataLength((ushort)suggestedMaxTxOctets, this.MaximumDataLength.MaxSupportedTxTime);
        }

        public void SetAdvertisingParameter(ushort minInterval, ushort maxInterval, AdvertisingType type, BluetoothAddress peerAddress)
        {
            lock (_lock)
            {
                ThrowIfDisposed();

                // The own-address-type byte is 0 for a public local address and 1 otherwise;
                // StartScan derives it the same way.
                this.HostController.SetAdvertisingParameter(minInterval, maxInterval, type, LocalAddress.IsPublic ? (byte)0 : (byte)1, peerAddress);
            }
        }

        public void SetAdvertisingData(AdvertiseInfoList advData, AdvertiseInfoList srData)
        {
            lock (_lock)
            {
                ThrowIfDisposed();

                // A null list becomes a null array. The nested call locks _lock again, which works
                // because Monitor locks are reentrant.
                SetAdvertisingData(advData?.ToByteArray(), srData?.ToByteArray());
            }
        }

        public void SetAdvertisingData(byte[] advData, byte[] srData)
        {
            lock (_lock)
            {
                ThrowIfDisposed();

                this.HostController.SetAdvertisingData(advData, srData);
            }
        }

        public void StartAdvertising()
        {
            lock (_lock)
            {
                ThrowIfDisposed();

                // The flag is set only after the controller call returns, so a throwing start
                // leaves IsAdvertising false.
                this.HostController.StartAdvertising();
                _isAdvertising = true;
            }
        }

        public void StopAdvertising()
        {
            lock (_lock)
            {
                ThrowIfDisposed();

                // The flag is cleared before the controller call, so IsAdvertising reads false
                // even if stopping fails.
                _isAdvertising = false;
                this.HostController.StopAdvertising();
            }
        }

        /// <summary>
        /// Any running scan is stopped first, then new filters and parameters are stored and the
        /// controller is started; IsScanning turns true only after the start command returns.
        /// </summary>
        public void StartScan(ushort interval = 0x00A0, ushort window = 0x0040, bool active = true, IList<Uuid> filter = null, bool filterDuplicates = false)
        {
            lock (_lock)
            {
                ThrowIfDisposed();

                // Must come before the filter assignment, because StopScan sets _scanFilters to
                // null.
                StopScan();

                _scanFilters = filter?.ToArray();

                _scanParameters = new ScanParameters
                {
                    Active  = active,
                    Interval = interval,
                    Window   = window,
                };

                // The fixed 0 argument is passed to the controller as given.
                this.HostController.StartScan(_scanParameters.Interval, _scanParameters.Window, _scanParameters.Active, this.LocalAddress.IsPublic ? (byte)0 : (byte)1, 0 ,filterDuplicates);

                _log.Info("Scan for devices started");

                _isScanning = true;
            }
        }

        public void StopScan()
        {
            lock (_lock)
            {
                ThrowIfDisposed();

                // The stop command is sent even when no scan is running.
                this.HostController.StopScan();

                _log.Info("Scan for peripheral stopped");

                _isScanning = false;
                _scanFilters = null;
            }
        }

        /// <summary>
        /// Attempts a central connection up to retries + 1 times (three with the default of 2),
        /// each attempt waiting up to timeout + 500 ms for the link (5500 ms by default). With
        /// acknowledge set, it also waits for the remote parameter request before the connection
        /// counts as established. The whole loop runs under _lock.
        /// </summary>
        public IConnection Connect(BluetoothAddress address, ushort scanInterval, ushort scanWindow, ushort minInterval, ushort maxInterval, ushort slaveLatency, ushort supervisionTimeout, int timeout = 5000, bool acknowledge = true, int retries = 2, CancellationToken cancellationToken = default(CancellationToken))
        {
            IConnection result;
            int retry;

            lock (_lock)
            {
                ThrowIfDisposed();

                retry = 0;

                while (true)
                {
                    // Each attempt starts with fresh wait events, a fresh handler and a null
                    // connection.
                    BluetoothAddress remoteAddress = address;
                    IConnection connection = null;

                    try
                    {
                        AutoResetEvent devicesConnectedEvent = new AutoResetEvent(false);
                        AutoResetEvent deviceDisconnectedEvent = new AutoResetEvent(false);
                        AutoResetEvent peripheralPreferredConnectionParameterResponse = new AutoResetEvent(false);

                        HciErrorCode disconnectReason = HciErrorCode.Success;

                        // Only a successful central connection to the requested address creates
                        // the connection; later disconnect and parameter-request events are
                        // matched against that connection's handle.
                        EventHandler<BleEventReceivedEventArgs> connectedHandler = (s, e) =>
                        {
                            if(e.Event.EventId == BleEventId.Connected)
                            {
                                ConnectedEvent connectedEvent = e.Event as ConnectedEvent;

                                if (connectedEvent != null && connectedEvent.Status == HciErrorCode.Success && connection == null && connectedEvent.Role == Role.Central && connectedEvent.PeerAddress.Equals(remoteAddress))
                                {
                                    connection = new HciConnection(this, connectedEvent.ConnectionHandle, Role.Central, remoteAddress, new ConnectionParameter(connectedEvent.ConnectionParameter.Interval, connectedEvent.ConnectionParameter.SlaveLatency, connectedEvent.ConnectionParameter.SupervisionTimeout));
                                    devicesConnectedEvent.Set();
                                    return;
                                }
                            }
                            else 
                            if (e.Event.EventId == BleEventId.Disconnected)
                            {
                                DisconnectedEvent disconnectedEvent = e.Event as DisconnectedEvent;
                                if (disconnectedEvent != null && disconnectedEvent.Status == HciErrorCode.Success && connection != null && connection.Handle == disconnectedEvent.ConnectionHandle)
                                {
                                    disconnectReason = disconnectedEvent.Reason;
                                    deviceDisconnectedEvent.Set();
                                    return;
                                }
                            }
                            else
                            {
                                ConnectionEvent connectionEvent = e.Event as ConnectionEvent;

                                if (connectionEvent != null)
                                {
                                    if (connection != null && connection.Handle == connectionEvent.ConnectionHandle)
                                    {
                                        switch (e.Event.EventId)
                                        {
                                            case BleEventId.RemoteConnectionParameterRequest:
                                                peripheralPreferredConnectionParameterResponse.Set();
                                                break;
                                        }
                                    }
                                }
                            }
                        };

                        try
                        {
                            Log.Info($"Connect to {remoteAddress}...");

                            devicesConnectedEvent.Reset();

                            this.HostController.EventReceived += connectedHandler;
                            this.HostController.Connect(LocalAddress, remoteAddress, scanInterval, scanWindow, minInterval, maxInterval, slaveLatency, supervisionTimeout, 0, 0xFFFF);

                            WaitHandle[] waitHandles = new WaitHandle[]
                            {
                            devicesConnectedEvent,
                            cancellationToken.WaitHandle
                            };

                            // The wait returns the index of the first handle that was signalled,
                            // or WaitTimeout.
                            int waitHandle = WaitHandle.WaitAny(waitHandles, timeout + 500);

                            if (waitHandle == WaitHandle.WaitTimeout)
                            {
                                // On timeout or cancellation the pending connection request is
                                // withdrawn before throwing, so the controller is free for the
                                // retry.
                                this.HostController.ConnectCancel();

                                throw new Exception("Unable to connect peripheral");
                            }

                            if (object.ReferenceEquals(waitHandles[waitHandle], cancellationToken.WaitHandle))
                            {
                                this.HostController.ConnectCancel();

                                throw new Exception("Connect cancelled");
                            }

                            // The remote-features read is sent, but the wait is for a disconnect,
                            // the remote connection parameter request or cancellation; only the
                            // parameter request lets the attempt succeed.
                            if (acknowledge)
                            {
                                try
                                {
                                    Log.Info($"Waiting for acknowledge (Connection: 0x{connection.Handle})");

                                    byte[] data = new byte[2];
                                    BufferAccess.WriteUInt16LittleEndian(connection.Handle, data, 0);
                                    this.HostController.ExecuteAsynchronousCommand(LEReadRemoteFeaturesOpCode, data, 0, cancellationToken);
                                   
                                    waitHandles = new WaitHandle[]
                                       {
                                        deviceDisconnectedEvent,
                                        peripheralPreferredConnectionParameterResponse,
                                        cancellationToken.WaitHandle
                                       };

                                    waitHandle = WaitHandle.WaitAny(waitHandles, timeout + 500);

                                    if (waitHandle == WaitHandle.WaitTimeout)
                                        throw new Exception("Unable to connect peripheral");

                                    if (object.ReferenceEquals(waitHandles[waitHandle], deviceDisconnectedEvent))
                                        throw new ConnectionLostException(disconnectReason);
                                    else
                                    if (object.ReferenceEquals(waitHandles[waitHandle], cancellationToken.WaitHandle))
                                        throw new Exception("Connect cancelled");
                                }
                                catch (Exception)
                                {
                                    // Any failure during acknowledgement tears the new link down,
                                    // ignoring errors from that attempt, before the exception
                                    // moves on to the retry logic.
                                    try
                                    {
                                        this.HostController.Disconnect(connection.Handle, HciErrorCode.RemoteUserTerminatedConnection);
                                    }
                                    catch (Exception) { }

                                    throw;
                                }
                            }

                            // As with incoming connections, the connection is registered before
                            // Connected is raised and its pending events are flushed afterwards.
                            this.Connections.Add(connection);

                            Connected?.Invoke(this, new ConnectedEventArgs(connection));

                            ((HciConnection)connection).FlushPendingEvents();


                            Log.Info($"Connected to {remoteAddress}");

                            result = connection;
                            break;
                        }
                        finally
                        {
                            // The temporary handler is always removed, so it never sees events
                            // from a later attempt.
                            this.HostController.EventReceived -= connectedHandler;
                        }
                    }
                    catch (Exception e)
                    {
                        // Every failure, including cancellation, is logged and counts as one
                        // attempt.
                        Log.Info($"Connect to {remoteAddress} failed ({(e.Message ?? e.GetType().ToString())})");

                        ((IDisposable)connection)?.Dispose();
                        connection = null;

                        // retry is compared and then incremented: with retries = 2 the values 0
                        // and 1 continue and 2 rethrows, so there are three attempts in total.
                        if (retry++ < retries)
                        {
                            continue;
                        }
                        else
                        {
                            throw;
                        }
                    }
                }
            }

            return result;
        }

        public Task<IConnection> ConnectAsync(BluetoothAddress address, ushort scanInterval, ushort scanWindow, ushort minInterval, ushort maxInterval, ushort slaveLatency, ushort supervisionTimeout, int timeout = 5000, bool acknowledge = true, int retries = 2, CancellationToken cancellationToken = default(CancellationToken))
        {
            // Runs the blocking Connect on the thread pool; the token can also cancel the task
            // before it starts.
            return Task.Run<IConnection>(() => Connect(address, scanInterval, scanWindow, minInterval, maxInterval, slaveLatency, supervisionTimeout, timeout, acknowledge, retries, cancellationToken), cancellationToken);
        }

        public void Disconnect(IConnection connection, HciErrorCode reason = HciErrorCode.RemoteUserTerminatedConnection, CancellationToken cancellationToken = default(CancellationToken))
        {
            lock (_lock)
            {
                ThrowIfDisposed();

                // A connection not in Connections is ignored without error.
                if (!this.Connections.Contains(connection))
                    return;

                try
                {
                    Log.Info($"Disconnect from {connection.Address}..");

                    // Goes through the handle-based overload, which takes _lock again on the same
                    // thread.
                    Disconnect(connection.Handle, reason, cancellationToken);

                    Log.Info($"Disconnected from {connection.Address}");
                }
                catch (Exception e)
                {
                    Log.Info($"Disconnect from {connection.Address} failed ({(e.Message ?? e.GetType().ToString())})");

                    throw;
                }
            }
        }

        public Task DisconnectAsync(IConnection connection, HciErrorCode reason = HciErrorCode.RemoteUserTerminatedConnection, CancellationToken cancellationToken = default(CancellationToken))
        {
            return Task.Run(() => Disconnect(connection, reason, cancellationToken), cancellationToken);
        }

        /// <summary>
        /// Sends the disconnect and waits up to 1000 ms for this adapter's Disconnected event for
        /// the same handle. Cancellation only stops the wait and is logged, while a timeout throws.
        /// </summary>
        public void Disconnect(ushort connectionHandle, HciErrorCode reason = HciErrorCode.RemoteUserTerminatedConnection, CancellationToken cancellationToken = default(CancellationToken))
        {
            lock (_lock)
            {
                ThrowIfDisposed();

                using (AutoResetEvent disconnectedEvent = new AutoResetEvent(false))
                {

                    // Disconnected is raised by OnHostControllerEventReceived only for handles
                    // still in Connections, so an untracked handle always ends in the timeout
                    // exception.
                    EventHandler<DisconnectedEventArgs> disconnectedEventHandler = (s, e) =>
                    {
                        if (e.Connection.Handle == connectionHandle)
                            disconnectedEvent.Set();
                    };

                    try
                    {
                        // Subscribed before the command is sent so a fast disconnection event is
                        // not missed.
                        this.Disconnected += disconnectedEventHandler;

                        this.HostController.Disconnect(connectionHandle, reason);

                        WaitHandle[] waitHandles = new WaitHandle[]
                        {
                        disconnectedEvent,
                        cancellationToken.WaitHandle
                        };

                        int waitHandle = WaitHandle.WaitAny(waitHandles, 1000);

                        if (waitHandle == WaitHandle.WaitTimeout)
                            throw new Exception("Unable to disconnect peripheral");

                        if (object.ReferenceEquals(waitHandles[waitHandle], disconnectedEvent))
                        {
                            Log.Info("Connection disconnected");
                        }
                        else
                        if (object.ReferenceEquals(waitHandles[waitHandle], cancellationToken.WaitHandle))
                        {
                            Log.Info("Disconnection cancelled");
                        }
                    }
                    finally
                    {
                        this.Disconnected -= disconnectedEventHandler;
                    }
                }
            }
        }

        public Task DisconnectAsync(ushort connectionHandle, HciErrorCode reason = HciErrorCode.RemoteUserTerminatedConnection, CancellationToken cancellationToken = default(CancellationToken))
        {
            return Task.Run(() => Disconnect(connectionHandle, reason, cancellationToken), cancellationToken);
        }

        /// <summary>
        /// Runs the action and rethrows the two HCI connection exceptions as their adapter-level
        /// counterparts; any other exception passes through unchanged.
        /// </summary>
        internal static void InvokeAndTranslate(Action action, bool throwException = true)
        {
            try
            {
                action();
            }
            catch (HciConnectionClosedException e)
            {
                throw new ConnectionClosedException(e.Message);
            }
            catch (HciConnectionLostException e)
            {
                throw new ConnectionLostException(e.Reason);
            }
        }

        /// <summary>
        /// Only the disposing path releases anything: it unsubscribes from controller events,
        /// disposes all connections, the work queue and the log. The finalizer path does nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.HostController.EventReceived -= OnHostControllerEventReceived;

                Connections.Dispose();

                this.WorkQueue.Dispose();

                ((IDisposable)this.Log)?.Dispose();
            }
        }

        /// <summary>
        /// The flag is checked and set under lock(this) so a second or concurrent call returns at
        /// once; the cleanup itself runs outside that lock.
        /// </summary>
        public void Dispose()
        {
            lock (this)
            {
                if (_disposed)
                    return;

                _disposed = true;
            }

            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~Adapter()
        {
            Dispose(false);
        }

        static bool AllZero(byte[] array)
        {
            foreach (byte b in array)
            {
                if (b != 0x00)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Removes stored active-scan reports received more than 10 ms ago; for example, a report
        /// stored at 0 ms is removed by a call at 11 ms but kept at 9 ms. Callers hold the _devices
        /// lock.
        /// </summary>
        void RemoveOutdated()
        {
            var now = DateTime.UtcNow;

            var outdatedReports = new List<ScanReport>();

            foreach (var device in _devices)
            {
                if (now - device.ReceivedAt > new TimeSpan(0, 0, 0, 0, 10))
                {
                    outdatedReports.Add(device);
                }
            }

            // Removal happens in a second pass because a List cannot be changed while it is being
            // enumerated.
            foreach (var report in outdatedReports)
            {
                _devices.Remove(report);
            }
        }

        /// <summary>
        /// Queues the handler on the FIFO worker instead of calling it inline; exceptions are
        /// logged with the handler's method and target and go no further.
        /// </summary>
        internal void RaiseEvent<T>(EventHandler<T> eventHandler, Object sender, T e)
        {
            if (eventHandler == null)
                return;

            this.workerThread.QueueUserWorkItem((state) =>
            {
                try
                {
                    eventHandler(sender, e);
                }
                catch (Exception ex)
                {
                    Object target = eventHandler.Target != null ? eventHandler.Target : "unknown";
                    String eventMethod = eventHandler.Method != null && eventHandler.Method.Name != null ? eventHandler.Method.Name : "unknown";
                    
                    this.Log.Error(string.Format("Exception in event handler '{0}' in '{1}'", eventMethod, target), ex);
                }
            }, null);
        }

        void ThrowIfDisposed()
        {
            if (_disposed)
                throw new ObjectDisposedException("Adapter", "Adapter object already disposed.");
        }

        /// <summary>
        /// Merges the advertising payload and the optional scan response into one list for
        /// filtering, then raises DeviceDiscovered with both raw payloads.
        /// </summary>
        private void OnAdvertisingReportReceived(AdvertisingReportEvent report, AdvertisingReportEvent scan_rsp)
        {
            AdvertiseInfoList advertiseInfoList = new AdvertiseInfoList();

            // Malformed data is logged at debug level and skipped, so the device is still reported
            // with its raw bytes, but filtering then sees only what parsed.
            if (report?.Data != null)
            {
                try
                {
                    advertiseInfoList.AddRange(new AdvertiseInfoList(report.Data));
                }
                catch (Exception)
                {
                    Log.Debug("Invalid advertising data received");
                }
            }

            if (scan_rsp?.Data != null)
            {
                try
                {
                    advertiseInfoList.AddRange(new AdvertiseInfoList(scan_rsp.Data));
                }
                catch (Exception)
                {
                    Log.Debug("Invalid scan response data received");
                }
            }

            // filtering
            if (_scanFilters != null)
            {
                bool match = false;

                foreach (Uuid u in _scanFilters)
                {
                    match = advertiseInfoList.CheckService(u);
                    if (match == true)
                        break;
                }

                if (match == false)
                    return;
            }

            // Non-connectable undirected and scannable undirected report types are the only ones
            // flagged as non-connectable.
            bool NonConnectable = (report.Type == AdvertisingReportEventType.NonConnectableUndirected) || (report.Type == AdvertisingReportEventType.ScanableUndirected);

            DeviceDiscoveredEventArgs e = new DeviceDiscoveredEventArgs(report.PeerAddress, report.Rssi, report.Data, scan_rsp?.Data, NonConnectable);
            RaiseEvent(this.DeviceDiscovered, this, e);
        }

        /// <summary>
        /// Pairs a stored advertising report with the UTC time it was stored, which the
        /// scan-response lookup and RemoveOutdated compare against.
        /// </summary>
        internal class ScanReport
        {
            DateTime receivedAt;

            public DateTime ReceivedAt { get => receivedAt; set => receivedAt = value; }

            public AdvertisingReportEvent Report { get => report; set => report = value; }

            AdvertisingReportEvent report;

            public ScanReport(AdvertisingReportEvent report)
            {
                this.ReceivedAt = DateTime.UtcNow;
                this.Report = report;
            }
        }

        /// <summary>
        /// Holds the settings of the current scan; StartScan always sets all three through its
        /// initializer, replacing the defaults set here.
        /// </summary>
        class ScanParameters
        {
            bool active;

            ushort interval;

            ushort window;

            public bool Active { get => active; set => active = value; }
            public ushort Interval { get => interval; set => interval = value; }
            public ushort Window { get => window; set => window = value; }

            public ScanParameters()
            {
                active = false;

                this.interval = (ushort)Core.Utility.MsToTimeunit(100, Timeunit.s_0_625ms);
                this.window = (ushort)Core.Utility.MsToTimeunit(40, Timeunit.s_0_625ms);
            }
        }
    }
}
