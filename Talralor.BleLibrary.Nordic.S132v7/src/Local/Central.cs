/*
 * Runs a BLE central role on a Nordic S132 v7 softdevice dongle reached over a serial port. The
 * constructors either build the chain serial connection → HDLC transport → softdevice → softdevice
 * adapter, or accept a ready adapter. Every path ends in Initialize, which hooks the adapter's
 * discovery event and queues an initialization task. Scan calls record their parameters and queue
 * start or stop tasks on a sequential task controller. Each discovery report is moved onto a FIFO
 * executor, parsed into advertising entries, given a UUID built from the peer address, and raised
 * as PeripheralDiscovered. Dispose unhooks the events and releases the chain roughly in reverse
 * order of creation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Talralor.BleLibrary.Adapter;
using Talralor.BleLibrary.Local;
using Talralor.BleLibrary.Nordic.S132v7.Remote;
using Talralor.BleLibrary.Remote;
using Talralor.BleLibrary.Utility;
using Talralor.Bluetooth.Adapter;
using IAdapter = Talralor.BleLibrary.Adapter.IAdapter;
using Talralor.Bluetooth.Connectivity.Adapter.S132v7;
using Talralor.Bluetooth.Connectivity.S132v7;
using Talralor.Bluetooth.Connectivity.Transport;
using Talralor.Bluetooth.Connectivity.Transport.Hdlc;
using Talralor.DotNETLibrary.Communication.Serial.Driver;
using IConnection = Talralor.DotNETLibrary.Communication.Serial.Driver.IConnection;
using Talralor.DotNETLibrary.Communication.Serial.Driver.Comport;
using Talralor.DotNETLibrary.Log;
using Talralor.DotNETLibrary.Utility;

namespace Talralor.BleLibrary.Nordic.S132v7.Local
{
    #region Types

    /// <summary>
    /// Public operations become tasks run one at a time by TaskController, while lock(this) keeps
    /// the scan flag and the saved scan parameters consistent between callers.
    /// </summary>
    public class Central : ICentral, IDisposable
    {
        #region Fields

        /// <summary>
        /// Set true by the StartScan overloads and false by StopScan; RestartScan and the discovery
        /// work items read it, so reports that arrive after StopScan are dropped.
        /// </summary>
        Boolean isScanning;

        /// <summary>
        /// The last parameters passed to HostStartScan, kept so RestartScan can issue the same scan
        /// again.
        /// </summary>
        UInt16 scanInterval;
        UInt16 scanWindow;

        Boolean scanActive;

        Uuid[] scanUuids;

        Boolean filterDuplicates;

        /// <summary>
        /// These three are set only by the IConnection constructor and stay null when a ready
        /// adapter is supplied, so Dispose skips them in that case.
        /// </summary>
        IConnection connection;
        ITransport transport;
        ISoftdevice softdevice;

        /// <summary>
        /// Holds the same object as HostAdapter only when this class built it; Dispose disposes
        /// this field, while an adapter passed in from outside is only unhooked, not disposed.
        /// </summary>
        Talralor.Bluetooth.Connectivity.Adapter.S132v7.Adapter softdeviceAdapter;

        // Controlled in Dispose()
        Boolean disposed = false;

        readonly IBondManager bondManager;
        #endregion


        #region Properties

        public IAdapter Adapter { get; private set; }
        /// <summary>
        /// Always reports PoweredOn, and this class never raises BluetoothStateChanged.
        /// </summary>
        public BluetoothState BluetoothState { get { return BluetoothState.PoweredOn; } }
        public IBondManager BondManager { get { return bondManager; } }

        /// <summary>
        /// Stays at its default until TaskInitialize completes with OperationCompleted.
        /// </summary>
        public BluetoothAddress Address { get; private set; }
        public IDictionary<String, String> SystemInformation { get; private set; }
        public ILog Log { get; }

        public Talralor.Bluetooth.Connectivity.Adapter.S132v7.Adapter HostAdapter { get; private set; }

        internal TaskControllerSequential TaskController { get; set; }
        internal FifoExecution Executor { get; private set; }

        #endregion


        #region Events

        /// <summary>
        /// Each event starts with an empty delegate, so raising it never meets a null handler list.
        /// </summary>
        public event EventHandler<PeripheralDiscoveredEventArgs> PeripheralDiscovered = delegate { };
        public event EventHandler<BluetoothStateChangedEventArgs> BluetoothStateChanged = delegate { };
        public event EventHandler<EventArgs> SystemInformationUpdated = delegate { };
        public event EventHandler<FatalErrorEventArgs> FatalError = delegate { };

        #endregion
        public Central(string port, string bondFolder)
            : this(new InterfaceComport(port, null), bondFolder)
        {
        }

        /// <summary>
        /// Only an InterfaceComport is accepted; any other interface type makes OpenConnection
        /// throw before a Central is built.
        /// </summary>
        internal Central(IInterface iface, string bondFolder)
            : this(OpenConnection(iface), bondFolder)
        {
        }

        /// <summary>
        /// The check compares exact types, so a subclass of InterfaceComport is also rejected. The
        /// port runs at 1,000,000 baud with 8 data bits, one stop bit, no parity and RTS/CTS
        /// handshaking.
        /// </summary>
        static IConnection OpenConnection(IInterface iface)
        {
            IConnection connection;
            if (iface.GetType() == typeof(InterfaceComport))
            {
                connection = new ConnectionNative(
                    ((InterfaceComport)iface).Port,
                    1000000,
                    8,
                    System.IO.Ports.StopBits.One,
                    System.IO.Ports.Parity.None,
                    System.IO.Ports.Handshake.RequestToSend,
                    ThreadPriority.AboveNormal);
                connection.Log.Level = LogLevel.Debug;
            }
            else
            {
                throw new Exception( "Interface type not supported" );
            }
            return connection;
        }

        /// <summary>
        /// Runs the dongle over an already created serial connection (the port the public
        /// constructor opens, or an in-memory link).
        /// </summary>
        internal Central(IConnection connection, string bondFolder)
        {
            // initialize log first
            Log = LogManager.GetLogger("Talralor.BleLibrary.Nordic.S132v7.Local.Central");
            // Closed is hooked before Open, so a link lost at any later point raises FatalError.
            this.connection = connection;
            connection.Closed += ConnectionClosed;
            connection.Open();

            transport = new TransportHdlc( connection, null );
            ((TransportHdlc)transport).Protocol.Log.Level = LogLevel.Debug;
            
            softdevice = new Softdevice(transport, null, ThreadPriority.Normal);
            softdevice.Log.Level = LogLevel.Trace;

            bondManager = new BondManager(this, bondFolder);
            softdeviceAdapter = new Talralor.Bluetooth.Connectivity.Adapter.S132v7.Adapter(softdevice, null, null, ThreadPriority.Normal);

            // Initialize subscribes to HostAdapter, so HostAdapter must be assigned before that
            // call.
            HostAdapter = softdeviceAdapter;

            Initialize();
        }

        /// <summary>
        /// The connection, transport and softdevice fields stay null here, so Dispose only unhooks
        /// the given adapter and leaves its lifetime to the caller.
        /// </summary>
        internal Central(Talralor.Bluetooth.Connectivity.Adapter.S132v7.Adapter adapter, string bondFolder)
        {
            // initialize log first
            Log = LogManager.GetLogger("Talralor.BleLibrary.Nordic.S132v7.Local.Central");
            HostAdapter = adapter;
            bondManager = new BondManager(this, bondFolder);
            Initialize();
        }
        internal Central(Talralor.Bluetooth.Connectivity.Adapter.S132v7.Adapter adapter, IBondManager bondManager = null)
        {
            // initialize log first
            Log = LogManager.GetLogger("Talralor.BleLibrary.Nordic.S132v7.Local.Central");
            HostAdapter = adapter;
            // A null bond manager is replaced with a new BondManager that has a null folder.
            if (bondManager != null)
            {
                this.bondManager = bondManager;
            }
            else
            {
                this.bondManager = new BondManager(this, null);
            }
            Initialize();
        }
        void Initialize()
        {
            SystemInformation = new Dictionary<string, string>();
            isScanning = false;

            // A single FIFO executor raises discovery events off the adapter's thread, in the
            // order the reports arrive.
            Executor = new FifoExecution(ThreadPriority.Normal);
            HostAdapter.DeviceDiscovered += HostAdapterDeviceDiscovered;

            Adapter = new Adapter();

            // The controller runs tasks one after another. Initialization is queued first, so any
            // scan task queued later runs after it. Every Enqueue call in this class passes
            // int.MaxValue as the second argument.
            TaskController = new TaskControllerSequential(Adapter, Log);
            TaskController.TaskStarted += TaskStartedHandler;
            TaskController.TaskCompleted += TaskCompletedHandler;
            TaskController.Enqueue( new TaskInitialize(this), int.MaxValue );
        }

        void ConnectionClosed(Object sender, EventArgs e)
        {
            // A lost serial link is reported only as FatalError; no reconnect is tried here.
            EventHelper.InvokeEventHandler(FatalError, this, new FatalErrorEventArgs("Connection to the adapter lost"), BleConfiguration.EventDispatchDurationLimit);
        }

        /// <summary>
        /// The parameters are stored before the task is queued, so a later RestartScan replays this
        /// exact request even while the task is still pending.
        /// </summary>
        void HostStartScan(
            UInt16 scanInterval,
            UInt16 scanWindow,
            Boolean scanActive,
            Uuid[] scanUuids,
            Boolean filterDuplicates)
        {
            this.scanInterval = scanInterval;
            this.scanWindow = scanWindow;
            this.scanActive = scanActive;
            this.scanUuids = scanUuids;
            this.filterDuplicates = filterDuplicates;

            TaskController.Enqueue(new TaskStartScan(this, scanInterval, scanWindow, scanActive, scanUuids, filterDuplicates), int.MaxValue );
        }

        /// <summary>
        /// Starts searching for Peripherals that support the Profile and have advertised this.
        /// </summary>
        public void StartScan()
        {
            // The usage lock is checked before disposal, so a locked library throws from that
            // check even after Dispose.
            UsageValidator.GetInstance().EnsureUnlocked();

            ThrowIfDisposed();

            lock (this)
            {
                Log.Info("Scan for peripheral started");
                isScanning = true;
                HostStartScan(
                    BleConfiguration.SearchScanInterval,
                    BleConfiguration.SearchScanWindow,
                    BleConfiguration.SearchScanActive,
                    null,
                    BleConfiguration.SearchScanFilterDuplicates);
            }
        }
        /// <summary>
        /// Starts searching for Peripherals that support the Profile and have advertised this.
        /// </summary>
        public void StartScan(String[] uuids)
        {
            UsageValidator.GetInstance().EnsureUnlocked();

            ThrowIfDisposed();

            // The lock stops StopScan or RestartScan from running between the flag change and the
            // enqueue.
            lock (this)
            {
                // All strings are converted before isScanning changes, so an exception from the
                // Uuid constructor leaves the scan state untouched. A null array throws when its
                // Length is read.
                Uuid[] result = new Uuid[uuids.Length];
                for (int i = 0; i < uuids.Length; i++)
                {
                    result[i] = new Uuid(uuids[i]);
                }
                Log.Info("Scan for peripheral started");
                isScanning = true;
                HostStartScan(
                    BleConfiguration.SearchScanInterval,
                    BleConfiguration.SearchScanWindow,
                    BleConfiguration.SearchScanActive,
                    result,
                    BleConfiguration.SearchScanFilterDuplicates);
            }
        }
        /// <summary>
        /// The array is passed on as given; null gives the same unfiltered scan as the
        /// parameterless overload.
        /// </summary>
        public void StartScan(Uuid[] uuids)
        {
            UsageValidator.GetInstance().EnsureUnlocked();

            ThrowIfDisposed();

            lock (this)
            {
                Log.Info("Scan for peripheral started");
                isScanning = true;
                HostStartScan(
                    BleConfiguration.SearchScanInterval,
                    BleConfiguration.SearchScanWindow,
                    BleConfiguration.SearchScanActive,
                    uuids,
                    BleConfiguration.SearchScanFilterDuplicates);
            }
        }

        /// <summary>
        /// Unlike StartScan, this does not check the usage lock.
        /// </summary>
        public void StopScan()
        {
            ThrowIfDisposed();

            lock (this)
            {
                Log.Info("Scan for peripheral stopped");
                isScanning = false;
                // The flag is cleared before the stop task runs, so discovery work items already
                // queued return without raising events.
                TaskController.Enqueue(new TaskStopScan(this), int.MaxValue);
            }
        }

        // On Windows, this signal comes from the BT adapter. On Nordic, its not possible
        // know if all ties the USB adapter is plugged in
        public Boolean IsEnabled()
        {
            return true;
        }

        /// <summary>
        /// Same as CreatePeripheral(Uuid, String).
        /// </summary>
        public IPeripheral CreatePeripheralByUuid(Uuid uuid, String name)
        {
            return CreatePeripheral(uuid, name);
        }

        public IPeripheral CreatePeripheral(Uuid uuid, String name)
        {
            // This reverses the UUID built in HostAdapterDeviceDiscovered. In big-endian order,
            // byte 9 holds the address type and bytes 10 to 15 hold the address. For example,
            // 00000000-0000-0000-0001-112233445566 gives type 1 and address 11 22 33 44 55 66.
            BluetoothAddressType addressType = (BluetoothAddressType)uuid.GetData(Talralor.Bluetooth.Core.Endianness.BigEndian)[9];
            Byte[] address = new Byte[6];
            Array.Copy(uuid.GetData(Talralor.Bluetooth.Core.Endianness.BigEndian), 10, address, 0, 6);

            Peripheral p = new Peripheral( this, uuid, new BluetoothAddress( address, addressType ), name );
            return p;
        }

        public IPeripheral CreatePeripheral(PeripheralDiscoveredEventArgs discoveredEventArgs)
        {
            // Only null is rejected; any other event args are used as they are, with no check of
            // where they came from.
            if (discoveredEventArgs != null)
            {
                PeripheralDiscoveredEventArgs nordicDiscoveredEventArgs = discoveredEventArgs;
                
                return new Peripheral(this, nordicDiscoveredEventArgs.Uuid, nordicDiscoveredEventArgs.Address,nordicDiscoveredEventArgs.Name);
            }
            else
            {
                throw new ArgumentException("Event arguments are invalid. Are these received by a PeripheralDiscovered event of this central instance?");
            }
        }

        /// <summary>
        /// Returns quietly once disposed instead of throwing, and does nothing if no scan is
        /// active.
        /// </summary>
        internal void RestartScan()
        {
            if (disposed)
            {
                return;
            }

            lock (this)
            {
                if (isScanning)
                {
                    Log.Info("Scan for peripheral restarted");
                    HostStartScan(
                        scanInterval,
                        scanWindow,
                        scanActive,
                        scanUuids,
                        filterDuplicates);
                }
            }
        }

        void HostAdapterDeviceDiscovered(Object sender, DeviceDiscoveredEventArgs e)
        {
            // Disposal is checked here and again inside the work item, because Dispose can run
            // between queueing and execution.
            if (disposed)
            {
                return;
            }
            Executor.QueueUserWorkItem(
                (state) =>
                {
                    if (disposed)
                    {
                        return;
                    }
                    AdvertiseInfoList advertising;

                    try
                    {
                        // This flag is read inside the work item rather than at queue time, so a
                        // StopScan issued while reports are queued still drops them.
                        if (!isScanning)
                        {
                            return;
                        }
                        // Advertising entries come first and scan-response entries are appended
                        // after them; either part may be missing.
                        advertising = new AdvertiseInfoList();
                        if (e.AdvertisingData != null)
                        {
                            advertising.AddRange(new AdvertiseInfoList(e.AdvertisingData));
                        }
                        if (e.ScanResponseData != null)
                        {
                            advertising.AddRange(new AdvertiseInfoList(e.ScanResponseData));
                        }
                    }
                    catch (Exception ex)
                    {
                        // A parse failure drops only this one report and is logged at warning
                        // level.
                        Log.Warn("Exception in advertising handling", ex);
                        return;
                    }

                    BluetoothAddress address = BleConverter.ToBluetoothAddress(e.PeerAddress);

                    // The address type goes in the fourth group and the six address bytes fill the
                    // last group, in the order BleConverter returned them. For example, type 1
                    // with bytes 11..66 gives 00000000-0000-0000-0001-112233445566.
                    Uuid uuid = new Uuid(String.Format("00000000-0000-0000-00{0:X2}-{1:X2}{2:X2}{3:X2}{4:X2}{5:X2}{6:X2}",
                        (Byte)address.Type,
                        address.Address[0],
                        address.Address[1],
                        address.Address[2],
                        address.Address[3],
                        address.Address[4],
                        address.Address[5]));
                    
                    EventHelper.InvokeEventHandler(PeripheralDiscovered,
                        this,
                        new PeripheralDiscoveredEventArgs(uuid, address, e.Rssi, advertising, e.IsConnectable),
                        BleConfiguration.EventDispatchDurationLimit);
                }, null );
        }

        /// <summary>
        /// No work is needed when a task starts; the handler is hooked only so it can be unhooked
        /// again in Dispose.
        /// </summary>
        void TaskStartedHandler(Object sender, TaskStartedEventArgs e)
        {
        }
        void TaskCompletedHandler(Object sender, TaskCompletedEventArgs e)
        {
            // Only the initialization task is handled; other task results are ignored here.
            if (e.Task is TaskInitialize interrogateTask)
            {
                if (e.Result == BleResult.OperationCompleted)
                {
                    Address = interrogateTask.LocalAddress;
                    foreach (KeyValuePair<String, String> kvp in interrogateTask.Information)
                    {
                        // An existing key keeps its value, so a second run of initialization
                        // cannot overwrite earlier entries.
                        if (!SystemInformation.ContainsKey(kvp.Key))
                        {
                            SystemInformation.Add(kvp.Key, kvp.Value);
                        }
                    }

                    EventHelper.InvokeEventHandler(SystemInformationUpdated, this, EventArgs.Empty, BleConfiguration.EventDispatchDurationLimit);
                }
                else
                {
                    // Any result other than OperationCompleted means the dongle cannot be used,
                    // and this is reported as FatalError.
                    EventHelper.InvokeEventHandler(FatalError, this, new FatalErrorEventArgs("Failed to initialize dongle"), BleConfiguration.EventDispatchDurationLimit);
                }
            }
        }

        void ThrowIfDisposed()
        {
            if (disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }
        }
        /// <summary>
        /// Only the disposed flag is set under the lock, so only the first call does the teardown.
        /// The remaining steps run outside the lock.
        /// </summary>
        public void Dispose()
        {
            lock (this)
            {
                if (disposed)
                {
                    return;
                }
                disposed = true;
            }

            // The task controller is released first so no further tasks reach the adapter and
            // softdevice while they are being disposed.
            if (TaskController != null)
            {
                TaskController.TaskStarted -= TaskStartedHandler;
                TaskController.TaskCompleted -= TaskCompletedHandler;
                TaskController.Dispose();
                TaskController = null;

            }
            // Unhooking stops new discovery reports from reaching the executor.
            if (HostAdapter != null)
            {
                HostAdapter.DeviceDiscovered -= HostAdapterDeviceDiscovered;
            }
            if (softdeviceAdapter != null)
            {
                softdeviceAdapter.Dispose();
                softdeviceAdapter = null;
            }


            if (softdevice != null)
            {
                ((IDisposable)softdevice).Dispose();
                softdevice = null;
            }
            if (transport != null)
            {
                // The reset is best effort: a failure is logged at Info level and the transport is
                // still disposed.
                try
                {
                    transport.Reset();
                }
                catch (Exception ex)
                {
                    Log.Info("Failed to reset Nordic adapter on shutdown", ex);
                }

                ((IDisposable)transport).Dispose();
                transport = null;
            }
            //we dont care if the command is successful or not, always close the pipe
            if (connection != null)
            {
                // Closed is unhooked before Close, so a normal shutdown does not raise FatalError.
                connection.Closed -= ConnectionClosed;
                connection.Close();
                ((IDisposable)connection).Dispose();
                connection = null;
            }

            // The executor is disposed last; work items that are still pending return early
            // because disposed is already true.
            if (Executor != null)
            {
                Executor.Dispose();
            }
            Executor = null;
        }
    }

    #endregion
}
