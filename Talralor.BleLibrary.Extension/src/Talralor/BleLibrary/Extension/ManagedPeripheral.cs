using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using Talralor.BleLibrary.Remote;
using Talralor.DotNETLibrary.Log;
using Talralor.BleLibrary.Local;
using Talralor.BleLibrary.Utility;

namespace Talralor.BleLibrary.Extension
{
    /// <summary>
    /// Managed peripheral class that wraps a peripheral of the core BLE library and keeps track of its advertising data.
    /// </summary>
    public class ManagedPeripheral : IManagedPeripheral, IDisposable
    {
        #region Constants

        /// <summary>
        /// RSSI value used when no RSSI is available.
        /// </summary>
        public const int RssiNotAvailable = int.MinValue;

        /// <summary>
        /// Text of the exception thrown when a disposed peripheral is used.
        /// </summary>
        protected const string PeripheralDisposedExceptionText = "The peripheral was already disposed by the peripheral manager. \nOverride the method \"bool CheckRemove()\" to prevent that a peripheral in use is removed by the peripheral manager";

        private const int DefaultRefreshInterval = 1000;
        private const int DefaultIsInactiveTimeout = 5000;
        #endregion

        #region Fields

        private static readonly object refreshLock = new object();
        private static readonly ILog staticLog = Talralor.DotNETLibrary.Log.LogManager.GetLogger( typeof( ManagedPeripheral ).FullName );
        private IPeripheral corePeripheral;
        private bool isConnectable;
        private DateTime lastSeen;
        private int advertisementRssi;
        private DateTime advertisementTime;
        private bool isDisposed;
        private static int refreshInterval = ManagedPeripheral.DefaultRefreshInterval;
        private static int isInactiveTimeout = ManagedPeripheral.DefaultIsInactiveTimeout;
        private static EventHandler refreshHandlers;
        private static Task refreshTask;
        private static CancellationTokenSource refreshCancellation;
        private Uuid uuid;
        private bool isInactive;

        /// <summary>
        /// The log object.
        /// </summary>
        private ILog log;
        #endregion

        #region Fields: events

        /// <summary>
        /// Event that occurs when the <see cref="Name"/> of the peripheral has changed.
        /// </summary>
        private EventHandler<NameUpdatedEventArgs> nameUpdated;
        /// <summary>
        /// Event that occurs when the <see cref="AdvertisementRssi"/> of the peripheral has changed.
        /// </summary>
        private EventHandler<RssiUpdatedEventArgs> advertisementRssiUpdated;
        /// <summary>
        /// Event that occurs when the <see cref="AdvertisementTime"/> of the peripheral has changed.
        /// </summary>
        private EventHandler<AdvertisementTimeUpdatedEventArgs> advertisementTimeUpdated;
        /// <summary>
        /// Event that occurs when the <see cref="LastSeen"/> of the peripheral has changed.
        /// </summary>
        private EventHandler<LastSeenUpdatedEventArgs> lastSeenUpdated;
        /// <summary>
        /// Event that occurs when the peripheral <see cref="IsConnectable"/> property has changed.  
        /// </summary>
        private EventHandler<IsConnectableUpdatedEventArgs> isConnectableUpdated;
        /// <summary>
        /// Event that occurs when the <see cref="IsInactive"/> has changed.
        /// </summary>
        private EventHandler<IsInactiveUpdatedEventArgs> isInactiveUpdated = delegate { };
        #endregion

        #region Constructors

        /// <summary>
        /// Sets and initializes the peripheral.
        /// </summary>
        /// <param name="central">The central instance that was used to discover the peripheral.</param>
        /// <param name="uuid">The peripherals UUID.</param>
        public ManagedPeripheral( ICentral central, Uuid uuid )
        {
            // The central creates the core peripheral from the UUID alone; no advertising data is
            // applied here, so name, RSSI and advertisement time keep their initial values until
            // the first discovery report arrives.
            Initialize( central.CreatePeripheral( uuid, null ), true );
        }

