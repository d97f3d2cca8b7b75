using Talralor.Bluetooth.Core.Gatt;
using Talralor.Bluetooth.Hci;
using Talralor.Bluetooth.Hci.Adapter;
using Talralor.Bluetooth.Hci.Uart;
using Talralor.Bluetooth.Hci.Usb;
using Talralor.BleLibrary.Adapter;
using Talralor.BleLibrary.Hci.Remote;
using Talralor.BleLibrary.Local;
using Talralor.BleLibrary.Remote;
using Talralor.BleLibrary.Utility;
using Talralor.DotNETLibrary.Communication.Serial.Driver;
using Talralor.DotNETLibrary.Communication.Serial.Driver.Comport;
using Talralor.DotNETLibrary.Log;
using Talralor.DotNETLibrary.Utility;
using LibUsbDotNet;
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Threading;

namespace Talralor.BleLibrary.Hci.Local
{
    /// <summary>
    /// This class implements a BLE central using the HCI adapter interface.
    /// </summary>
    /// 
    /// <remarks>
    /// A central is a BLE client representing the local device. The repository of a central is an underlying HCI adapter.
    /// A central can discover peripherals and connect to peripherals to interact to the peripherals offered Gatt service.
    /// </remarks>
    public sealed class Central : ICentral, IDisposable
    {
        private bool scanning;
        private ushort scanInterval;
        private ushort scanWindow;
        private bool scanActive;
        private Uuid[] scanUuids;
        private bool scanFilterDuplicates;
        private ITransport transport;
        private HostController hostController;
        private Talralor.Bluetooth.Hci.Adapter.Adapter ownAdapter;
        private bool connectionLost;
        private bool disposed;
        private IAdapter adapter;
        private BluetoothAddress address;
        private IDictionary<string, string> systemInformation;
        private readonly ILog log;
        private Talralor.Bluetooth.Hci.Adapter.Adapter hostAdapter;
        private TaskControllerSequential taskController;
        private FifoExecution executor;

        #region  Constructor

        /// <param name="portName"> A com port interface to the HCI adapter. See <see cref="InterfaceComport"/>. </param>
        /// <param name="baudRate"> Baud rate of the serial port. </param>
        /// <param name="parity"> Parity of the serial port. </param>
        /// <param name="handshake"> Handshake of the serial port. </param>
        /// <param name="bondManagerId"> An arbitrary ID of the bond manager. <p> 
        /// Bond manager is a persistent storage of information associated to Gatt bonding and encryption. Each bond manager must have a unique ID.
        /// If the ID is omitted (or null), the MAC address of the HCI adapter will be used as ID. </p>
        /// </param>
        internal Central(string portName, int baudRate, Parity parity, Handshake handshake, string bondManagerId) : this(CreateTransport((IInterface)new InterfaceComport(portName, null), baudRate, parity, handshake), bondManagerId)
        {
        }

        /// <param name="serialInterface"> A comport interface to an HCI adapter. See <see cref="InterfaceComport"/>. </param>
        /// <param name="baudRate"> Baud rate of the serial port. </param>
        /// <param name="parity"> Parity of the serial port. </param>
        /// <param name="handshake"> Handshake of the serial port. </param>
        /// <param name="bondManagerId"> An arbitrary ID of the bond manager. 
        /// <p>
        /// The bond manager is a persistent storage of information associated to Gatt bonding and encryption. Each bond manager must have a unique ID.
        /// If the ID is omitted (or null), the MAC address of the HCI adapter will be used as ID.
        /// </p>
        /// </param>
        internal Central(IInterface serialInterface, int baudRate, Parity parity, Handshake handshake, string bondManagerId) : this(CreateTransport(serialInterface, baudRate, parity, handshake), bondManagerId)
        {
        }

        /// <param name="usbDevice"> An univeral serial bus (USB) interface to an HCI adapter. See <see cref="UsbDevice"/>. </param>
        /// <param name="bondManagerId"> An arbitrary ID of the bond manager.
        /// <p>
        /// The bond manager is a persistent storage of information associated to Gatt bonding and encryption. Each bond manager must have a unique ID.
        /// If the ID is omitted (or null), the MAC address of the HCI adapter will be used as ID.
        /// </p>
        /// </param>
        internal Central(UsbDevice usbDevice, string bondManagerId) : this((ITransport)new TransportUsb(usbDevice, ThreadPriority.AboveNormal), bondManagerId)
        {
        }

