/*
 * Wraps one remote peripheral and caches its name, signal strength, connectability and last-seen
 * time. It raises change events for these values. Each setter stores a value only when it differs
 * from the stored one. It then passes the matching handler and this instance to TriggerEvent on
 * the underlying peripheral's Central.Adapter; while no underlying peripheral is assigned, values
 * change silently. Subscriptions live in delegate fields seeded with empty handlers and are
 * updated by compare-and-swap loops, so concurrent adds and removes do not lose handlers. Disposal
 * marks the object, disposes the underlying peripheral and makes the checked setters throw
 * ObjectDisposedException.
 */
using System;
using System.Threading;
using Talralor.BleLibrary.Remote;
using Talralor.BleLibrary.Utility;
using Talralor.DotNETLibrary.Log;

namespace Talralor.BleLibrary.Extention
{
    /// <summary>
    /// Can be built from a live peripheral or from a Uuid alone; in the second case Peripheral is
    /// filled in later, and no events are raised until then.
    /// </summary>
    public class ManagedPeripheral : IManagedPeripheral, IDisposable
    {
        #region Fields

        /// <summary>
        /// Shared by all instances; it writes the assignment debug line and the missing-Dispose
        /// warning in the finalizer.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(typeof(ManagedPeripheral));
        /// <summary>
        /// Sentinel that Initialize stores in rssi, so Rssi reads int.MinValue until a real reading
        /// is set.
        /// </summary>
        public const int RssiNotAvailable = int.MinValue;

        #endregion

        #region Properties

        public IPeripheral Peripheral
        {
            get { return this.peripheral; }
            set
            {
                this.EnsureNotDisposed();
                // Reference comparison: assigning the same instance again returns here without
                // logging or raising PeripheralUpdated.
                if (this.peripheral == value)
                    return;
                if (this.peripheral != null)
                    throw new Exception("TODO: Remove this property");
                Log.DebugFormat("Peripheral assigned: {0}", this.ToString());
                this.peripheral = value;
                // The field is stored before raising because OnPeripheralUpdated reads Peripheral
                // to reach the adapter and returns early while it is null.
                this.OnPeripheralUpdated();
            }
        }

        public Uuid Uuid
        {
            get { return this.uuid; }
            private set { this.uuid = value; }
        }

        public string Name
        {
            get { return this.name; }
            set
            {
                this.EnsureNotDisposed();
                // Strings compare by value, so setting equal text raises nothing; handlers receive
                // the newly stored name.
                if (this.name != value)
                {
                    this.name = value;

                    this.OnNameUpdated(this.name);
                }
            }
        }

        public int Rssi
        {
            get { return this.rssi; }
            set
            {
                this.EnsureNotDisposed();
                // Example: with Rssi at -60, setting -60 does nothing, while setting -55 stores it
                // and raises RssiUpdated carrying -55.
                if (this.rssi != value)
                {
                    this.rssi = value;

                    this.OnRssiUpdated(this.rssi);
                }
            }
        }

        public bool IsConnectable
        {
            get { return this.isConnectable; }
            set
            {
                this.EnsureNotDisposed();
                if (this.isConnectable != value)
                {
                    this.isConnectable = value;
                    this.OnIsConnectableUpdated(this.isConnectable);
                }
            }
        }

        /// <summary>
        /// Unlike the other setters, this one has no disposal check and raises no event; Initialize
        /// sets it to DateTime.MinValue.
        /// </summary>
        public DateTime LastSeen
        {
            get { return this.lastSeen; }
            set { this.lastSeen = value; }
        }

        public event EventHandler PeripheralUpdated
        {
            add
            {
                EventHandler eventHandler;
                EventHandler oldHandler = this.peripheralUpdated;
                // Lock-free add: combine with a snapshot, then swap only if the field still holds
                // that snapshot. If another thread changed the field in between, CompareExchange
                // returns the newer value and the loop retries with it.
                do
                {
                    eventHandler = oldHandler;
                    EventHandler newHandler = (EventHandler) Delegate.Combine(eventHandler, value);
                    oldHandler = Interlocked.CompareExchange(ref this.peripheralUpdated, newHandler, eventHandler);
                } while (eventHandler != oldHandler);
            }
            remove
            {
                EventHandler eventHandler;
                EventHandler oldHandler = this.peripheralUpdated;
                // Same retry loop as add, using Delegate.Remove; removing a handler that was never
                // added leaves the delegate unchanged.
                do
                {
                    eventHandler = oldHandler;
                    EventHandler newHandler = (EventHandler) Delegate.Remove(eventHandler, value);
                    oldHandler = Interlocked.CompareExchange(ref this.peripheralUpdated, newHandler, eventHandler);
                } while (eventHandler != oldHandler);
            }
        }

