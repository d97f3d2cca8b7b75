/*
 * Wraps the Android Bluetooth adapter as a central. The constructor finds the native adapter,
 * builds the execution queue, task controller and scan controller, and registers a receiver for
 * adapter state broadcasts. Scan requests, and peripherals that ask for scanning to pause, all
 * pass under one lock into UpdateScanning. It starts or stops the scan controller so that it runs
 * only while a scan is requested and no peripheral is suspending it. Scan results are raised as
 * PeripheralDiscovered, and adapter state broadcasts are checked against the last known state and
 * raised as BluetoothStateChanged.
 */
namespace Talralor.BleLibrary.Android.Local
{
    using global::Android.App;
    using global::Android.Content;
    using global::Android.OS;
    using global::Android.Runtime;
    using System;
    using System.Collections.Generic;
    using Talralor.BleLibrary;
    using Talralor.BleLibrary.Adapter;
    using Talralor.BleLibrary.Local;
    using Talralor.BleLibrary.Remote;
    using Talralor.BleLibrary.Utility;
    using Talralor.DotNETLibrary.Log;
    using Talralor.DotNETLibrary.Utility;

    /**
     * The Central implementation for Android.
     */
    internal sealed class AndroidCentral : Java.Lang.Object, ICentral, System.IDisposable, IScanResultListener
    {
        /// <summary>
        /// Guards scanRequested, scanFilter, suspendingPeripherals and scanning, so each change to
        /// them and the UpdateScanning decision that follows happen as one step.
        /// </summary>
        private object scanLock;

        /// <summary>
        /// True between StartScan and StopScan; it records what the caller asked for, which can
        /// differ from whether the controller is actually running.
        /// </summary>
        private bool scanRequested;

        /// <summary>
        /// Filter from the latest StartScan call, where null means no UUID filter; it is read only
        /// when UpdateScanning starts the controller.
        /// </summary>
        private Uuid[] scanFilter;

        /// <summary>
        /// Peripherals currently asking for scanning to pause. Because this is a list, a peripheral
        /// registered twice keeps scanning suspended until it has been unregistered twice.
        /// </summary>
        private readonly System.Collections.Generic.List<Talralor.BleLibrary.Android.Remote.AndroidPeripheral> suspendingPeripherals;

        /// <summary>
        /// Mirrors whether scanController has been started and not yet stopped, so UpdateScanning
        /// never starts or stops it twice in a row.
        /// </summary>
        private bool scanning;

        private ScanController scanController;

        private readonly AndroidCentral.StateChangeReceiver stateChangeReceiver;

        /// <summary>
        /// State last reported through BluetoothStateChanged, used to drop broadcasts that repeat
        /// the same state.
        /// </summary>
        private BluetoothState lastBluetoothState;

        private IAdapter adapter;

        private readonly System.Collections.Generic.IDictionary<string, string> systemInformation;

        private readonly ILog log;

        /// <summary>
        /// Created in the constructor and disposed in Dispose; it is exposed internally so other
        /// library classes can queue work on it.
        /// </summary>
        private Talralor.DotNETLibrary.Utility.FifoExecution executionQueue;

        private global::Android.Bluetooth.BluetoothAdapter nativeAdapter;

        private Talralor.BleLibrary.Utility.TaskControllerSequential taskController;

        public IAdapter Adapter
        {
            get
            {
                return this.adapter;
            }

            private set
            {
                this.adapter = value;
            }
        }

        public BluetoothState BluetoothState
        {
            get
            {
                // Queried live from the native adapter on each call, unlike lastBluetoothState,
                // which changes only when a broadcast arrives.
                return this.ToBluetoothState(this.NativeAdapter.State);
            }
        }

        public IBondManager BondManager
        {
            get
            {
                return null;
            }
        }

        public System.Collections.Generic.IDictionary<string, string> SystemInformation
        {
            get
            {
                return this.systemInformation;
            }
        }

        public ILog Log
        {
            get
            {
                return this.log;
            }
        }

        internal Talralor.DotNETLibrary.Utility.FifoExecution ExecutionQueue
        {
            get
            {
                return this.executionQueue;
            }

            private set
            {
                this.executionQueue = value;
            }
        }