        /// <summary>
        /// Sets and initializes the peripheral.
        /// </summary>
        /// <param name="peripheral">The peripheral.</param>
        /// <param name="advertiseInfoList">Advertise info list.</param>
        /// <param name="rssi">Received RSSI in dBm.</param>
        /// <param name="isConnectable">True if the peripheral can be connected to</param>
        public ManagedPeripheral( IPeripheral peripheral, AdvertiseInfoList advertiseInfoList = null, int rssi = RssiNotAvailable, bool isConnectable = true )
        {
            Initialize( peripheral, isConnectable );

            // Events are suppressed here because no handler can be subscribed yet while the
            // constructor runs; the call only seeds the name, RSSI and time from the initial
            // report.
            UpdateAdvertisingData( peripheral.Name, advertiseInfoList, rssi, isConnectable, false );
        }
        private void Initialize( IPeripheral peripheral, bool connectable )
        {
            if ( null == peripheral )
            {
                // The parameter name passed here is "p", which does not match the caller's
                // parameter name.
                throw new ArgumentNullException( "p" );
            }
            // The logger name combines the type name with the address or UUID and, when present,
            // the device name, e.g. "...ManagedPeripheral [AA:BB:...,Sensor]".
            Log = Talralor.DotNETLibrary.Log.LogManager.GetLogger( GetType().FullName + " [" + GetLogName( peripheral ) + "]" );

            Uuid = peripheral.Uuid;
            corePeripheral = peripheral;
            isConnectable = connectable;

            advertisementRssi = RssiNotAvailable;
            advertisementTime = DateTime.MinValue;
            lastSeen = DateTime.UtcNow;
            // Subscribing to the static Refresh event starts the shared background task when this
            // is the first peripheral, so every live instance holds the refresh loop open until it
            // is disposed.
            Refresh += OnRefresh;
            // Discovery reports for every device are delivered here; the handler filters them by
            // UUID.
            Peripheral.Central.PeripheralDiscovered += OnPeripheralDiscovered;
        }
        /// <summary>
        /// Runs on the shared refresh task thread, not on the thread that raises discovery reports,
        /// so it can interleave with UpdateAdvertisingData.
        /// </summary>
        private void OnRefresh( object sender, EventArgs e )
        {
            var peripheral = corePeripheral;
            if ( isDisposed || null == peripheral )
            {
                return;
            }

            // A connected peripheral usually stops advertising, so without this it would be marked
            // inactive while still in use.
            if ( peripheral.IsConnected )
            {
                lastSeen = DateTime.UtcNow;
                OnLastSeenUpdated( lastSeen );
            }

            // With the default timeout of 5000 ms and no report since lastSeen, a peripheral last
            // seen 5.2 s ago becomes inactive on the next tick; detection can lag by up to one
            // refresh interval (default 1000 ms).
            var isPeripheralInactive = ( DateTime.UtcNow - LastSeen ).TotalMilliseconds >= IsInactiveTimeout;

            // The event is raised only on a transition, not on every tick.
            if ( isPeripheralInactive != IsInactive )
            {
                IsInactive = isPeripheralInactive;
                var handler = isInactiveUpdated;
                if ( null != handler )
                {
                    peripheral.Central.Adapter.TriggerEvent( handler, this, new IsInactiveUpdatedEventArgs( isPeripheralInactive ) );
                }
            }
        }
        private void OnPeripheralDiscovered( object sender, PeripheralDiscoveredEventArgs e )
        {
            if ( isDisposed )
            {
                return;
            }
            // Reports for other devices share the same central event and must be ignored.
            if ( !e.Uuid.Equals( Peripheral.Uuid ) )
            {
                return;
            }
            UpdateAdvertisingData( e.Name, e.AdvertiseInfoList, e.Rssi, e.IsConnectable, true );

            // Exceptions from a derived override are logged and swallowed so that one faulty
            // subclass cannot break the central's discovery event for other subscribers.
            try
            {
                OnAdvertisingReport( e.AdvertiseInfoList, e.Rssi, e.IsConnectable );
            }
            catch ( Exception ex )
            {
                Log.Error( "Exception in derived OnAdvertisingReport method", ex );
            }
        }
        private void UpdateAdvertisingData( string name, AdvertiseInfoList infoList, int rssi, bool connectable, bool triggerEvents )
        {
            var namePresent = false;
            var rssiPresent = false;
            var isConnectablePresent = false;

            DateTime currentTimestamp = DateTime.UtcNow;

            // A null name means the report carried no name; the previously known name is kept
            // rather than cleared.
            if ( null != name )
            {
                if ( ( null == Name ) || ( !Name.Equals( name ) ) )
                {
                    Peripheral.Name = name;
                    namePresent = true;
                }
            }

            // Readings at or below -105 dBm, including RssiNotAvailable (int.MinValue), are
            // ignored and leave the last stored RSSI in place.
            if ( ( rssi > -105 ) && ( advertisementRssi != rssi ) )
            {
                advertisementRssi = rssi;
                rssiPresent = true;
            }

            // The advertisement time and last-seen time are updated on every report, so their
            // events fire each time even if nothing else changed.
            advertisementTime = currentTimestamp;

            if ( isConnectable != connectable )
            {
                isConnectable = connectable;
                isConnectablePresent = true;
            }

            lastSeen = currentTimestamp;

            // All fields are updated before any event is raised, so handlers always see the
            // complete new state of the report.
            if ( triggerEvents )
            {
                if ( namePresent )
                {
                    OnNameUpdated( name );
                }
                if ( rssiPresent )
                {
                    OnAdvertisementRssiUpdated( rssi );
                }

                OnAdvertisementTimeUpdated( currentTimestamp );

                if ( isConnectablePresent )
                {
                    OnIsConnectableUpdated( connectable );
                }

                OnLastSeenUpdated( currentTimestamp );
            }
        }