        /// <param name="hciTransport"> A transport to an HCI adapter. </param>
        /// <param name="bondManagerId"> An arbitrary ID of the bond manager.
        /// <p>
        /// The bond manager is a persistent storage of information associated to GATT bonding and encryption. Each bond manager must have a unique ID.
        /// If the ID is omitted (or null), the MAC address of the HCI adapter will be used as ID.
        /// </p>
        /// </param>
        internal Central(ITransport hciTransport, string bondManagerId)
        {
            log = LogManager.GetLogger("Talralor.BleLibrary.Hci.Local.Central");
            transport = hciTransport;
            transport.Error += OnTransportError;

            // The central creates the host controller and adapter itself in this constructor path,
            // so Dispose resets and frees them. Adapters that are passed in are not disposed here.
            hostController = new HostController(transport, ThreadPriority.Normal);
            hostController.Log.Level = LogLevel.ApplicationInformation;
            ownAdapter = new Talralor.Bluetooth.Hci.Adapter.Adapter(hostController, (Talralor.Bluetooth.Core.BluetoothAddress)null, (Talralor.Bluetooth.Adapter.IDeviceDatabase)null, ThreadPriority.Normal);

            // Every constructor must assign HostAdapter and BondManager before Initialize runs,
            // because Initialize uses HostAdapter at once.
            HostAdapter = ownAdapter;
            // A null ID is passed on. Per the parameter docs, the bond manager then uses the
            // adapter's MAC address as its ID.
            BondManager = new LocalBondManager(this, bondManagerId);
            Initialize();
        }

        /// <summary>
        /// The transport may report several errors as the link goes down. The flag makes sure
        /// FatalError is raised only once.
        /// </summary>
        private void OnTransportError(object sender, EventArgs e)
        {
            if (!connectionLost)
            {
                EnhancedEventHelper.Dispatch<FatalErrorEventArgs>(FatalError, this, new FatalErrorEventArgs("Connection to the adapter lost"), BleConfiguration.EventDispatchDurationLimit);
                connectionLost = true;
            }
        }

        /// <param name="hciAdapter"> A HCI adapter. </param>
        /// <param name="bondManagerId"> An arbitrary ID of the bond manager.
        /// <p>
        /// The bond manager is a persistent storage of information associated to Gatt bonding and encryption. Each bond manager must have a unique ID.
        /// If the ID is omitted (or null), the MAC address of the HCI adapter will be used as ID.
        /// </p>
        /// </param>
        internal Central(Talralor.Bluetooth.Hci.Adapter.Adapter hciAdapter, string bondManagerId)
        {
            log = LogManager.GetLogger("Talralor.BleLibrary.Hci.Local.Central");
            HostAdapter = hciAdapter;
            BondManager = new LocalBondManager(this, bondManagerId);
            Initialize();
        }

        /// <param name="hciAdapter"> A HCI adapter. </param>
        /// <param name="bondManager"> The bond manager 
        /// </param>
        internal Central(Talralor.Bluetooth.Hci.Adapter.Adapter hciAdapter, IBondManager bondManager = null)
        {
            log = LogManager.GetLogger("Talralor.BleLibrary.Hci.Local.Central");
            HostAdapter = hciAdapter;
            if (bondManager != null)
            {
                BondManager = bondManager;
            }
            else
            {
                BondManager = new LocalBondManager(this, null);
            }

            Initialize();
        }