        internal global::Android.Bluetooth.BluetoothAdapter NativeAdapter
        {
            get
            {
                return this.nativeAdapter;
            }

            private set
            {
                this.nativeAdapter = value;
            }
        }

        internal Talralor.BleLibrary.Utility.TaskControllerSequential TaskController
        {
            get
            {
                return this.taskController;
            }

            private set
            {
                this.taskController = value;
            }
        }

        /** 
        * Raised when a peripheral is discovered.
        */
        public event System.EventHandler<PeripheralDiscoveredEventArgs> PeripheralDiscovered = (sender, e) => { };

        /** 
        * Raised when the BluetoothAdapter has been changed its state.
        */
        public event System.EventHandler<BluetoothStateChangedEventArgs> BluetoothStateChanged = (sender, e) => { };

        /** 
        * Raised when SystemInformation are updated
        */
        public event System.EventHandler<System.EventArgs> SystemInformationUpdated = (sender, e) => { };

        /** 
        * Raised when a fatal problem is discovered inside the library. Library will not be able to work after this.
        * Getting this exception is a tell that something went very wrong.
        */
        public event System.EventHandler<FatalErrorEventArgs> FatalError = (sender, e) => { };

        internal AndroidCentral()
        {
            this.log = LogManager.GetLogger("Talralor.BleLibrary.Android.Local.Central");
            Context context = Application.Context;
            IntentFilter filter;
            // BluetoothManager exists only from API level 18; older systems go straight to the
            // static default adapter.
            if ((int)Build.VERSION.SdkInt >= 18)
            {
                try
                {
                    global::Android.Bluetooth.BluetoothManager manager = (global::Android.Bluetooth.BluetoothManager)context.GetSystemService(Context.BluetoothService);
                    this.NativeAdapter = manager.Adapter;
                }
                catch (System.Exception ex)
                {
                    this.Log.Warn("Failed to get the bluetooth adapter by context access", ex);
                    // If the system service lookup throws, the static default adapter is tried
                    // before giving up.
                    this.NativeAdapter = global::Android.Bluetooth.BluetoothAdapter.DefaultAdapter;
                }
            }
            else
            {
                this.NativeAdapter = global::Android.Bluetooth.BluetoothAdapter.DefaultAdapter;
            }

            // Thrown before any controller is created or receiver registered, so a failed
            // construction leaves nothing registered with the context.
            if (this.NativeAdapter == null)
            {
                var message = "Bluetooth not supported by this device";
                throw new Talralor.BleLibrary.NotSupportedException(message);
            }

            this.ExecutionQueue = new Talralor.DotNETLibrary.Utility.FifoExecution(System.Threading.ThreadPriority.Normal);
            this.Adapter = new Adapter();
            this.systemInformation = new System.Collections.Generic.Dictionary<string, string>();
            this.SystemInformation.Add("Platform", "Android");
            // Build fields can be null, so each one falls back to an empty string instead of
            // storing null in the dictionary.
            this.SystemInformation.Add("System Version", Build.VERSION.Release ?? "");
            this.SystemInformation.Add("Model", Build.Model ?? "");
            this.SystemInformation.Add("Manufacturer", Build.Manufacturer ?? "");
            this.scanLock = new object();
            this.scanRequested = false;
            this.scanFilter = null;
            this.suspendingPeripherals = new System.Collections.Generic.List<Talralor.BleLibrary.Android.Remote.AndroidPeripheral>();
            this.scanning = false;
            // This central is passed as both arguments; because it implements IScanResultListener,
            // its OnScanResult is where scan results come in.
            this.scanController = new ScanController(this, this);
            // Built from Adapter and Log, so both must already be set at this point.
            this.TaskController = new TaskControllerSequential(this.Adapter, this.Log);
            this.stateChangeReceiver = new StateChangeReceiver(this);
            filter = new IntentFilter(global::Android.Bluetooth.BluetoothAdapter.ActionStateChanged);
            // Registered near the end so broadcasts only reach a central whose fields are built;
            // Dispose unregisters it.
            context.RegisterReceiver(this.stateChangeReceiver, filter);
            // Seeds change detection with the state at construction, so the first broadcast is
            // compared against a real value.
            this.lastBluetoothState = this.BluetoothState;
        }

        public void StartScan()
        {
            this.StartScan((Uuid[])null);
        }