        /// <summary>
        /// Override this method in a derived class to get notifications about received advertisement packets.
        /// The relevant data of an advertisement packet is stored in the corresponding peripheral.
        /// </summary>
        /// <param name="infoList">Advertise info list or null if the last advertise info list shall be used.</param>
        /// <param name="newRssi">Current RSSI value in [dB].</param>
        /// <param name="connectable">True if the peripheral broadcast itself as connectable.</param>
        protected virtual void OnAdvertisingReport( AdvertiseInfoList infoList, int newRssi, bool connectable )
        {
        }
        #endregion

        /// <summary>
        /// Prefers the device address and falls back to the upper-case UUID when no address is
        /// known.
        /// </summary>
        private static string GetLogName( IPeripheral peripheral )
        {
            var logName = new System.Text.StringBuilder();
            logName.Append( peripheral.Address != null ? peripheral.Address.ToExtendedString() : peripheral.Uuid.ToStringUpper() );

            if ( !string.IsNullOrWhiteSpace( peripheral.Name ) )
            {
                logName.Append( "," + peripheral.Name );
            }
            return logName.ToString();
        }

        #region Dispose Pattern
        /// <summary>
        /// Releases all resources of the peripheral.
        /// </summary>
        public virtual void Dispose()
        {

            // The lock makes only the flag test-and-set atomic, so two concurrent Dispose calls
            // run the teardown once; the rest runs outside the lock.
            lock ( this )
            {
                if ( isDisposed )
                {
                    return;
                }
                isDisposed = true;
            }
            // Unsubscribe from events
            Peripheral.Central.PeripheralDiscovered -= OnPeripheralDiscovered;
            // Removing the last peripheral's handler cancels the shared refresh task and waits up
            // to 100 ms for it to end.
            Refresh -= OnRefresh;

            // The core peripheral is owned by this wrapper and is disposed with it; afterwards
            // Peripheral returns null.
            corePeripheral?.Dispose();
            corePeripheral = null;

            // Other objects
            Log?.Dispose();

            GC.SuppressFinalize( this );
        }
        /// <summary>
        /// Runs only when Dispose was never called; it logs a warning and then performs the same
        /// teardown, including the static Refresh unsubscription.
        /// </summary>
        ~ManagedPeripheral()
        {
            if ( !isDisposed )
            {
                Log.Warn( "Dispose of " + GetType().FullName + " was not called." );
                Dispose();
            }
        }
        #endregion

        /// <summary>
        /// Throws an ObjectDisposedException in case the Dispose method was already called.
        /// </summary>
        private void ThrowIfDisposed()
        {
            if ( isDisposed )
            {
                throw new ObjectDisposedException( GetType().FullName, PeripheralDisposedExceptionText );
            }
        }