        private void Initialize()
        {
            SystemInformation = new Dictionary<string, string>();
            scanning = false;
            // The executor must exist before the first discovery callback, because every
            // discovery callback runs on it in FIFO order.
            Executor = new FifoExecution(ThreadPriority.Normal);

            // The keys are copied from configuration before any task runs, so bonding and address
            // resolution in the adapter see them from the start.
            HostAdapter.ErKey = BleConfiguration.ErKey;
            HostAdapter.IrKey = BleConfiguration.IrKey;

            HostAdapter.DeviceDiscovered += OnDeviceDiscovered;

            // The task controller needs the adapter and the log, so Adapter is assigned first.
            Adapter = new Adapter();
            TaskController = new TaskControllerSequential(Adapter, Log);
            TaskController.TaskStarted += OnTaskStarted;
            TaskController.TaskCompleted += OnTaskCompleted;

            // Init mandatory GATT attributes
            Talralor.Bluetooth.Adapter.IGattsService gapService = HostAdapter.Gatts.Services.FirstOrDefault(service => service.Uuid.Equals(new Talralor.Bluetooth.Core.Uuid("1800")));
            if (gapService == null)
                gapService = HostAdapter.Gatts.Add(new Talralor.Bluetooth.Core.Uuid("1800"));

            Talralor.Bluetooth.Core.Uuid characteristicDeviceName = new Talralor.Bluetooth.Core.Uuid("2A00");
            if (gapService.Find(characteristicDeviceName) == null)
                gapService.Add(characteristicDeviceName, CharacteristicProperties.Read, null, null, Encoding.UTF8.GetBytes("Dongle"), 20);

            Talralor.Bluetooth.Core.Uuid characteristicAppearance = new Talralor.Bluetooth.Core.Uuid("2A01");
            if (gapService.Find(characteristicAppearance) == null)
                gapService.Add(characteristicAppearance, CharacteristicProperties.Read, null, null, BinaryString.GetBytes("8000"), 2);

            Talralor.Bluetooth.Core.Uuid characteristicCentralAddressResolution = new Talralor.Bluetooth.Core.Uuid("2AA6");
            // This one-byte value is set to 1 for the central address resolution characteristic.
            if (gapService.Find(characteristicCentralAddressResolution) == null)
                gapService.Add(characteristicCentralAddressResolution, CharacteristicProperties.Read, null, null, new byte[] { 1 }, 1);

            // Initialization runs as a queued task, so Address and SystemInformation are filled in
            // only later, when OnTaskCompleted sees a successful result. Until then Address stays
            // null and SystemInformation stays empty.
            TaskController.Enqueue(new InitializeTask(this), int.MaxValue, default(CancellationToken));
        }

        private static ITransport CreateTransport(IInterface serialInterface, int baudRate, Parity parity, Handshake handshake)
        {
            ITransport result;
            // Only InterfaceComport is accepted, and the type must match exactly, so a subclass is
            // rejected as well.
            if (serialInterface.GetType() == typeof(InterfaceComport))
            {
                result = new TransportUart((InterfaceComport)serialInterface, baudRate, parity, handshake, ThreadPriority.AboveNormal, 1024, 1000);
            }
            else
            {
                throw new Exception("Interface type not supported");
            }
            return result;
        }

        /// <summary>
        /// The parameters are stored so that RestartScan can repeat the same scan later.
        /// </summary>
        private void StartScanInternal(ushort interval, ushort window, bool active, Uuid[] uuids, bool filterDuplicates)
        {
            scanInterval = interval;
            scanWindow = window;
            scanActive = active;
            scanUuids = uuids;
            scanFilterDuplicates = filterDuplicates;

            TaskController.Enqueue(new StartScanTask(this, interval, window, active, uuids, filterDuplicates), int.MaxValue, default(CancellationToken));
        }
        #endregion


        #region Events
        /// <summary> Raised when a advertisement was received from a peripheral.
        /// <p> The event is raised for all advertisements from peripherals while the central is scanning for peripherals.</p>
        /// </summary>
        /// <remarks>
        /// The <see cref="IPeripheral" /> interface created in this event's arguments (see <see cref="PeripheralDiscoveredEventArgs.Peripheral" />), can be stored and used later for
        /// connecting, bonding, etc. This allow the central to operate only on peripherals whose advertisements has been received during the latest scan.
        /// <p/>
        /// The application can store the <see cref="IPeripheral" /> interfaces of only peripherals of interest and discard all others.
        /// <p/>
        /// Please notice that this interface can also be created at any later time and there can be multiple instances of <see cref="IPeripheral" /> interfaces
        /// within the same application to the same peripheral. See <see cref="Central.CreatePeripheralByUuid(Uuid, string)" />.
        /// </remarks>
        public event EventHandler<PeripheralDiscoveredEventArgs> PeripheralDiscovered = delegate { };

        /// <summary>
        /// Raised when the <see cref="ICentral.BluetoothState" /> of the central changes.
        /// </summary>
        public event EventHandler<BluetoothStateChangedEventArgs> BluetoothStateChanged = delegate { };

        /// <summary>
        /// Raised when all information have been gathered from a newly create central. See <see cref="ICentral.SystemInformation" />.
        /// </summary>
        public event EventHandler<EventArgs> SystemInformationUpdated = delegate { };

