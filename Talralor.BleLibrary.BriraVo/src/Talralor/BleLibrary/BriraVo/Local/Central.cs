/*
 * Drives a BLE central role over a serial dongle: the constructor queues dongle initialization and
 * configuration on a parallel task controller, and completion callbacks publish system
 * information, raise fatal errors or start listening to dongle frames. Public scan, TX power and
 * peripheral calls only enqueue tasks; scan state and the UUID filter are shared under a lock on
 * the instance and decide whether scans are restarted. Incoming advertising reports are paired
 * with their scan responses by address in a short-lived list, filtered by UUID and raised as
 * PeripheralDiscovered events. Host stack error codes are translated into BleResult values for the
 * task layer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Talralor.BleLibrary.Adapter;
using Talralor.BleLibrary.Local;
using Talralor.BleLibrary.Remote;
using Talralor.DotNETLibrary.Log;
using Talralor.BleLibrary.BriraVo.Driver;
using Talralor.BleLibrary.BriraVo.Driver.Ceva;
using Talralor.BleLibrary.BriraVo.Remote;
using Talralor.BleLibrary.Utility;

namespace Talralor.BleLibrary.BriraVo.Local
{
    #region Class Definition
    /// <summary>
    /// Adapter class for BriraVo specific Central implementation.
    /// </summary>
    public sealed class Central : ICentral, IDisposable
    {
        #region Members
        /// <summary>
        /// Time a scan, TX power or ping task may wait for its completion. A scan task is
        /// pending while the dongle scans, so it blocks the link tasks at most this long.
        /// </summary>
        private const int ScanTaskTimeout = 1000;
        /// <summary>
        /// Scan intent requested by the caller; set and cleared under lock(this) by the scan
        /// methods and read when deciding to restart a scan or to drop advertising reports.
        /// </summary>
        private bool _isScanning;
        /// <summary>
        /// UUID filter for discovery; null means no filtering, while an empty array means no report
        /// can match.
        /// </summary>
        private Uuid[] _scanFilterUuids;
        /// <summary>
        /// Advertising reports still waiting for their scan response; guarded by locking the list
        /// itself, not the instance.
        /// </summary>
        private readonly List<ReceivedAdvReport> _advReceiveList;
        private IAdapter _adapter;
        private IBondManager _bondManager;
        /// <summary>
        /// Replaced as a whole by the result of a successful InitializeCommunication task; empty
        /// until then.
        /// </summary>
        private IDictionary<string, string> _systemInformation;
        private readonly ILog _log;
        /// <summary>
        /// Dongle whose FrameReceived event feeds OnFrameReceived once configuration has succeeded.
        /// </summary>
        private Driver.Dongle _hciAdapter;
        /// <summary>
        /// Runs the queued dongle tasks; its start and completion events drive scan restarts and
        /// initialization results.
        /// </summary>
        private TaskControllerParallel _taskController;
        #endregion Members
        #region Event Declaration

        /// <summary>
        /// Each event starts with an empty delegate, so it always has at least one handler when
        /// passed to EventBase.DispatchEvent.
        /// </summary>
        public event EventHandler<PeripheralDiscoveredEventArgs> PeripheralDiscovered = delegate { };
        public event EventHandler<BluetoothStateChangedEventArgs> BluetoothStateChanged = delegate { };
        public event EventHandler<EventArgs> SystemInformationUpdated = delegate { };
        public event EventHandler<FatalErrorEventArgs> FatalError = delegate { };

        #endregion Event Declaration
        #region Properties

        /// <summary>
        /// Get the dongle specific system information.
        /// </summary>
        /// <returns>Dictionary with the dongle specific system information.</returns>
        public IDictionary<string, string> SystemInformation
        {
            get
            {
                return _systemInformation;
            }

            private set
            {
                _systemInformation = value;
            }
        }

        /// <summary>
        /// Get the adapter.
        /// </summary>
        /// <returns>The adapter as IAdapter</returns>
        public IAdapter Adapter
        {
            get
            {
                return _adapter;
            }

            private set
            {
                _adapter = value;
            }
        }

        /// <summary>
        /// Get the current state of the BT dongle as BluetoothState enumeration.
        /// </summary>
        public BluetoothState BluetoothState
        {
            get
            {
                // Returns Enabled unconditionally; no dongle state is queried.
                return BluetoothState.Enabled;
            }
        }

        ///<summary>
        /// Get the BondManager of the BtTransceiver specific BondManager implementation.
        /// </summary>
        public IBondManager BondManager
        {
            get { return _bondManager; }
            private set { _bondManager = value; }
        }

        /// <summary>
        /// Get the ILog object used for traces .
        /// </summary>
        public ILog Log
        {
            get { return _log; }
        }

        /// <summary>
        /// Get the Dongle object.
        /// </summary>
        public Driver.Dongle Dongle
        {
            get { return _hciAdapter; }
            private set { _hciAdapter = value; }
        }

        /// <summary>
        /// Get the TaskController.
        /// </summary>
        internal TaskControllerParallel TaskController
        {
            get { return _taskController; }
            private set { _taskController = value; }
        }

        #endregion Properties
        #region Constructors

        /// <summary>
        /// Internal constructor of the Central.
        /// </summary>
        /// <param name="dongleCrdeFilePath">CRDE string (e.g. "Dongle://COM13:115200").</param>
        internal Central(string dongleCrdeFilePath, string encryptionKey)
            : this(new Driver.Dongle(dongleCrdeFilePath), encryptionKey)
        {
        }

        /// <summary>
        /// Builds the central on a dongle that is already open.
        /// </summary>
        internal Central(Driver.Dongle dongle, string encryptionKey)
        {
            // Builds the fixed members first, then the task controller, then queues the two dongle
            // setup tasks; frame handling is not wired here but only after ConfigureDongle
            // completes successfully.
            _log = LogManager.GetLogger("Talralor.BleLibrary.BriraVo.Local.Central");

            // Initialize properties
            Adapter = new Adapter();
            SystemInformation = new Dictionary<string, string>();

            _isScanning = false;
            _scanFilterUuids = null;

            _advReceiveList = new List<ReceivedAdvReport>();


            // Initialize dongle
            Dongle = dongle;

            // The controller gets its completion handler before any task is enqueued, so the
            // results of the setup tasks below are not missed.
            TaskController = new TaskControllerParallel(Adapter, Log);
            TaskController.TaskStarted += OnTaskStarted;
            TaskController.TaskCompleted += OnTaskCompleted;

            // Initialize members
            BondManager = new BondManager(this, encryptionKey);

            // Initialization (1000 ms limit) is enqueued before configuration (6000 ms limit); the
            // success of each is handled separately in OnTaskCompleted.
            TaskController.Enqueue(new InitializeCommunication(this), 1000);
            TaskController.Enqueue(new ConfigureDongle(this), 6000);
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Starts the scan for peripherals.
        /// </summary>
        public void StartScan()
        {
            lock (this)
            {
                // Clearing the filter makes every subsequent report pass, even if a filtered scan
                // was running before.
                _scanFilterUuids = null;

                Log.Info("Scan for peripheral started");
                _isScanning = true;
                // Each call enqueues a new start task; calling StartScan twice queues two, and the
                // latest filter applies to all reports from then on.
                this.TaskController.Enqueue(new StartScanForDevices(this), ScanTaskTimeout);
            }
        }

        /// <summary>
        /// Starts the scan for peripherals advertising one of the given UUIDs.
        /// </summary>
        public void StartScan(string[] uuids)
        {
            lock (this)
            {
                // Each string is turned into a Uuid through its constructor; a null array throws
                // on Length before the scan flag is changed.
                _scanFilterUuids = new Uuid[uuids.Length];
                for (int i = 0; i < uuids.Length; i++)
                {
                    _scanFilterUuids[i] = new Uuid(uuids[i]);
                }

                Log.Info("Scan for peripheral started");
                _isScanning = true;
                this.TaskController.Enqueue(new StartScanForDevices(this), ScanTaskTimeout);
            }
        }

        /// <summary>
        /// Starts the scan for peripherals advertising one of the given UUIDs.
        /// </summary>
        public void StartScan(Uuid[] uuids)
        {
            lock (this)
            {
                // The array is stored by reference, so later changes by the caller to its elements
                // alter the filter; passing null behaves like the unfiltered overload.
                _scanFilterUuids = uuids;

                Log.Info("Scan for peripheral started");
                _isScanning = true;
                this.TaskController.Enqueue(new StartScanForDevices(this), ScanTaskTimeout);
            }
        }

        /// <summary>
        /// Stops the scan for peripherals.
        /// </summary>
        public void StopScan()
        {
            lock (this)
            {
                // Filter and flag are cleared before the stop task is even queued, so reports
                // arriving meanwhile are dropped by the _isScanning check in OnFrameReceived.
                _scanFilterUuids = null;

                Log.Info("Scan for peripheral stopped");
                _isScanning = false;
                TaskController.Enqueue(new StopScanForDevices(this), ScanTaskTimeout);
            }
        }

        /// <summary>
        /// Always reports true, matching BluetoothState.
        /// </summary>
        public bool IsEnabled()
        {
            return true;
        }

        public IPeripheral CreatePeripheralByUuid(Uuid uuid, string name)
        {
            return CreatePeripheral(uuid, name);
        }

        /// <summary>
        /// Reverses the identifier built in SendPeripheralDiscovered: in big-endian byte order byte
        /// 9 holds the address type and bytes 10 to 15 the six address bytes, so a Uuid
        /// "00000000-0000-0000-0001-112233445566" gives type 1 and address 11 22 33 44 55 66.
        /// </summary>
        public IPeripheral CreatePeripheral(Uuid uuid, string name)
        {
            // read address type from 16-bytes uuid
            BluetoothAddressType type = (BluetoothAddressType)uuid.GetData(Talralor.Bluetooth.Core.Endianness.BigEndian)[9];

            // read bt address from 16-bytes uuid
            byte[] address = new byte[6];
            // Only the last six of the sixteen bytes are copied; bytes 0 to 8 are ignored.
            Array.Copy(uuid.GetData(Talralor.Bluetooth.Core.Endianness.BigEndian), 10, address, 0, 6);

            return new Peripheral(this, uuid, new BluetoothAddress(address, type), name);
        }

        public IPeripheral CreatePeripheral(PeripheralDiscoveredEventArgs discoveredEventArgs)
        {
            // Builds the peripheral from the event's identifier, address and name; a null argument
            // throws ArgumentException instead of a NullReferenceException.
            if (discoveredEventArgs != null)
            {
                PeripheralDiscoveredEventArgs e = discoveredEventArgs;
                return new Peripheral(this, e.Uuid, e.Address, e.Name);
            }
            else
            {
                throw new ArgumentException("Event arguments are invalid. Are these received by a PeripheralDiscovered event of this central instance?");
            }
        }

        /// <summary>
        /// Only enqueues the task; the outcome is logged in OnTaskCompleted rather than returned.
        /// </summary>
        public void SetTxPower(int txPower)
        {
            TaskController.Enqueue(new SetTxPower(this, txPower), ScanTaskTimeout);
        }

        #endregion Public Methods
        #region Event Handler

        /// <summary>
        /// When any task starts while a scan is wanted, another start-scan task is queued, keeping
        /// the scan alive around other dongle tasks.
        /// </summary>
        internal void OnTaskStarted()
        {
            lock (this)
            {
                if (_isScanning)
                {
                    Log.Info("Scan for peripheral restarted");
                    TaskController.Enqueue(new StartScanForDevices(this), ScanTaskTimeout);
                }
            }
        }

        #endregion Event Handler
        #region IDisposable Implementation

        /// <summary>
        /// Cleans up the instance.
        /// </summary>
        public void Dispose()
        {
            // Each part is released and nulled, so a second Dispose call finds nothing left to do;
            // the task controller goes first, then the dongle.
            if (TaskController != null)
            {

                TaskController.TaskStarted -= OnTaskStarted;
                TaskController.TaskCompleted -= OnTaskCompleted;
                TaskController.Dispose();
                TaskController = null;
            }

            if (Dongle != null)
            {
                // Unsubscribing is done even if OnFrameReceived was never attached, which C#
                // allows without error.
                Dongle.FrameReceived -= OnFrameReceived;
                Dongle.Dispose();
                Dongle = null;
            }
        }

        #endregion IDisposable Implementation
        #region Private Methods

        /// <summary>
        /// Maps the explicitly listed host stack codes one to one; everything else falls through to
        /// the range check below.
        /// </summary>
        internal static BleResult ConvertHostStackErrorCode(HostStackErrorCode code)
        {
            switch (code)
            {
                case HostStackErrorCode.GAP_ERR_NO_ERROR: return BleResult.Success;

                case HostStackErrorCode.ATT_ERR_INSUFF_AUTHEN: return BleResult.AuthenticationFailure;
                case HostStackErrorCode.ATT_ERR_INSUFF_AUTHOR: return BleResult.AuthorizationFailure;
                case HostStackErrorCode.ATT_ERR_INSUFF_ENC_KEY_SIZE: return BleResult.KeyMissingFailure;
                case HostStackErrorCode.ATT_ERR_INSUFF_ENC: return BleResult.LowEncryptionFailure;

                case HostStackErrorCode.ATT_ERR_ATTRIBUTE_NOT_FOUND: return BleResult.AttributeNotExistFailure;
                case HostStackErrorCode.ATT_ERR_ATTRIBUTE_NOT_LONG: return BleResult.AttributeInvalid;
                case HostStackErrorCode.ATT_ERR_INVALID_ATTRIBUTE_VAL_LEN: return BleResult.Invalid;
                case HostStackErrorCode.ATT_ERR_INVALID_OFFSET: return BleResult.InvalidOffset;
                case HostStackErrorCode.ATT_ERR_INVALID_HANDLE: return BleResult.InvalidHandle;
                case HostStackErrorCode.ATT_ERR_INVALID_PDU: return BleResult.InvalidPdu;
                case HostStackErrorCode.ATT_INSUFF_RESOURCE: return BleResult.AttributeTooLong;
                case HostStackErrorCode.ATT_ERR_READ_NOT_PERMITTED: return BleResult.ReadNotPermitted;
                case HostStackErrorCode.ATT_ERR_WRITE_NOT_PERMITTED: return BleResult.WriteNotPermitted;
                case HostStackErrorCode.ATT_ERR_REQUEST_NOT_SUPPORTED: return BleResult.NotSupported;
                case HostStackErrorCode.ATT_ERR_PREPARE_QUEUE_FULL: return BleResult.PrepareQueueFull;
                case HostStackErrorCode.ATT_ERR_UNLIKELY_ERR: return BleResult.Unlikely;
                case HostStackErrorCode.ATT_UNSUPP_GRP_TYPE: return BleResult.UnsupportedGroupType;

                case HostStackErrorCode.GAP_ERR_NOT_SUPPORTED: return BleResult.InvalidParameter;
                case HostStackErrorCode.GAP_ERR_TIMEOUT: return BleResult.Timeout;
                default: break;
            }

            // application specific ATT error codes
            if ((int)code >= 0x80 &&
                        (int)code < 0xA0)
            {
                // Codes 0x80 to 0x9F are shifted into the BleResult range 0x480 to 0x49F, so 0x85
                // becomes 0x485 and 0x9F becomes 0x49F.
                return (BleResult)(0x480 + ((int)code - 0x80));
            }

            // Any other unlisted code, including values at or above 0xA0, becomes
            // InvalidOperation.
            return BleResult.InvalidOperation;
        }

        /// <summary>
        /// Removes every pending advertising report received more than 10 ms ago; matches are
        /// collected first because a List cannot be modified while it is enumerated.
        /// </summary>
        private void EvictRecentReceivedAdvReports()
        {
            var now = DateTime.UtcNow;
            var evictList = new List<ReceivedAdvReport>();
            foreach (var r in _advReceiveList)
            {
                // LastConnect is the moment the report object was created, so an advertising
                // report lives at most about 10 ms waiting for its scan response unless no further
                // report arrives to trigger eviction.
                if (now - r.LastConnect > new TimeSpan(0, 0, 0, 0, 10))
                {
                    evictList.Add(r);
                }
            }

            foreach (var r in evictList)
            {
                _advReceiveList.Remove(r);
            }
        }

        /// <summary>
        /// Merges the data of both reports, applies the UUID filter, then derives connectability
        /// (every type except ADV_NONCONN_UNDIR and ADV_DISC_UNDIR), a signed RSSI (a raw 0xC4
        /// reads as -60) and the address from the first report before raising PeripheralDiscovered.
        /// The identifier puts the address type in byte 9 and the six address bytes in bytes 10 to
        /// 15, the layout CreatePeripheral reads back.
        /// </summary>
        private void SendPeripheralDiscovered(ReceivedAdvReport scanRsp, ReceivedAdvReport advReport)
        {
            // parse adverstising data segments
            AdvertiseInfoList advData;
            // Advertising data of the first report is parsed only when it is not of type
            // ADV_CONN_DIR; in that case an empty list is used.
            if (scanRsp.advReport.EvtType == AdvType.ADV_CONN_DIR)
            {
                // no adv data present for directed scan response packets
                advData = new AdvertiseInfoList();
            }
            else
            {
                advData = new AdvertiseInfoList(
                    scanRsp.advReport.Data.ArrayInst,
                    0,
                    scanRsp.advReport.DataLen);
            }
            // When called with a scan response, its data segments are appended to those of the
            // advertising report; non-connectable reports come without one.
            if (advReport != null)
            {
                advData.AddRange(new AdvertiseInfoList(
                    advReport.advReport.Data.ArrayInst,
                    0,
                    advReport.advReport.DataLen));
            }

            // filter scan results according to requested UUIDs
            if (_scanFilterUuids != null)
            {
                // A report passes when any filter UUID appears in any of the six complete or
                // partial 16, 32 or 128-bit UUID lists; a missing list is skipped.
                bool foundUuid = false;

                AdvertiseInfoUuid128List uuid128ListComplete = advData.Find(AdvertiseInfoType.Uuid128CompleteList) as AdvertiseInfoUuid128List;
                AdvertiseInfoUuid32List uuid32ListComplete = advData.Find(AdvertiseInfoType.Uuid32CompleteList) as AdvertiseInfoUuid32List;
                AdvertiseInfoUuid16List uuid16ListComplete = advData.Find(AdvertiseInfoType.Uuid16CompleteList) as AdvertiseInfoUuid16List;
                AdvertiseInfoUuid128List uuid128ListPartial = advData.Find(AdvertiseInfoType.Uuid128PartialList) as AdvertiseInfoUuid128List;
                AdvertiseInfoUuid32List uuid32ListPartial = advData.Find(AdvertiseInfoType.Uuid32PartialList) as AdvertiseInfoUuid32List;
                AdvertiseInfoUuid16List uuid16ListPartial = advData.Find(AdvertiseInfoType.Uuid16PartialList) as AdvertiseInfoUuid16List;

                foreach (Uuid filterUuid in _scanFilterUuids)
                {
                    if (uuid128ListComplete != null && uuid128ListComplete.Contains(filterUuid))
                    {
                        foundUuid = true;
                    }

                    if (uuid32ListComplete != null && uuid32ListComplete.Contains(filterUuid))
                    {
                        foundUuid = true;
                    }

                    if (uuid16ListComplete != null && uuid16ListComplete.Contains(filterUuid))
                    {
                        foundUuid = true;
                    }

                    if (uuid128ListPartial != null && uuid128ListPartial.Contains(filterUuid))
                    {
                        foundUuid = true;
                    }

                    if (uuid32ListPartial != null && uuid32ListPartial.Contains(filterUuid))
                    {
                        foundUuid = true;
                    }

                    if (uuid16ListPartial != null && uuid16ListPartial.Contains(filterUuid))
                    {
                        foundUuid = true;
                    }

                    if (foundUuid)
                    {
                        break;
                    }
                }

                // No match means the report is silently dropped, with no event raised.
                if (!foundUuid)
                {
                    return;
                }
            }

            // determine if the device is connectable, from advertising event type
            bool isConnectable =
                scanRsp.advReport.EvtType != AdvType.ADV_NONCONN_UNDIR &&
                scanRsp.advReport.EvtType != AdvType.ADV_DISC_UNDIR;

            // read rssi
            sbyte rssi = (sbyte)scanRsp.advReport.Rssi;

            // create bd address
            BluetoothAddress bluetoothAddress = new BluetoothAddress(
                scanRsp.advReport.AdvAddr.ArrayInst.Reverse().ToArray(),
                scanRsp.advReport.AdvAddrType != PublicOrPrivateAddress.PUBLIC_ADDRESS);

            // create uuid
            Uuid uuid = new Uuid(String.Format("00000000-0000-0000-00{0:X2}-{1:X2}{2:X2}{3:X2}{4:X2}{5:X2}{6:X2}",
                                                (byte)bluetoothAddress.Type,
                                                bluetoothAddress.Address[0],
                                                bluetoothAddress.Address[1],
                                                bluetoothAddress.Address[2],
                                                bluetoothAddress.Address[3],
                                                bluetoothAddress.Address[4],
                                                bluetoothAddress.Address[5]));

            // send PeripheralDiscovered event
            EventBase.DispatchEvent(PeripheralDiscovered, this, new PeripheralDiscoveredEventArgs(uuid, bluetoothAddress, (int)rssi, advData, isConnectable), BleConfiguration.EventDispatchDurationLimit);
        }

        /// <summary>
        /// Runs on frames delivered by the dongle and reacts to three message ids; all others are
        /// ignored. A frame whose parameter object has the wrong type throws.
        /// </summary>
        private void OnFrameReceived(object sender, FrameReceivedEventArgs e)
        {
            switch (e.Frame.Id)
            {
                case MessageId.GAPM_CMP_EVT:
                    GapmCmpEvt cmpEvent = e.Frame.ParameterObject as GapmCmpEvt;
                    if (cmpEvent == null)
                    {
                        throw new Exception(String.Format("Unexpected object type for message {0}", e.Frame.Id));
                    }

                    // A timed-out active scan is restarted as long as the caller has not stopped
                    // scanning, giving a continuous scan across dongle scan windows.
                    if (cmpEvent.Operation == GapmOperationFlags.GAPM_SCAN_ACTIVE
                        && cmpEvent.Status == HostStackErrorCode.GAP_ERR_TIMEOUT)
                    {
                        lock (this)
                        {
                            if (_isScanning)
                            {
                                TaskController.Enqueue(new StartScanForDevices(this), ScanTaskTimeout);
                            }
                        }
                    }
                    break;

                // A device-ready indication is only logged as fatal; no task or state is changed.
                case MessageId.GAPM_DEVICE_READY_IND:
                    Log.Fatal("DEVICE RESET");
                    break;

                case MessageId.GAPM_ADV_REPORT_IND:
                    // Reports arriving while no scan is wanted are discarded before parsing.
                    if (!_isScanning)
                    {
                        break;
                    }

                    GapmAdvReportInd advReportInd = e.Frame.ParameterObject as GapmAdvReportInd;
                    if (advReportInd == null)
                    {
                        throw new Exception(String.Format("Unexpected object type for message {0}", e.Frame.Id));
                    }

                    // Locking the list serializes report pairing and eviction across concurrently
                    // delivered frames.
                    lock (_advReceiveList)
                    {
                        // check if report matches report which was received last
                        ReceivedAdvReport receivedAdvReport = new ReceivedAdvReport(advReportInd.Report);
                        // Advertising reports are either raised at once (non-connectable types) or
                        // parked until a scan response with the same address arrives.
                        if (receivedAdvReport.advReport.EvtType != AdvType.ADV_SCAN_RESPONSE)
                        {
                            // received adv... report contains immediate adv data, but probably no scan rssi value
                            if (receivedAdvReport.advReport.EvtType == AdvType.ADV_DISC_UNDIR ||
                                receivedAdvReport.advReport.EvtType == AdvType.ADV_NONCONN_UNDIR)
                            {
                                // non-connectable peripheral, just don't wait for a scan response
                                SendPeripheralDiscovered(receivedAdvReport, null);
                            }
                            else
                            {
                                // wait for a corresponding scan response (addresses equal)
                                _advReceiveList.Add(receivedAdvReport);
                            }
                        }
                        else
                        {
                            // received scan response which contains a scan rssi value (addresses equal)
                            ReceivedAdvReport lastReceivedAdvReport = null;
                            // Among parked reports with the same address bytes and address type,
                            // the one that compares greatest under AdvReport's > operator is
                            // chosen; a copy of the list is searched.
                            ReceivedAdvReport[] advReceiveListArray = _advReceiveList.ToArray();
                            for (var i = 0; i < advReceiveListArray.Length; i++)
                            {
                                if (advReceiveListArray[i].advReport.AdvAddr.ArrayInst.SequenceEqual(receivedAdvReport.advReport.AdvAddr.ArrayInst) &&
                                    advReceiveListArray[i].advReport.AdvAddrType == receivedAdvReport.advReport.AdvAddrType)
                                {
                                    if (null == lastReceivedAdvReport || advReceiveListArray[i].advReport > lastReceivedAdvReport.advReport)
                                    {
                                        lastReceivedAdvReport = advReceiveListArray[i];
                                    }
                                }
                            }

                            // A scan response without a parked partner is not raised; it is only
                            // followed by eviction.
                            if (lastReceivedAdvReport != null)
                            {
                                // The chosen report leaves the list, so one advertising report is
                                // paired with at most one scan response; it is passed as the first
                                // argument and the scan response as the second.
                                _advReceiveList.Remove(lastReceivedAdvReport);

                                SendPeripheralDiscovered(lastReceivedAdvReport, receivedAdvReport);
                            }
                        }

                        // remove outdated received adv report objects (timeout = 10ms)
                        EvictRecentReceivedAdvReports();
                    }
                    break;
            }
        }

        #endregion Private Methods

        /// <summary>
        /// Builds a payload of 200 to 299 random bytes (the upper bound of Random.Next is
        /// exclusive) and enqueues it as a Ping task.
        /// </summary>
        private void SendReceiveData()
        {
            Random rand = new Random();
            byte[] value = new byte[rand.Next(200, 300)];
            rand.NextBytes(value);

            TaskController.Enqueue(new Ping(this, value), ScanTaskTimeout);
        }

        private void OnTaskStarted(object sender, TaskStartedEventArgs e)
        {
        }

        /// <summary>
        /// Reacts to the result types it knows: initialization, configuration and TX power; other
        /// completed tasks pass through without effect.
        /// </summary>
        private void OnTaskCompleted(object sender, TaskCompletedEventArgs e)
        {
            InitializeCommunication init = e.Task as InitializeCommunication;
            if (init != null)
            {
                if (e.Result == BleResult.Success)
                {
                    // The dictionary from the task replaces the current one before
                    // SystemInformationUpdated is raised, so handlers read the new values.
                    SystemInformation = init.SystemInformation;
                    EventBase.DispatchEvent(SystemInformationUpdated, this, EventArgs.Empty, BleConfiguration.EventDispatchDurationLimit);
                }
                else
                {
                    EventBase.DispatchEvent(FatalError, this, new FatalErrorEventArgs("Failed to initialize dongle"), BleConfiguration.EventDispatchDurationLimit);
                }
            }

            // Frame handling is attached only here, after the dongle is configured, so no
            // advertising or completion frames are processed before that.
            if (e.Task is ConfigureDongle)
            {
                if (e.Result == BleResult.Success)
                {
                    // Subscribing again on a repeated successful ConfigureDongle would attach the
                    // handler a second time.
                    Dongle.FrameReceived += OnFrameReceived;
                }
                else
                {
                    EventBase.DispatchEvent(FatalError, this, new FatalErrorEventArgs("Failed to configure dongle"), BleConfiguration.EventDispatchDurationLimit);
                }
            }

            // log set tx-power command result
            SetTxPower setTxPower = e.Task as SetTxPower;
            if (setTxPower != null)
            {
                // The value is narrowed to a signed byte for the log message, so a stored value of
                // 252 is logged as -4 dBm.
                int txPower = (sbyte)setTxPower.TxPower;
                if (e.Result == BleResult.Success)
                {
                    Log.Info(String.Format("TX-Power set to {0}dBm", txPower));
                }
                else
                {
                    Log.Error(String.Format("Failed to set TX-Power to {0}dBm", txPower));
                }
            }
        }

        #region Helpers

        /// <summary>
        /// Helper class to build up RSSI and advertising payload.
        /// </summary>
        internal sealed class ReceivedAdvReport
        {
            /// <summary>
            /// Kept read-only; pairing and filtering read its address, type, data and RSSI.
            /// </summary>
            private readonly AdvReport _advReport;
            /// <summary>
            /// Creation time of the wrapper, compared against the 10 ms eviction limit.
            /// </summary>
            private DateTime _lastConnect;

            internal AdvReport advReport
            {
                get
                {
                    return _advReport;
                }
            }

            internal DateTime LastConnect
            {
                get
                {
                    return _lastConnect;
                }
                set
                {
                    _lastConnect = value;
                }
            }

            /// <summary>
            /// Stamps the current UTC time so the report can be aged out by
            /// EvictRecentReceivedAdvReports.
            /// </summary>
            internal ReceivedAdvReport(AdvReport advReport)
            {
                LastConnect = DateTime.UtcNow;
                _advReport = advReport;
            }
        }
        #endregion

    }
    #endregion
}
