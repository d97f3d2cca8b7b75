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

namespace Talralor.BleLibrary.Nordic.S132v7.Remote
{
    /// <summary>
    /// Base of the Nordic peripheral: the IPeripheral operations check the state, log and hand on
    /// to the protected procedures of the same name; the link properties are kept here and their
    /// events raised through the central's adapter. Written in the shape of the other back ends'
    /// peripheral base (002's PeripheralBase), with the member names Peripheral uses.
    /// </summary>
    internal abstract class PeripheralBase : IPeripheral
    {
        private readonly object locker = new object();
        private ParameterSet parameter;
        private SecuritySet security;
        private DataLengthSet dataLength;
        private PhySet phy;
        private int attMtu;
        private ILog log;
        private int bondChangedSubscribers;

        internal PeripheralBase(ICentral central, Uuid uuid, BluetoothAddress address, string name)
        {
            Central = central;
            Uuid = uuid;
            Address = address;
            Name = name;
            Services = new List<IService>();
        }

        #region Events

        public event EventHandler<StateChangedEventArgs> StateChanged = delegate { };
        public event EventHandler<ParameterChangedEventArgs> ParameterChanged = delegate { };
        public event EventHandler<ParameterChangeRequestEventArgs> ParameterChangeRequest = delegate { };
        public event EventHandler<SecurityChangedEventArgs> SecurityChanged = delegate { };
        public event EventHandler<DataLengthChangedEventArgs> DataLengthChanged = delegate { };
        public event EventHandler<PhyChangedEventArgs> PhyChanged = delegate { };
        public event EventHandler<AttMtuChangedEventArgs> AttMtuChanged = delegate { };

        /// <summary>
        /// The handlers of these events are raised by the subclass directly.
        /// </summary>
        protected EventHandler<ConnectedEventArgs> ConnectedEvent = delegate { };
        protected EventHandler<DisconnectedEventArgs> DisconnectedEvent = delegate { };
        protected EventHandler<EncryptedEventArgs> EncryptedEvent = delegate { };
        protected EventHandler<AuthenticationPasskeyDisplayEventArgs> MatchDisplay = delegate { };
        protected EventHandler<AuthenticationPasskeyEntryEventArgs> PasskeyEntry = delegate { };
        protected EventHandler<AuthenticationPasskeyCompleteEventArgs> PairComplete = delegate { };
        protected EventHandler<BondChangedEventArgs> BondChanged = delegate { };

        event EventHandler<ConnectedEventArgs> IPeripheral.Connected { add { ConnectedEvent += value; } remove { ConnectedEvent -= value; } }
        event EventHandler<DisconnectedEventArgs> IPeripheral.Disconnected { add { DisconnectedEvent += value; } remove { DisconnectedEvent -= value; } }
        event EventHandler<EncryptedEventArgs> IPeripheral.Encrypted { add { EncryptedEvent += value; } remove { EncryptedEvent -= value; } }
        event EventHandler<AuthenticationPasskeyDisplayEventArgs> IPeripheral.AuthenticationPasskeyDisplay { add { MatchDisplay += value; } remove { MatchDisplay -= value; } }
        event EventHandler<AuthenticationPasskeyEntryEventArgs> IPeripheral.AuthenticationPasskeyEntry { add { PasskeyEntry += value; } remove { PasskeyEntry -= value; } }
        event EventHandler<AuthenticationPasskeyCompleteEventArgs> IPeripheral.AuthenticationPasskeyComplete { add { PairComplete += value; } remove { PairComplete -= value; } }

        /// <summary>
        /// The bond manager is watched only while someone listens: the first subscriber
        /// subscribes the bond events, removing the last unsubscribes them.
        /// </summary>
        event EventHandler<BondChangedEventArgs> IPeripheral.BondChanged
        {
            add
            {
                lock (locker)
                {
                    BondChanged += value;
                    if (bondChangedSubscribers++ == 0)
                    {
                        SubscribeBondEvents();
                    }
                }
            }
            remove
            {
                lock (locker)
                {
                    BondChanged -= value;
                    if (bondChangedSubscribers > 0 && --bondChangedSubscribers == 0)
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

        internal bool IsDisconnected => State == State.Disconnected;

        public State State { get; private set; }

        /// <summary>
        /// The ATT header takes 3 bytes of each packet, with a floor of 20.
        /// </summary>
        public virtual int MaxWriteLength => Math.Max(20, attMtu - 3);

        public abstract IBond Bond { get; }

        public ParameterSet Parameter => parameter;

        public SecuritySet Security => security;

        public DataLengthSet DataLength => dataLength;

        public PhySet Phy => phy;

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
                    return log ?? (log = LogManager.GetLogger($"{ModuleName} [{(Address != null ? Address.ToExtendedString() : Uuid.ToString())}]"));
                }
            }
        }

