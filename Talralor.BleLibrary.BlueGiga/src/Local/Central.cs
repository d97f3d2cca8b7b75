/*
 * Drives a serial-attached BGAPI dongle as a BLE central. It starts and stops scans, reports
 * discovered peripherals and creates peripheral objects. Bytes arriving on the connection are fed
 * into a BgApiEventHub, whose events drive logging, scan-result assembly and the send thread's
 * response matching. Scan starts, scan stops and the initial dongle handshake are queued as tasks
 * on a sequential task controller. Outgoing command bytes go through EnqueuePacket to one
 * background send thread that writes them in queue order. The constructor opens the connection and
 * starts everything; Dispose ends scanning, stops the sender and closes the connection.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Talralor.BleLibrary.Adapter;
using Talralor.BleLibrary.BlueGiga.BGAPI;
using Talralor.BleLibrary.BlueGiga.BGAPI.BLE.Events.GAP;
using Talralor.BleLibrary.BlueGiga.BGAPI.BLE.Events.System;
using Talralor.BleLibrary.BlueGiga.BGAPI.BLE.Protocol;
using Talralor.BleLibrary.Local;
using Talralor.BleLibrary.Remote;
using Talralor.BleLibrary.Utility;
using Talralor.DotNETLibrary.Communication.Serial.Driver;
using Talralor.DotNETLibrary.Communication.Serial.Driver.Comport;
using Talralor.DotNETLibrary.Log;
using Talralor.DotNETLibrary.Utility;
using BluetoothAddress = Talralor.BleLibrary.Remote.BluetoothAddress;

namespace Talralor.BleLibrary.BlueGiga.Local
{
    /// <summary>
    /// Blue Giga central class
    /// </summary>
    public sealed class Central : ICentral, IDisposable
    {
        #region Constants

        private const int MessagePriorityNormal = 0;
        private const int MessagePriorityScanStart = 1;
        private const int MessagePriorityDisconnect = 2;
        private const int MessagePriorityBond = 3;
        private const int MessagePriorityRead = 4;
        private const int MessagePriorityDiscover = 5;
        private const int MessagePriorityWrite = 6;

        internal const bool EnableTracing = true;

        #endregion

        #region Variables

        /// <summary>
        /// True between StartScan and StopScan. While it is false, ScanResponse drops every result,
        /// and ResumeScan queues a new scan start only while it is true.
        /// </summary>
        private bool discover;
        /// <summary>
        /// Active scan filter. Null reports every advertiser; otherwise RaisePeripheralDiscovered
        /// reports only advertisers that list at least one of these UUIDs.
        /// </summary>
        private Uuid[] uuids;
        /// <summary>
        /// Advertisements waiting for their matching scan response (packet type 4). Guarded by
        /// locking the list itself, and pruned of entries older than 10 ms at each scan event.
        /// </summary>
        private List<ScanRecord> tempAdvertisementInfoLists;
        private Task sendThreadTask;
        /// <summary>
        /// Set by EnqueuePacket and Dispose to wake the send thread. Being auto-reset, each Set
        /// releases one wait, after which the thread drains the whole queue.
        /// </summary>
        private AutoResetEvent sendThreadEvent;
        /// <summary>
        /// The send thread checks this only after it has drained the queue, so packets queued
        /// before the flag is set are still written in that pass.
        /// </summary>
        private bool sendThreadExitRequest;
        /// <summary>
        /// FIFO of packets for the send thread; every access locks the queue object itself.
        /// </summary>
        private Queue<PendingPacket> sendPackets;
        /// <summary>
        /// Set once, under lock(this), by the first Dispose call. ThrowIfDisposed, ResumeScan and
        /// ScanResponse all consult it.
        /// </summary>
        private bool disposed;

        #endregion

        #region Properties

        /// <summary>
        /// Adapter
        /// </summary>
        public IAdapter Adapter { get; private set; }

        /// <summary>
        /// BluetoothState
        /// </summary>
        public BluetoothState BluetoothState { get { return BluetoothState.PoweredOn; } }

        /// <summary>
        /// Bond manager
        /// </summary>
        public IBondManager BondManager { get; private set; }

        /// <summary>
        /// System information
        /// </summary>
        public IDictionary<string, string> SystemInformation { get; private set; }

        /// <summary>
        /// Log in use
        /// </summary>
        public ILog Log { get { return LogInUse; } }

        /// <summary>
        /// Connection to BLE stack
        /// </summary>
        public IConnection Connection { get; private set; }

        /// <summary>
        /// Logger returned by Log; Initialize forces its level to Debug.
        /// </summary>
        private readonly ILog LogInUse = LogManager.GetLogger("Talralor.BleLibrary.BlueGiga.Local.Central");

        /// <summary>
        /// BGAPI host
        /// </summary>
        internal BgApiEventHub BGAPIHostInternal { get; private set; }

        /// <summary>
        /// BGAPI helper
        /// </summary>
        private TaskControllerSequential BGAPIHelper { get; set; }

        /// <summary>
        /// Dispatcher for posting callbacks
        /// </summary>
        internal FifoExecution BGAPIDispatcher { get; private set; }

        /// <summary>
        /// Boot event received
        /// </summary>
        internal FirmwareVersion BootEvent { get; private set; }

        #endregion

        #region Events

        /// <summary>
        /// Peripheral has been discovered
        /// </summary>
        /// <remarks>
        /// The event might be raised on an arbitrary thread and there are no guaranties that the event is
        /// raised on the main/UI thread. In test scenarios the event code might even be executed before
        /// Scan return.
        /// </remarks>
        public event EventHandler<PeripheralDiscoveredEventArgs> PeripheralDiscovered = delegate { };

        /// <summary>
        /// Bluetooth state has changed
        /// </summary>
        public event EventHandler<BluetoothStateChangedEventArgs> BluetoothStateChanged = delegate { };

        /// <summary>
        /// System information has been updated
        /// </summary>
        public event EventHandler<EventArgs> SystemInformationUpdated = delegate { };

        /// <summary>
        ///  Fatal error has occurred
        /// This event might be raised on arbitrary thread
        /// </summary>
        /// <remarks>
        /// The event might be raised on an arbitrary thread.
        /// </remarks>
        public event EventHandler<FatalErrorEventArgs> FatalError = delegate { };

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        public Central(string serial)
            : this(new ConnectionNative(serial, 256000, 8, StopBits.One, Parity.None, Handshake.RequestToSend, ThreadPriority.AboveNormal))
        {
        }

        /// <summary>
        /// Constructor over an already created connection to the dongle
        /// </summary>
        internal Central(IConnection connection)
        {
            Adapter = new Adapter();
            SystemInformation = new Dictionary<string, string>();
            // Stays null until the initialization task completes with success;
            // BGAPIHelperCompleted then fills it together with SystemInformation.
            BootEvent = null;
            Connection = connection;
            Initialize();
        }

        /// <summary>
        /// Wires the event hub, connection and send thread, then queues the dongle handshake. The
        /// send queue and thread exist before BGAPIHelper is created, so packets enqueued by helper
        /// tasks already have a consumer. The InitializeCommunicationTask outcome is handled in
        /// BGAPIHelperCompleted.
        /// </summary>
        private void Initialize()
        {
            Log.Level = LogLevel.Debug;
            BGAPIHostInternal = new BgApiEventHub();
            discover = false;
            uuids = null;
            tempAdvertisementInfoLists = new List<ScanRecord>();
            BGAPIDispatcher = new FifoExecution(ThreadPriority.Normal);
            BGAPIHostInternal.ScanResponse += ScanResponse;
            BGAPIHostInternal.Boot += BootHandler;
            BGAPIHostInternal.ScriptFailure += ScriptFailureHandler;
            BGAPIHostInternal.ProtocolError += ProtocolErrorHandler;
            BGAPIHostInternal.PacketReceived += MessageRx;
            BGAPIHostInternal.PacketSent += MessageTx;
            // Subscribing before Open means a close at any point after opening reaches
            // ConnectionClosed and raises FatalError.
            Connection.Closed += ConnectionClosed;
            Connection.Open();
            // Each received chunk is pushed byte by byte into the event hub, which parses packets
            // and raises the hub events subscribed above.
            Connection.DataReceived += ConnectionDataReceived;
            sendThreadEvent = new AutoResetEvent(false);
            sendPackets = new Queue<PendingPacket>();
            // LongRunning gives the blocking SendThread loop a dedicated thread instead of holding
            // a thread-pool worker indefinitely.
            sendThreadTask = Task.Factory.StartNew(SendThread, CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default);
            BondManager = new BondManager(this);
            BGAPIHelper = new TaskControllerSequential(Adapter, Log);
            BGAPIHelper.TaskStarted += BGAPIHelperStarted;
            BGAPIHelper.TaskCompleted += BGAPIHelperCompleted;
            BGAPIHelper.Enqueue(new InitializeCommunicationTask(this), 5000, default(CancellationToken));
        }

        #endregion

        #region Methods - Management

        /// <summary>
        /// Start peripheral scan
        /// </summary>
        public void StartScan()
        {
            KeyValidatorProvider.GetValidator().CheckApi();
            ThrowIfDisposed();

            // lock(this) keeps the filter and the discover flag consistent with StopScan and
            // ResumeScan, which take the same lock.
            lock (this)
            {
                // Clearing the filter makes every advertiser reportable.
                uuids = null;
                Log.Info("Scan for peripheral started");
                discover = true;
                BGAPIHelper.Enqueue(new StartScanTask(this), 1000, default(CancellationToken));
            }
        }

        /// <summary>
        /// Start peripheral scan
        /// </summary>
        public void StartScan(string[] uuids)
        {
            KeyValidatorProvider.GetValidator().CheckApi();
            ThrowIfDisposed();

            lock (this)
            {
                // Convert UUIDs
                this.uuids = new Uuid[uuids.Length];
                for (int i = 0; i < uuids.Length; i++)
                {
                    this.uuids[i] = new Uuid(uuids[i]);
                } // for

                Log.Info("Scan for peripheral started");
                discover = true;
                BGAPIHelper.Enqueue(new StartScanTask(this), 1000, default(CancellationToken));
            } // lock
        }

        /// <summary>
        /// Start peripheral scan
        /// </summary>
        public void StartScan(Uuid[] uuids)
        {
            KeyValidatorProvider.GetValidator().CheckApi();
            ThrowIfDisposed();

            lock (this)
            {
                // The caller's array is stored by reference, so later changes to its elements
                // alter the active filter.
                this.uuids = uuids;
                Log.Info("Scan for peripheral started");
                discover = true;
                BGAPIHelper.Enqueue(new StartScanTask(this), 1000, default(CancellationToken));
            } // lock
        }

        /// <summary>
        /// Stop peripheral scan
        /// </summary>
        public void StopScan()
        {
            ThrowIfDisposed();

            lock (this)
            {
                // Clearing the filter here means a later StartScan() without arguments starts
                // unfiltered.
                uuids = null;
                Log.Info("Scan for peripheral stopped");
                discover = false;
                BGAPIHelper.Enqueue(new StopScanTask(this), 1000, default(CancellationToken));
            } // lock
        }

        /// <summary>
        /// Query whatever the bluetooth adapter is enabled
        /// </summary>
        public bool IsEnabled()
        {
            // Always reports enabled, matching BluetoothState, which always returns PoweredOn.
            return true;
        }

        /// <summary>
        /// Create
        /// </summary>
        public IPeripheral CreatePeripheralByUuid(Uuid uuid, string name)
        {
            return (CreatePeripheral(uuid, name));
        }

        /// <summary>
        /// Create
        /// </summary>
        public IPeripheral CreatePeripheral(Uuid uuid, string name)
        {
            // Unpacks the synthetic UUID layout built in RaisePeripheralDiscovered: byte 9 of the
            // big-endian UUID is the address type, and bytes 10 to 15 are the six address bytes.
            // For example, 00000000-0000-0000-0001-112233445566 gives type 1 and address 11 22 33
            // 44 55 66.
            BluetoothAddressType type = (BluetoothAddressType)uuid.GetData(Talralor.Bluetooth.Core.Endianness.BigEndian)[9];
            Byte[] data = new byte[6];
            Array.Copy(uuid.GetData(Talralor.Bluetooth.Core.Endianness.BigEndian), 10, data, 0, 6);
            BluetoothAddress address = new BluetoothAddress(data, type);

            // 0xff goes in the bond-handle position, where the event-args overload passes
            // e.BondHandle.
            return (new Remote.Peripheral(this, uuid, address, name, 0xff));
        }

        /// <summary>
        /// Create
        /// </summary>
        public IPeripheral CreatePeripheral(PeripheralDiscoveredEventArgs discoveredEventArgs)
        {
            // Only event args created by RaisePeripheralDiscovered carry the address and bond
            // handle needed here. Any other type, or null, leaves e null and throws
            // ArgumentException.
            PeripheralDiscoveredBlueGigaEventArgs e = discoveredEventArgs as PeripheralDiscoveredBlueGigaEventArgs;
            if (e != null)
            {
                return (new Remote.Peripheral(this, e.Uuid, e.Address, e.Name, e.BondHandle));
            }
            else
            {
                throw new ArgumentException("Event arguments are invalid. Are these received by a PeripheralDiscovered event of this central instance?");
            }
        }

        #endregion

        #region Methods - Functional

        /// <summary>
        /// Restart peripheral scan
        /// </summary>
        internal void ResumeScan()
        {
            // Internal callers get a silent return after Dispose instead of an exception. A scan
            // start is re-enqueued only if StartScan was called more recently than StopScan.
            if (disposed == true)
            {
                return;
            }

            lock (this)
            {
                if (discover == true)
                {
                    Log.Info("Scan for peripheral restarted");
                    BGAPIHelper.Enqueue(new StartScanTask(this), 1000, default(CancellationToken));
                }
            }
        }

        /// <summary>
        /// Enqueue packet for sending
        /// </summary>
        internal void EnqueuePacket(byte[] bytes, bool normalFlowControl = true)
        {
            // With normalFlowControl false, the send thread writes the bytes without waiting for a
            // matching response.
            lock (sendPackets)
            {
                sendPackets.Enqueue(new PendingPacket(bytes, normalFlowControl));
                sendThreadEvent.Set();
            } // lock
        }

        /// <summary>
        /// ResponseExpected tells SendThread to block for up to 500 ms until a received packet
        /// echoes the class and command bytes of Data, at indices 2 and 3.
        /// </summary>
        private class PendingPacket
        {
            internal byte[] Data;
            internal bool ResponseExpected;

            internal PendingPacket(byte[] bytes, bool normalFlowControl)
            {
                Data = bytes;
                ResponseExpected = normalFlowControl;
            }
        }

        /// <summary>
        /// TimeStamp is taken in UTC when the advertisement arrives. RemoveOldValues ages records
        /// by it, and ScanResponse uses it to pick the newest match.
        /// </summary>
        internal sealed class ScanRecord
        {
            internal DateTime TimeStamp { get; set; }
            internal AdvertisementEvent Advertisement { get; set; }

            internal ScanRecord(AdvertisementEvent advertisement)
            {
                TimeStamp = DateTime.UtcNow;
                Advertisement = advertisement;
            }
        }

        /// <summary>
        /// Convert error code
        /// </summary>
        internal static BleResult ToBleResult(UInt16 errorCode)
        {
            // Maps a BGAPI error code to a BleResult. A few exact codes map to named results. The
            // ranges 0x301 to 0x3FF and 0x401 to 0x4FF map linearly onto the SMP and ATT result
            // ranges, and anything else becomes Timeout. For example, 0x305 gives SmpStart + 4,
            // and 0x401 gives AttStart itself.
            switch (errorCode)
            {
                case 0:
                    return (BleResult.Success);
                case 0x205:
                    return (BleResult.InvalidParameter);
                case 0x206:
                    return (BleResult.DeviceNotConnected);
                case 0x208:
                    return (BleResult.OutOfMemory);
                case 0x209:
                    return (BleResult.LinkLayerResponseTimeout);
                default:
                    if (errorCode >= 0x301 && errorCode <= 0x3ff)
                    {
                        return ((BleResult)(BleResult.SmpStart + (errorCode - 0x301)));
                    }
                    else if (errorCode >= 0x401 && errorCode <= 0x4ff)
                    {
                        return ((BleResult)(BleResult.AttStart + (errorCode - 0x401)));
                    }
                    else
                    {
                        return (BleResult.Timeout);
                    }
            } // switch
        }

        #endregion

        #region Methods - Helper

        /// <summary>
        /// Remove values from buffer that were appended before the time limit
        /// </summary>
        private void RemoveOldValues()
        {
            // Records older than 10 ms at the next scan event are dropped, so a buffered
            // advertisement whose scan response comes later than that is never reported.
            DateTime now = DateTime.UtcNow;
            // Removal is collected in a second list because removing from a List while a foreach
            // enumerates it throws.
            List<ScanRecord> removeList = new List<ScanRecord>();

            foreach (ScanRecord e in tempAdvertisementInfoLists)
            {
                if ((now - e.TimeStamp) > new TimeSpan(0, 0, 0, 0, 10))
                {
                    removeList.Add(e);
                }
            }

            foreach (ScanRecord e in removeList)
            {
                tempAdvertisementInfoLists.Remove(e);
            }
        }

        /// <summary>
        /// Raise PeripheralDiscovered event
        /// </summary>
        private void RaisePeripheralDiscovered(AdvertisementEvent advertismentData, AdvertisementEvent scanResponse)
        {
            // Builds the advertising-data list, applies the UUID filter, normalises the RSSI, and
            // derives the address and the synthetic UUID before dispatching.
            AdvertiseInfoList list;

            // Append received advertisement data
            if (advertismentData.PacketType == 1)
            {
                // Packet type 1 contributes no advertising fields; its payload is not parsed.
                list = new AdvertiseInfoList();
            }
            else
            {
                list = new AdvertiseInfoList(advertismentData.Data);
            }

            // Append received scan response
            if (scanResponse != null)
            {
                // Scan-response fields join the same list, so both the filter and subscribers see
                // them alongside the advertisement fields.
                list.AddRange(new AdvertiseInfoList(scanResponse.Data));
            }

            // Check for scan filter
            if (uuids != null)
            {
                // A peripheral passes if any filter UUID appears in any of the six complete or
                // partial 16-, 32- or 128-bit lists, and the loop stops at the first hit. A list
                // type absent from the advertisement yields null from the as-cast and is skipped.
                bool found = false;
                AdvertiseInfoUuid128List complete128 = list.Find(AdvertiseInfoType.Uuid128CompleteList) as AdvertiseInfoUuid128List;
                AdvertiseInfoUuid32List complete32 = list.Find(AdvertiseInfoType.Uuid32CompleteList) as AdvertiseInfoUuid32List;
                AdvertiseInfoUuid16List complete16 = list.Find(AdvertiseInfoType.Uuid16CompleteList) as AdvertiseInfoUuid16List;
                AdvertiseInfoUuid128List partial128 = list.Find(AdvertiseInfoType.Uuid128PartialList) as AdvertiseInfoUuid128List;
                AdvertiseInfoUuid32List partial32 = list.Find(AdvertiseInfoType.Uuid32PartialList) as AdvertiseInfoUuid32List;
                AdvertiseInfoUuid16List partial16 = list.Find(AdvertiseInfoType.Uuid16PartialList) as AdvertiseInfoUuid16List;
                foreach (Uuid e in uuids)
                {
                    if (complete128 != null && complete128.Contains(e)) { found = true; }
                    if (complete32 != null && complete32.Contains(e)) { found = true; }
                    if (complete16 != null && complete16.Contains(e)) { found = true; }
                    if (partial128 != null && partial128.Contains(e)) { found = true; }
                    if (partial32 != null && partial32.Contains(e)) { found = true; }
                    if (partial16 != null && partial16.Contains(e)) { found = true; }

                    // Break if found
                    if (found == true)
                    {
                        break;
                    }
                }

                // Ignore if nothing was found
                if (found == false)
                {
                    return;
                }
            } // Check for scan filter

            // Workaround for weird RSSI values
            int rssi;
            if (advertismentData.Rssi >= 0)
            {
                // Non-negative readings are replaced before reporting: 0 becomes -105, while -60
                // stays -60.
                rssi = -105;
            }
            else
            {
                rssi = advertismentData.Rssi;
            }

            // Peripheral is connectable 
            bool connectable = (advertismentData.PacketType != 0x02 && advertismentData.PacketType != 0x06);

            // Raise the event
            BluetoothAddress address = new BluetoothAddress(advertismentData.Sender.ToArray().Reverse().ToArray(), advertismentData.AddressType != 0);
            // The sender bytes are reversed into the address. The address type and the six address
            // bytes then fill the last two groups of a synthetic UUID, so type 0 with address 11
            // 22 33 44 55 66 gives 00000000-0000-0000-0000-112233445566. Packet types 2 and 6 are
            // reported as not connectable.
            Uuid uuid = new Uuid(String.Format("00000000-0000-0000-00{0:X2}-{1:X2}{2:X2}{3:X2}{4:X2}{5:X2}{6:X2}", (byte)address.Type, address.Address[0], address.Address[1], address.Address[2], address.Address[3], address.Address[4], address.Address[5]));
            // Called while ScanResponse still holds the buffer lock, with the time limit from
            // BleConfiguration.EventDispatchDurationLimit.
            EnhancedEventHelper.Dispatch(PeripheralDiscovered, this, new PeripheralDiscoveredBlueGigaEventArgs(uuid, address, advertismentData.Bonding, rssi, list, connectable), BleConfiguration.EventDispatchDurationLimit);
        }

        #endregion

        #region Methods - Thread send

        /// <summary>
        /// Send thread
        /// </summary>
        private void SendThread()
        {
            // Sleeps on sendThreadEvent, then drains the queue one packet at a time. The lock is
            // held only to dequeue, so EnqueuePacket never waits on a slow write. The exit flag is
            // tested only after each full drain.
            do
            {
                sendThreadEvent.WaitOne();
                while (true)
                {
                    PendingPacket packet = null;
                    AutoResetEvent response = null;
                    lock (sendPackets)
                    {
                        if (sendPackets.Count > 0)
                        {
                            packet = sendPackets.Dequeue();
                        }
                    }
                    if (packet == null)
                    {
                        break;
                    }

                    // Normal flow control
                    if (packet.ResponseExpected == true)
                    {
                        // A new event for each packet, set by the temporary handler below when the
                        // matching response arrives.
                        response = new AutoResetEvent(false);

                        // Wait for response to this command is received
                        PacketReceivedHandler handler = delegate(object sender, CommandPacket e)
                        {
                            // A match needs message type 0, group 0, and the same class id and
                            // command code as bytes 2 and 3 of the sent packet; any other received
                            // packet is ignored.
                            if (e.MessageType != 0 || e.Group != 0)
                            {
                                return;
                            }
                            if (e.ClassId != packet.Data[2])
                            {
                                return;
                            }
                            if (e.CommandCode != packet.Data[3])
                            {
                                return;
                            }
                            response.Set();
                        };

                        try
                        {
                            // The handler is attached before writing so that a response arriving
                            // right after the write is not missed.
                            BGAPIHostInternal.PacketReceived += handler;

                            // Send the data
                            BGAPIHostInternal.WritePacket(Connection, packet.Data);

                            // Wait for data to be processed
                            if (response.WaitOne(500) == false)
                            {
                                // After 500 ms without a match the thread only logs and moves on
                                // to the next packet, so the wait for any single response is
                                // bounded.
                                Log.Warn("No response received from dongle");
                            } // if
                        }
                        catch (Exception e)
                        {
                            Log.Warn("Failed to send packet", e);
                        }
                        finally
                        {
                            // Detaching in finally keeps handlers from piling up on PacketReceived
                            // when a write throws.
                            BGAPIHostInternal.PacketReceived -= handler;
                        }
                    } // Normal flow control
                    else
                    {
                        // Writes without waiting for a response; a thrown exception is logged and
                        // the loop carries on with the next packet.
                        try
                        {
                            // Send the data
                            BGAPIHostInternal.WritePacket(Connection, packet.Data);
                        }
                        catch (Exception e)
                        {
                            Log.Warn("Failed to send packet", e);
                        }
                    } // No normal flow control
                } // while (true)
            }
            while (sendThreadExitRequest == false);

        }

        #endregion

        #region Methods - Interface IDisposable implementation

        /// <summary>
        /// Check whatever the object has been disposed
        /// </summary>
        private void ThrowIfDisposed()
        {
            if (disposed == true)
            {
                throw (new ObjectDisposedException(GetType().FullName));
            }
        }

        /// <summary>
        /// Dispose
        /// </summary>
        public void Dispose()
        {
            // lock(this) makes the disposed check-and-set atomic, so concurrent calls run the
            // teardown only once.
            lock (this)
            {
                // Check if object already is disposed
                if (disposed == true)
                {
                    return;
                }

                // Set disposed
                disposed = true;
            }

            // Stop scanning
            EnqueuePacket(BGAPIHostInternal.BuildEndProcedureCommand(0));
            // The seven end-procedure commands, for arguments 0 through 6, use normal flow
            // control, so the send thread may spend up to 500 ms on each.
            EnqueuePacket(BGAPIHostInternal.BuildEndProcedureCommand(1));
            EnqueuePacket(BGAPIHostInternal.BuildEndProcedureCommand(2));
            EnqueuePacket(BGAPIHostInternal.BuildEndProcedureCommand(3));
            EnqueuePacket(BGAPIHostInternal.BuildEndProcedureCommand(4));
            EnqueuePacket(BGAPIHostInternal.BuildEndProcedureCommand(5));
            EnqueuePacket(BGAPIHostInternal.BuildEndProcedureCommand(6));

            // Stop send thread
            sendThreadExitRequest = true;
            // Wait(200) bounds how long Dispose blocks on the send thread; teardown continues
            // whether or not the thread has finished.
            sendThreadEvent.Set();
            sendThreadTask.Wait(200);

            // Remove callbacks
            Connection.DataReceived -= ConnectionDataReceived;
            BGAPIHostInternal.ScanResponse -= ScanResponse;
            BGAPIHostInternal.Boot -= BootHandler;
            BGAPIHostInternal.ScriptFailure -= ScriptFailureHandler;
            BGAPIHostInternal.ProtocolError -= ProtocolErrorHandler;
            BGAPIHostInternal.PacketReceived -= MessageRx;
            BGAPIHostInternal.PacketSent -= MessageTx;

            // Release communication
            if (BGAPIHelper != null)
            {
                BGAPIHelper.TaskStarted -= BGAPIHelperStarted;
                BGAPIHelper.TaskCompleted -= BGAPIHelperCompleted;
                BGAPIHelper.Dispose();
                BGAPIHelper = null;
            }

            // Close and release connection
            if (Connection != null)
            {
                // Detaching before Close means this shutdown cannot reach ConnectionClosed and
                // raise FatalError.
                Connection.Closed -= ConnectionClosed;
                Connection.Close();
                Connection = null;
            } // if

            // Release others
            if (BGAPIDispatcher != null)
            {
                BGAPIDispatcher.Dispose();
            }
            BGAPIDispatcher = null;
        } // Method: Dispose

        #endregion

        #region Methods - Callback

        /// <summary>
        /// Called when a scan response is received
        /// </summary>
        private void ScanResponse(object sender, AdvertisementEvent e)
        {
            // Drops results after Dispose or while not scanning. Types 1 and 2 are reported at
            // once without a scan response. Type 4 is paired with the newest buffered
            // advertisement that has the same sender bytes and address type, and every other type
            // is buffered to wait for its scan response.
            if (disposed == true)
            {
                return;
            }
            if (discover == false)
            {
                return;
            }

            lock (tempAdvertisementInfoLists)
            {
                // New device was found
                if (e.PacketType != 4)
                {
                    if (e.PacketType == 2 || e.PacketType == 1)
                    {
                        RaisePeripheralDiscovered(e, null);
                    }
                    else
                    {
                        tempAdvertisementInfoLists.Add(new ScanRecord(e));
                    }
                } // if
                else
                {
                    // Device may be already part of list
                    ScanRecord device = null;
                    // A snapshot array is searched. When several records share the sender and
                    // address type, the latest TimeStamp wins; records at 2 ms and 7 ms give the 7
                    // ms one.
                    ScanRecord[] deviceList = tempAdvertisementInfoLists.ToArray();
                    for (int i = 0; i < deviceList.Length; i++)
                    {
                        // Check for match
                        if (deviceList[i].Advertisement.Sender.SequenceEqual(e.Sender) == true)
                        {
                            if (deviceList[i].Advertisement.AddressType == e.AddressType)
                            {
                                // Check if latest
                                if (device == null || deviceList[i].TimeStamp > device.TimeStamp)
                                {
                                    device = deviceList[i];
                                }
                            }
                        }
                    } // for

                    // Raise event
                    if (device != null)
                    {
                        // Remove from list
                        tempAdvertisementInfoLists.Remove(device);

                        // The record was removed first, so the same advertisement cannot be
                        // reported twice. A scan response with no buffered match is dropped.
                        RaisePeripheralDiscovered(device.Advertisement, e);
                    }
                } // else

                // Remove values that are older than 10 ms
                RemoveOldValues();
            } // lock
        }

        /// <summary>
        /// Only logs the version fields; the BootEvent property is filled from the initialization
        /// task instead.
        /// </summary>
        private void BootHandler(object sender, BootEvent e)
        {
            Log.InfoFormat("Dongle Boot (Version:{0}.{1}.{2}.{3} Protocol:{4} LinkLayer:{5} Hw:{6})", e.Major, e.Minor, e.Patch, e.Build, e.ProtocolVersion, e.LinkLayerVersion, e.Hardware);
        }

        private void ScriptFailureHandler(object sender, TimeoutEvent e)
        {
            Log.ErrorFormat("BGAPI Script Failure (Address:0x{0:X4} Reason:0x{1:X4})", e.Address, e.Reason);
        }

        private void ProtocolErrorHandler(object sender, ClockSyncEvent e)
        {
            Log.ErrorFormat("BGAPI Protocol Error {0}", string.Format("0x{0:X4}", e.Reason));
        }

        // Called when a message is transmitted
        private void MessageTx(object sender, ResponsePacket e)
        {
            // The line is formatted only when the level reaches BleTraffic, which avoids the
            // payload hex conversion otherwise. M, T and L are message type, group and payload
            // length.
            if (Log.Level >= LogLevel.BleTraffic)
            {
                Log.DebugFormat("BGAPI TX - M:{0} T:{1} L:{2} Class:0x{3:X2} Command:0x{4:X2}{5}", e.MessageType, e.Group, e.PayloadLength, e.ClassId, e.CommandCode, e.Payload.Length > 0 ? " Payload:" + BinaryString.ToString(e.Payload, 0, e.Payload.Length) : "");
            }
        }

        private void MessageRx(object sender, CommandPacket e)
        {
            if (Log.Level >= LogLevel.BleTraffic)
            {
                Log.DebugFormat("BGAPI RX - M:{0} T:{1} L:{2} Class:0x{3:X2} Command:0x{4:X2}{5}", e.MessageType, e.Group, e.PayloadLength, e.ClassId, e.CommandCode, e.Payload.Length > 0 ? " Payload:" + BinaryString.ToString(e.Payload, 0, e.Payload.Length) : "");
            }
        }

        // Called when a helper task have been started
        void BGAPIHelperStarted(object sender, TaskStartedEventArgs e)
        {
        }

        // Called when a helper task have been completed
        void BGAPIHelperCompleted(object sender, TaskCompletedEventArgs e)
        {
            // Acts only on the InitializeCommunicationTask outcome. Success publishes its version
            // and information and raises SystemInformationUpdated; any other result raises
            // FatalError. Completions of other tasks are ignored.
            InitializeCommunicationTask task = e.Task as InitializeCommunicationTask;
            if (task != null)
            {
                if (e.Result == BleResult.Success)
                {
                    BootEvent = task.Version;
                    SystemInformation = task.Information;
                    EnhancedEventHelper.Dispatch(SystemInformationUpdated, this, EventArgs.Empty, BleConfiguration.EventDispatchDurationLimit);
                }
                else
                {
                    EnhancedEventHelper.Dispatch(FatalError, this, new FatalErrorEventArgs("Failed to initialize dongle"), BleConfiguration.EventDispatchDurationLimit);
                }
            }  
        }

        void ConnectionClosed(object sender, EventArgs e)
        {
            // Fires only for a close that Dispose did not start, since Dispose detaches this
            // handler before closing.
            EnhancedEventHelper.Dispatch(FatalError, this, new FatalErrorEventArgs("Connection to the dongle lost"), BleConfiguration.EventDispatchDurationLimit);
        }

        // Data received from the BLE hardware
        void ConnectionDataReceived(object sender, DataReceivedEventArgs e)
        {
            // Bytes are fed in arrival order because the hub parses them as one continuous stream.
            foreach (byte data in e.Data)
            {
                BGAPIHostInternal.ReceiveByte(data);
            }
        }
        #endregion
    } // Class
} // Namespace