        /// <summary>
        /// Add and remove use the same compare-and-swap loop as PeripheralUpdated, on the
        /// nameUpdated field.
        /// </summary>
        public event EventHandler<NameUpdatedEventArgs> NameUpdated
        {
            add
            {
                EventHandler<NameUpdatedEventArgs> eventHandler;
                EventHandler<NameUpdatedEventArgs> oldHandler = this.nameUpdated;
                do
                {
                    eventHandler = oldHandler;
                    EventHandler<NameUpdatedEventArgs> newHandler =
                        (EventHandler<NameUpdatedEventArgs>) Delegate.Combine(eventHandler, value);
                    oldHandler = Interlocked.CompareExchange(ref this.nameUpdated, newHandler, eventHandler);
                } while (eventHandler != oldHandler);
            }
            remove
            {
                EventHandler<NameUpdatedEventArgs> eventHandler;
                EventHandler<NameUpdatedEventArgs> oldHandler = this.nameUpdated;
                do
                {
                    eventHandler = oldHandler;
                    EventHandler<NameUpdatedEventArgs> newHandler =
                        (EventHandler<NameUpdatedEventArgs>) Delegate.Remove(eventHandler, value);
                    oldHandler = Interlocked.CompareExchange(ref this.nameUpdated, newHandler, eventHandler);
                } while (eventHandler != oldHandler);
            }
        }

        /// <summary>
        /// Same compare-and-swap pattern, on the rssiUpdated field.
        /// </summary>
        public event EventHandler<RssiUpdatedEventArgs> RssiUpdated
        {
            add
            {
                EventHandler<RssiUpdatedEventArgs> eventHandler;
                EventHandler<RssiUpdatedEventArgs> oldHandler = this.rssiUpdated;
                do
                {
                    eventHandler = oldHandler;
                    EventHandler<RssiUpdatedEventArgs> newHandler =
                        (EventHandler<RssiUpdatedEventArgs>) Delegate.Combine(eventHandler, value);
                    oldHandler = Interlocked.CompareExchange(ref this.rssiUpdated, newHandler, eventHandler);
                } while (eventHandler != oldHandler);
            }
            remove
            {
                EventHandler<RssiUpdatedEventArgs> eventHandler;
                EventHandler<RssiUpdatedEventArgs> oldHandler = this.rssiUpdated;
                do
                {
                    eventHandler = oldHandler;
                    EventHandler<RssiUpdatedEventArgs> newHandler =
                        (EventHandler<RssiUpdatedEventArgs>) Delegate.Remove(eventHandler, value);
                    oldHandler = Interlocked.CompareExchange(ref this.rssiUpdated, newHandler, eventHandler);
                } while (eventHandler != oldHandler);
            }
        }

        /// <summary>
        /// Same compare-and-swap pattern, on the isConnectableUpdated field.
        /// </summary>
        public event EventHandler<IsConnectableUpdatedEventArgs> IsConnectableUpdated
        {
            add
            {
                EventHandler<IsConnectableUpdatedEventArgs> eventHandler;
                EventHandler<IsConnectableUpdatedEventArgs> oldHandler = this.isConnectableUpdated;
                do
                {
                    eventHandler = oldHandler;
                    EventHandler<IsConnectableUpdatedEventArgs> newHandler =
                        (EventHandler<IsConnectableUpdatedEventArgs>) Delegate.Combine(eventHandler, value);
                    oldHandler = Interlocked.CompareExchange(ref this.isConnectableUpdated, newHandler, eventHandler);
                } while (eventHandler != oldHandler);
            }
            remove
            {
                EventHandler<IsConnectableUpdatedEventArgs> eventHandler;
                EventHandler<IsConnectableUpdatedEventArgs> oldHandler = this.isConnectableUpdated;
                do
                {
                    eventHandler = oldHandler;
                    EventHandler<IsConnectableUpdatedEventArgs> newHandler =
                        (EventHandler<IsConnectableUpdatedEventArgs>) Delegate.Remove(eventHandler, value);
                    oldHandler = Interlocked.CompareExchange(ref this.isConnectableUpdated, newHandler, eventHandler);
                } while (eventHandler != oldHandler);
            }
        }

        #endregion

        #region Fields

        private IPeripheral peripheral;
        private string name;

        private int rssi;
        private bool isConnectable;
        private bool isDisposed;
        private Uuid uuid;
        private DateTime lastSeen;

        /// <summary>
        /// Seeded with an empty delegate that no caller can remove, so these fields stay non-null
        /// and go to TriggerEvent without a null check.
        /// </summary>
        private EventHandler peripheralUpdated = delegate { };