        public void StartScan(System.String[] uuids)
        {
            // A null or empty array becomes a null filter, so both mean scanning without a UUID
            // filter.
            if (uuids != null && uuids.Length != 0)
            {
                Uuid[] filter = new Uuid[uuids.Length];
                for (int i = 0; i < uuids.Length; i++)
                {
                    filter[i] = new Uuid(uuids[i]);
                }

                this.StartScan(filter);
            }
            else
            {
                this.StartScan((Uuid[])null);
            }
        }

        public void StartScan(Uuid[] uuids)
        {
            LicenseProvider.GetValidator().styb();
            if (uuids != null && uuids.Length != 0)
            {
                this.Log.Info("Start scan with UUID filter");
            }
            else
            {
                this.Log.Info("Start scan without UUID filter");
            }

            // The filter and flag are set and re-evaluated under the lock to stay consistent with
            // concurrent suspend requests. If scanning is already running, the new filter is
            // stored but takes effect only when the controller is next started.
            lock (this.scanLock)
            {
                this.scanFilter = uuids;
                this.scanRequested = true;
                this.UpdateScanning();
            }
        }

        public void StopScan()
        {
            this.Log.Info("Stop scan");
            lock (this.scanLock)
            {
                // Clearing the flag makes UpdateScanning stop a running controller; suspending
                // peripherals stay registered and keep counting.
                this.scanRequested = false;
                this.UpdateScanning();
            }
        }

        public bool IsEnabled()
        {
            if (this.NativeAdapter == null)
                return false;
            else
                return this.NativeAdapter.IsEnabled;
        }

        public IPeripheral CreatePeripheralByUuid(Uuid uuid, string name)
        {
            return this.CreatePeripheral(uuid, name);
        }

        public IPeripheral CreatePeripheral(Uuid uuid, string name)
        {
            // The address is built from the UUID's big-endian bytes with an unknown address type,
            // because no discovery data is available here.
            return new Talralor.BleLibrary.Android.Remote.AndroidPeripheral(this, uuid, new BluetoothAddress(uuid.GetData(Talralor.Bluetooth.Core.Endianness.BigEndian), BluetoothAddressType.Unknown), name);
        }

        public IPeripheral CreatePeripheral(PeripheralDiscoveredEventArgs eventArgs)
        {
            // Null arguments end in ArgumentException; otherwise the peripheral takes the
            // discovered UUID, address and name.
            if (eventArgs != null)
            {
                return new Talralor.BleLibrary.Android.Remote.AndroidPeripheral(this, eventArgs.Uuid, eventArgs.Address, eventArgs.Name);
            }

            throw new System.ArgumentException("Event arguments are invalid. Are these received by a PeripheralDiscovered event of this central instance?");
        }

        internal void RegisterSuspendingPeripheral(Talralor.BleLibrary.Android.Remote.AndroidPeripheral peripheral)
        {
            lock (this.scanLock)
            {
                // The log line is written only while a scan is requested, since only then does
                // suspending change anything; the peripheral is registered either way.
                if (this.scanRequested)
                {
                    this.Log.Info("Peripheral with address " + peripheral.Address.ToExtendedString() + " enabled scan suspending");
                }

                this.suspendingPeripherals.Add(peripheral);
                this.UpdateScanning();
            }
        }

        internal void UnregisterSuspendingPeripheral(Talralor.BleLibrary.Android.Remote.AndroidPeripheral peripheral)
        {
            lock (this.scanLock)
            {
                if (this.scanRequested)
                {
                    this.Log.Info("Peripheral with address " + peripheral.Address.ToExtendedString() + " disabled scan suspending");
                }

                // Removes one occurrence; removing a peripheral that was never registered changes
                // nothing, and UpdateScanning just re-checks.
                this.suspendingPeripherals.Remove(peripheral);
                this.UpdateScanning();
            }
        }

        /// <summary>
        /// Starts the controller only while a scan is requested and no peripheral is suspending,
        /// and stops it otherwise. For example, with a scan running, a peripheral registering
        /// raises the count from 0 to 1 and scanning stops; when it unregisters, the count drops
        /// back to 0 and scanning restarts with the stored filter. Callers must hold scanLock.
        /// </summary>
        private void UpdateScanning()
        {
            if (this.scanRequested && (this.suspendingPeripherals.Count == 0))
            {
                if (!this.scanning)
                {
                    this.scanController.StartScan(this.scanFilter);
                    this.scanning = true;
                }
            }
            else
            {
                if (this.scanning)
                {
                    this.scanController.StopScan();
                    this.scanning = false;
                }
            }
        }