        #region Trigger event methods

        /// <summary>
        /// Triggers the event "NameUpdated".
        /// </summary>
        /// <param name="name">The new name.</param>
        private void OnNameUpdated( string name )
        {
            var handler = nameUpdated;
            if ( null != handler )
            {
                // The null-conditional guards against a peripheral disposed between the handler
                // check and the dispatch.
                Peripheral?.Central.Adapter.TriggerEvent( handler, this, new NameUpdatedEventArgs( name ) );
            }
        }
        /// <summary>
        /// Triggers the event "AdvertisementRssiUpdated".
        /// </summary>
        /// <param name="rssi">The new advertisement RSSI in [dB] as received by the radio.</param>
        private void OnAdvertisementRssiUpdated( int rssi )
        {
            var handler = advertisementRssiUpdated;
            if ( null != handler )
            {
                Peripheral?.Central.Adapter.TriggerEvent( handler, this, new RssiUpdatedEventArgs( rssi ) );
            }
        }
        /// <summary>
        /// Triggers the event "AdvertisementTimeUpdated".
        /// </summary>
        /// <param name="time">The new advertisement time.</param>
        private void OnAdvertisementTimeUpdated( DateTime time )
        {
            var handler = advertisementTimeUpdated;
            if ( null != handler )
            {
                Peripheral?.Central.Adapter.TriggerEvent( handler, this, new AdvertisementTimeUpdatedEventArgs( time ) );
            }
        }

        /// <summary>
        /// Triggers the event "IsConnectableUpdated".
        /// </summary>
        /// <param name="connectable">True if the peripheral broadcast itself as connectable.</param>
        private void OnIsConnectableUpdated( bool connectable )
        {
            var handler = isConnectableUpdated;
            if ( null != handler )
            {
                Peripheral?.Central.Adapter.TriggerEvent( handler, this, new IsConnectableUpdatedEventArgs( connectable ) );
            }
        }


        /// <summary>
        /// Triggers the event "LastSeenUpdated".
        /// </summary>
        /// <param name="lastSeenTime">The new <see cref="LastSeen"/> value.</param>
        private void OnLastSeenUpdated( DateTime lastSeenTime )
        {
            var handler = lastSeenUpdated;
            if ( null != handler )
            {
                Peripheral?.Central.Adapter.TriggerEvent( handler, this, new LastSeenUpdatedEventArgs( lastSeenTime ) );
            }
        }


        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the core BLE library peripheral object.
        /// </summary>
        public IPeripheral Peripheral { get { return corePeripheral; } }

        /// <summary>
        /// Gets the UUID of the peripheral.
        /// </summary>
        public Uuid Uuid
        {
            get
            {
                return uuid;
            }
            private set
            {
                uuid = value;
            }
        }

        /// <summary>
        /// Gets the name of the peripheral.
        /// </summary>
        public string Name
        {
            get
            {
                return corePeripheral?.Name;
            }
        }

        /// <summary>
        /// Gets the RSSI value that was measured during the last reception of an advertisement packet.
        /// </summary>
        public int AdvertisementRssi
        {
            get
            {
                return advertisementRssi;
            }
        }

        /// <summary>
        /// Gets the moment when the last advertisement packet was received.
        /// </summary>
        public DateTime AdvertisementTime
        {
            get
            {
                return advertisementTime;
            }
        }

        /// <summary>
        /// Gets the timestamp when the peripheral was last seen via advertising or if it is connected to the Bluetooth Adapter.
        /// </summary>
        public DateTime LastSeen
        {
            get
            {
                return lastSeen;
            }
        }

        /// <summary>
        /// Gets if the peripheral broadcast itself as connectable.
        /// </summary>
        public bool IsConnectable
        {
            get
            {
                return isConnectable;
            }
        }