        /// <summary> Raised when the central detects a fatal error which cannot be recovered. </summary>
        public event EventHandler<FatalErrorEventArgs> FatalError = delegate { };

        #endregion


        #region ICentral interface
        /// <inheritdoc />
        public IAdapter Adapter
        {
            get
            {
                return adapter;
            }
            private set
            {
                adapter = value;
            }
        }

        /// <inheritdoc />
        public BluetoothState BluetoothState
        {
            get
            {
                return BluetoothState.On;
            }
        }

        /// <inheritdoc />
        public IBondManager BondManager { get; }


        /// <inheritdoc />
        public BluetoothAddress Address
        {
            get
            {
                return address;
            }
            private set
            {
                address = value;
            }
        }

        /// <inheritdoc />
        public IDictionary<string, string> SystemInformation
        {
            get
            {
                return systemInformation;
            }
            private set
            {
                systemInformation = value;
            }
        }

        /// <inheritdoc />
        public ILog Log
        {
            get
            {
                return log;
            }
        }

        /// <summary> Gets the HCI adapter used by this central. </summary>
        public Talralor.Bluetooth.Hci.Adapter.Adapter HostAdapter
        {
            get
            {
                return hostAdapter;
            }
            private set
            {
                hostAdapter = value;
            }
        }

        internal TaskControllerSequential TaskController
        {
            get
            {
                return taskController;
            }
            set
            {
                taskController = value;
            }
        }

        internal FifoExecution Executor
        {
            get
            {
                return executor;
            }
            private set
            {
                executor = value;
            }
        }

        /// <summary>
        /// Starts scanning for peripherals.
        /// </summary>
        public void StartScan()
        {
            // The state guard is checked before the disposal check and before the lock is taken.
            StateGuard.GetInstance().EnsureNonUIThread();
            ThrowIfDisposed();
            lock (this)
            {
                Log.Info("Scan for peripheral started");
                scanning = true;
                StartScanInternal(BleConfiguration.SearchScanInterval, BleConfiguration.SearchScanWindow, BleConfiguration.SearchScanActive, null, BleConfiguration.SearchScanFilterDuplicates);
            }
        }

        /// <summary>
        /// Starts scanning for peripherals filtered by a list of service Uuids.
        /// </summary>
        /// <param name="uuids"> A list of service Uuids in 128 bit format and upper case hex characters. </param>
        public void StartScan(string[] uuids)
        {
            StateGuard.GetInstance().EnsureNonUIThread();
            ThrowIfDisposed();
            lock (this)
            {
                // Every string is parsed before scanning is set, so an invalid UUID throws without
                // changing the scan state. A null array throws here as well.
                Uuid[] serviceUuids = new Uuid[uuids.Length];
                for (int i = 0; i < uuids.Length; i++)
                {
                    serviceUuids[i] = new Uuid(uuids[i]);
                }

                Log.Info("Scan for peripheral started");
                scanning = true;
                StartScanInternal(BleConfiguration.SearchScanInterval, BleConfiguration.SearchScanWindow, BleConfiguration.SearchScanActive, serviceUuids, BleConfiguration.SearchScanFilterDuplicates);
            }
        }

        /// <summary>
        /// Starts scanning for peripherals filtered by a list of service Uuids.
        /// </summary>
        /// <inheritdoc cref="StartScan(String[])" />
        public void StartScan(Uuid[] uuids)
        {
            StateGuard.GetInstance().EnsureNonUIThread();
            ThrowIfDisposed();
            lock (this)
            {
                Log.Info("Scan for peripheral started");
                scanning = true;
                StartScanInternal(BleConfiguration.SearchScanInterval, BleConfiguration.SearchScanWindow, BleConfiguration.SearchScanActive, uuids, BleConfiguration.SearchScanFilterDuplicates);
            }
        }

        /// <summary> Stops scanning for peripherals.</summary>
        public void StopScan()
        {
            ThrowIfDisposed();
            lock (this)
            {
                Log.Info("Scan for peripheral stopped");
                scanning = false;
                // Stopping is queued behind any pending start, so a start and a stop issued in
                // that order run in that order on the adapter.
                TaskController.Enqueue(new StopScanTask(this), int.MaxValue, default(CancellationToken));
            }
        }

        /// <summary> Gets if the central is enabled.</summary>
        /// <returns> Always true. </returns>
        public bool IsEnabled()
        {
            return true;
        }