        internal void OnAdapterStateChanged(BluetoothState newState)
        {
            BluetoothState oldState = this.lastBluetoothState;
            // A report that matches the last known state raises no event.
            if (oldState == newState)
            {
                return;
            }

            this.Log.DebugFormat(string.Format("Bluetooth adapter state changed from {0} to {1}", oldState, newState));
            this.lastBluetoothState = newState;
            // Invoked through EventHelper with the configured dispatch duration limit; the event
            // starts with an empty handler, so it is never null here.
            EventHelper.InvokeEventHandler<BluetoothStateChangedEventArgs>(this.BluetoothStateChanged, this, new BluetoothStateChangedEventArgs(oldState, newState), BleConfiguration.EventDispatchDurationLimit);
        }

        private BluetoothState ToBluetoothState(global::Android.Bluetooth.State nativeState)
        {
            BluetoothState state;
            switch (nativeState)
            {
                case global::Android.Bluetooth.State.Off:
                    state = BluetoothState.Off;
                    break;
                case global::Android.Bluetooth.State.TurningOff:
                    state = BluetoothState.TurningOff;
                    break;
                case global::Android.Bluetooth.State.On:
                    state = BluetoothState.On;
                    break;
                case global::Android.Bluetooth.State.TurningOn:
                    state = BluetoothState.TurningOn;
                    break;
                // Any other value, including the int.MinValue fallback used when a broadcast lacks
                // the state extra, maps to Other.
                default:
                    state = BluetoothState.Other;
                    break;
            }

            return state;
        }

        /** 
        * Reports a scan result as a discovered peripheral.
        */
        public void OnScanResult(Uuid uuid, BluetoothAddress address, System.String name, System.Int32 rssi, System.Boolean connectable, AdvertiseInfoList advertiseInfo)
        {
            // Each result raises PeripheralDiscovered with the central as sender;
            // CreatePeripheral(PeripheralDiscoveredEventArgs) turns such arguments back into a
            // peripheral.
            EventHelper.InvokeEventHandler<PeripheralDiscoveredEventArgs>(this.PeripheralDiscovered, this, new PeripheralDiscoveredEventArgs(uuid, address, rssi, advertiseInfo, connectable), BleConfiguration.EventDispatchDurationLimit);
        }

        /// <summary>
        /// Hides Java.Lang.Object.Dispose so the scan and task controllers, the state receiver and
        /// the execution queue are released before the base Java object. The controllers are set to
        /// null, so a repeated call skips them.
        /// </summary>
        public new void Dispose()
        {
            if (this.scanController != null)
            {
                this.scanController.Dispose();
                this.scanController = null;
            }

            if (this.TaskController != null)
            {
                this.TaskController.Dispose();
                this.TaskController = null;
            }

            Application.Context.UnregisterReceiver(this.stateChangeReceiver);
            this.ExecutionQueue?.Dispose();
            this.ExecutionQueue = null;
            base.Dispose();
        }

        /// <summary>
        /// Forwards Bluetooth adapter state broadcasts to the owning central, converting the native
        /// state to BluetoothState first.
        /// </summary>
        private class StateChangeReceiver : BroadcastReceiver
        {
            public StateChangeReceiver(AndroidCentral central)
                : base()
            {
                this.central = central;
            }

            public override void OnReceive(Context context, Intent intent)
            {
                // The action is checked before the extra is read, so any other action delivered
                // here is ignored.
                if (intent.Action.Equals(global::Android.Bluetooth.BluetoothAdapter.ActionStateChanged))
                {
                    // int.MinValue is the default when the extra is missing; ToBluetoothState maps
                    // it to Other.
                    var state = (global::Android.Bluetooth.State)intent.GetIntExtra(global::Android.Bluetooth.BluetoothAdapter.ExtraState, int.MinValue);
                    this.central.OnAdapterStateChanged(this.central.ToBluetoothState(state));
                }
            }

            private readonly AndroidCentral central;
        }
    }
}
