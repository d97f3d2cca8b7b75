/*
 * Keeps a lock-guarded list of managed peripherals built from a central's scan results. Discovery
 * events pass a virtual filter; unknown UUIDs are then turned into native peripherals and wrapped
 * by the supplied factory. A timer removes entries not seen for PeripheralInvisibleTimeout seconds
 * when the subclass's CheckRemove agrees. Adding and removing raise events through the adapter,
 * and removal can dispose the peripheral. Scanning is kept as a requested state that survives
 * Bluetooth being switched off and on, and the Bluetooth flags raise events when they become true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Talralor.BleLibrary.Adapter;
using Talralor.BleLibrary.Local;
using Talralor.BleLibrary.Remote;
using Talralor.BleLibrary.Utility;
using Talralor.DotNETLibrary.Log;

namespace Talralor.BleLibrary.Extension
{
    public abstract class PeripheralManager<TPeripheral> : IPeripheralManager<TPeripheral>
        where TPeripheral : IManagedPeripheral
    {
        /// <summary>
        /// Seconds, since the timer check adds it to LastSeen with AddSeconds.
        /// </summary>
        private const int DefaultPeripheralInvisibleTimeout = 10;

        /// <summary>
        /// Called with the native peripheral, its advertisement list, RSSI and connectable flag. If
        /// it is null, discovery logs a fatal error and adds nothing.
        /// </summary>
        private readonly Func<IPeripheral, AdvertiseInfoList, int, bool, TPeripheral> _createPeripheralFunction;
        /// <summary>
        /// Requested scan state, guarded by lock(this). It stays true while Bluetooth is off, so
        /// the scan resumes when Bluetooth returns.
        /// </summary>
        private bool _isScanning;
        /// <summary>
        /// Guarded by locking the list itself; public readers get copies.
        /// </summary>
        private readonly List<TPeripheral> _peripherals;
        private ITimer _peripheralCheckInvisibilityTimer;
        private bool _isDisposed;
        /// <summary>
        /// When both flags are false, the central is in a state other than Enabled or Disabled.
        /// </summary>
        private bool _isBluetoothDisabled;
        private bool _isBluetoothEnabled;

        private readonly ILog _log;

        /// <summary>
        /// Initialized with empty delegates, so raising the events needs no null check.
        /// </summary>
        public event EventHandler<PeripheralAddedEventArgs<TPeripheral>> PeripheralAdded = delegate { };
        public event EventHandler<PeripheralRemovedEventArgs<TPeripheral>> PeripheralRemoved = delegate { };
        public event EventHandler BluetoothDisabled = delegate { };
        public event EventHandler BluetoothEnabled = delegate { };

        public ILog Log => _log;

        public ICentral Central { get; private set; }

        public bool IsScanning
        {
            get
            {
                lock (this) { return _isScanning; }
            }
        }

        /// <summary>
        /// When set, it is passed to the central by StartScan and by the Bluetooth re-enable path;
        /// a change takes effect only at the next scan start.
        /// </summary>
        public Uuid[] UuidFilter { get; set; }

        /// <summary>
        /// Zero or a negative value turns off removal of invisible peripherals.
        /// </summary>
        public int PeripheralInvisibleTimeout { get; set; }

        /// <summary>
        /// Applies both to Remove and to disposing the manager.
        /// </summary>
        public bool DisposePeripheralOnRemove { get; set; }

        public bool UpdateNameByAdvertisedData { get; set; }

        public bool LogIgnoredPeripheral { get; set; }

        public bool IsBluetoothDisabled
        {
            get
            {
                return _isBluetoothDisabled;
            }
            // Raises BluetoothDisabled only on a change to true; a change to false is silent.
            private set
            {
                if (_isBluetoothDisabled != value)
                {
                    _isBluetoothDisabled = value;
                    if (_isBluetoothDisabled) BluetoothDisabled(this, EventArgs.Empty);
                }
            }
        }

        public bool IsBluetoothEnabled
        {
            get
            {
                return _isBluetoothEnabled;
            }
            // Raises BluetoothEnabled only on a change to true; a change to false is silent.
            private set
            {
                if (_isBluetoothEnabled != value)
                {
                    _isBluetoothEnabled = value;
                    if (_isBluetoothEnabled) BluetoothEnabled(this, EventArgs.Empty);
                }
            }
        }

        public IEnumerable<TPeripheral> Peripherals
        {
            get
            {
                List<TPeripheral> peripherals;
                // Snapshot copy, so callers can enumerate while the list changes.
                lock (_peripherals) { peripherals = new List<TPeripheral>(_peripherals); }
                return peripherals;
            }
        }

        /// <summary>
        /// Called from the timer while the list lock is held, for peripherals past the invisibility
        /// timeout; returning false keeps the peripheral.
        /// </summary>
        protected abstract bool CheckRemove(TPeripheral peripheral);

        public bool IsDisposed => _isDisposed;

        public PeripheralManager(ICentral central, Func<IPeripheral, AdvertiseInfoList, int, bool, TPeripheral> createPeripheralFunction)
        {
            _log = LogManager.GetLogger(GetType().FullName ?? "");
            _peripherals = new List<TPeripheral>();

            this.UuidFilter = null;
            this.PeripheralInvisibleTimeout = DefaultPeripheralInvisibleTimeout;
            this.DisposePeripheralOnRemove = true;
            this.UpdateNameByAdvertisedData = true;

            Central = central;
            _createPeripheralFunction = createPeripheralFunction;
            _isScanning = false;

            // The initial flags come straight from the central without raising events.
            _isBluetoothEnabled = central.BluetoothState == BluetoothState.Enabled;
            _isBluetoothDisabled = central.BluetoothState == BluetoothState.Disabled;

            central.PeripheralDiscovered += OnPeripheralDiscovered;
            central.BluetoothStateChanged += OnBluetoothStateChanged;

            // Started after the handlers are attached and disposed in Dispose.
            _peripheralCheckInvisibilityTimer = Central.Adapter.CreateTimer(OnPeripheralCheckInvisibilityTimerExecute, null, 1000, 1000);
        }

        public void Clear()
        {
            ThrowIfDisposed();

            IEnumerable<TPeripheral> peripherals;
            // Removes a snapshot, so Remove can take the lock for each item.
            lock (_peripherals) { peripherals = new List<TPeripheral>(_peripherals); }

            Remove(peripherals);
        }

        public void Add(TPeripheral peripheral)
        {
            ThrowIfDisposed();

            // A second peripheral with the same Uuid is rejected with an exception.
            if (Find(peripheral.Uuid) != null) throw new Exception("Peripheral already exists in peripherals list.");
            lock (_peripherals) { _peripherals.Add(peripheral); }
            OnPeripheralAdded(peripheral);
        }

        public void Remove(TPeripheral peripheral)
        {
            ThrowIfDisposed();

            Remove(new List<TPeripheral>() { peripheral });
        }

        public void Remove(IEnumerable<TPeripheral> peripheralsToRemove)
        {
            ThrowIfDisposed();

            foreach (var peripheral in peripheralsToRemove)
            {
                // Entries not in the list are skipped with no dispose and no event, so removing
                // twice has no further effect.
                lock (_peripherals) { if (!_peripherals.Remove(peripheral)) continue; }

                // Disposal and the event happen outside the lock, so with
                // DisposePeripheralOnRemove set, handlers receive an already disposed peripheral.
                if (DisposePeripheralOnRemove) peripheral.Dispose();

                OnPeripheralRemoved(peripheral);
            }
        }

        public TPeripheral Find(Uuid uuid)
        {
            ThrowIfDisposed();

            // Searches a copy, so the lock is not held while comparing.
            return Peripherals.FirstOrDefault(x => x.Uuid.Equals(uuid));
        }

        public void StartScan()
        {
            ThrowIfDisposed();

            lock (this)
            {
                // Repeated calls while scanning do nothing; UuidFilter is read once, here.
                if (!_isScanning)
                {
                    _isScanning = true;
                    if (UuidFilter != null)
                    {
                        Central.StartScan(UuidFilter);
                    }
                    else
                    {
                        Central.StartScan();
                    }
                }
            }
        }

        public void StopScan()
        {
            ThrowIfDisposed();

            lock (this)
            {
                if (_isScanning)
                {
                    Central.StopScan();
                    _isScanning = false;
                }
            }
        }

        public virtual void Dispose()
        {
            lock (this)
            {
                // The flag is set under the lock, so only the first call continues.
                if (_isDisposed) return;
                _isDisposed = true;
            }

            if (_peripheralCheckInvisibilityTimer != null)
            {
                _peripheralCheckInvisibilityTimer.Dispose();
                _peripheralCheckInvisibilityTimer = null;
            }

            Central.PeripheralDiscovered -= OnPeripheralDiscovered;
            Central.BluetoothStateChanged -= OnBluetoothStateChanged;

            // StopScan errors are ignored so that disposal completes.
            if (_isScanning)
            {
                try
                {
                    Central.StopScan();
                }
                catch (Exception)
                {
                }

                _isScanning = false;
            }

            // Peripherals are disposed and cleared without PeripheralRemoved events; with
            // DisposePeripheralOnRemove false, the list is left as is.
            if (DisposePeripheralOnRemove)
            {
                lock (_peripherals)
                {
                    foreach (var peripheral in _peripherals)
                    {
                        try
                        {
                            peripheral.Dispose();
                        }
                        catch (Exception)
                        {
                        }
                    }
                    _peripherals.Clear();
                }
            }

            (Log as IDisposable)?.Dispose();
        }

        /// <summary>
        /// Finalizer path: logs a warning and runs the same Dispose.
        /// </summary>
        ~PeripheralManager()
        {
            if (!IsDisposed)
            {
                Log.Warn("Dispose of " + GetType().FullName + " was not called.");
                Dispose();
            }
        }

        private void ThrowIfDisposed()
        {
            if (IsDisposed) throw new ObjectDisposedException(GetType().FullName);
        }

        private void OnPeripheralCheckInvisibilityTimerExecute(object state)
        {
            // Ticks after disposal do nothing.
            if (_isDisposed) return;

            var removePeripherals = new List<TPeripheral>();
            lock (_peripherals)
            {
                foreach (var peripheral in _peripherals)
                {
                    if (PeripheralInvisibleTimeout > 0)
                    {
                        // For example, LastSeen 12:00:00 UTC with a timeout of 10 makes the
                        // peripheral a candidate from 12:00:10 UTC, since it is compared against
                        // DateTime.UtcNow.
                        var timeoutDateTime = peripheral.LastSeen.AddSeconds(PeripheralInvisibleTimeout);
                        if ((timeoutDateTime.CompareTo(DateTime.UtcNow) <= 0) && CheckRemove(peripheral)) removePeripherals.Add(peripheral);
                    }
                }
            }

            // Removal happens after the list lock is released, so removal events are not raised
            // under it.
            foreach (var peripheral in removePeripherals)
            {
                Remove(peripheral);
            }
        }

        private void OnBluetoothStateChanged(object sender, BluetoothStateChangedEventArgs e)
        {
            if (_isDisposed) return;

            lock (this)
            {
                // A transition into Enabled while a scan is requested restarts the scan with the
                // current filter.
                if ((e.PrevStatus != BluetoothState.Enabled) &&
                    (e.NewStatus == BluetoothState.Enabled) &&
                    _isScanning)
                {
                    if (UuidFilter != null)
                    {
                        Central.StartScan(UuidFilter);
                    }
                    else
                    {
                        Central.StartScan();
                    }
                }

                // A transition out of Enabled stops the central scan but keeps _isScanning true,
                // so the branch above can resume it.
                if (e.PrevStatus == BluetoothState.Enabled &&
                    e.NewStatus != BluetoothState.Enabled &&
                    _isScanning)
                {
                    Central.StopScan();
                }
            }

            // The opposite flag is cleared first. For example, Disabled to Enabled:
            // IsBluetoothDisabled becomes false silently, then IsBluetoothEnabled becomes true and
            // raises BluetoothEnabled. Other states clear both flags with no event.
            if (e.NewStatus == BluetoothState.Disabled)
            {
                IsBluetoothEnabled = false;
                IsBluetoothDisabled = true;
            }
            else if (e.NewStatus == BluetoothState.Enabled)
            {
                IsBluetoothDisabled = false;
                IsBluetoothEnabled = true;
            }
            else
            {
                IsBluetoothEnabled = false;
                IsBluetoothDisabled = false;
            }
        }

        private void OnPeripheralDiscovered(object sender, PeripheralDiscoveredEventArgs e)
        {
            if (_isDisposed) return;

            // Rejected advertisements are logged only when LogIgnoredPeripheral is set and the log
            // level reaches Debug.
            if (!CheckDiscovered(e.Uuid, e.Address, e.AdvertiseInfoList, e.Rssi))
            {
                if (LogIgnoredPeripheral && Log.Level >= LogLevel.Debug)
                {
                    var peripheralName = e.Name;
                    if (string.IsNullOrWhiteSpace(peripheralName))
                    {
                        Log.Debug("Discovered peripheral ignored");
                    }
                    else
                    {
                        Log.Debug("Discovered peripheral ignored (" + peripheralName + ")");
                    }
                }

                return;
            }

            // Already known UUIDs are left to their existing entry; this handler only creates new
            // ones.
            var peripheral = Find(e.Uuid);
            if (peripheral == null)
            {
                var nativePeripheral = Central.CreatePeripheral(e);

                var name = nativePeripheral.Name;
                if (string.IsNullOrEmpty(name)) name = "(no name)";
                Log.Info("New peripheral found: " + name);

                // Factory or Add failures, including a duplicate Uuid, are logged and dropped, so
                // the discovery handler does not throw.
                try
                {
                    if (_createPeripheralFunction != null)
                    {
                        peripheral = _createPeripheralFunction(nativePeripheral, e.AdvertiseInfoList, e.Rssi, e.IsConnectable);
                    }
                    else
                    {
                        Log.Fatal("Internal error in peripheral discovery");
                        return;
                    }

                    Add(peripheral);
                }
                catch (Exception ex)
                {
                    Log.Error("Failed to create and add new peripheral", ex);
                }
            }
        }

        /// <summary>
        /// The default accepts every advertisement; override it to filter by UUID, address,
        /// advertisement data or RSSI.
        /// </summary>
        protected virtual bool CheckDiscovered(Uuid uuid, BluetoothAddress address, AdvertiseInfoList advertiseInfoList, int rssi)
        {
            return true;
        }

        private void OnPeripheralAdded(TPeripheral peripheral)
        {
            Central.Adapter.TriggerEvent(PeripheralAdded, this, new PeripheralAddedEventArgs<TPeripheral>(peripheral));
        }

        private void OnPeripheralRemoved(TPeripheral peripheral)
        {
            Central.Adapter.TriggerEvent(PeripheralRemoved, this, new PeripheralRemovedEventArgs<TPeripheral>(peripheral));
        }
    }
}
