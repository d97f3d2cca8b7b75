/*
 * Implements the shared behaviour of a remote BLE peripheral. Each public synchronous operation
 * checks disposal, license activation and connection state, logs the outcome, and delegates to a
 * protected *Core method that a derived class implements or that throws NotSupportedException by
 * default. Each asynchronous variant runs its synchronous counterpart on the thread pool. Derived
 * classes report link changes through SetState, SetParameter, SetSecurity, SetDataLength, SetPhy
 * and SetAttMtu; these store the value, mark the feature as supported and raise the matching event
 * through the central's adapter. Discovered services sit in a list guarded by a private lock, are
 * filtered by the license validator before callers see them, and are disposed on disconnection or
 * disposal.
 */
namespace Talralor.BleLibrary.Android.Remote
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;
    using Talralor.BleLibrary.Local;
    using Talralor.BleLibrary.Remote;
    using Talralor.BleLibrary.Service;
    using Talralor.BleLibrary.Utility;
    using Talralor.DotNETLibrary.Log;
    using Remote = Talralor.BleLibrary.Remote;
    
    /// <summary>
    /// Derived classes supply Bond, LoggerName and the connect, disconnect and discovery cores, and
    /// override whichever optional *Core and Reply* methods their platform supports.
    /// </summary>
    internal abstract class PeripheralBase : Remote.IPeripheral, IDisposable
    {
        #region Constants
        /// <summary>
        /// Message of the plain Exception thrown when the license validator does not accept a
        /// service UUID, both in FindService and in FindCharacteristic.
        /// </summary>
        private const string LIMITATION = "This library is restricted to use with a certain number of services. Please contact Talralor AG if you wish to have a more open version of this library";
        #endregion
        #region Fields
        /// <summary>
        /// Guards only the Services list. Property values, the logger and the BondChanged
        /// subscriptions are guarded by locking the instance itself instead.
        /// </summary>
        private readonly object locker = new object();
        #endregion
        #region Private Fields
        private string name;
        private ParameterSet parameter;
        /// <summary>
        /// Each value field has an IsSupported flag. The flag stays false until the matching Set*
        /// method runs once, and until then the public getter throws BleException NotSupported
        /// instead of returning the field.
        /// </summary>
        private bool parameterIsSupported;
        private SecuritySet security;
        private bool securityIsSupported;
        private DataLengthSet dataLength;
        private bool dataLengthIsSupported;
        private PhySet phy;
        private bool phyIsSupported;
        /// <summary>
        /// Zero means no MTU has been reported. SetAttMtu never treats a zero value as a change.
        /// </summary>
        private int attMtu;
        private bool attMtuIsSupported;
        /// <summary>
        /// Created lazily by the Log property and disposed in Dispose.
        /// </summary>
        private ILog log;
        /// <summary>
        /// Set once, inside Dispose. Every public entry point checks it through ThrowIfDisposed.
        /// </summary>
        protected bool isDisposed;
        #endregion
        #region Public Delegates/Events
        /// <summary>
        /// These events start with an empty delegate so they are never null. Encrypted, the three
        /// passkey events and ParameterChangeRequest start as null.
        /// </summary>
        public event EventHandler<Remote.StateChangedEventArgs> StateChanged = delegate { };
        public event EventHandler<Remote.ConnectedEventArgs> Connected = delegate { };
        public event EventHandler<Remote.DisconnectedEventArgs> Disconnected = delegate { };
        public event EventHandler<Remote.EncryptedEventArgs> Encrypted;
        public event EventHandler<Remote.AuthenticationPasskeyDisplayEventArgs> AuthenticationPasskeyDisplay;
        public event EventHandler<Remote.AuthenticationPasskeyEntryEventArgs> AuthenticationPasskeyEntry;
        public event EventHandler<Remote.AuthenticationPasskeyCompleteEventArgs> AuthenticationPasskeyComplete;
        /// <summary>
        /// Custom accessors let a derived class start or stop bond monitoring only while someone is
        /// listening. OnBondChangedSubscribed runs when the first handler is added, and
        /// OnBondChangedUnsubscribed runs whenever the invocation list is empty after a removal.
        /// </summary>
        public event EventHandler<Remote.BondChangedEventArgs> BondChanged
        {
            add
            {
                lock (this)
                {
                    // Checked before adding, so the subscribe hook fires only on the transition
                    // from no handlers to one.
                    bool first = this.BondChangedInternal == null;

                    this.BondChangedInternal += value;

                    if (first)
                    {
                        this.OnBondChangedSubscribed();
                    }
                }
            }

            remove
            {
                lock (this)
                {
                    this.BondChangedInternal -= value;

                    // Also true when a handler that was never added is removed from an empty list,
                    // so the unsubscribe hook can run more than once.
                    if (this.BondChangedInternal == null)
                    {
                        this.OnBondChangedUnsubscribed();
                    }
                }
            }
        }

        /// <summary>
        /// Backing delegate for BondChanged. RaiseBondChanged reads it directly.
        /// </summary>
        private event EventHandler<Remote.BondChangedEventArgs> BondChangedInternal;
        public event EventHandler<Remote.ParameterChangedEventArgs> ParameterChanged = delegate { };
        /// <summary>
        /// Left without a default delegate on purpose: HandleParameterChangeRequest treats null as
        /// "no application handler" and accepts the request itself.
        /// </summary>
        public event EventHandler<Remote.ParameterChangeRequestEventArgs> ParameterChangeRequest;
        public event EventHandler<Remote.SecurityChangedEventArgs> SecurityChanged = delegate { };
        public event EventHandler<Remote.DataLengthChangedEventArgs> DataLengthChanged = delegate { };
        public event EventHandler<Remote.PhyChangedEventArgs> PhyChanged = delegate { };
        public event EventHandler<Remote.AttMtuChangedEventArgs> AttMtuChanged = delegate { };
        #endregion
        #region Internal Constructors
        /// <summary>
        /// All support flags start false and the service list starts empty. State keeps its default
        /// value until a derived class calls SetState.
        /// </summary>
        internal PeripheralBase(ICentral central, Uuid uuid, Remote.BluetoothAddress address, string name)
        {
            this.Central = central;
            this.Uuid = uuid;
            this.Address = address;
            this.Name = name;
            this.parameter = null;
            this.security = null;
            this.dataLength = null;
            this.attMtu = 0;
            this.Services = new List<IService>();
            this.parameterIsSupported = false;
            this.securityIsSupported = false;
            this.dataLengthIsSupported = false;
            this.phyIsSupported = false;
            this.attMtuIsSupported = false;
        }
        #endregion
        #region Abstract Members
        public abstract IBond Bond
        {
            get;
        }

        /// <summary>
        /// Read only once, when Log first creates the logger. Changing it afterwards has no effect
        /// on the logger name.
        /// </summary>
        protected abstract string LoggerName
        {
            get;
        }

        /// <summary>
        /// Reached from Connect only when State is not Connected.
        /// </summary>
        protected abstract void ConnectCore(int timeout, CancellationToken cancellationToken);

        /// <summary>
        /// Reached from Disconnect only while connected, and from Dispose with a fixed short
        /// timeout.
        /// </summary>
        protected abstract void DisconnectCore(int timeout, CancellationToken cancellationToken);

        /// <summary>
        /// serviceUuids is null when the caller used the overload without a filter.
        /// </summary>
        protected abstract List<IService> DiscoverServicesCore(IReadOnlyList<Uuid> serviceUuids, int timeout, CancellationToken cancellationToken);
        #endregion
        #region Public Methods
        public void Connect(int timeout, CancellationToken cancellationToken = default)
        {
            this.ThrowIfDisposed();
            // Runs before the already-connected check, so the activation check applies even when
            // Connect turns out to be a no-op.
            LicenseProvider.GetValidator().CheckActivation();

            // A repeated Connect on a connected peripheral logs and returns without calling
            // ConnectCore, and raises no event.
            if (this.State == Remote.State.Connected)
            {
                this.Log.Info("The peripheral is already connected");

                return;
            }

            this.Log.Info("Connect...");
            
            try
            {
                this.ConnectCore(timeout, cancellationToken);

                this.Log.Info("Connected successfully");
            }
            catch (BleException exception)
            {
                this.Log.Info($"Connect failed ({exception.Result})");

                throw;
            }
            catch (Exception exception)
            {
                this.Log.Info($"Connect failed ({exception.Message})", exception);

                throw;
            }
        }

        /// <summary>
        /// Unlike the other operations there is no license check here, so disconnection stays
        /// possible regardless of activation.
        /// </summary>
        public void Disconnect(int timeout, CancellationToken cancellationToken = default)
        {
            this.ThrowIfDisposed();

            this.Log.Info("Disconnect...");

            try
            {
                // When not connected, DisconnectCore is skipped but "Disconnected successfully" is
                // still logged, so disconnecting twice does not throw.
                if (this.IsConnected)
                {
                    this.DisconnectCore(timeout, cancellationToken);
                }

                this.Log.Info("Disconnected successfully");
            }
            catch (BleException exception)
            {
                this.Log.Info($"Disconnect failed ({exception.Result})");

                throw;
            }
            catch (Exception exception)
            {
                this.Log.Info($"Disconnect failed ({exception.Message})", exception);

                throw;
            }
        }

        public List<IService> DiscoverServices(int timeout, CancellationToken cancellationToken = default)
        {
            // A null filter is passed on, leaving it to DiscoverServicesCore to decide what an
            // unfiltered discovery means.
            return this.DiscoverServices(null, timeout, cancellationToken);
        }

        public List<IService> DiscoverServices(IReadOnlyList<Uuid> serviceUuids, int timeout = Constants.DiscoverServicesTimeout, CancellationToken cancellationToken = default)
        {
            this.ThrowIfDisposed();
            LicenseProvider.GetValidator().CheckActivation();

            this.Log.Info("Discover services...");

            try
            {
                // The not-connected error is thrown inside the try, so it is logged by one of the
                // catch branches before propagating.
                if (!this.IsConnected)
                {
                    throw ExceptionHelper.ResultToException(BleResult.NotConnected, "Discover services failed");
                }

                // This method itself does not store the returned list in Services. Keeping
                // Services in sync with discovery is left to the derived class, for example
                // through AddServices.
                var result = this.DiscoverServicesCore(serviceUuids, timeout, cancellationToken);

                // Logs the whole tree, with services first, characteristics indented with "-", and
                // descriptor values indented with ">".
                foreach (var service in result)
                {
                    this.Log.Info($"  Service {service}");

                    foreach (var characteristic in service.Characteristics)
                    {
                        this.Log.Info($"  - {characteristic}");

                        foreach (var currentDescriptor in characteristic.Descriptors)
                        {
                            this.Log.Info($"    > {currentDescriptor.Value}");
                        }
                    }
                }

                this.Log.Info($"Discovered services successfully ({result.Count} services)");

                return result;
            }
            catch (BleException exception)
            {
                this.Log.Info($"Discover services failed ({exception.Result})");

                throw;
            }
            catch (Exception exception)
            {
                this.Log.Info($"Discover services failed ({exception.Message})", exception);

                throw;
            }
        }

        /// <summary>
        /// No start message is logged, only failures. Without an override, ReadRssiCore throws
        /// NotSupportedException, which the general catch branch logs and rethrows.
        /// </summary>
        public int ReadRssi(int timeout, CancellationToken cancellationToken = default)
        {
            this.ThrowIfDisposed();
            LicenseProvider.GetValidator().CheckActivation();

            try
            {
                if( ! this.IsConnected )
                    throw ExceptionHelper.ResultToException(BleResult.NotConnected, "Read RSSI failed");

                return this.ReadRssiCore(timeout, cancellationToken);
            }
            catch (BleException exception)
            {
                this.Log.Info($"Read RSSI failed ({exception.Result})");

                throw;
            }
            catch (Exception exception)
            {
                this.Log.Info($"Read RSSI failed ({exception.Message})", exception);

                throw;
            }
        }

        public void Authenticate(bool enableBonding, bool enableMitm, bool enableLesc, IoCapabilities io, int timeout = Constants.AuthenticateTimeout, CancellationToken cancellationToken = default)
        {
            this.ThrowIfDisposed();
            LicenseProvider.GetValidator().CheckActivation();

            this.Log.Info("Authenticate...");

            try
            {
                if (!this.IsConnected)
                {
                    throw ExceptionHelper.ResultToException(BleResult.NotConnected, "Authenticate failed");
                }

                // The base AuthenticateCore throws NotSupportedException. Passkey prompts during
                // pairing reach the application through the passkey events, and the application
                // answers them with the Reply methods.
                this.AuthenticateCore(enableBonding, enableMitm, enableLesc, io, timeout, cancellationToken);

                this.Log.Info("Authenticated successfully");
            }
            catch (BleException exception)
            {
                this.Log.Info($"Authenticate failed ({exception.Result})");

                throw;
            }
            catch (Exception exception)
            {
                this.Log.Info($"Authenticate failed ({exception.Message})", exception);

                throw;
            }
        }

        public void Encrypt(IBond bond, int timeout = Constants.EncryptTimeout, CancellationToken cancellationToken = default)
        {
            this.ThrowIfDisposed();
            LicenseProvider.GetValidator().CheckActivation();

            this.Log.Info("Encrypt...");

            try
            {
                if (!this.IsConnected)
                {
                    throw ExceptionHelper.ResultToException(BleResult.NotConnected, "Encrypt failed");
                }

                // The base EncryptCore throws NotSupportedException. A successful call does not
                // itself raise Encrypted; derived classes do that through RaiseEncrypted.
                this.EncryptCore(bond, timeout, cancellationToken);

                this.Log.Info("Encrypted successfully");
            }
            catch (BleException exception)
            {
                this.Log.Info($"Encrypt failed ({exception.Result})");

                throw;
            }
            catch (Exception exception)
            {
                this.Log.Info($"Encrypt failed ({exception.Message})", exception);

                throw;
            }
        }

        public void UpdateParameter(ParameterSet parameter, int timeout = Constants.UpdateParameterTimeout, CancellationToken cancellationToken = default)
        {
            this.ThrowIfDisposed();
            LicenseProvider.GetValidator().CheckActivation();

            // The requested values are logged before the connection check, so a rejected call
            // still records what was asked for.
            this.Log.Info($"Connection parameter update... ({parameter})");

            try
            {
                if (!this.IsConnected)
                {
                    throw ExceptionHelper.ResultToException(BleResult.NotConnected, "Connection parameter update failed");
                }

                // The Parameter property does not change here. It changes only when the derived
                // class reports the negotiated values through SetParameter.
                this.UpdateParameterCore(parameter, timeout, cancellationToken);

                this.Log.Info("Connection parameter updated successfully");
            }
            catch (BleException exception)
            {
                this.Log.Info($"Connection parameter update failed ({exception.Result})");

                throw;
            }
            catch (Exception exception)
            {
                this.Log.Info($"Connection parameter update failed ({exception.Message})", exception);

                throw;
            }
        }

        public void UpdateDataLength(DataLengthSet dataLength, int timeout = Constants.UpdateDataLengthTimeout, CancellationToken cancellationToken = default)
        {
            this.ThrowIfDisposed();
            LicenseProvider.GetValidator().CheckActivation();

            this.Log.Info($"Data length update... ({dataLength})");

            try
            {
                if (!this.IsConnected)
                {
                    throw ExceptionHelper.ResultToException(BleResult.NotConnected, "Data length update failed");
                }

                // As with parameters, DataLength reflects only what SetDataLength reports, not
                // what was requested.
                this.UpdateDataLengthCore(dataLength, timeout, cancellationToken);

                this.Log.Info("Data length updated successfully");
            }
            catch (BleException exception)
            {
                this.Log.Info($"Data length update failed ({exception.Result})");

                throw;
            }
            catch (Exception exception)
            {
                this.Log.Info($"Data length update failed ({exception.Message})", exception);

                throw;
            }
        }

        public void UpdatePhy(PhySet phy, int timeout = Constants.UpdatePhyTimeout, CancellationToken cancellationToken = default)
        {
            this.ThrowIfDisposed();
            LicenseProvider.GetValidator().CheckActivation();

            this.Log.Info($"Phy update... ({phy})");

            try
            {
                if (!this.IsConnected)
                {
                    throw ExceptionHelper.ResultToException(BleResult.NotConnected, "Phy update failed");
                }

                // Phy reflects only what SetPhy reports, not what was requested.
                this.UpdatePhyCore(phy, timeout, cancellationToken);

                this.Log.Info("Phy updated successfully");
            }
            catch (BleException exception)
            {
                this.Log.Info($"Phy update failed ({exception.Result})");

                throw;
            }
            catch (Exception exception)
            {
                this.Log.Info($"Phy update failed ({exception.Message})", exception);

                throw;
            }
        }

        public int ExchangeAttMtu(int clientRxMtu, int timeout = Constants.ExchangeAttMtuTimeout, CancellationToken cancellationToken = default)
        {
            this.ThrowIfDisposed();
            LicenseProvider.GetValidator().CheckActivation();

            this.Log.Info(string.Format("Exchange ATT MTU... (Client RX MTU:{0})", clientRxMtu));

            try
            {
                if (!this.IsConnected)
                {
                    throw ExceptionHelper.ResultToException(BleResult.NotConnected, "Exchange ATT MTU failed");
                }

                // Returns whatever the core reports. The AttMtu property and MaxWriteLength change
                // only after SetAttMtu is called.
                int result = this.ExchangeAttMtuCore(clientRxMtu, timeout, cancellationToken);

                this.Log.Info($"Exchanged ATT MTU successfully ({result})");

                return result;
            }
            catch (BleException exception)
            {
                this.Log.Info($"Exchange ATT MTU failed ({exception.Result})");

                throw;
            }
            catch (Exception exception)
            {
                this.Log.Info($"Exchange ATT MTU failed ({exception.Message})", exception);

                throw;
            }
        }
        #endregion

        #region Public Asynchronous Methods
        /// <summary>
        /// The disposal check runs synchronously on the caller's thread, so a disposed peripheral
        /// throws ObjectDisposedException at once instead of returning a faulted task. The token
        /// goes both to Task.Run, which cancels the task without running it if the token is already
        /// cancelled, and to the synchronous method for cooperative cancellation.
        /// </summary>
        public virtual Task ConnectAsync(int timeout, CancellationToken cancellationToken = default)
        {
            this.ThrowIfDisposed();
            
            return Task.Run(() => this.Connect(timeout, cancellationToken), cancellationToken);
        }

        public Task DisconnectAsync(int timeout, CancellationToken cancellationToken = default)
        {
            this.ThrowIfDisposed();

            return Task.Run(() => this.Disconnect(timeout, cancellationToken), cancellationToken);
        }

        public Task<List<IService>> DiscoverServicesAsync(int timeout, CancellationToken cancellationToken = default)
        {
            this.ThrowIfDisposed();

            // Goes through the overload without a filter, so the core receives a null service
            // list.
            return Task.Run(() => this.DiscoverServices(timeout, cancellationToken), cancellationToken);
        }

        public Task<int> ReadRssiAsync(int timeout, CancellationToken cancellationToken = default)
        {
            this.ThrowIfDisposed();

            return Task.Run(() => this.ReadRssi(timeout, cancellationToken), cancellationToken);

        }

        public Task AuthenticateAsync(bool enableBonding, bool enableMitm, bool enableLesc, IoCapabilities io, int timeout = Constants.AuthenticateTimeout, CancellationToken cancellationToken = default)
        {
            this.ThrowIfDisposed();

            return Task.Run(() => this.Authenticate(enableBonding, enableMitm, enableLesc, io, timeout, cancellationToken), cancellationToken);
        }

        public Task EncryptAsync(IBond bond, int timeout = Constants.EncryptTimeout, CancellationToken cancellationToken = default)
        {
            this.ThrowIfDisposed();

            return Task.Run(() => this.Encrypt(bond, timeout, cancellationToken), cancellationToken);
        }

        public Task UpdateParameterAsync(ParameterSet parameter, int timeout = Constants.UpdateParameterTimeout, CancellationToken cancellationToken = default)
        {
            this.ThrowIfDisposed();

            return Task.Run(() => this.UpdateParameter(parameter, timeout, cancellationToken), cancellationToken);
        }

        public Task UpdateDataLengthAsync(DataLengthSet dataLength, int timeout = Constants.UpdateDataLengthTimeout, CancellationToken cancellationToken = default)
        {
            this.ThrowIfDisposed();

            return Task.Run(() => this.UpdateDataLength(dataLength, timeout, cancellationToken), cancellationToken);
        }

        public Task UpdatePhyAsync(PhySet phy, int timeout = Constants.UpdatePhyTimeout, CancellationToken cancellationToken = default)
        {
            this.ThrowIfDisposed();

            return Task.Run(() => this.UpdatePhy(phy, timeout, cancellationToken), cancellationToken);
        }

        public Task<int> ExchangeAttMtuAsync(int clientRxMtu, int timeout = Constants.ExchangeAttMtuTimeout, CancellationToken cancellationToken = default)
        {
            this.ThrowIfDisposed();

            return Task.Run(() => this.ExchangeAttMtu(clientRxMtu, timeout, cancellationToken), cancellationToken);
        }
        #endregion

        #region Public Properties
        public ICentral Central
        {
            get;
            private set;
        }

        /// <summary>
        /// A plain stored value. The name is also baked into the logger name at the first Log
        /// access, so later changes do not show up in log output.
        /// </summary>
        public string Name
        {
            get
            {
                return this.name;
            }

            set
            {
                this.name = value;
            }
        }

        /// <summary>
        /// May be null; in that case ToString falls back to the UUID for the logger name.
        /// </summary>
        public Remote.BluetoothAddress Address { get; }

        public Uuid Uuid
        {
            get;
            private set;
        }

        /// <summary>
        /// Derived purely from State, so it follows the last SetState call.
        /// </summary>
        public bool IsConnected
        {
            get { return this.State == Remote.State.Connected; }
        }

        /// <summary>
        /// Written only through SetState, which also raises StateChanged.
        /// </summary>
        public Remote.State State
        {
            get;
            private set;
        }

        /// <summary>
        /// Usable write payload is the ATT MTU minus the 3-byte ATT header, never less than 20. For
        /// example, an MTU of 247 gives 244, and an MTU of 23 gives 20.
        /// </summary>
        public virtual int MaxWriteLength
        {
            get
            {
                try
                {
                    // When no MTU has been reported, AttMtu throws NotSupported, the catch returns
                    // 20, and a stored MTU of 0 yields Math.Max(20, -3), which is also 20.
                    return Math.Max(20, this.AttMtu - 3);
                }
                catch (Exception)
                {
                    return 20;
                }
            }
        }

        public virtual ParameterSet Parameter
        {
            get
            {
                // After SetParameter(null) the flag is true, so the getter returns null rather
                // than throwing.
                if ( ! this.parameterIsSupported )
                    throw new BleException(BleResult.NotSupported, "Connection parameters not supported");

                return this.parameter;
            }
        }

        public virtual SecuritySet Security
        {
            get
            {
                if ( ! this.securityIsSupported )
                    throw new BleException(BleResult.NotSupported, "Security not supported");

                return this.security;
            }
        }

        public virtual DataLengthSet DataLength
        {
            get
            {
                if ( ! this.dataLengthIsSupported )
                    throw new BleException(BleResult.NotSupported, "Data length not supported");

                return this.dataLength;
            }
        }
        public virtual PhySet Phy
        {
            get
            {
                if ( ! this.phyIsSupported )
                    throw new BleException(BleResult.NotSupported, "Phys not supported");

                return this.phy;
            }
        }

        /// <summary>
        /// Not virtual, unlike the other value properties, so MaxWriteLength always sees this
        /// implementation.
        /// </summary>
        public int AttMtu
        {
            get
            {
                if ( ! this.attMtuIsSupported )
                    throw new BleException(BleResult.NotSupported, "ATT MTU not supported");

                return this.attMtu;
            }
        }

        /// <summary>
        /// Returns a copied list built under the lock, so callers can enumerate it while the live
        /// list changes. Services whose UUID the license validator rejects are left out silently,
        /// whereas FindService throws for them.
        /// </summary>
        public IEnumerable<IService> ServiceList
        {
            get
            {
                lock (this.locker)
                {
                    return this.Services.Where(s => LicenseProvider.GetValidator().IsLimitationAccepted(s.Uuid)).Select(s => s).ToList();
                }
            }
        }

        protected List<IService> Services
        {
            get;
            private set;
        }

        /// <summary>
        /// Created on first use under the instance lock, so concurrent first calls produce a single
        /// logger. Its level is copied from the central's logger at that moment only; later level
        /// changes on the central are not applied.
        /// </summary>
        public ILog Log
        {
            get
            {
                lock (this)
                {
                    if (this.log == null)
                    {
                        // The name combines the derived LoggerName with the peripheral's address
                        // or UUID and its name, for example "Name [address,Sensor]".
                        this.log = LogManager.GetLogger($"{this.LoggerName} [{PeripheralBase.ToString(this)}]");
                        this.log.Level = this.Central.Log.Level;
                    }
                }

                return this.log;
            }
        }

        public bool IsDisposed => this.isDisposed;
        #endregion
        #region Public Service Methods
        public virtual IService FindService(string uuid)
        {
            this.ThrowIfDisposed();

            // Converts the text with the Uuid constructor and then applies the same license check
            // and lookup as the Uuid overload.
            return this.FindService(new Uuid(uuid));
        }

        public virtual IService FindService(Uuid uuid)
        {
            this.ThrowIfDisposed();

            // The license check runs before the lookup, so a rejected UUID throws even when no
            // such service was discovered.
            if ( ! LicenseProvider.GetValidator().IsLimitationAccepted(uuid) )
                throw new Exception(PeripheralBase.LIMITATION);

            lock (this.locker)
            {
                // When the same UUID appears more than once, for example after AddServices was
                // called twice, the first service added wins.
                var list = this.Services.Where(s => (s.Uuid == uuid)).Select(s => s).ToList();

                if (list.Count > 0)
                {
                    return list.First();
                }
            }

            // Logged and returned outside the lock. A missing service gives null rather than an
            // exception.
            this.Log.InfoFormat("Service with UUID '{0}' not found", uuid);

            return null;
        }
        #endregion
        #region Public Characteristic Methods
        public virtual ICharacteristic FindCharacteristic(string uuid)
        {
            this.ThrowIfDisposed();

            return this.FindCharacteristic(new Uuid(uuid));
        }

        public virtual ICharacteristic FindCharacteristic(Uuid uuid)
        {
            this.ThrowIfDisposed();

            lock (this.locker)
            {
                // Services are searched in insertion order, and the first one that yields the
                // characteristic decides the result.
                foreach (var currentService in this.Services)
                {
                    var result = currentService.GetCharacteristic(uuid);

                    if ( result != null )
                    {
                        // Only the service that actually contains the characteristic is checked. A
                        // match in a rejected service throws instead of moving on to later
                        // services.
                        if ( ! LicenseProvider.GetValidator().IsLimitationAccepted(currentService.Uuid) )
                        {
                            throw new Exception(PeripheralBase.LIMITATION);
                        }

                        return result;
                    }
                }
            }

            this.Log.InfoFormat("Characteristic with UUID '{0}' not found", uuid);

            return null;
        }

        /// <summary>
        /// The characteristic is built from handles without discovery. Nothing here adds it to
        /// Services, so FindService and FindCharacteristic do not find it.
        /// </summary>
        public ICharacteristic CreateCharacteristicByHandle(Uuid uuid, CharacteristicProperties properties, ushort serviceHandle, ushort characteristicHandle = 0)
        {
            this.ThrowIfDisposed();

            return this.CreateCharacteristicCore(uuid, properties, serviceHandle, characteristicHandle);
        }
        #endregion

        #region Internal Methods
        /// <summary>
        /// Null is ignored, so a later scan without a name keeps the known name, while an empty
        /// string does replace it.
        /// </summary>
        public void ApplyName(string name)
        {
            this.ThrowIfDisposed();
            
            if ( name != null )
            {
                this.Name = name;
            }
        }

        /// <summary>
        /// The answer to a ParameterChangeRequest event. The base ReplyParameterChangeRequest
        /// throws NotSupportedException unless a derived class overrides it.
        /// </summary>
        public void ParameterChangeRequestReply(ParameterChangeRequest request, bool accept)
        {
            this.ThrowIfDisposed();

            this.Log.Info($"Parameter change request ({request}) {(accept ? "accepted" : "rejected")}");

            this.ReplyParameterChangeRequest(request, accept);
        }

        /// <summary>
        /// The answer to a passkey display prompt. It is forwarded to
        /// ReplyAuthenticationDisplayMatch, whose base version throws NotSupportedException.
        /// </summary>
        public void AuthenticationDisplayMatchReply(bool accept)
        {
            this.ThrowIfDisposed();

            this.ReplyAuthenticationDisplayMatch(accept);
        }

        /// <summary>
        /// The answer to a passkey entry prompt. The passkey text is forwarded unchanged to
        /// ReplySecurityCode.
        /// </summary>
        public void AuthenticationPasskeyEntryReply(string passkey)
        {
            this.ThrowIfDisposed();

            this.ReplySecurityCode(passkey);
        }
        #endregion

        #region Protected Methods
        protected void SetState(Remote.State state)
        {
            // Setting the current state again does nothing, so repeated reports from the platform
            // raise no duplicate events.
            if ( state == this.State )
                return;

            var oldState = this.State;

            this.State = state;

            // StateChanged is raised before services are cleared, so handlers of a Disconnected
            // change can still see the old service list.
            this.Central.Adapter.TriggerEvent(this.StateChanged, this, new Remote.StateChangedEventArgs(this, oldState, state));

            if ( state == Remote.State.Disconnected )
            {
                // All services are disposed and removed on disconnection, so they must be
                // rediscovered after reconnecting.
                this.ClearServices();
            }

            this.Log.Info($"State: {oldState} -> {state}");
        }

        /// <summary>
        /// Called under the instance lock from the BondChanged accessors. Derived classes override
        /// these to start and stop bond monitoring.
        /// </summary>
        protected virtual void OnBondChangedSubscribed() { }
        protected virtual void OnBondChangedUnsubscribed() { }

        /// <summary>
        /// Disposes each service and then empties the list, all under the service lock. Called from
        /// SetState on disconnection and from Dispose.
        /// </summary>
        protected void ClearServices()
        {
            lock (this.locker)
            {
                foreach (var service in this.Services)
                {
                    service.Dispose();
                }

                this.Services.Clear();
            }
        }

        /// <summary>
        /// Builds the bracketed part of the logger name: the extended address if there is one,
        /// otherwise the upper-case UUID, followed by ",Name" when the name is not blank. For
        /// example, a peripheral named "Sensor" gives "&lt;address&gt;,Sensor".
        /// </summary>
        private static string ToString(Remote.IPeripheral peripheral)
        {
            var text = new StringBuilder();

            text.Append((peripheral.Address == null ? peripheral.Uuid.ToStringUpper() : peripheral.Address.ToExtendedString()) ?? "");

            if ( ! string.IsNullOrWhiteSpace(peripheral.Name) )
            {
                text.Append("," + peripheral.Name);
            }

            return text.ToString();
        }

        /// <summary>
        /// Appends without checking for duplicates, so calling it twice with the same services
        /// stores them twice.
        /// </summary>
        protected void AddServices(IEnumerable<IService> serviceList)
        {
            lock (this.locker)
            {
                this.Services.AddRange(serviceList);
            }
        }

        protected void RaiseConnected(object sender, Remote.ConnectedEventArgs e)
        {
            // Connected, Disconnected and the other events are all raised through the central's
            // adapter rather than invoked directly.
            this.Central.Adapter.TriggerEvent(this.Connected, sender, e);
        }

        protected void RaiseDisconnected(object sender, Remote.DisconnectedEventArgs e)
        {
            this.Central.Adapter.TriggerEvent(this.Disconnected, sender, e);
        }

        protected void RaiseEncrypted(object sender, Remote.EncryptedEventArgs e)
        {
            this.Central.Adapter.TriggerEvent(this.Encrypted, sender, e);
        }

        protected void SetParameter(ParameterSet parameter)
        {
            lock (this)
            {
                // The feature counts as supported from the first report on, even if that report is
                // null.
                this.parameterIsSupported = true;

                // Only a non-null value that differs from the stored one counts as a change. For
                // example, the same set reported twice raises the event once, and a null report
                // clears the field without any event.
                bool changed = parameter != null && (this.parameter == null || !this.parameter.Equals(parameter));

                this.parameter = parameter;

                if (!changed)
                {
                    return;
                }

                this.Log.Info($"Connection parameter update ({parameter})");
            }

            // Raised after the lock is released, so handlers do not run while the instance lock is
            // held.
            this.Central.Adapter.TriggerEvent(this.ParameterChanged, this, new Remote.ParameterChangedEventArgs(parameter));
        }

        protected void HandleParameterChangeRequest(ParameterChangeRequest request)
        {
            // With no subscriber the request is accepted at once. With a subscriber the request
            // stays open until the application calls ParameterChangeRequestReply.
            if (this.ParameterChangeRequest == null)
            {
                this.Log.Info($"Connection parameter change request ({request}) accepted because no handler is registered");

                this.ReplyParameterChangeRequest(request, true);

                return;
            }

            this.Log.Info($"Connection parameter change request ({request}) waits for application reply");
            
            this.Central.Adapter.TriggerEvent(this.ParameterChangeRequest, this, new Remote.ParameterChangeRequestEventArgs(request));
        }

        internal void SetSecurity(SecuritySet security)
        {
            lock (this)
            {
                this.securityIsSupported = true;

                // Uses the same rules as SetParameter: the flag is set on every call, null clears
                // without an event, and equal sets raise nothing.
                bool changed = security != null && (this.security == null || !this.security.Equals(security));

                this.security = security;

                if (!changed)
                {
                    return;
                }

                this.Log.Info($"Security update ({security})");
            }

            this.Central.Adapter.TriggerEvent(this.SecurityChanged, this, new Remote.SecurityChangedEventArgs(security));
        }

        protected void SetDataLength(DataLengthSet dataLength)
        {
            lock (this)
            {
                this.dataLengthIsSupported = true;

                // Uses the same change rules as SetParameter. The log line reads MaxTxOctets and
                // MaxRxOctets, which is safe because changed implies dataLength is not null.
                bool changed = dataLength != null && (this.dataLength == null || !this.dataLength.Equals(dataLength));

                this.dataLength = dataLength;

                if (!changed)
                {
                    return;
                }

                this.Log.Info($"Data length update (TX:{dataLength.MaxTxOctets} RX:{dataLength.MaxRxOctets})");
            }

            this.Central.Adapter.TriggerEvent(this.DataLengthChanged, this, new Remote.DataLengthChangedEventArgs(dataLength));
        }

        protected void SetPhy(PhySet phy)
        {
            lock (this)
            {
                this.phyIsSupported = true;

                // Uses the same change rules. TX and RX are converted to text by TextConverter for
                // the log only.
                bool changed = phy != null && (this.phy == null || !this.phy.Equals(phy));

                this.phy = phy;

                if (!changed)
                {
                    return;
                }

                this.Log.Info("Phy update (TX:" + TextConverter.GetText(phy.Tx) + " RX:" + TextConverter.GetText(phy.Rx) + ")");
            }

            this.Central.Adapter.TriggerEvent(this.PhyChanged, this, new Remote.PhyChangedEventArgs(phy));
        }

        protected void SetAttMtu(int mtu)
        {
            lock (this)
            {
                this.attMtuIsSupported = true;

                // For example, with a stored 23 a report of 247 raises the event, a second 247
                // does not, and a 0 is stored silently, after which the next 247 raises the event
                // again.
                bool changed = mtu != 0 && this.attMtu != mtu;

                this.attMtu = mtu;

                if (!changed)
                {
                    return;
                }

                this.Log.Info($"ATT MTU update (MTU:{mtu})");
            }

            // The event carries the field as read after the lock was released, not the mtu
            // argument.
            this.Central.Adapter.TriggerEvent(this.AttMtuChanged, this, new Remote.AttMtuChangedEventArgs(this.attMtu));
        }

        protected void RaiseAuthenticationPasskeyDisplay(object sender, Remote.AuthenticationPasskeyDisplayEventArgs e)
        {
            this.Central.Adapter.TriggerEvent(this.AuthenticationPasskeyDisplay, sender, e);
        }

        protected void RaiseAuthenticationPasskeyEntry(object sender, Remote.AuthenticationPasskeyEntryEventArgs e)
        {
            this.Central.Adapter.TriggerEvent(this.AuthenticationPasskeyEntry, sender, e);
        }

        protected void RaiseAuthenticationPasskeyComplete(object sender, Remote.AuthenticationPasskeyCompleteEventArgs e)
        {
            this.Central.Adapter.TriggerEvent(this.AuthenticationPasskeyComplete, sender, e);
        }

        protected void RaiseBondChanged(object sender, Remote.BondChangedEventArgs e)
        {
            // Raises only when handlers exist, which also means the adapter never receives a null
            // delegate for this event.
            if (this.BondChangedInternal != null)
            {
                this.Central.Adapter.TriggerEvent(this.BondChangedInternal, sender, e);
            }
        }
        #endregion

        #region Protected Methods
        /// <summary>
        /// Each default below throws NotSupportedException. The public wrapper logs it through its
        /// general catch branch and rethrows, so an unsupported operation fails loudly rather than
        /// silently.
        /// </summary>
        protected virtual int ReadRssiCore(int timeout, CancellationToken cancellationToken)
        {
            throw new NotSupportedException("This platform doesn't support RSSI reading by the application");
        }

        protected virtual void AuthenticateCore(bool enableBonding, bool enableMitm, bool enableLesc, IoCapabilities io, int timeout, CancellationToken cancellationToken)
        {
            throw new NotSupportedException("This platform doesn't support security handling by the application");
        }

        protected virtual void EncryptCore(IBond bond, int timeout, CancellationToken cancellationToken)
        {
            throw new NotSupportedException("This platform doesn't support security handling by the application");
        }

        protected virtual void UpdateParameterCore(ParameterSet parameter, int timeout, CancellationToken cancellationToken)
        {
            throw new NotSupportedException("This platform doesn't support connection parameter update by the application");
        }

        protected virtual void UpdateDataLengthCore(DataLengthSet dataLength, int timeout, CancellationToken cancellationToken)
        {
            throw new NotSupportedException("This platform doesn't support data length update by the application");
        }

        protected virtual void UpdatePhyCore(PhySet gattPhy, int timeout, CancellationToken cancellationToken)
        {
            throw new NotSupportedException("This platform doesn't support phy update by the application");
        }

        protected virtual int ExchangeAttMtuCore(int clientRxMtu, int timeout, CancellationToken cancellationToken)
        {
            throw new NotSupportedException("This platform doesn't support ATT MTU exchange by the application");
        }

        protected virtual void ReplyParameterChangeRequest(ParameterChangeRequest request, bool accept)
        {
            throw new NotSupportedException("This platform doesn't support connection parameter request handling by the application");
        }

        protected virtual void ReplySecurityCode(string passkey)
        {
            throw new NotSupportedException("This platform doesn't support security handling by the application");
        }

        protected virtual void ReplyAuthenticationDisplayMatch(bool accept)
        {
            throw new NotSupportedException("This platform doesn't support security handling by the application");
        }

        protected virtual ICharacteristic CreateCharacteristicCore(Uuid uuid, CharacteristicProperties properties, ushort serviceHandle, ushort characteristicHandle)
        {
            throw new NotSupportedException("This platform doesn't support characteristic generation by handle");
        }
        #endregion
        #region Private Methods
        /// <summary>
        /// Called at the start of every public operation. ClearServices and the Set* methods do not
        /// call it.
        /// </summary>
        protected void ThrowIfDisposed()
        {
            if (this.isDisposed)
            {
                throw new ObjectDisposedException(this.GetType().FullName);
            }
        }
        #endregion

        #region Implement IDisposable
        /// <summary>
        /// Called from Dispose after the disconnect attempt and the clearing of services, while the
        /// logger is still usable.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
        }

        public void Dispose()
        {
            // The flag is tested and set under the instance lock, so concurrent or repeated
            // Dispose calls run the cleanup only once.
            lock (this)
            {
                if (this.isDisposed)
                {
                    return;
                }

                this.isDisposed = true;
            }

            try
            {
                if (this.IsConnected)
                {
                    // DisconnectCore is called directly because Disconnect would throw
                    // ObjectDisposedException now that the flag is set. Any failure here is
                    // swallowed so that disposal continues.
                    this.DisconnectCore(250, CancellationToken.None);
                }
            }
            catch (Exception)
            {
                // Ignored
            }
            finally
            {
                // Runs whether or not the disconnect succeeded, so services are always disposed.
                this.ClearServices();
            }

            this.Dispose(true);
            ((IDisposable)this.log)?.Dispose();
            // The peripheral defines no finalizer of its own, and this keeps any finalizer of a
            // derived class from running after explicit disposal.
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
