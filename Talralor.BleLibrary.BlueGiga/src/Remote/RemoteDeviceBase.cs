using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Talralor.BleLibrary.Local;
using Talralor.BleLibrary.Remote;
using Talralor.BleLibrary.Service;
using Talralor.BleLibrary.Utility;
using Talralor.DotNETLibrary.Log;

namespace Talralor.BleLibrary.BlueGiga.Remote
{
    /// <summary>
    /// Base of the BlueGiga peripheral: the public IPeripheral operations check the state, log and
    /// hand on to the *Core methods; the link properties and events are kept here and raised
    /// through the central's adapter. Written in the shape of the other back ends' peripheral
    /// base (002's PeripheralBase), with the member names Peripheral uses.
    /// </summary>
    internal abstract class RemoteDeviceBase : IPeripheral
    {
        private readonly object locker = new object();
        private ParameterSet parameter;
        private SecuritySet security;
        private DataLengthSet dataLength;
        private PhySet phy;
        private int attMtu;
        private ILog log;
        private EventHandler<BondChangedEventArgs> bondChanged;

        internal RemoteDeviceBase(ICentral central, Uuid uuid, BluetoothAddress address, string name)
        {
            Central = central;
            Uuid = uuid;
            Address = address;
            Name = name;
            Services = new List<IService>();
        }

        #region Events

        public event EventHandler<StateChangedEventArgs> StateChanged = delegate { };
        public event EventHandler<ConnectedEventArgs> Connected = delegate { };
        public event EventHandler<DisconnectedEventArgs> Disconnected = delegate { };
        public event EventHandler<EncryptedEventArgs> Encrypted = delegate { };
        public event EventHandler<AuthenticationPasskeyDisplayEventArgs> AuthenticationPasskeyDisplay = delegate { };
        public event EventHandler<AuthenticationPasskeyEntryEventArgs> AuthenticationPasskeyEntry = delegate { };
        public event EventHandler<AuthenticationPasskeyCompleteEventArgs> AuthenticationPasskeyComplete = delegate { };
        public event EventHandler<ParameterChangedEventArgs> ParameterChanged = delegate { };
        public event EventHandler<ParameterChangeRequestEventArgs> ParameterChangeRequest = delegate { };
        public event EventHandler<SecurityChangedEventArgs> SecurityChanged = delegate { };
        public event EventHandler<DataLengthChangedEventArgs> DataLengthChanged = delegate { };
        public event EventHandler<PhyChangedEventArgs> PhyChanged = delegate { };
        public event EventHandler<AttMtuChangedEventArgs> AttMtuChanged = delegate { };

        /// <summary>
        /// The bond manager is watched only while someone listens: the first subscriber
        /// subscribes the bond events, removing the last unsubscribes them.
        /// </summary>
        public event EventHandler<BondChangedEventArgs> BondChanged
        {
            add
            {
                lock (locker)
                {
                    bool first = bondChanged == null;
                    bondChanged += value;
                    if (first)
                    {
                        SubscribeBondEvents();
                    }
                }
            }
            remove
            {
                lock (locker)
                {
                    bondChanged -= value;
                    if (bondChanged == null)
                    {
                        UnsubscribeBondEvents();
                    }
                }
            }
        }

        #endregion

        #region Properties

        public ICentral Central { get; private set; }

        public Uuid Uuid { get; private set; }

        public string Name { get; set; }

        public BluetoothAddress Address { get; private set; }

        public bool IsConnected => State == State.Connected;

        public State State { get; private set; }

        /// <summary>
        /// The ATT header takes 3 bytes of each packet, with a floor of 20.
        /// </summary>
        public virtual int MaxWriteLength => Math.Max(20, attMtu - 3);

        public abstract IBond Bond { get; }

        public ParameterSet Parameter => parameter;

        public SecuritySet Security => security;

        public DataLengthSet DataLength => dataLength;

        PhySet IPeripheral.Phy => phy;

        public int AttMtu => attMtu;

        public IEnumerable<IService> ServiceList
        {
            get
            {
                lock (locker)
                {
                    return Services.ToList();
                }
            }
        }

        protected List<IService> Services { get; private set; }

        public ILog Log
        {
            get
            {
                lock (locker)
                {
                    return log ?? (log = LogManager.GetLogger($"{ComponentName} [{(Address != null ? Address.ToExtendedString() : Uuid.ToStringUpper())}]"));
                }
            }
        }

        public bool IsDisposed { get; private set; }

        protected abstract string ComponentName { get; }

        #endregion

        #region Operations

        public void Connect(int timeout = Constants.ConnectTimeout, CancellationToken cancellationToken = default(CancellationToken))
        {
            ThrowIfDisposed();
            if (State == State.Connected)
            {
                Log.Info("The peripheral is already connected");
                return;
            }
            Run("Connect", () => ConnectCore(timeout, cancellationToken));
        }