        /// <summary>
        /// Returns true if the peripheral is assumed to be no longer part of the environment because it has not been 
        /// seen via advertising for a certain period of time <see cref="IsInactiveTimeout"/>. 
        /// The advantage of this property is that clients are informed about the selected peripheral being inactive 
        /// even when the peripheral manager has no refresh timer configured.
        /// </summary>
        public bool IsInactive
        {
            get
            {
                return isInactive;
            }
            private set
            {
                isInactive = value;
            }
        }

        /// <summary>
        /// Gets the log object of the peripheral.
        /// </summary>
        public ILog Log
        {
            get { return log; }
            private set { log = value; }
        }
        public bool IsDisposed
        {
            get { return isDisposed; }
        }
        #endregion

        #region Static Public Properties

        /// <summary>
        /// Interval in milliseconds between two Refresh ticks; it is read again before each delay,
        /// so a change takes effect after the current wait.
        /// </summary>
        private static int RefreshInterval { get { return refreshInterval; } set { refreshInterval = value; } }

        /// <summary>
        /// After 5 seconds without having seen a peripheral (see <see cref="ManagedPeripheral.IsInactive"/>), it is no 
        /// longer part of the environment because it has been switched off or is now out of range.
        /// </summary>
        public static int IsInactiveTimeout { get { return isInactiveTimeout; } set { isInactiveTimeout = value; } }

        #endregion


        #region Static Public Events

        /// <summary>
        /// Event that occurs at a regular time intervall in order to update the state of the peripherals.
        /// It may happend that the event is triggered by another thread
        /// so please make sure that the implementation thread safe.
        /// Note that the event works independent of the event PeripheralDiscovered,
        /// which is triggered by Bluetooth device driver when peripherals are discovered.
        /// </summary>
        private static event EventHandler Refresh
        {
            add
            {
                // The lock keeps the null test and the task start atomic, so only one refresh task
                // runs however many peripherals subscribe at once.
                lock ( refreshLock )
                {
                    if ( null == refreshHandlers )
                    {
                        staticLog?.Debug( "Started task for refresh of managed peripherals" );

                        refreshCancellation = new CancellationTokenSource();
                        // LongRunning gives the loop its own thread, so the blocking Wait calls
                        // inside do not tie up a thread-pool worker.
                        refreshTask = Task.Factory.StartNew( RefreshLoop, refreshCancellation.Token, TaskCreationOptions.LongRunning, TaskScheduler.Default );
                    }
                    refreshHandlers += value;
                }
            }
            remove
            {
                lock ( refreshLock )
                {
                    refreshHandlers -= value;
                    if ( null == refreshHandlers )
                    {
                        // The task is waited for only briefly; a handler still running may finish
                        // after the token source has been disposed.
                        refreshCancellation.Cancel();
                        refreshTask.Wait( 100 );
                        refreshCancellation.Dispose();
                        refreshCancellation = null;
                        refreshTask = null;
                        staticLog?.Debug( "Refresh task for managed peripherals terminated" );
                    }
                }
            }
        }
        #endregion

        private static void RefreshLoop()
        {
            try
            {
                do
                {
                    // All subscribed peripherals are refreshed one after another on this single
                    // thread, so a slow handler delays the others.
                    refreshHandlers?.Invoke( null, EventArgs.Empty );
                    // Cancellation interrupts the delay and leaves through the
                    // OperationCanceledException handler below.
                    Task.Delay( RefreshInterval, refreshCancellation.Token ).Wait( refreshCancellation.Token );
                }
                while ( !refreshCancellation.IsCancellationRequested );
            }
            catch ( OperationCanceledException )
            {
            }
            catch ( Exception ex )
            {
                // Any other exception ends the loop for all peripherals; it is not restarted until
                // the handler list becomes empty and is filled again.
                staticLog?.Warn( "Refresh task terminated with unexpected exception", ex );
            }
        }

        #region events: public