        public bool IsDisposed { get; private set; }

        protected abstract string ModuleName { get; }

        #endregion

        #region Operations

        void IPeripheral.Connect(int timeout, CancellationToken cancellationToken)
        {
            ThrowIfDisposed();
            if (State == State.Connected)
            {
                Log.Info("The peripheral is already connected");
                return;
            }
            Run("Connect", () => Connect(timeout, cancellationToken));
        }

        void IPeripheral.Disconnect(int timeout, CancellationToken cancellationToken)
        {
            ThrowIfDisposed();
            Run("Disconnect", () =>
            {
                if (IsConnected)
                {
                    Disconnect(timeout, cancellationToken);
                }
            });
        }

        List<IService> IPeripheral.DiscoverServices(int timeout, CancellationToken cancellationToken)
        {
            return ((IPeripheral)this).DiscoverServices(null, timeout, cancellationToken);
        }

        /// <summary>
        /// The whole GATT table is discovered; a UUID list narrows the result.
        /// </summary>
        List<IService> IPeripheral.DiscoverServices(IReadOnlyList<Uuid> list, int timeout, CancellationToken cancellationToken)
        {
            ThrowIfDisposed();
            List<IService> result = null;
            RunConnected("Discover services", () => result = DiscoverServices(timeout, cancellationToken));
            return list == null ? result : result.Where(s => list.Contains(s.Uuid)).ToList();
        }

        int IPeripheral.ReadRssi(int timeout, CancellationToken cancellationToken)
        {
            ThrowIfDisposed();
            int rssi = 0;
            RunConnected("Read RSSI", () => rssi = ReadRssi(timeout, cancellationToken));
            return rssi;
        }

        void IPeripheral.Authenticate(bool bond, bool mitm, bool lesc, IoCapabilities ioCapabilities, int timeout, CancellationToken cancellationToken)
        {
            ThrowIfDisposed();
            RunConnected("Authenticate", () => Authenticate(bond, mitm, lesc, ioCapabilities, timeout, cancellationToken));
        }

        void IPeripheral.Encrypt(IBond bond, int timeout, CancellationToken cancellationToken)
        {
            ThrowIfDisposed();
            RunConnected("Encrypt", () => Encrypt(bond, timeout, cancellationToken));
        }

        void IPeripheral.UpdateParameter(ParameterSet parameterSet, int timeout, CancellationToken cancellationToken)
        {
            ThrowIfDisposed();
            RunConnected("Connection parameter update", () => UpdateParameters(parameterSet, timeout, cancellationToken));
        }

        void IPeripheral.UpdateDataLength(DataLengthSet requestedDataLength, int timeout, CancellationToken cancellationToken)
        {
            ThrowIfDisposed();
            RunConnected("Data length update", () => UpdateDataLength(requestedDataLength, timeout, cancellationToken));
        }

        void IPeripheral.UpdatePhy(PhySet requestedPhy, int timeout, CancellationToken cancellationToken)
        {
            ThrowIfDisposed();
            RunConnected("PHY update", () => UpdatePhy(requestedPhy, timeout, cancellationToken));
        }

        int IPeripheral.ExchangeAttMtu(int clientRxMtu, int timeout, CancellationToken cancellationToken)
        {
            ThrowIfDisposed();
            int mtu = 0;
            RunConnected("ATT MTU exchange", () => mtu = ExchangeAttMtu(clientRxMtu, timeout, cancellationToken));
            return mtu;
        }

        public Task ConnectAsync(int timeout = Constants.ConnectTimeout, CancellationToken cancellationToken = default(CancellationToken))
        {
            return Task.Run(() => ((IPeripheral)this).Connect(timeout, cancellationToken), cancellationToken);
        }

        public Task DisconnectAsync(int timeout = Constants.DisconnectTimeout, CancellationToken cancellationToken = default(CancellationToken))
        {
            return Task.Run(() => ((IPeripheral)this).Disconnect(timeout, cancellationToken), cancellationToken);
        }

        public Task<List<IService>> DiscoverServicesAsync(int timeout = Constants.DiscoverServicesTimeout, CancellationToken cancellationToken = default(CancellationToken))
        {
            return Task.Run(() => ((IPeripheral)this).DiscoverServices(timeout, cancellationToken), cancellationToken);
        }

        public Task<int> ReadRssiAsync(int timeout = Constants.ReadRssiTimeout, CancellationToken cancellationToken = default(CancellationToken))
        {
            return Task.Run(() => ((IPeripheral)this).ReadRssi(timeout, cancellationToken), cancellationToken);
        }

        public Task AuthenticateAsync(bool bond, bool mitm, bool lesc, IoCapabilities ioCapabilities, int timeout = Constants.AuthenticateTimeout, CancellationToken cancellationToken = default(CancellationToken))
        {
            return Task.Run(() => ((IPeripheral)this).Authenticate(bond, mitm, lesc, ioCapabilities, timeout, cancellationToken), cancellationToken);
        }