        private EventHandler<NameUpdatedEventArgs> nameUpdated = delegate { };

        private EventHandler<RssiUpdatedEventArgs> rssiUpdated = delegate { };

        private EventHandler<IsConnectableUpdatedEventArgs> isConnectableUpdated = delegate { };

        #endregion

        #region Constructors

        public ManagedPeripheral(IPeripheral peripheral)
        {
            if (peripheral == null) throw new ArgumentNullException("peripheral");
            this.Uuid = peripheral.Uuid;
            // A null name from the peripheral becomes "NO NAME"; the field is written directly, so
            // no NameUpdated is raised here.
            if (peripheral.Name == null)
                this.name = "NO NAME";
            else this.name = peripheral.Name;
            // Goes through the setter, so PeripheralUpdated is raised during construction, when
            // only the empty handler is subscribed.
            this.Peripheral = peripheral;

            // Runs after the assignment and writes fields directly, so resetting rssi and
            // isConnectable raises no events.
            this.Initialize();
        }

        /// <summary>
        /// Creates a managed peripheral that has no underlying peripheral yet; it is assigned
        /// later through the Peripheral property.
        /// </summary>
        public ManagedPeripheral(Uuid uuid)
        {
            // The name stays null here until it is set, and setters on this instance raise no
            // events until Peripheral is assigned.
            this.Uuid = uuid;
            this.Initialize();
        }

        #endregion

        #region Methods

        private void Initialize()
        {
            this.rssi = RssiNotAvailable;
            this.isConnectable = false;
            this.LastSeen = DateTime.MinValue;
        }

        /// <summary>
        /// Same text as the message EnsureNotDisposed throws; it is protected, so derived classes
        /// can use it.
        /// </summary>
        protected const string PeripheralDisposedExceptionText =
            "The peripheral was already disposed by the peripheral manager. \nOverride the method \"bool CheckRemove()\" to prevent that a peripheral in use is removed by the peripheral manager";

        #endregion

        #region IDisposable Implementation

        /// <summary>
        /// The flag is set first, so setters guarded by EnsureNotDisposed fail from here on; a
        /// second call finds peripheral null and only sets the flag again.
        /// </summary>
        public virtual void Dispose()
        {
            this.isDisposed = true;
            if (this.peripheral != null)
            {
                // The underlying peripheral is disposed together with this wrapper and then
                // dropped.
                this.Peripheral.Dispose();
                this.peripheral = null;
            }
        }

        ~ManagedPeripheral()
        {
            // Runs when the object is collected: if Dispose already ran it returns, otherwise it
            // logs a warning naming the runtime type and then disposes.
            if (!this.isDisposed)
            {
                Log.Warn(string.Format("Dispose was not called. Type: {0}", this.GetType().FullName));
            }
            else return;
            Dispose();
        }

        public bool IsDisposed => this.isDisposed;

        #endregion

        #region Private Helpers

        /// <summary>
        /// Called by the Peripheral, Name, Rssi and IsConnectable setters; getters, LastSeen and
        /// Dispose do not call it.
        /// </summary>
        private void EnsureNotDisposed()
        {
            if (this.isDisposed)
            {
                throw new ObjectDisposedException(this.GetType().FullName,
                    "The peripheral was already disposed by the peripheral manager. \nOverride the method \"bool CheckRemove()\" to prevent that a peripheral in use is removed by the peripheral manager");
            }
        }

        /// <summary>
        /// Each On helper returns without raising while Peripheral is null. Otherwise it hands the
        /// adapter, reached through Peripheral.Central, the handler, this instance as sender and,
        /// where present, new event arguments.
        /// </summary>
        private void OnPeripheralUpdated()
        {
            if (this.Peripheral == null)
                return;
            this.Peripheral.Central.Adapter.TriggerEvent(this.peripheralUpdated, this);
        }

        private void OnNameUpdated(string name)
        {
            if (this.Peripheral == null)
                return;
            this.Peripheral.Central.Adapter.TriggerEvent(this.nameUpdated, this, new NameUpdatedEventArgs(name));
        }

        /// <summary>
        /// Receives the value the setter has already stored in the field.
        /// </summary>
        private void OnRssiUpdated(int rssi)
        {
            if (this.Peripheral == null)
                return;
            this.Peripheral.Central.Adapter.TriggerEvent(this.rssiUpdated, this, new RssiUpdatedEventArgs(rssi));
        }

        private void OnIsConnectableUpdated(bool isConnectable)
        {
            if (this.Peripheral == null)
                return;
            this.Peripheral.Central.Adapter.TriggerEvent(this.isConnectableUpdated, this, new IsConnectableUpdatedEventArgs(isConnectable));
        }

        #endregion
    }
}
