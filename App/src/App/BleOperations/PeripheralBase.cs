/*
 * Implements the shared side of a remote BLE peripheral, leaving the actual radio work to four
 * abstract Core methods that derived classes supply. The synchronous methods check preconditions
 * and return the Core method's result directly. The async methods subscribe a handler to the
 * matching completion event and call the Core method. If that reports Success, they wait on a
 * background thread for either that event or the dispose signal, then turn any non-success outcome
 * into an exception. The discovered service list is shared state guarded by syncRoot: derived
 * classes fill it through AddServices, and it is emptied by ClearServices when the state drops to
 * Idle or the object is disposed. Service and characteristic lookups are filtered through the
 * current session's HasService check.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace App.BleOperations
{
    /// <summary>
    /// Derived classes report progress by calling the protected On... methods, which update state
    /// and raise the public events. A Core method returning Success is treated by the async
    /// wrappers as "started", with the real outcome arriving later through an event.
    /// </summary>
    abstract class PeripheralBase : global::Talralor.BleLibrary.Remote.IPeripheral, IDisposable
    {
        protected static readonly global::Talralor.DotNETLibrary.Log.ILog Logger = global::Talralor.DotNETLibrary.Log.LogManager.GetLogger(typeof(PeripheralBase));

        private const string RestrictionMessage = "This library is restricted to use with a certain number of services. Please contact Talralor AG if you wish to have a more open version of this library";
        /// <summary>
        /// Backing field for Name. It can hold null, in which case the getter substitutes a
        /// string-table default.
        /// </summary>
        private string name;

        private readonly global::Talralor.BleLibrary.Remote.BluetoothAddress address;

        public global::Talralor.BleLibrary.Local.ICentral Central { get; private set; }

        public global::Talralor.BleLibrary.Uuid Uuid { get; private set; }

        /// <summary>
        /// Only a null name falls back to the string-table text. An empty string set by a caller is
        /// returned as is, although Update never assigns one.
        /// </summary>
        public string Name
        {
            get { return name ?? StringTable.GetString(8083); }
            set { name = value; }
        }

        public global::Talralor.BleLibrary.Remote.BluetoothAddress Address
        {
            get { return address; }
        }

        /// <summary>
        /// Derived from State, so it turns true only after a derived class calls OnStateChanged
        /// with Connected.
        /// </summary>
        public bool IsConnected
        {
            get { return State == global::Talralor.BleLibrary.Remote.State.Connected; }
        }

        /// <summary>
        /// Changed only through OnStateChanged, which also raises StateChanged and clears services
        /// on Idle.
        /// </summary>
        public global::Talralor.BleLibrary.Remote.State State { get; private set; }

        public global::Talralor.BleLibrary.Local.IBond Bond { get; private set; }

        public global::Talralor.BleLibrary.Remote.IConnectionParameter ConnectionParameter { get; private set; }

        public global::Talralor.BleLibrary.Remote.IConnectionSecurity ConnectionSecurity { get; private set; }

        /// <summary>
        /// Lock object for Services. It is protected so derived classes can hold the same lock
        /// while they touch the list.
        /// </summary>
        protected object syncRoot;

        /// <summary>
        /// Discovered services in the order they were added. Every read and write in this class
        /// happens under syncRoot, and entries are disposed by ClearServices.
        /// </summary>
        protected List<global::Talralor.BleLibrary.Service.IService> Services { get; private set; }

        /// <summary>
        /// Signalled once by Dispose to end any pending async wait with Cancelled. As an
        /// AutoResetEvent, it is reset by the first WaitAny that it satisfies.
        /// </summary>
        private AutoResetEvent disposeEvent;

        public event EventHandler<global::Talralor.BleLibrary.Remote.StateChangedEventArgs> StateChanged;

        public event EventHandler<global::Talralor.BleLibrary.Remote.ConnectedEventArgs> Connected;

        public event EventHandler<global::Talralor.BleLibrary.Remote.DisconnectedEventArgs> Disconnected;

        public event EventHandler<global::Talralor.BleLibrary.Remote.ConnectSucceededEventArgs> ConnectSucceeded;

        public event EventHandler<global::Talralor.BleLibrary.Remote.ConnectFailedEventArgs> ConnectFailed;

        public event EventHandler<global::Talralor.BleLibrary.Remote.DisconnectSucceededEventArgs> DisconnectSucceeded;

        public event EventHandler<global::Talralor.BleLibrary.Remote.DisconnectFailedEventArgs> DisconnectFailed;

        public event EventHandler<global::Talralor.BleLibrary.Remote.ServicesDiscoveredEventArgs> ServicesDiscovered;

        public event EventHandler<global::Talralor.BleLibrary.Remote.RssiReadEventArgs> RssiRead;

        public event EventHandler<global::Talralor.BleLibrary.Remote.EncryptedEventArgs> Encrypted;

        public event EventHandler<global::Talralor.BleLibrary.Remote.AuthenticationPasskeyDisplayEventArgs> AuthenticationPasskeyDisplay;

        public event EventHandler<global::Talralor.BleLibrary.Remote.AuthenticationPasskeyEntryEventArgs> AuthenticationPasskeyEntry;

        public event EventHandler<global::Talralor.BleLibrary.Remote.AuthenticationPasskeyCompleteEventArgs> AuthenticationPasskeyComplete;

        public event EventHandler<global::Talralor.BleLibrary.Remote.BondChangedEventArgs> BondChanged;

        public event EventHandler<global::Talralor.BleLibrary.Remote.ConnectionParameterChangedEventArgs> ConnectionParameterChanged;

        public event EventHandler<global::Talralor.BleLibrary.Remote.ConnectionSecurityChangedEventArgs> ConnectionSecurityChanged;

        /// <summary>
        /// Filters by the session's allowed services and copies the result with ToList while the
        /// lock is held, so later changes to Services do not show up in an enumeration the caller
        /// already holds.
        /// </summary>
        public global::System.Collections.Generic.IEnumerable<global::Talralor.BleLibrary.Service.IService> ServiceList
        {
            get
            {
                lock (syncRoot)
                {
                    return Services.Where(service => SessionProvider.GetSession().HasService(service.Uuid)).Select(service => service).ToList();
                }
            }
        }

        /// <summary>
        /// Sets up the lock, the empty service list and an unsignalled dispose event.
        /// ConnectionParameter and ConnectionSecurity start as null until a derived class reports
        /// them.
        /// </summary>
        internal PeripheralBase(global::Talralor.BleLibrary.Local.ICentral central, global::Talralor.BleLibrary.Uuid uuid, global::Talralor.BleLibrary.Remote.BluetoothAddress address, string name)
        {
            syncRoot = new object();
            // These events get an empty delegate here so they start out non-null. Encrypted and
            // the three passkey events are not assigned in this constructor.
            StateChanged = delegate { };
            Connected = delegate { };
            Disconnected = delegate { };
            ConnectSucceeded = delegate { };
            ConnectFailed = delegate { };
            DisconnectSucceeded = delegate { };
            DisconnectFailed = delegate { };
            ServicesDiscovered = delegate { };
            RssiRead = delegate { };
            BondChanged = delegate { };
            ConnectionParameterChanged = delegate { };
            ConnectionSecurityChanged = delegate { };
            Central = central;
            Name = name;
            Uuid = uuid;
            this.address = address;
            ConnectionParameter = null;
            ConnectionSecurity = null;
            disposeEvent = new AutoResetEvent(false);
            Services = new List<global::Talralor.BleLibrary.Service.IService>();
        }

        /// <summary>
        /// Rejects a timeout of exactly 0 but lets negative values through to ConnectCore. A
        /// peripheral that is already connected returns Success without calling ConnectCore again.
        /// </summary>
        public virtual global::Talralor.BleLibrary.BleResult Connect(int timeout = 5000)
        {
            if (timeout == 0)
                throw new ArgumentOutOfRangeException(StringTable.GetString(8088), StringTable.GetString(8064));

            SessionProvider.GetSession().EnsureValid();

            // This check runs after the session check, so an invalid session fails even when the
            // peripheral is already connected.
            if (State == global::Talralor.BleLibrary.Remote.State.Connected)
            {
                Logger.Info(StringTable.GetString(8174));
                return global::Talralor.BleLibrary.BleResult.Success;
            }

            // Returns as soon as ConnectCore does. The connection outcome is not awaited here;
            // only the async variant waits for ConnectSucceeded or ConnectFailed.
            return ConnectCore(timeout, CancellationToken.None);
        }

        /// <summary>
        /// Goes straight to DisconnectCore with no session or connection check, so handling an
        /// already-idle peripheral is up to the derived class.
        /// </summary>
        public virtual global::Talralor.BleLibrary.BleResult Disconnect(int timeout = 3000)
        {
            return DisconnectCore(timeout, CancellationToken.None);
        }

        /// <summary>
        /// Returns NotConnected instead of throwing when there is no connection, which is the
        /// opposite of DiscoverServicesAsync.
        /// </summary>
        public global::Talralor.BleLibrary.BleResult DiscoverServices(int timeout)
        {
            SessionProvider.GetSession().EnsureValid();

            if (!IsConnected)
            {
                Logger.Error(StringTable.GetString(7946));
                return global::Talralor.BleLibrary.BleResult.NotConnected;
            }

            return DiscoverServicesCore(timeout, CancellationToken.None);
        }

        /// <summary>
        /// Like DiscoverServices, except that the not-connected case returns without logging.
        /// </summary>
        public global::Talralor.BleLibrary.BleResult ReadRssi(int timeout)
        {
            SessionProvider.GetSession().EnsureValid();

            if (!IsConnected)
                return global::Talralor.BleLibrary.BleResult.NotConnected;

            return ReadRssiCore(timeout, CancellationToken.None);
        }

        /// <summary>
        /// Does not call the session check that the other public operations use. If the derived
        /// class does not override EncryptCore, this throws NotSupportedException.
        /// </summary>
        public global::Talralor.BleLibrary.BleResult Encrypt(int timeout = 60000)
        {
            if (!IsConnected)
                return global::Talralor.BleLibrary.BleResult.NotConnected;

            return EncryptCore(timeout, CancellationToken.None);
        }

        /// <summary>
        /// If the peripheral is already connected, this completes without error. Otherwise it
        /// throws when the connection attempt does not end in Success.
        /// </summary>
        public virtual async Task ConnectAsync(int timeout, CancellationToken cancellationToken = default(CancellationToken))
        {
            EventHandler<global::Talralor.BleLibrary.Remote.ConnectSucceededEventArgs> connectSucceededHandler;
            EventHandler<global::Talralor.BleLibrary.Remote.ConnectFailedEventArgs> connectFailedHandler;
            global::Talralor.BleLibrary.BleResult result;
            global::Talralor.BleLibrary.BleResult connectResult = global::Talralor.BleLibrary.BleResult.Failed;
            // Per-call signal set by whichever completion handler fires first. Because it is
            // local, concurrent calls do not share completion state.
            AutoResetEvent restarting = new AutoResetEvent(false);
            result = global::Talralor.BleLibrary.BleResult.Failed;
            int timeoutAdapterStop = timeout;
            SessionProvider.GetSession().EnsureValid();

            if (State == global::Talralor.BleLibrary.Remote.State.Connected)
            {
                Logger.Info(StringTable.GetString(8174));
                return;
            }

            // The handlers write the captured connectResult before setting the event. Setting the
            // event last means the value is already written when the waiting code wakes and reads
            // it.
            connectSucceededHandler = (object sender, global::Talralor.BleLibrary.Remote.ConnectSucceededEventArgs e) =>
            {
                connectResult = global::Talralor.BleLibrary.BleResult.Success;
                restarting.Set();
            };

            connectFailedHandler = (object sender, global::Talralor.BleLibrary.Remote.ConnectFailedEventArgs e) =>
            {
                connectResult = e.Result;
                restarting.Set();
            };

            try
            {
                // The handlers are subscribed before ConnectCore runs, so a completion event
                // raised during or right after ConnectCore is still captured. The finally block
                // removes them on every path.
                ConnectSucceeded += connectSucceededHandler;
                ConnectFailed += connectFailedHandler;
                // The cancellation token reaches only ConnectCore. The wait below ends only
                // through the completion event, disposal or the timeout.
                result = ConnectCore(timeoutAdapterStop, cancellationToken);
                if (result == global::Talralor.BleLibrary.BleResult.Success)
                {
                    // WaitAny blocks, so it runs as a long-running task to keep the caller's
                    // thread free. The timeout applies again here, starting after ConnectCore
                    // returns: with 5000 the whole call can take about 5000 ms plus however long
                    // ConnectCore blocked.
                    int index = await global::System.Threading.Tasks.Task.Factory.StartNew(delegate { return WaitHandle.WaitAny(new WaitHandle[] { restarting, disposeEvent }, timeoutAdapterStop); }, CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default);
                    switch (index)
                    {
                        // Index 0 is the completion event and index 1 is disposeEvent. For
                        // example, if Dispose runs during the wait, WaitAny returns 1 and the call
                        // fails with Cancelled.
                        case WaitHandle.WaitTimeout: result = global::Talralor.BleLibrary.BleResult.Timeout; break;
                        case 0: result = connectResult; break;
                        case 1: result = global::Talralor.BleLibrary.BleResult.Cancelled; break;
                        default: result = global::Talralor.BleLibrary.BleResult.Failed; break;
                    }
                }
            }
            finally
            {
                ConnectSucceeded -= connectSucceededHandler;
                ConnectFailed -= connectFailedHandler;
            }

            // Any result other than Success, whether from ConnectCore itself or from the wait, is
            // logged and turned into an exception by the library's ResultToException.
            if (result != global::Talralor.BleLibrary.BleResult.Success)
            {
                Logger.WarnFormat(StringTable.GetString(7468), result);
                throw global::Talralor.BleLibrary.Utility.ExceptionHelper.ResultToException(result, StringTable.GetString(7497));
            }
        }

        /// <summary>
        /// This method does not check the session. Every failure, including its own thrown
        /// result, is caught below, logged and then rethrown to the caller.
        /// </summary>
        public async Task DisconnectAsync(int timeout, CancellationToken cancellationToken = default(CancellationToken))
        {
            EventHandler<global::Talralor.BleLibrary.Remote.DisconnectSucceededEventArgs> disconnectSucceededHandler;
            EventHandler<global::Talralor.BleLibrary.Remote.DisconnectFailedEventArgs> disconnectFailedHandler;
            global::Talralor.BleLibrary.BleResult result;
            global::Talralor.BleLibrary.BleResult disconnectResult = global::Talralor.BleLibrary.BleResult.Failed;
            AutoResetEvent stopped = new AutoResetEvent(false);
            result = global::Talralor.BleLibrary.BleResult.Failed;
            // The disconnect wait reuses the caller's timeout unchanged, the same way ConnectAsync
            // does.
            int timeoutAdapterStop = timeout;

            disconnectSucceededHandler = (object sender, global::Talralor.BleLibrary.Remote.DisconnectSucceededEventArgs e) =>
            {
                disconnectResult = global::Talralor.BleLibrary.BleResult.Success;
                stopped.Set();
            };

            disconnectFailedHandler = (object sender, global::Talralor.BleLibrary.Remote.DisconnectFailedEventArgs e) =>
            {
                disconnectResult = e.Result;
                stopped.Set();
            };

            try
            {
                DisconnectSucceeded += disconnectSucceededHandler;
                DisconnectFailed += disconnectFailedHandler;

                // A non-success return from DisconnectCore skips the wait and goes straight to the
                // result check below.
                result = DisconnectCore(timeoutAdapterStop, cancellationToken);
                if (result == global::Talralor.BleLibrary.BleResult.Success)
                {
                    // Waits for the disconnect completion event or disposal. A WaitTimeout result
                    // becomes Timeout.
                    int index = await global::System.Threading.Tasks.Task.Factory.StartNew(delegate { return WaitHandle.WaitAny(new WaitHandle[] { stopped, disposeEvent }, timeoutAdapterStop); }, CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default);
                    switch (index)
                    {
                        case WaitHandle.WaitTimeout: result = global::Talralor.BleLibrary.BleResult.Timeout; break;
                        case 0: result = disconnectResult; break;
                        case 1: result = global::Talralor.BleLibrary.BleResult.Cancelled; break;
                        default: result = global::Talralor.BleLibrary.BleResult.Failed; break;
                    }
                }

                // NotConnected counts as an acceptable result, so disconnecting a peripheral that
                // is already idle completes without throwing.
                if (result != global::Talralor.BleLibrary.BleResult.Success
                    && result != global::Talralor.BleLibrary.BleResult.NotConnected)
                {
                    Logger.WarnFormat(StringTable.GetString(7532), result);
                    throw global::Talralor.BleLibrary.Utility.ExceptionHelper.ResultToException(result, StringTable.GetString(7306));
                }
            }
            catch (Exception ex)
            {
                // Exceptions from the result check above also land here, and each one is passed
                // on to the caller after logging.
                Logger.Warn(StringTable.GetString(7338), ex);
                throw;
            }
            finally
            {
                DisconnectSucceeded -= disconnectSucceededHandler;
                DisconnectFailed -= disconnectFailedHandler;
            }
        }

        /// <summary>
        /// Unlike the synchronous DiscoverServices, this throws when the peripheral is not
        /// connected. The discovery outcome comes from the ServicesDiscovered event's Result rather
        /// than a separate success or failure event.
        /// </summary>
        public async Task DiscoverServicesAsync(int timeout, CancellationToken cancellationToken = default(CancellationToken))
        {
            EventHandler<global::Talralor.BleLibrary.Remote.ServicesDiscoveredEventArgs> servicesDiscoveredHandler;
            global::Talralor.BleLibrary.BleResult result;
            global::Talralor.BleLibrary.BleResult discoverResult = global::Talralor.BleLibrary.BleResult.Failed;
            AutoResetEvent finished = new AutoResetEvent(false);
            result = global::Talralor.BleLibrary.BleResult.Failed;
            SessionProvider.GetSession().EnsureValid();

            // The session is checked before the connection, so an invalid session fails first even
            // when the peripheral is disconnected.
            if (!IsConnected)
            {
                Logger.Error(StringTable.GetString(7946));
                throw global::Talralor.BleLibrary.Utility.ExceptionHelper.ResultToException(global::Talralor.BleLibrary.BleResult.NotConnected, StringTable.GetString(7397));
            }

            servicesDiscoveredHandler = (object sender, global::Talralor.BleLibrary.Remote.ServicesDiscoveredEventArgs e) =>
            {
                discoverResult = e.Result;
                finished.Set();
            };

            try
            {
                ServicesDiscovered += servicesDiscoveredHandler;
                int timeoutDiscoverServices = timeout;
                result = DiscoverServicesCore(timeoutDiscoverServices, cancellationToken);
                if (result == global::Talralor.BleLibrary.BleResult.Success)
                {
                    int index = await global::System.Threading.Tasks.Task.Factory.StartNew(delegate { return WaitHandle.WaitAny(new WaitHandle[] { finished, disposeEvent }, timeoutDiscoverServices); }, CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default);
                    switch (index)
                    {
                        case WaitHandle.WaitTimeout: result = global::Talralor.BleLibrary.BleResult.Timeout; break;
                        case 0: result = discoverResult; break;
                        case 1: result = global::Talralor.BleLibrary.BleResult.Cancelled; break;
                        default: result = global::Talralor.BleLibrary.BleResult.Failed; break;
                    }
                }
            }
            finally
            {
                ServicesDiscovered -= servicesDiscoveredHandler;
            }

            if (result != global::Talralor.BleLibrary.BleResult.Success)
            {
                Logger.WarnFormat(string.Format(StringTable.GetString(7230), result));
                throw global::Talralor.BleLibrary.Utility.ExceptionHelper.ResultToException(result, StringTable.GetString(7240));
            }
        }

        /// <summary>
        /// Returns the RSSI value delivered by the RssiRead event. A value is returned only when
        /// both ReadRssiCore and the event report Success; every other outcome throws.
        /// </summary>
        public async Task<int> ReadRssiAsync(int timeout, CancellationToken cancellationToken = default(CancellationToken))
        {
            EventHandler<global::Talralor.BleLibrary.Remote.RssiReadEventArgs> rssiReadHandler;
            int rssi;
            global::Talralor.BleLibrary.BleResult result;
            global::Talralor.BleLibrary.BleResult readResult = global::Talralor.BleLibrary.BleResult.Failed;
            AutoResetEvent finished = new AutoResetEvent(false);
            rssi = 0;
            result = global::Talralor.BleLibrary.BleResult.Failed;
            SessionProvider.GetSession().EnsureValid();

            if (!IsConnected)
            {
                Logger.Error(StringTable.GetString(7068));
                throw global::Talralor.BleLibrary.Utility.ExceptionHelper.ResultToException(global::Talralor.BleLibrary.BleResult.NotConnected, StringTable.GetString(7087));
            }

            // Captures the RSSI together with the result. If the wait times out or disposal wins,
            // rssi stays 0, but it is never returned in those cases.
            rssiReadHandler = (object sender, global::Talralor.BleLibrary.Remote.RssiReadEventArgs e) =>
            {
                readResult = e.Result;
                rssi = e.Rssi;
                finished.Set();
            };

            try
            {
                RssiRead += rssiReadHandler;
                int timeoutReadRssi = timeout;
                result = ReadRssiCore(timeoutReadRssi, cancellationToken);
                if (result == global::Talralor.BleLibrary.BleResult.Success)
                {
                    int index = await global::System.Threading.Tasks.Task.Factory.StartNew(delegate { return WaitHandle.WaitAny(new WaitHandle[] { finished, disposeEvent }, timeoutReadRssi); }, CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default);
                    switch (index)
                    {
                        case WaitHandle.WaitTimeout: result = global::Talralor.BleLibrary.BleResult.Timeout; break;
                        case 0: result = readResult; break;
                        case 1: result = global::Talralor.BleLibrary.BleResult.Cancelled; break;
                        default: result = global::Talralor.BleLibrary.BleResult.Failed; break;
                    }
                }
            }
            finally
            {
                RssiRead -= rssiReadHandler;
            }

            if (result != global::Talralor.BleLibrary.BleResult.Success)
            {
                Logger.WarnFormat(string.Format(StringTable.GetString(7160), result));
                throw global::Talralor.BleLibrary.Utility.ExceptionHelper.ResultToException(result, StringTable.GetString(6914));
            }

            // Reached only after Success, so rssi comes from the event that completed this call.
            return rssi;
        }

        /// <summary>
        /// Uses the same pattern as the other async operations, with a 60000 ms default timeout.
        /// </summary>
        public async Task EncryptAsync(int timeout = 60000, CancellationToken cancellationToken = default(CancellationToken))
        {
            EventHandler<global::Talralor.BleLibrary.Remote.EncryptedEventArgs> encryptedHandler;
            global::Talralor.BleLibrary.BleResult result;
            global::Talralor.BleLibrary.BleResult encryptResult = global::Talralor.BleLibrary.BleResult.Failed;
            AutoResetEvent finished = new AutoResetEvent(false);
            result = global::Talralor.BleLibrary.BleResult.Failed;
            SessionProvider.GetSession().EnsureValid();

            if (!IsConnected)
            {
                Logger.Error(StringTable.GetString(6958));
                throw global::Talralor.BleLibrary.Utility.ExceptionHelper.ResultToException(global::Talralor.BleLibrary.BleResult.NotConnected, StringTable.GetString(7039));
            }

            encryptedHandler = (object sender, global::Talralor.BleLibrary.Remote.EncryptedEventArgs e) =>
            {
                encryptResult = e.Result;
                finished.Set();
            };

            try
            {
                Encrypted += encryptedHandler;
                int timeoutEncrypt = timeout;
                // With the base EncryptCore, this throws NotSupportedException before any waiting
                // starts. The finally block still unsubscribes the handler.
                result = EncryptCore(timeoutEncrypt, cancellationToken);
                if (result == global::Talralor.BleLibrary.BleResult.Success)
                {
                    int index = await global::System.Threading.Tasks.Task.Factory.StartNew(delegate { return WaitHandle.WaitAny(new WaitHandle[] { finished, disposeEvent }, timeoutEncrypt); }, CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default);
                    switch (index)
                    {
                        case WaitHandle.WaitTimeout: result = global::Talralor.BleLibrary.BleResult.Timeout; break;
                        case 0: result = encryptResult; break;
                        case 1: result = global::Talralor.BleLibrary.BleResult.Cancelled; break;
                        default: result = global::Talralor.BleLibrary.BleResult.Failed; break;
                    }
                }
            }
            finally
            {
                Encrypted -= encryptedHandler;
            }

            if (result != global::Talralor.BleLibrary.BleResult.Success)
            {
                Logger.WarnFormat(string.Format(StringTable.GetString(6798), result));
                throw global::Talralor.BleLibrary.Utility.ExceptionHelper.ResultToException(result, StringTable.GetString(6873));
            }
        }

        /// <summary>
        /// Converts the string with the library's Uuid constructor and delegates to the Uuid
        /// overload, so both overloads share the same session and lookup rules.
        /// </summary>
        public virtual global::Talralor.BleLibrary.Service.IService FindService(string uuid)
        {
            return FindService(new global::Talralor.BleLibrary.Uuid(uuid));
        }

        /// <summary>
        /// Throws when the session does not allow the UUID, even if the service is present in the
        /// list. Returns null when the service is allowed but has not been discovered.
        /// </summary>
        public virtual global::Talralor.BleLibrary.Service.IService FindService(global::Talralor.BleLibrary.Uuid uuid)
        {
            global::System.Collections.Generic.IList<global::Talralor.BleLibrary.Service.IService> list;
            if (!SessionProvider.GetSession().HasService(uuid))
                throw new Exception(StringTable.GetString(8013));

            lock (syncRoot)
            {
                // Returns the first match in insertion order, which matters if AddServices was
                // given the same UUID more than once.
                list = Services.Where(service => service.Uuid == uuid).Select(service => service).ToList();
                if (list.Count() != 0)
                    return list.First();
            }

            // Logging and the null return happen outside the lock, after the lookup found nothing.
            Logger.InfoFormat(StringTable.GetString(7930), uuid);
            return null;
        }

        public virtual global::Talralor.BleLibrary.Service.ICharacteristic FindCharacteristic(string uuid)
        {
            return FindCharacteristic(new global::Talralor.BleLibrary.Uuid(uuid));
        }

        /// <summary>
        /// Searches services in list order and returns the first characteristic found. The session
        /// check applies only to the service that owns that match.
        /// </summary>
        public virtual global::Talralor.BleLibrary.Service.ICharacteristic FindCharacteristic(global::Talralor.BleLibrary.Uuid uuid)
        {
            lock (syncRoot)
            {
                // The throw below happens inside the lock. Leaving the lock statement releases the
                // lock, so other callers are not blocked afterwards.
                foreach (global::Talralor.BleLibrary.Service.IService iservice in Services)
                {
                    global::Talralor.BleLibrary.Service.ICharacteristic icharacteristic = iservice.GetCharacteristic(uuid);
                    if (icharacteristic != null)
                    {
                        // If the owning service is not allowed, this throws instead of moving on
                        // to later services that might hold a characteristic with the same UUID.
                        if (!SessionProvider.GetSession().HasService(iservice.Uuid))
                            throw new Exception(StringTable.GetString(8013));

                        return icharacteristic;
                    }
                }
            }

            Logger.InfoFormat(StringTable.GetString(7684), uuid);
            return null;
        }

        /// <summary>
        /// Copies only the name from another peripheral object. It does nothing when the UUIDs
        /// differ or the incoming name is null or empty, so a known name is never cleared.
        /// </summary>
        public void Update(global::Talralor.BleLibrary.Remote.IPeripheral peripheral)
        {
            if (peripheral.Uuid != Uuid || String.IsNullOrEmpty(peripheral.Name))
                return;

            Name = peripheral.Name;
        }

        /// <summary>
        /// The single place where State changes. Derived classes call it, and it raises
        /// StateChanged with both the old and new values.
        /// </summary>
        protected void OnStateChanged(global::Talralor.BleLibrary.Remote.State state)
        {
            // Repeated reports of the same state are dropped, so StateChanged fires only on real
            // transitions.
            if (state == State)
                return;

            global::Talralor.BleLibrary.Remote.State stateBefore = State;
            State = state;
            // The event fires before the state-specific work below, so Idle handlers still see the
            // old services, which are disposed right after.
            SafeEventInvoker.InvokeEvent(StateChanged, this, new global::Talralor.BleLibrary.Remote.StateChangedEventArgs(this, stateBefore, state));

            switch (state)
            {
                // Dropping to Idle disposes and removes every discovered service, so a later
                // connection needs a fresh discovery.
                case global::Talralor.BleLibrary.Remote.State.Idle:
                    ClearServices();
                    Logger.InfoFormat(StringTable.GetString(7574), Uuid);
                    return;

                case global::Talralor.BleLibrary.Remote.State.Connecting:
                    Logger.InfoFormat(StringTable.GetString(7560), Uuid);
                    return;

                case global::Talralor.BleLibrary.Remote.State.Connected:
                    Logger.InfoFormat(StringTable.GetString(7597), Uuid);
                    return;

                case global::Talralor.BleLibrary.Remote.State.Disconnecting:
                    Logger.InfoFormat(StringTable.GetString(7642), Uuid);
                    return;

                // An unknown state value throws only after State has been updated and StateChanged
                // has already fired.
                default:
                    throw new ArgumentOutOfRangeException(StringTable.GetString(7672));
            }
        }

        /// <summary>
        /// Uses the interface's == comparison and raises BondChanged only when the bond object
        /// differs from the stored one.
        /// </summary>
        protected void OnBondChanged(global::Talralor.BleLibrary.Local.IBond bond)
        {
            if (Bond == bond)
                return;

            Bond = bond;
            SafeEventInvoker.InvokeEvent(BondChanged, this, new global::Talralor.BleLibrary.Remote.BondChangedEventArgs(bond));
        }

        /// <summary>
        /// Unlike the bond and state handlers, this stores the value and raises the event even when
        /// it is unchanged. OnConnectionSecurityChanged behaves the same way.
        /// </summary>
        protected void OnConnectionParameterChanged(global::Talralor.BleLibrary.Remote.IConnectionParameter connectionParameter)
        {
            ConnectionParameter = connectionParameter;
            SafeEventInvoker.InvokeEvent(ConnectionParameterChanged, this, new global::Talralor.BleLibrary.Remote.ConnectionParameterChangedEventArgs(connectionParameter));
        }

        protected void OnConnectionSecurityChanged(global::Talralor.BleLibrary.Remote.IConnectionSecurity connectionSecurity)
        {
            ConnectionSecurity = connectionSecurity;
            SafeEventInvoker.InvokeEvent(ConnectionSecurityChanged, this, new global::Talralor.BleLibrary.Remote.ConnectionSecurityChangedEventArgs(connectionSecurity));
        }

        /// <summary>
        /// Disposes each service before clearing the list, all under the lock, so no reader can see
        /// a disposed service still in the list.
        /// </summary>
        protected void ClearServices()
        {
            lock (syncRoot)
            {
                foreach (global::Talralor.BleLibrary.Service.IService iservice in Services)
                    iservice.Dispose();

                Services.Clear();
            }
        }

        /// <summary>
        /// Appends without checking for duplicates. Derived classes control what goes in, and the
        /// lookups return the first match.
        /// </summary>
        protected void AddServices(global::System.Collections.Generic.IEnumerable<global::Talralor.BleLibrary.Service.IService> services)
        {
            lock (syncRoot)
            {
                Services.AddRange(services);
            }
        }

        /// <summary>
        /// The connect and disconnect result relays pass this object as the sender. The relays from
        /// OnConnected onward forward the sender they were given.
        /// </summary>
        protected void OnConnectSucceeded(object sender, global::Talralor.BleLibrary.Remote.ConnectSucceededEventArgs e)
        {
            SafeEventInvoker.InvokeEvent(ConnectSucceeded, this, e);
        }

        protected void OnConnectFailed(object sender, global::Talralor.BleLibrary.Remote.ConnectFailedEventArgs e)
        {
            SafeEventInvoker.InvokeEvent(ConnectFailed, this, e);
        }

        protected void OnDisconnectSucceeded(object sender, global::Talralor.BleLibrary.Remote.DisconnectSucceededEventArgs e)
        {
            SafeEventInvoker.InvokeEvent(DisconnectSucceeded, this, e);
        }

        protected void OnDisconnectFailed(object sender, global::Talralor.BleLibrary.Remote.DisconnectFailedEventArgs e)
        {
            SafeEventInvoker.InvokeEvent(DisconnectFailed, this, e);
        }

        /// <summary>
        /// Forwards the caller's sender unchanged. The same applies to the disconnected, RSSI,
        /// encrypted, passkey and service-discovery relays.
        /// </summary>
        protected void OnConnected(object sender, global::Talralor.BleLibrary.Remote.ConnectedEventArgs e)
        {
            SafeEventInvoker.InvokeEvent(Connected, sender, e);
        }

        protected void OnDisconnected(object sender, global::Talralor.BleLibrary.Remote.DisconnectedEventArgs e)
        {
            SafeEventInvoker.InvokeEvent(Disconnected, sender, e);
        }

        protected void OnRssiRead(object sender, global::Talralor.BleLibrary.Remote.RssiReadEventArgs e)
        {
            SafeEventInvoker.InvokeEvent(RssiRead, sender, e);
        }

        protected void OnEncrypted(object sender, global::Talralor.BleLibrary.Remote.EncryptedEventArgs e)
        {
            SafeEventInvoker.InvokeEvent(Encrypted, sender, e);
        }

        protected void OnPasskeyDisplay(object sender, global::Talralor.BleLibrary.Remote.AuthenticationPasskeyDisplayEventArgs e)
        {
            SafeEventInvoker.InvokeEvent(AuthenticationPasskeyDisplay, sender, e);
        }

        protected void OnPasskeyEntry(object sender, global::Talralor.BleLibrary.Remote.AuthenticationPasskeyEntryEventArgs e)
        {
            SafeEventInvoker.InvokeEvent(AuthenticationPasskeyEntry, sender, e);
        }

        protected void OnPasskeyComplete(object sender, global::Talralor.BleLibrary.Remote.AuthenticationPasskeyCompleteEventArgs e)
        {
            SafeEventInvoker.InvokeEvent(AuthenticationPasskeyComplete, sender, e);
        }

        protected void OnServicesDiscovered(object sender, global::Talralor.BleLibrary.Remote.ServicesDiscoveredEventArgs e)
        {
            SafeEventInvoker.InvokeEvent(ServicesDiscovered, sender, e);
        }

        /// <summary>
        /// Starts a connection attempt. Success means the attempt started, and the async wrapper
        /// then waits for ConnectSucceeded or ConnectFailed to be raised through OnConnectSucceeded
        /// or OnConnectFailed.
        /// </summary>
        protected abstract global::Talralor.BleLibrary.BleResult ConnectCore(int timeout, CancellationToken cancellationToken);

        /// <summary>
        /// Success means the disconnect started. Its outcome must be reported through
        /// OnDisconnectSucceeded or OnDisconnectFailed for DisconnectAsync to finish before its
        /// timeout.
        /// </summary>
        protected abstract global::Talralor.BleLibrary.BleResult DisconnectCore(int timeout, CancellationToken cancellationToken);

        /// <summary>
        /// Completion is expected through OnServicesDiscovered. The discovered services are added
        /// with AddServices.
        /// </summary>
        protected abstract global::Talralor.BleLibrary.BleResult DiscoverServicesCore(int timeout, CancellationToken cancellationToken);

        /// <summary>
        /// Completion and the RSSI value are expected through OnRssiRead.
        /// </summary>
        protected abstract global::Talralor.BleLibrary.BleResult ReadRssiCore(int timeout, CancellationToken cancellationToken);

        /// <summary>
        /// The default throws NotSupportedException. Derived classes that support encryption
        /// override it and report completion through OnEncrypted.
        /// </summary>
        protected virtual global::Talralor.BleLibrary.BleResult EncryptCore(int timeout, CancellationToken cancellationToken)
        {
            throw new global::Talralor.BleLibrary.NotSupportedException(StringTable.GetString(7651));
        }

        /// <summary>
        /// Always throws NotSupportedException unless a derived class overrides it.
        /// </summary>
        protected virtual void SetNameNotSupported(string name)
        {
            throw new global::Talralor.BleLibrary.NotSupportedException(StringTable.GetString(7651));
        }

        /// <summary>
        /// Signals pending async waits first, then tries a disconnect, and always clears services
        /// at the end. Exceptions from the disconnect attempt are swallowed, so Dispose does not
        /// throw because of them.
        /// </summary>
        public virtual void Dispose()
        {
            // Setting the dispose event before disconnecting makes a pending async wait end with
            // Cancelled instead of running until its timeout.
            disposeEvent.Set();

            try
            {
                // Uses the synchronous Disconnect, which returns once DisconnectCore does and does
                // not wait for the disconnect to complete.
                if (IsConnected)
                    Disconnect(0x12);
            }
            catch (Exception)
            {
            }
            finally
            {
                // Runs whether or not the disconnect attempt threw, so every service is disposed
                // and removed before Dispose returns.
                ClearServices();
            }
        }
    }
}