        /// <summary> Gets a peripheral interface by UUID.</summary>
        /// <remarks>
        /// The UUID can be obtained from the uuid associated in <see cref="PeripheralDiscovered" /> event, this represents a MAC address.
        /// </remarks>
        /// 
        public IPeripheral CreatePeripheralByUuid(Uuid uuid, string name)
        {
            return CreatePeripheral(uuid, name);
        }

        /// <summary> Gets a peripheral interface by UUID.</summary>
        /// <remarks>
        /// The UUID can be obtained from the uuid associated in PeripheralDiscovered event, this represents a MAC address.
        /// </remarks>
        /// 
        public IPeripheral CreatePeripheral(Uuid uuid, string name)
        {
            // This reverses the UUID layout built in OnDeviceDiscovered. Data[9] holds the address
            // type and Data[10] to Data[15] hold the six address bytes. A UUID that was not built
            // that way yields whatever address those bytes happen to contain.
            byte[] data = uuid.GetData(Talralor.Bluetooth.Core.Endianness.BigEndian);
            BluetoothAddressType addressType = (BluetoothAddressType)data[9];
            byte[] addressBytes = new byte[6];
            Array.Copy(data, 10, addressBytes, 0, 6);

            return new RemoteDevice(this, uuid, new BluetoothAddress(addressBytes, addressType), name);
        }

        /// <summary> Creates a peripheral interface from the arguments of a <see cref="PeripheralDiscovered" /> event.</summary>
        public IPeripheral CreatePeripheral(PeripheralDiscoveredEventArgs discoveredEventArgs)
        {
            // Only a null argument is rejected. The values in the arguments are taken as given.
            if (discoveredEventArgs != null)
            {
                PeripheralDiscoveredEventArgs eventArgs = discoveredEventArgs;
                return new RemoteDevice(this, eventArgs.Uuid, eventArgs.Address, eventArgs.Name);
            }

            throw new ArgumentException("Event arguments are invalid. Are these received by a PeripheralDiscovered event of this central instance?");
        }
        #endregion


        #region Utility methods
        /// <summary>
        /// Runs a peripheral's task on the central's task controller and waits for it; a result
        /// other than Success is thrown as a BleException.
        /// </summary>
        internal void Run(ITask task, int timeout, CancellationToken cancellationToken)
        {
            ThrowIfDisposed();
            TaskController.Run(task, timeout, cancellationToken);
        }

        /// <summary>
        /// This is a no-op unless a scan is currently requested. It reuses the parameters from the
        /// last StartScanInternal call.
        /// </summary>
        internal void RestartScan()
        {
            if (disposed)
            {
                return;
            }

            lock (this)
            {
                if (scanning)
                {
                    Log.Info("Scan for peripheral restarted");
                    this.StartScanInternal(scanInterval, scanWindow, scanActive, scanUuids, scanFilterDuplicates);
                }
            }
        }
        #endregion


        #region Event handlers
        private void OnDeviceDiscovered(object sender, Talralor.Bluetooth.Adapter.DeviceDiscoveredEventArgs e)
        {
            if (disposed)
            {
                return;
            }

            // Advertisements are handed to the FIFO executor so the adapter's discovery thread is
            // not blocked by subscriber code. They are delivered in arrival order on the
            // executor's thread.
            Executor.QueueUserWorkItem(state =>
            {
                // The central can be disposed between queuing and running this item, so disposal
                // is checked again before anything is touched.
                if (disposed)
                {
                    return;
                }

                AdvertiseInfoList advertiseInfos;
                BluetoothAddress peerAddress;
                Uuid peripheralUuid;

                try
                {
                    // Reports that arrive after StopScan, or that were already queued when it ran,
                    // are dropped here, because only the flag is read at this point.
                    if (!scanning)
                    {
                        return;
                    }

                    advertiseInfos = new AdvertiseInfoList();
                    if (e.AdvertisingData != null)
                    {
                        // Advertising data comes first and scan-response data is appended after
                        // it, so subscribers see both sets of records in one list.
                        advertiseInfos.AddRange(new AdvertiseInfoList(e.AdvertisingData));
                    }
                    if (e.ScanResponseData != null)
                    {
                        advertiseInfos.AddRange(new AdvertiseInfoList(e.ScanResponseData));
                    }
                }
                catch (Exception exception)
                {
                    Log.Warn("Exception in advertising handling", exception);
                    return;
                }

                peerAddress = AddressConverter.Convert(e.PeerAddress);
                // The peripheral UUID packs the address type into the byte before the last six and
                // the six address bytes into the tail, in the order given by Address[0..5]. For
                // example, type 1 and address bytes 11 22 33 44 55 66 give
                // 00000000-0000-0000-0001-112233445566. CreatePeripheral reads Data[9] and
                // Data[10..15] back out of this layout, so both places must change together.
                peripheralUuid = new Uuid(string.Format("00000000-0000-0000-00{0:X2}-{1:X2}{2:X2}{3:X2}{4:X2}{5:X2}{6:X2}",
                            (byte)peerAddress.Type, peerAddress.Address[0], peerAddress.Address[1], peerAddress.Address[2],
                            peerAddress.Address[3], peerAddress.Address[4], peerAddress.Address[5]));

                EnhancedEventHelper.Dispatch<PeripheralDiscoveredEventArgs>(PeripheralDiscovered, this, new PeripheralDiscoveredEventArgs(peripheralUuid, peerAddress, (int)e.Rssi, advertiseInfos, e.IsConnectable), BleConfiguration.EventDispatchDurationLimit);
            }, null);
        }