        public void Disconnect(int timeout = Constants.DisconnectTimeout, CancellationToken cancellationToken = default(CancellationToken))
        {
            ThrowIfDisposed();
            Run("Disconnect", () =>
            {
                if (IsConnected)
                {
                    DisconnectCore(timeout, cancellationToken);
                }
            });
        }

        public List<IService> DiscoverServices(int timeout = Constants.DiscoverServicesTimeout, CancellationToken cancellationToken = default(CancellationToken))
        {
            return DiscoverServices(null, timeout, cancellationToken);
        }

        /// <summary>
        /// The dongle always walks the whole GATT table; a UUID list narrows the result.
        /// </summary>
        public List<IService> DiscoverServices(IReadOnlyList<Uuid> list, int timeout = Constants.DiscoverServicesTimeout, CancellationToken cancellationToken = default(CancellationToken))
        {
            ThrowIfDisposed();
            List<IService> result = null;
            RunConnected("Discover services", () => result = DiscoverServicesCore(timeout, cancellationToken));
            return list == null ? result : result.Where(s => list.Contains(s.Uuid)).ToList();
        }

        public int ReadRssi(int timeout = Constants.ReadRssiTimeout, CancellationToken cancellationToken = default(CancellationToken))
        {
            ThrowIfDisposed();
            int rssi = 0;
            RunConnected("Read RSSI", () => rssi = ReadRssiCore(timeout, cancellationToken));
            return rssi;
        }

        public void Authenticate(bool bond, bool mitm, bool lesc, IoCapabilities ioCapabilities, int timeout = Constants.AuthenticateTimeout, CancellationToken cancellationToken = default(CancellationToken))
        {
            ThrowIfDisposed();
            RunConnected("Authenticate", () => EncryptCore(bond, mitm, lesc, ioCapabilities, timeout, cancellationToken));
        }

        public void Encrypt(IBond bond, int timeout = Constants.EncryptTimeout, CancellationToken cancellationToken = default(CancellationToken))
        {
            ThrowIfDisposed();
            RunConnected("Encrypt", () => BondCore(bond, timeout, cancellationToken));
        }

        public void UpdateParameter(ParameterSet parameter, int timeout = Constants.UpdateParameterTimeout, CancellationToken cancellationToken = default(CancellationToken))
        {
            ThrowIfDisposed();
            RunConnected("Connection parameter update", () => UpdateParametersCore(parameter, timeout, cancellationToken));
        }

        public void UpdateDataLength(DataLengthSet requestedDataLength, int timeout = Constants.UpdateDataLengthTimeout, CancellationToken cancellationToken = default(CancellationToken))
        {
            throw new NotSupportedException("This adapter doesn't support data length update by the application");
        }

        public void UpdatePhy(PhySet requestedPhy, int timeout = Constants.UpdatePhyTimeout, CancellationToken cancellationToken = default(CancellationToken))
        {
            throw new NotSupportedException("This adapter doesn't support phy update by the application");
        }

        public int ExchangeAttMtu(int clientRxMtu, int timeout = Constants.ExchangeAttMtuTimeout, CancellationToken cancellationToken = default(CancellationToken))
        {
            throw new NotSupportedException("This adapter doesn't support ATT MTU exchange by the application");
        }

        public Task ConnectAsync(int timeout = Constants.ConnectTimeout, CancellationToken cancellationToken = default(CancellationToken))
        {
            return Task.Run(() => Connect(timeout, cancellationToken), cancellationToken);
        }

        public Task DisconnectAsync(int timeout = Constants.DisconnectTimeout, CancellationToken cancellationToken = default(CancellationToken))
        {
            return Task.Run(() => Disconnect(timeout, cancellationToken), cancellationToken);
        }

        public Task<List<IService>> DiscoverServicesAsync(int timeout = Constants.DiscoverServicesTimeout, CancellationToken cancellationToken = default(CancellationToken))
        {
            return Task.Run(() => DiscoverServices(timeout, cancellationToken), cancellationToken);
        }

        public Task<int> ReadRssiAsync(int timeout = Constants.ReadRssiTimeout, CancellationToken cancellationToken = default(CancellationToken))
        {
            return Task.Run(() => ReadRssi(timeout, cancellationToken), cancellationToken);
        }

        public Task AuthenticateAsync(bool bond, bool mitm, bool lesc, IoCapabilities ioCapabilities, int timeout = Constants.AuthenticateTimeout, CancellationToken cancellationToken = default(CancellationToken))
        {
            return Task.Run(() => Authenticate(bond, mitm, lesc, ioCapabilities, timeout, cancellationToken), cancellationToken);
        }