        /// <summary>
        /// Event that occurs when the <see cref="Name"/> of the peripheral has changed.
        /// </summary>
        public event EventHandler<NameUpdatedEventArgs> NameUpdated
        {
            // Lock-free add: the combined delegate is written only if the field still holds the
            // value it was built from; otherwise it retries with the newer value, so concurrent
            // subscriptions are not lost.
            add
            {
                EventHandler<NameUpdatedEventArgs> handler = nameUpdated;
                EventHandler<NameUpdatedEventArgs> afterHandler;
                do
                {
                    afterHandler = handler;
                    EventHandler<NameUpdatedEventArgs> combinedValue = ( EventHandler<NameUpdatedEventArgs> )Delegate.Combine( afterHandler, value );
                    handler = System.Threading.Interlocked.CompareExchange( ref nameUpdated, combinedValue, afterHandler );
                }
                while ( handler != afterHandler );
            }
            // Same compare-and-swap loop as add, so concurrent removals and additions do not
            // overwrite each other.
            remove
            {
                EventHandler<NameUpdatedEventArgs> handler = nameUpdated;
                EventHandler<NameUpdatedEventArgs> afterHandler;
                do
                {
                    afterHandler = handler;
                    EventHandler<NameUpdatedEventArgs> combinedValue = ( EventHandler<NameUpdatedEventArgs> )Delegate.Remove( afterHandler, value );
                    handler = System.Threading.Interlocked.CompareExchange( ref nameUpdated, combinedValue, afterHandler );
                }
                while ( handler != afterHandler );
            }
        }
        /// <summary>
        /// Event that occurs when the <see cref="AdvertisementRssi"/> of the peripheral has changed.
        /// </summary>
        public event EventHandler<RssiUpdatedEventArgs> AdvertisementRssiUpdated
        {
            add
            {
                EventHandler<RssiUpdatedEventArgs> handler = advertisementRssiUpdated;
                EventHandler<RssiUpdatedEventArgs> afterHandler;
                do
                {
                    afterHandler = handler;
                    EventHandler<RssiUpdatedEventArgs> combinedValue = ( EventHandler<RssiUpdatedEventArgs> )Delegate.Combine( afterHandler, value );
                    handler = System.Threading.Interlocked.CompareExchange( ref advertisementRssiUpdated, combinedValue, afterHandler );
                }
                while ( handler != afterHandler );
            }
            remove
            {
                EventHandler<RssiUpdatedEventArgs> handler = advertisementRssiUpdated;
                EventHandler<RssiUpdatedEventArgs> afterHandler;
                do
                {
                    afterHandler = handler;
                    EventHandler<RssiUpdatedEventArgs> combinedValue = ( EventHandler<RssiUpdatedEventArgs> )Delegate.Remove( afterHandler, value );
                    handler = System.Threading.Interlocked.CompareExchange( ref advertisementRssiUpdated, combinedValue, afterHandler );
                }
                while ( handler != afterHandler );
            }
        }
        /// <summary>
        /// Event that occurs when the <see cref="AdvertisementTime"/> of the peripheral has changed.
        /// </summary>
        public event EventHandler<AdvertisementTimeUpdatedEventArgs> AdvertisementTimeUpdated
        {
            add
            {
                EventHandler<AdvertisementTimeUpdatedEventArgs> handler = advertisementTimeUpdated;
                EventHandler<AdvertisementTimeUpdatedEventArgs> afterHandler;
                do
                {
                    afterHandler = handler;
                    EventHandler<AdvertisementTimeUpdatedEventArgs> combinedValue = ( EventHandler<AdvertisementTimeUpdatedEventArgs> )Delegate.Combine( afterHandler, value );
                    handler = System.Threading.Interlocked.CompareExchange( ref advertisementTimeUpdated, combinedValue, afterHandler );
                }
                while ( handler != afterHandler );
            }
            remove
            {
                EventHandler<AdvertisementTimeUpdatedEventArgs> handler = advertisementTimeUpdated;
                EventHandler<AdvertisementTimeUpdatedEventArgs> afterHandler;
                do
                {
                    afterHandler = handler;
                    EventHandler<AdvertisementTimeUpdatedEventArgs> combinedValue = ( EventHandler<AdvertisementTimeUpdatedEventArgs> )Delegate.Remove( afterHandler, value );
                    handler = System.Threading.Interlocked.CompareExchange( ref advertisementTimeUpdated, combinedValue, afterHandler );
                }
                while ( handler != afterHandler );
            }
        }

