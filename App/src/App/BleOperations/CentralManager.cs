/*
 * Adapts CoreBluetooth's central manager to the library's ICentral contract. It serves as the
 * native manager's delegate, turning its callbacks for state changes, connects, disconnects and
 * failed connects into .NET events. Every event is backed by a field that starts as an empty
 * delegate, and its add and remove accessors update that field with a lock-free compare-and-swap
 * loop. State queries read the native manager's current state and translate it into BluetoothState
 * through MapState. UpdatedState keeps the previous state in _lastState so that each change event
 * carries both the old and the new value.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using Talralor.BleLibrary;
using Talralor.BleLibrary.Adapter;
using Talralor.BleLibrary.Local;
using Talralor.BleLibrary.Remote;
using Talralor.DotNETLibrary.Log;
using CoreBluetooth;
using Foundation;
using UIKit;


namespace App.BleOperations 
{
    /// <summary>
    /// Serves both as the CBCentralManagerDelegate that receives native callbacks and as the
    /// library-facing ICentral, so one object links the two sides.
    /// </summary>
    internal class CentralManager : CBCentralManagerDelegate, ICentral, IDisposable
    {
        /// <summary>
        /// Logger named after the declaring type, found by reflection once when the type is
        /// initialized.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private static readonly Version IosVersion = new Version(UIDevice.CurrentDevice.SystemVersion);

        /// <summary>
        /// Previous native state as recorded by UpdatedState. It starts at the enum default,
        /// Unknown, so the first change event reports Unknown as its old state.
        /// </summary>
        private CBCentralManagerState _lastState;
        private IAdapter _adapter;
        private readonly IDictionary<string, string> _systemInformation;
        private CBCentralManager _nativeCentral;
        /// <summary>
        /// Each backing field starts with a no-op delegate, so the raise sites can invoke it
        /// directly without a null check, even when nothing has subscribed.
        /// </summary>
        private EventHandler<PeripheralDiscoveredEventArgs> _peripheralDiscovered = delegate { };
        private EventHandler<BluetoothStateChangedEventArgs> _bluetoothStateChanged = delegate { };
        private EventHandler<EventArgs> _systemInformationUpdated = delegate { };
        private EventHandler<FatalErrorEventArgs> _fatalError = delegate { };
        /// <summary>
        /// These three fields hold handlers for native connection outcomes and are exposed only
        /// through the internal events below.
        /// </summary>
        private EventHandler<CBPeripheralEventArgs> _centralManagerDidConnectPeripheral = delegate { };
        private EventHandler<CBPeripheralErrorEventArgs> _centralManagerDidDisconnectPeripheralError = delegate { };
        private EventHandler<CBPeripheralErrorEventArgs> _centralManagerDidFailToConnectPeripheralError = delegate { };

        public IAdapter Adapter
        {
            get { return this._adapter; }
            private set { this._adapter = value; }
        }

        public BluetoothState BluetoothState
        {
            // Computed on every read from the native manager's live state rather than from
            // _lastState, so it can differ from the last value sent in BluetoothStateChanged.
            get { return MapState(this.NativeCentral.State); }
        }

        public ISecurityManager SecurityManager
        {
            get { return null; }
        }

        public IBondManager BondManager
        {
            get { return null; }
        }

        public IDictionary<string, string> SystemInformation
        {
            get { return _systemInformation; }
        }

        /// <summary>
        /// The native CoreBluetooth manager whose state this class reads and whose scanning it
        /// stops.
        /// </summary>
        internal CBCentralManager NativeCentral
        {
            get { return this._nativeCentral; }
            private set { this._nativeCentral = value; }
        }

        public event EventHandler<PeripheralDiscoveredEventArgs> PeripheralDiscovered
        {
            // Lock-free subscribe. The loop builds a combined delegate from a snapshot and stores
            // it only if the field still holds that snapshot. If another thread changed the field
            // in between, CompareExchange returns the newer value, and the loop retries on top of
            // it so neither handler is lost.
            add
            {
                EventHandler<PeripheralDiscoveredEventArgs> eventHandler;
                var eventHandler2 = this._peripheralDiscovered;
                do
                {
                    eventHandler = eventHandler2;
                    var value2 = (EventHandler<PeripheralDiscoveredEventArgs>) Delegate.Combine(eventHandler, value);
                    eventHandler2 = Interlocked.CompareExchange(ref this._peripheralDiscovered, value2, eventHandler);
                } while (eventHandler2 != eventHandler);
            }
            // Lock-free unsubscribe with the same retry loop. If the handler was never added,
            // Delegate.Remove returns the snapshot unchanged, the swap stores the same value, and
            // the loop exits after one pass.
            remove
            {
                EventHandler<PeripheralDiscoveredEventArgs> eventHandler;
                var eventHandler2 = this._peripheralDiscovered;
                do
                {
                    eventHandler = eventHandler2;
                    var value2 = (EventHandler<PeripheralDiscoveredEventArgs>) Delegate.Remove(eventHandler, value);
                    eventHandler2 = Interlocked.CompareExchange(ref this._peripheralDiscovered, value2, eventHandler);
                } while (eventHandler2 != eventHandler);
            }
        }

        /// <summary>
        /// Uses the same compare-and-swap accessor pattern as PeripheralDiscovered, here over the
        /// state-change backing field.
        /// </summary>
        public event EventHandler<BluetoothStateChangedEventArgs> BluetoothStateChanged
        {
            add
            {
                EventHandler<BluetoothStateChangedEventArgs> eventHandler;
                var eventHandler2 = this._bluetoothStateChanged;
                do
                {
                    eventHandler = eventHandler2;
                    var value2 = (EventHandler<BluetoothStateChangedEventArgs>) Delegate.Combine(eventHandler, value);
                    eventHandler2 = Interlocked.CompareExchange(ref this._bluetoothStateChanged, value2, eventHandler);
                } while (eventHandler2 != eventHandler);
            }
            remove
            {
                EventHandler<BluetoothStateChangedEventArgs> eventHandler;
                var eventHandler2 = this._bluetoothStateChanged;
                do
                {
                    eventHandler = eventHandler2;
                    var value2 = (EventHandler<BluetoothStateChangedEventArgs>) Delegate.Remove(eventHandler, value);
                    eventHandler2 = Interlocked.CompareExchange(ref this._bluetoothStateChanged, value2, eventHandler);
                } while (eventHandler2 != eventHandler);
            }
        }

        /// <summary>
        /// Same lock-free accessor pattern, over the system-information backing field.
        /// </summary>
        public event EventHandler<EventArgs> SystemInformationUpdated
        {
            add
            {
                EventHandler<EventArgs> eventHandler;
                var eventHandler2 = this._systemInformationUpdated;
                do
                {
                    eventHandler = eventHandler2;
                    var value2 = (EventHandler<EventArgs>) Delegate.Combine(eventHandler, value);
                    eventHandler2 = Interlocked.CompareExchange(ref this._systemInformationUpdated, value2, eventHandler);
                } while (eventHandler2 != eventHandler);
            }
            remove
            {
                EventHandler<EventArgs> eventHandler;
                var eventHandler2 = this._systemInformationUpdated;
                do
                {
                    eventHandler = eventHandler2;
                    var value2 = (EventHandler<EventArgs>) Delegate.Remove(eventHandler, value);
                    eventHandler2 = Interlocked.CompareExchange(ref this._systemInformationUpdated, value2, eventHandler);
                } while (eventHandler2 != eventHandler);
            }
        }

        /// <summary>
        /// Same lock-free accessor pattern, over the fatal-error backing field.
        /// </summary>
        public event EventHandler<FatalErrorEventArgs> FatalError
        {
            add
            {
                EventHandler<FatalErrorEventArgs> eventHandler;
                var eventHandler2 = this._fatalError;
                do
                {
                    eventHandler = eventHandler2;
                    var value2 = (EventHandler<FatalErrorEventArgs>) Delegate.Combine(eventHandler, value);
                    eventHandler2 = Interlocked.CompareExchange(ref this._fatalError, value2, eventHandler);
                } while (eventHandler2 != eventHandler);
            }
            remove
            {
                EventHandler<FatalErrorEventArgs> eventHandler;
                var eventHandler2 = this._fatalError;
                do
                {
                    eventHandler = eventHandler2;
                    var value2 = (EventHandler<FatalErrorEventArgs>) Delegate.Remove(eventHandler, value);
                    eventHandler2 = Interlocked.CompareExchange(ref this._fatalError, value2, eventHandler);
                } while (eventHandler2 != eventHandler);
            }
        }

        /// <summary>
        /// Internal to the assembly. It is raised from ConnectedPeripheral whenever the native
        /// manager reports a completed connection.
        /// </summary>
        internal event EventHandler<CBPeripheralEventArgs> PeripheralConnected
        {
            add
            {
                EventHandler<CBPeripheralEventArgs> eventHandler;
                var eventHandler2 = this._centralManagerDidConnectPeripheral;
                do
                {
                    eventHandler = eventHandler2;
                    var value2 = (EventHandler<CBPeripheralEventArgs>) Delegate.Combine(eventHandler, value);
                    eventHandler2 = Interlocked.CompareExchange(ref this._centralManagerDidConnectPeripheral, value2, eventHandler);
                } while (eventHandler2 != eventHandler);
            }
            remove
            {
                EventHandler<CBPeripheralEventArgs> eventHandler;
                var eventHandler2 = this._centralManagerDidConnectPeripheral;
                do
                {
                    eventHandler = eventHandler2;
                    var value2 = (EventHandler<CBPeripheralEventArgs>) Delegate.Remove(eventHandler, value);
                    eventHandler2 = Interlocked.CompareExchange(ref this._centralManagerDidConnectPeripheral, value2, eventHandler);
                } while (eventHandler2 != eventHandler);
            }
        }

        /// <summary>
        /// Raised from DisconnectedPeripheral and carries the native error, if any, with the
        /// peripheral.
        /// </summary>
        internal event EventHandler<CBPeripheralErrorEventArgs> PeripheralDisconnected
        {
            add
            {
                EventHandler<CBPeripheralErrorEventArgs> eventHandler;
                var eventHandler2 = this._centralManagerDidDisconnectPeripheralError;
                do
                {
                    eventHandler = eventHandler2;
                    var value2 = (EventHandler<CBPeripheralErrorEventArgs>) Delegate.Combine(eventHandler, value);
                    eventHandler2 = Interlocked.CompareExchange(ref this._centralManagerDidDisconnectPeripheralError, value2, eventHandler);
                } while (eventHandler2 != eventHandler);
            }
            remove
            {
                EventHandler<CBPeripheralErrorEventArgs> eventHandler;
                var eventHandler2 = this._centralManagerDidDisconnectPeripheralError;
                do
                {
                    eventHandler = eventHandler2;
                    var value2 = (EventHandler<CBPeripheralErrorEventArgs>) Delegate.Remove(eventHandler, value);
                    eventHandler2 = Interlocked.CompareExchange(ref this._centralManagerDidDisconnectPeripheralError, value2, eventHandler);
                } while (eventHandler2 != eventHandler);
            }
        }

        /// <summary>
        /// Raised from FailedToConnectPeripheral when a connection attempt does not complete.
        /// </summary>
        internal event EventHandler<CBPeripheralErrorEventArgs> PeripheralConnectFailed
        {
            add
            {
                EventHandler<CBPeripheralErrorEventArgs> eventHandler;
                var eventHandler2 = this._centralManagerDidFailToConnectPeripheralError;
                do
                {
                    eventHandler = eventHandler2;
                    var value2 = (EventHandler<CBPeripheralErrorEventArgs>) Delegate.Combine(eventHandler, value);
                    eventHandler2 = Interlocked.CompareExchange(ref this._centralManagerDidFailToConnectPeripheralError, value2, eventHandler);
                } while (eventHandler2 != eventHandler);
            }
            remove
            {
                EventHandler<CBPeripheralErrorEventArgs> eventHandler;
                var eventHandler2 = this._centralManagerDidFailToConnectPeripheralError;
                do
                {
                    eventHandler = eventHandler2;
                    var value2 = (EventHandler<CBPeripheralErrorEventArgs>) Delegate.Remove(eventHandler, value);
                    eventHandler2 = Interlocked.CompareExchange(ref this._centralManagerDidFailToConnectPeripheralError, value2, eventHandler);
                } while (eventHandler2 != eventHandler);
            }
        }
        /// <summary>
        /// Skips the native call unless the radio is powered on, and logs a warning in that case.
        /// </summary>
        public void StopScan()
        {
            if (!this.IsEnabled())
            {
                Log.Warn("StopScan skipped because BT-adapter is not enabled");
                return;
            }
            Log.Info("StopScan called");
            this.NativeCentral.StopScan();
        }

        /// <summary>
        /// Only PoweredOn counts as enabled. Every other native state, including Resetting and
        /// Unauthorized, returns false.
        /// </summary>
        public Boolean IsEnabled()
        {
            return this.NativeCentral.State == CBCentralManagerState.PoweredOn;
        }

        /// <summary>
        /// Each call creates a new PeripheralConnection bound to this central. Two calls with the
        /// same uuid give two distinct objects.
        /// </summary>
        public IPeripheral CreatePeripheralByUuid(Uuid uuid, String name = null)
        {
            return new PeripheralConnection(this, uuid, name, true);
        }

        /// <summary>
        /// Delegate callback for native state changes. The event is raised before _lastState is
        /// overwritten, so the handler receives the real previous state.
        /// </summary>
        public override void UpdatedState(CBCentralManager central)
        {
            Log.Info(string.Concat("ManagerDidUpdateState called, central=", this._lastState, ", newState=", central.State));
            // Example: going from PoweredOff to PoweredOn raises the event with Off as the old
            // state and On as the new one. _lastState then becomes PoweredOn for the next change.
            this._bluetoothStateChanged(this, new BluetoothStateChangedEventArgs(this.MapState(this._lastState), this.MapState(central.State)));
            this._lastState = central.State;
        }

        /// <summary>
        /// Forwards the native connect callback, wrapping the peripheral in event args, to
        /// subscribers of PeripheralConnected.
        /// </summary>
        public override void ConnectedPeripheral(CBCentralManager central, CBPeripheral peripheral)
        {
            _centralManagerDidConnectPeripheral(this, new CBPeripheralEventArgs(peripheral));
        }

        /// <summary>
        /// Forwards the native disconnect callback to subscribers of PeripheralDisconnected,
        /// passing along the NSError it received.
        /// </summary>
        public override void DisconnectedPeripheral(CBCentralManager central, CBPeripheral peripheral,
            NSError error)
        {
            _centralManagerDidDisconnectPeripheralError(this, new CBPeripheralErrorEventArgs(peripheral, error));
        }

        /// <summary>
        /// Forwards the native failed-connect callback, with its NSError, to subscribers of
        /// PeripheralConnectFailed.
        /// </summary>
        public override void FailedToConnectPeripheral(CBCentralManager central, CBPeripheral peripheral,
            NSError error)
        {
            _centralManagerDidFailToConnectPeripheralError(this, new CBPeripheralErrorEventArgs(peripheral, error));
        }

        /// <summary>
        /// Translates native states into library states. Unauthorized and Unsupported both become
        /// Unsupported, and Unknown stays Unknown.
        /// </summary>
        private BluetoothState MapState(CBCentralManagerState state)
        {
            switch (state)
            {
                case CBCentralManagerState.PoweredOff:
                    return BluetoothState.Off;
                case CBCentralManagerState.PoweredOn:
                    return BluetoothState.On;
                case CBCentralManagerState.Unauthorized:
                    return BluetoothState.Unsupported;
                case CBCentralManagerState.Unknown:
                    return BluetoothState.Unknown;
                case CBCentralManagerState.Unsupported:
                    return BluetoothState.Unsupported;
            }
            // Any native state not listed above, such as Resetting, is reported as Off.
            return BluetoothState.Off;
        }

        void IDisposable.Dispose()
        {
        }
    }
}