        public Task EncryptAsync(IBond bond, int timeout = Constants.EncryptTimeout, CancellationToken cancellationToken = default(CancellationToken))
        {
            return Task.Run(() => Encrypt(bond, timeout, cancellationToken), cancellationToken);
        }

        public Task UpdateParameterAsync(ParameterSet parameter, int timeout = Constants.UpdateParameterTimeout, CancellationToken cancellationToken = default(CancellationToken))
        {
            return Task.Run(() => UpdateParameter(parameter, timeout, cancellationToken), cancellationToken);
        }

        public Task UpdateDataLengthAsync(DataLengthSet requestedDataLength, int timeout = Constants.UpdateDataLengthTimeout, CancellationToken cancellationToken = default(CancellationToken))
        {
            return Task.Run(() => UpdateDataLength(requestedDataLength, timeout, cancellationToken), cancellationToken);
        }

        public Task UpdatePhyAsync(PhySet requestedPhy, int timeout = Constants.UpdatePhyTimeout, CancellationToken cancellationToken = default(CancellationToken))
        {
            return Task.Run(() => UpdatePhy(requestedPhy, timeout, cancellationToken), cancellationToken);
        }

        public Task<int> ExchangeAttMtuAsync(int clientRxMtu, int timeout = Constants.ExchangeAttMtuTimeout, CancellationToken cancellationToken = default(CancellationToken))
        {
            return Task.Run(() => ExchangeAttMtu(clientRxMtu, timeout, cancellationToken), cancellationToken);
        }

        public IService FindService(string uuid)
        {
            return FindService(new Uuid(uuid));
        }

        public IService FindService(Uuid uuid)
        {
            return ServiceList.FirstOrDefault(s => s.Uuid == uuid);
        }

        public ICharacteristic FindCharacteristic(string uuid)
        {
            return FindCharacteristic(new Uuid(uuid));
        }

        public ICharacteristic FindCharacteristic(Uuid uuid)
        {
            return ServiceList.SelectMany(s => s.Characteristics).FirstOrDefault(c => c.Uuid == uuid);
        }

        public ICharacteristic CreateCharacteristicByHandle(Uuid uuid, CharacteristicProperties properties, ushort handleValue, ushort handleClientCharacteristicConfiguration = 0)
        {
            return CreateCharacteristicCore(uuid, properties, handleValue, handleClientCharacteristicConfiguration);
        }

        public void ParameterChangeRequestReply(ParameterChangeRequest parameterChangeRequest, bool accept)
        {
            throw new NotSupportedException("This adapter doesn't support connection parameter request handling by the application");
        }

        public void AuthenticationPasskeyEntryReply(string passkey)
        {
            EnterPasskeyCore(passkey);
        }

        public void AuthenticationDisplayMatchReply(bool match)
        {
            throw new NotSupportedException("This adapter doesn't support numeric comparison");
        }

        // Logs the start, the success or the failure of an operation and passes failures on.
        private void Run(string name, Action action)
        {
            Log.Info(name + "...");
            try
            {
                action();
                Log.Info(name + " successful");
            }
            catch (BleException exception)
            {
                Log.Info($"{name} failed ({exception.Result})");
                throw;
            }
            catch (Exception exception)
            {
                Log.Info($"{name} failed ({exception.Message})", exception);
                throw;
            }
        }

        private void RunConnected(string name, Action action)
        {
            Run(name, () =>
            {
                if (!IsConnected)
                {
                    throw ExceptionHelper.ResultToException(BleResult.NotConnected, name + " failed");
                }
                action();
            });
        }

        #endregion

        #region Core operations

        protected abstract void ConnectCore(int timeout, CancellationToken cancellationToken);

        protected abstract void DisconnectCore(int timeout, CancellationToken cancellationToken);

        protected abstract List<IService> DiscoverServicesCore(int timeout, CancellationToken cancellationToken);

        protected abstract int ReadRssiCore(int timeout, CancellationToken cancellationToken);

        protected abstract void EncryptCore(bool bond, bool mitm, bool lesc, IoCapabilities ioCapabilities, int timeout, CancellationToken cancellationToken);

        protected abstract void BondCore(IBond bond, int timeout, CancellationToken cancellationToken);

        protected abstract void UpdateParametersCore(ParameterSet parameterSet, int timeout, CancellationToken cancellationToken);

        protected abstract ICharacteristic CreateCharacteristicCore(Uuid id, CharacteristicProperties properties, ushort commandHandle, ushort declarationHandle);

        protected abstract void EnterPasskeyCore(string passkey);

        protected virtual void SubscribeBondEvents()
        {
        }

        protected virtual void UnsubscribeBondEvents()
        {
        }

        #endregion

        #region State and events