        public Task EncryptAsync(IBond bond, int timeout = Constants.EncryptTimeout, CancellationToken cancellationToken = default(CancellationToken))
        {
            return Task.Run(() => ((IPeripheral)this).Encrypt(bond, timeout, cancellationToken), cancellationToken);
        }

        public Task UpdateParameterAsync(ParameterSet parameterSet, int timeout = Constants.UpdateParameterTimeout, CancellationToken cancellationToken = default(CancellationToken))
        {
            return Task.Run(() => ((IPeripheral)this).UpdateParameter(parameterSet, timeout, cancellationToken), cancellationToken);
        }

        public Task UpdateDataLengthAsync(DataLengthSet requestedDataLength, int timeout = Constants.UpdateDataLengthTimeout, CancellationToken cancellationToken = default(CancellationToken))
        {
            return Task.Run(() => ((IPeripheral)this).UpdateDataLength(requestedDataLength, timeout, cancellationToken), cancellationToken);
        }

        public Task UpdatePhyAsync(PhySet requestedPhy, int timeout = Constants.UpdatePhyTimeout, CancellationToken cancellationToken = default(CancellationToken))
        {
            return Task.Run(() => ((IPeripheral)this).UpdatePhy(requestedPhy, timeout, cancellationToken), cancellationToken);
        }

        public Task<int> ExchangeAttMtuAsync(int clientRxMtu, int timeout = Constants.ExchangeAttMtuTimeout, CancellationToken cancellationToken = default(CancellationToken))
        {
            return Task.Run(() => ((IPeripheral)this).ExchangeAttMtu(clientRxMtu, timeout, cancellationToken), cancellationToken);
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
            return GetCharacteristic(uuid, properties, handleValue, handleClientCharacteristicConfiguration);
        }

        public void ParameterChangeRequestReply(ParameterChangeRequest parameterChangeRequest, bool accept)
        {
            ReplyParameterUpdate(parameterChangeRequest, accept);
        }

        public void AuthenticationPasskeyEntryReply(string passkey)
        {
            ReplyPasskeyEntry(passkey);
        }

        public void AuthenticationDisplayMatchReply(bool match)
        {
            ReplyDisplayMatch(match);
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

        #region Procedures of the subclass

        protected abstract void Connect(int timeout, CancellationToken token);

        protected abstract void Disconnect(int timeout, CancellationToken token);

        protected abstract List<IService> DiscoverServices(int timeout, CancellationToken token);

        protected abstract int ReadRssi(int timeout, CancellationToken token);

        protected abstract void Authenticate(bool bonding, bool mitm, bool lesc, IoCapabilities ioCaps, int timeout, CancellationToken token);

        protected abstract void Encrypt(IBond bond, int timeout, CancellationToken token);

        protected abstract void UpdateParameters(ParameterSet parameter, int timeout, CancellationToken token);

        protected abstract void UpdateDataLength(DataLengthSet set, int timeout, CancellationToken token);

        protected abstract void UpdatePhy(PhySet set, int timeout, CancellationToken token);

        protected abstract int ExchangeAttMtu(int mtu, int timeout, CancellationToken token);

        protected abstract void ReplyParameterUpdate(ParameterChangeRequest request, bool accept);

        protected abstract void ReplyPasskeyEntry(string passkey);

        protected abstract void ReplyDisplayMatch(bool isMatch);

        protected abstract ICharacteristic GetCharacteristic(Uuid uuid, CharacteristicProperties characteristicProperties, ushort valueNativeHandle, ushort cccdNativeHandle);

        protected abstract void SubscribeBondEvents();

        protected abstract void UnsubscribeBondEvents();

        #endregion

        #region State and link properties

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

        /// <summary>
        /// Null clears the value (no connection) without raising ParameterChanged.
        /// </summary>
        protected void OnConnParamChanged(ParameterSet value)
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

        protected void OnConnParamRequest(ParameterChangeRequest request)
        {
            Central.Adapter.TriggerEvent(ParameterChangeRequest, this, new ParameterChangeRequestEventArgs(request));
        }

        protected void OnConnSecChanged(SecuritySet value)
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

        protected void OnConnDataLenChanged(DataLengthSet value)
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

        protected void OnConnPhysChanged(PhySet value)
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

        protected void OnConnAttMtuChanged(int mtu)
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

        protected void ResetServices()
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

        protected void OnServicesChanged(IEnumerable<IService> serviceList)
        {
            lock (locker)
            {
                Services.AddRange(serviceList);
            }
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

        protected virtual void Dispose(bool disposing)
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
                    Disconnect(250, CancellationToken.None);
                }
            }
            catch (Exception)
            {
                // Ignored
            }
            finally
            {
                ResetServices();
            }
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