        /// <summary>
        /// Event that occurs when the <see cref="LastSeen"/> of the peripheral has changed.
        /// </summary>
        public event EventHandler<LastSeenUpdatedEventArgs> LastSeenUpdated
        {
            add
            {
                EventHandler<LastSeenUpdatedEventArgs> handler = lastSeenUpdated;
                EventHandler<LastSeenUpdatedEventArgs> afterHandler;
                do
                {
                    afterHandler = handler;
                    EventHandler<LastSeenUpdatedEventArgs> combinedValue = ( EventHandler<LastSeenUpdatedEventArgs> )Delegate.Combine( afterHandler, value );
                    handler = System.Threading.Interlocked.CompareExchange( ref lastSeenUpdated, combinedValue, afterHandler );
                }
                while ( handler != afterHandler );
            }
            remove
            {
                EventHandler<LastSeenUpdatedEventArgs> handler = lastSeenUpdated;
                EventHandler<LastSeenUpdatedEventArgs> afterHandler;
                do
                {
                    afterHandler = handler;
                    EventHandler<LastSeenUpdatedEventArgs> combinedValue = ( EventHandler<LastSeenUpdatedEventArgs> )Delegate.Remove( afterHandler, value );
                    handler = System.Threading.Interlocked.CompareExchange( ref lastSeenUpdated, combinedValue, afterHandler );
                }
                while ( handler != afterHandler );
            }
        }
        /// <summary>
        /// Event that occurs when the peripheral <see cref="IsConnectable"/> property has changed.  
        /// </summary>
        public event EventHandler<IsConnectableUpdatedEventArgs> IsConnectableUpdated
        {
            add
            {
                EventHandler<IsConnectableUpdatedEventArgs> handler = isConnectableUpdated;
                EventHandler<IsConnectableUpdatedEventArgs> afterHandler;
                do
                {
                    afterHandler = handler;
                    EventHandler<IsConnectableUpdatedEventArgs> combinedValue = ( EventHandler<IsConnectableUpdatedEventArgs> )Delegate.Combine( afterHandler, value );
                    handler = System.Threading.Interlocked.CompareExchange( ref isConnectableUpdated, combinedValue, afterHandler );
                }
                while ( handler != afterHandler );
            }
            remove
            {
                EventHandler<IsConnectableUpdatedEventArgs> handler = isConnectableUpdated;
                EventHandler<IsConnectableUpdatedEventArgs> afterHandler;
                do
                {
                    afterHandler = handler;
                    EventHandler<IsConnectableUpdatedEventArgs> combinedValue = ( EventHandler<IsConnectableUpdatedEventArgs> )Delegate.Remove( afterHandler, value );
                    handler = System.Threading.Interlocked.CompareExchange( ref isConnectableUpdated, combinedValue, afterHandler );
                }
                while ( handler != afterHandler );
            }
        }

        /// <summary>
        /// Event that occurs when the <see cref="IsInactive"/> has changed.
        /// </summary>
        public event EventHandler<IsInactiveUpdatedEventArgs> IsInactiveUpdated
        {
            add
            {
                EventHandler<IsInactiveUpdatedEventArgs> handler = isInactiveUpdated;
                EventHandler<IsInactiveUpdatedEventArgs> afterHandler;
                do
                {
                    afterHandler = handler;
                    EventHandler<IsInactiveUpdatedEventArgs> combinedValue = ( EventHandler<IsInactiveUpdatedEventArgs> )Delegate.Combine( afterHandler, value );
                    handler = System.Threading.Interlocked.CompareExchange( ref isInactiveUpdated, combinedValue, afterHandler );
                }
                while ( handler != afterHandler );
            }
            remove
            {
                EventHandler<IsInactiveUpdatedEventArgs> handler = isInactiveUpdated;
                EventHandler<IsInactiveUpdatedEventArgs> afterHandler;
                do
                {
                    afterHandler = handler;
                    EventHandler<IsInactiveUpdatedEventArgs> combinedValue = ( EventHandler<IsInactiveUpdatedEventArgs> )Delegate.Remove( afterHandler, value );
                    handler = System.Threading.Interlocked.CompareExchange( ref isInactiveUpdated, combinedValue, afterHandler );
                }
                while ( handler != afterHandler );
            }
        }
        #endregion
    }
}