        /// <summary>
        /// Raises StateChanged only on a real transition.
        /// </summary>
        protected void SetState(State state)
        {
            State oldState;
            lock (locker)
            {
                if (state == State)
                {
                    return;
                }
                oldState = State;
                State = state;
            }
            Log.Info($"State: {oldState} -> {state}");
            Central.Adapter.TriggerEvent(StateChanged, this, new StateChangedEventArgs(this, oldState, state));
        }

        protected void SetParameterSet(ParameterSet value)
        {
            lock (locker)
            {
                bool changed = value != null && (parameter == null || !parameter.Equals(value));
                parameter = value;
                if (!changed)
                {
                    return;
                }
            }
            Log.Info($"Connection parameter update ({value})");
            Central.Adapter.TriggerEvent(ParameterChanged, this, new ParameterChangedEventArgs(value));
        }

        protected void SetSecuritySet(SecuritySet value)
        {
            lock (locker)
            {
                bool changed = value != null && (security == null || !security.Equals(value));
                security = value;
                if (!changed)
                {
                    return;
                }
            }
            Log.Info($"Security update ({value})");
            Central.Adapter.TriggerEvent(SecurityChanged, this, new SecurityChangedEventArgs(value));
        }

        protected void SetDataLengthSet(DataLengthSet value)
        {
            lock (locker)
            {
                bool changed = value != null && (dataLength == null || !dataLength.Equals(value));
                dataLength = value;
                if (!changed)
                {
                    return;
                }
            }
            Central.Adapter.TriggerEvent(DataLengthChanged, this, new DataLengthChangedEventArgs(value));
        }

        protected void SetPhySet(PhySet value)
        {
            lock (locker)
            {
                bool changed = value != null && (phy == null || !phy.Equals(value));
                phy = value;
                if (!changed)
                {
                    return;
                }
            }
            Central.Adapter.TriggerEvent(PhyChanged, this, new PhyChangedEventArgs(value));
        }

        protected void SetMtu(int mtu)
        {
            lock (locker)
            {
                bool changed = mtu != 0 && attMtu != mtu;
                attMtu = mtu;
                if (!changed)
                {
                    return;
                }
            }
            Central.Adapter.TriggerEvent(AttMtuChanged, this, new AttMtuChangedEventArgs(mtu));
        }

        protected void ClearServices()
        {
            lock (locker)
            {
                foreach (IService service in Services)
                {
                    service.Dispose();
                }
                Services.Clear();
            }
        }

        protected void AddServices(IEnumerable<IService> serviceList)
        {
            lock (locker)
            {
                Services.AddRange(serviceList);
            }
        }

        protected void OnConnected(object sender, ConnectedEventArgs e)
        {
            Central.Adapter.TriggerEvent(Connected, sender, e);
        }

        protected void OnDisconnected(object sender, DisconnectedEventArgs e)
        {
            Central.Adapter.TriggerEvent(Disconnected, sender, e);
        }

        protected void OnEncrypted(object sender, EncryptedEventArgs e)
        {
            Central.Adapter.TriggerEvent(Encrypted, sender, e);
        }

        protected void OnBondChanged(object sender, BondChangedEventArgs e)
        {
            EventHandler<BondChangedEventArgs> handler = bondChanged;
            if (handler != null)
            {
                Central.Adapter.TriggerEvent(handler, sender, e);
            }
        }

        protected void OnAuthenticationPasskeyDisplay(object sender, AuthenticationPasskeyDisplayEventArgs e)
        {
            Central.Adapter.TriggerEvent(AuthenticationPasskeyDisplay, sender, e);
        }

        protected void OnAuthenticationPasskeyEntry(object sender, AuthenticationPasskeyEntryEventArgs e)
        {
            Central.Adapter.TriggerEvent(AuthenticationPasskeyEntry, sender, e);
        }

        protected void OnAuthenticationPasskeyComplete(object sender, AuthenticationPasskeyCompleteEventArgs e)
        {
            Central.Adapter.TriggerEvent(AuthenticationPasskeyComplete, sender, e);
        }

        #endregion

        #region Disposal

        protected void ThrowIfDisposed()
        {
            if (IsDisposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }
        }

        protected virtual void Dispose(bool dispose)
        {
        }

        /// <summary>
        /// Disconnects with a short timeout (failures ignored), drops the services and lets the
        /// subclass release its resources.
        /// </summary>
        public void Dispose()
        {
            lock (locker)
            {
                if (IsDisposed)
                {
                    return;
                }
                IsDisposed = true;
            }
            try
            {
                if (IsConnected)
                {
                    DisconnectCore(250, CancellationToken.None);
                }
            }
            catch (Exception)
            {
                // Ignored
            }
            finally
            {
                ClearServices();
            }
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