        private void OnTaskStarted(object sender, TaskStartedEventArgs e)
        {
        }

        /// <summary>
        /// Only the completion of InitializeTask is acted upon. Completions of scan tasks need no
        /// handling here.
        /// </summary>
        private void OnTaskCompleted(object sender, TaskCompletedEventArgs e)
        {
            InitializeTask initializeTask = e.Task as InitializeTask;
            if (initializeTask != null)
            {
                if (e.Result == BleResult.Success)
                {
                    Address = initializeTask.Address;
                    foreach (KeyValuePair<string, string> keyValuePair in initializeTask.Parameters)
                    {
                        // Keys that are already present keep their first value, so a repeated
                        // initialization does not throw on a duplicate key.
                        if (!SystemInformation.ContainsKey(keyValuePair.Key))
                        {
                            SystemInformation.Add(keyValuePair.Key, keyValuePair.Value);
                        }
                    }
                    EnhancedEventHelper.Dispatch<EventArgs>(SystemInformationUpdated, this, EventArgs.Empty, BleConfiguration.EventDispatchDurationLimit);
                }
                else
                {
                    // A failed initialization is reported as fatal because Address and
                    // SystemInformation then stay unset.
                    EnhancedEventHelper.Dispatch<FatalErrorEventArgs>(FatalError, this, new FatalErrorEventArgs("Failed to initialize dongle"), BleConfiguration.EventDispatchDurationLimit);
                }
            }
        }
        #endregion


        private void ThrowIfDisposed()
        {
            if (disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }
        }


        /// <inheritdoc />
        public void Dispose()
        {
            // Setting the flag under the lock makes Dispose run only once, even when it is called
            // from several threads. The remaining teardown runs outside the lock.
            lock (this)
            {
                if (disposed)
                    return;
                disposed = true;
            }

            // The task controller is disposed first, so no queued task keeps using the adapter or
            // the transport while they are being torn down.
            if (TaskController != null)
            {
                TaskController.TaskStarted -= OnTaskStarted;
                TaskController.TaskCompleted -= OnTaskCompleted;
                TaskController.Dispose();
                TaskController = null;
            }

            if (HostAdapter != null)
            {
                // The handler is unsubscribed even from an adapter supplied by the caller, because
                // that adapter outlives this central.
                HostAdapter.DeviceDiscovered -= OnDeviceDiscovered;
            }

            if (ownAdapter != null)
            {
                ownAdapter.Dispose();
                ownAdapter = null;
            }

            if (hostController != null)
            {
                // The reset is best effort. A controller whose link is already gone may throw, and
                // teardown must continue regardless.
                try
                {
                    hostController.Reset();
                }
                catch (Exception exception)
                {
                    Log.Info("Failed to reset HCI adapter on shutdown", exception);
                }
                hostController.Dispose();
                hostController = null;
            }

            if (transport != null)
            {
                // The error handler is detached before the transport is disposed, so closing the
                // port cannot raise FatalError.
                transport.Error -= OnTransportError;
                ((IDisposable)transport).Dispose();
                transport = null;
            }

            // The executor goes last because discovery items still queued on it check the disposed
            // flag and return.
            Executor?.Dispose();
            Executor = null;
        }
    }
}
