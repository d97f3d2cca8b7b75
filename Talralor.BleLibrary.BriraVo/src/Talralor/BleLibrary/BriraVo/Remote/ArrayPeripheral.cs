using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Talralor.BleLibrary.Local;
using Talralor.BleLibrary.Remote;
using Talralor.BleLibrary.Service;
using Talralor.DotNETLibrary.Log;

namespace Talralor.BleLibrary.BriraVo.Remote
{
    /// <summary>
    /// Base of the remote peripheral: holds the identity, the link settings and the discovered
    /// services, raises the peripheral events through the central's adapter and hands each
    /// procedure of IPeripheral on to the *Internal method the back end implements.
    /// </summary>
    internal abstract class ArrayPeripheral : IPeripheral
    {
        private readonly object servicesLock = new object();
        private readonly List<IService> services = new List<IService>();
        private ParameterSet parameter;
        private SecuritySet security;
        private DataLengthSet dataLength;
        private PhySet phy;
        private int attMtu;
        private ILog log;
        private bool isDisposed;
        private EventHandler<BondChangedEventArgs> bondChanged;

        public event EventHandler<StateChangedEventArgs> StateChanged = delegate { };
        public event EventHandler<ConnectedEventArgs> Connected = delegate { };
        public event EventHandler<DisconnectedEventArgs> Disconnected = delegate { };
        public event EventHandler<EncryptedEventArgs> Encrypted = delegate { };
        public event EventHandler<AuthenticationPasskeyDisplayEventArgs> AuthenticationPasskeyDisplay = delegate { };
        public event EventHandler<AuthenticationPasskeyEntryEventArgs> AuthenticationPasskeyEntry = delegate { };
        public event EventHandler<AuthenticationPasskeyCompleteEventArgs> AuthenticationPasskeyComplete = delegate { };
        public event EventHandler<ParameterChangedEventArgs> ParameterChanged = delegate { };
        public event EventHandler<ParameterChangeRequestEventArgs> ParameterChangeRequest;
        public event EventHandler<SecurityChangedEventArgs> SecurityChanged = delegate { };
        public event EventHandler<DataLengthChangedEventArgs> DataLengthChanged = delegate { };
        public event EventHandler<PhyChangedEventArgs> PhyChanged = delegate { };
        public event EventHandler<AttMtuChangedEventArgs> AttMtuChanged = delegate { };

        /// <summary>
        /// The bond manager's events, on which the bond depends, are followed only while someone
        /// listens: the first handler subscribes them, removing the last unsubscribes them.
        /// </summary>
        public event EventHandler<BondChangedEventArgs> BondChanged
        {
            add
            {
                lock (this)
                {
                    bool first = bondChanged == null;
                    bondChanged += value;
                    if (first)
                        SubscribeAdapterDependentEvents();
                }
            }
            remove
            {
                lock (this)
                {
                    bondChanged -= value;
                    if (bondChanged == null)
                        UnsubscribeAdapterDependentEvents();
                }
            }
        }

        protected ArrayPeripheral(ICentral central, Uuid uuid, BluetoothAddress address, string name)
        {
            Central = central;
            Uuid = uuid;
            Address = address;
            Name = name;
            State = State.Disconnected;
        }

        public ICentral Central { get; private set; }

        public Uuid Uuid { get; private set; }

        public string Name { get; set; }

        public BluetoothAddress Address { get; private set; }

        public bool IsConnected
        {
            get { return State == State.Connected; }
        }

        public State State { get; private set; }

        public int MaxWriteLength
        {
            get { return AttMtu - 3; }
        }

        public abstract IBond Bond { get; }

        public ParameterSet Parameter
        {
            get { return parameter; }
        }

        public SecuritySet Security
        {
            get { return security; }
        }

        public DataLengthSet DataLength
        {
            get { return dataLength; }
        }

        public PhySet Phy
        {
            get { return phy; }
        }

        public int AttMtu
        {
            get { return attMtu; }
        }

        public IEnumerable<IService> ServiceList
        {
            get
            {
                lock (servicesLock)
                {
                    return new List<IService>(services);
                }
            }
        }

        public ILog Log
        {
            get
            {
                lock (this)
                {
                    return log ?? (log = LogManager.GetLogger($"{LogDefaultCategory} [{Address?.ToExtendedString() ?? Uuid.ToStringUpper()}]"));
                }
            }
        }

        public bool IsDisposed
        {
            get { return isDisposed; }
        }

        protected abstract string LogDefaultCategory { get; }

        protected abstract void ConnectInternal(int timeout, CancellationToken cancellationToken);

        protected abstract void DisconnectInternal(int timeout, CancellationToken cancellationToken);

        protected abstract List<IService> GetServicesInternal(int timeout, CancellationToken cancellationToken);

        protected abstract int GetRssiInternal(int timeout, CancellationToken cancellationToken);

        protected abstract void AuthenticateInternal(bool bond, bool mitm, bool lesc, IoCapabilities ioCapabilities, int timeout, CancellationToken cancellationToken);

        protected abstract void EncryptInternal(IBond bond, int timeout, CancellationToken cancellationToken);

        protected abstract void UpdateConnectionParameterInternal(ParameterSet parameter, int timeout, CancellationToken cancellationToken);

        protected abstract void UpdateDataLengthInternal(DataLengthSet dataLength, int timeout, CancellationToken cancellationToken);

        protected abstract void UpdatePhyInternal(PhySet phy, int timeout, CancellationToken cancellationToken);

        protected abstract int ExchangeMtuInternal(int maxAttMtu, int timeout, CancellationToken cancellationToken);

        protected abstract void ChangeParameter(ParameterChangeRequest request, bool accept);

        protected abstract void SendPasskey(string passkey);

        protected abstract void SendDisplayMatch(bool match);

        protected abstract void SubscribeAdapterDependentEvents();

        protected abstract void UnsubscribeAdapterDependentEvents();

        public void Connect(int timeout = Constants.ConnectTimeout, CancellationToken cancellationToken = default(CancellationToken))
        {
            ThrowIfDisposed();
            ConnectInternal(timeout, cancellationToken);
        }

        public void Disconnect(int timeout = Constants.DisconnectTimeout, CancellationToken cancellationToken = default(CancellationToken))
        {
            ThrowIfDisposed();
            DisconnectInternal(timeout, cancellationToken);
        }

        public List<IService> DiscoverServices(int timeout = Constants.DiscoverServicesTimeout, CancellationToken cancellationToken = default(CancellationToken))
        {
            ThrowIfDisposed();
            ThrowIfNotConnected("Discover services failed");
            return GetServicesInternal(timeout, cancellationToken);
        }

        /// <summary>
        /// The dongle discovers the whole table; the result holds only the services listed.
        /// </summary>
        public List<IService> DiscoverServices(IReadOnlyList<Uuid> list, int timeout = Constants.DiscoverServicesTimeout, CancellationToken cancellationToken = default(CancellationToken))
        {
            return DiscoverServices(timeout, cancellationToken).Where(s => list == null || list.Contains(s.Uuid)).ToList();
        }

        public int ReadRssi(int timeout = Constants.ReadRssiTimeout, CancellationToken cancellationToken = default(CancellationToken))
        {
            ThrowIfDisposed();
            ThrowIfNotConnected("Read RSSI failed");
            return GetRssiInternal(timeout, cancellationToken);
        }

        public void Authenticate(bool bond, bool mitm, bool lesc, IoCapabilities ioCapabilities, int timeout = Constants.AuthenticateTimeout, CancellationToken cancellationToken = default(CancellationToken))
        {
            ThrowIfDisposed();
            ThrowIfNotConnected("Authenticate failed");
            AuthenticateInternal(bond, mitm, lesc, ioCapabilities, timeout, cancellationToken);
        }

        public void Encrypt(IBond bond, int timeout = Constants.EncryptTimeout, CancellationToken cancellationToken = default(CancellationToken))
        {
            ThrowIfDisposed();
            ThrowIfNotConnected("Encrypt failed");
            EncryptInternal(bond, timeout, cancellationToken);
        }

        public void UpdateParameter(ParameterSet parameter, int timeout = Constants.UpdateParameterTimeout, CancellationToken cancellationToken = default(CancellationToken))
        {
            ThrowIfDisposed();
            ThrowIfNotConnected("Connection parameter update failed");
            UpdateConnectionParameterInternal(parameter, timeout, cancellationToken);
        }

        public void UpdateDataLength(DataLengthSet requestedDataLength, int timeout = Constants.UpdateDataLengthTimeout, CancellationToken cancellationToken = default(CancellationToken))
        {
            ThrowIfDisposed();
            ThrowIfNotConnected("Data length update failed");
            UpdateDataLengthInternal(requestedDataLength, timeout, cancellationToken);
        }

        public void UpdatePhy(PhySet requestedPhy, int timeout = Constants.UpdatePhyTimeout, CancellationToken cancellationToken = default(CancellationToken))
        {
            ThrowIfDisposed();
            ThrowIfNotConnected("Phy update failed");
            UpdatePhyInternal(requestedPhy, timeout, cancellationToken);
        }

        public int ExchangeAttMtu(int clientRxMtu, int timeout = Constants.ExchangeAttMtuTimeout, CancellationToken cancellationToken = default(CancellationToken))
        {
            ThrowIfDisposed();
            ThrowIfNotConnected("Exchange ATT MTU failed");
            return ExchangeMtuInternal(clientRxMtu, timeout, cancellationToken);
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
            lock (servicesLock)
            {
                return services.FirstOrDefault(s => s.Uuid == uuid);
            }
        }

        public ICharacteristic FindCharacteristic(string uuid)
        {
            return FindCharacteristic(new Uuid(uuid));
        }

        public ICharacteristic FindCharacteristic(Uuid uuid)
        {
            lock (servicesLock)
            {
                return services.Select(s => s.GetCharacteristic(uuid)).FirstOrDefault(c => c != null);
            }
        }

        /// <summary>
        /// The dongle's characteristics are built by discovery only.
        /// </summary>
        public ICharacteristic CreateCharacteristicByHandle(Uuid uuid, CharacteristicProperties properties, ushort handleValue, ushort handleClientCharacteristicConfiguration = 0)
        {
            throw new System.NotSupportedException("Characteristics are created by service discovery");
        }

        public void ParameterChangeRequestReply(ParameterChangeRequest parameterChangeRequest, bool accept)
        {
            ThrowIfDisposed();
            Log.Info($"Parameter change request ({parameterChangeRequest}) {(accept ? "accepted" : "rejected")}");
            ChangeParameter(parameterChangeRequest, accept);
        }

        public void AuthenticationPasskeyEntryReply(string passkey)
        {
            ThrowIfDisposed();
            SendPasskey(passkey);
        }

        public void AuthenticationDisplayMatchReply(bool match)
        {
            ThrowIfDisposed();
            SendDisplayMatch(match);
        }

        protected void OnStateChanged(State state)
        {
            State oldState;
            lock (this)
            {
                if (state == State)
                    return;
                oldState = State;
                State = state;
            }
            Log.Info($"State: {oldState} -> {state}");
            Central.Adapter.TriggerEvent(StateChanged, this, new StateChangedEventArgs(this, oldState, state));
        }

        protected void SetConnectionParameter(ParameterSet value)
        {
            lock (this)
            {
                bool changed = value != null && !value.Equals(parameter);
                parameter = value;
                if (!changed)
                    return;
            }
            Central.Adapter.TriggerEvent(ParameterChanged, this, new ParameterChangedEventArgs(value));
        }

        protected void SetSecurity(SecuritySet value)
        {
            lock (this)
            {
                bool changed = value != null && !value.Equals(security);
                security = value;
                if (!changed)
                    return;
            }
            Central.Adapter.TriggerEvent(SecurityChanged, this, new SecurityChangedEventArgs(value));
        }

        protected void SetDataLength(DataLengthSet value)
        {
            lock (this)
            {
                bool changed = value != null && !value.Equals(dataLength);
                dataLength = value;
                if (!changed)
                    return;
            }
            Central.Adapter.TriggerEvent(DataLengthChanged, this, new DataLengthChangedEventArgs(value));
        }

        protected void SetPhy(PhySet value)
        {
            lock (this)
            {
                bool changed = value != null && !value.Equals(phy);
                phy = value;
                if (!changed)
                    return;
            }
            Central.Adapter.TriggerEvent(PhyChanged, this, new PhyChangedEventArgs(value));
        }

        protected void SetAttMtu(int value)
        {
            lock (this)
            {
                bool changed = value != 0 && value != attMtu;
                attMtu = value;
                if (!changed)
                    return;
            }
            Central.Adapter.TriggerEvent(AttMtuChanged, this, new AttMtuChangedEventArgs(value));
        }

        protected void ClearServices()
        {
            lock (servicesLock)
            {
                foreach (IService service in services)
                    service.Dispose();
                services.Clear();
            }
        }

        protected void SetServices(IEnumerable<IService> serviceList)
        {
            lock (servicesLock)
            {
                services.AddRange(serviceList);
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
                Central.Adapter.TriggerEvent(handler, sender, e);
        }

        protected void OnPasskeyDisplay(object sender, AuthenticationPasskeyDisplayEventArgs e)
        {
            Central.Adapter.TriggerEvent(AuthenticationPasskeyDisplay, sender, e);
        }

        protected void OnPasskeyEntry(object sender, AuthenticationPasskeyEntryEventArgs e)
        {
            Central.Adapter.TriggerEvent(AuthenticationPasskeyEntry, sender, e);
        }

        protected void OnPasskeyComplete(object sender, AuthenticationPasskeyCompleteEventArgs e)
        {
            Central.Adapter.TriggerEvent(AuthenticationPasskeyComplete, sender, e);
        }

        /// <summary>
        /// A request nobody handles is accepted, so the peer's procedure does not stall.
        /// </summary>
        protected void OnParameterChangeRequested(ParameterChangeRequest request)
        {
            EventHandler<ParameterChangeRequestEventArgs> handler = ParameterChangeRequest;
            if (handler == null)
            {
                Log.Info($"Connection parameter change request ({request}) accepted because no handler is registered");
                ChangeParameter(request, true);
                return;
            }
            Central.Adapter.TriggerEvent(handler, this, new ParameterChangeRequestEventArgs(request));
        }

        protected void ThrowIfDisposed()
        {
            if (isDisposed)
                throw new ObjectDisposedException(GetType().FullName);
        }

        private void ThrowIfNotConnected(string message)
        {
            if (!IsConnected)
                throw Talralor.BleLibrary.Utility.ExceptionHelper.ResultToException(BleResult.NotConnected, message);
        }

        protected virtual void Dispose(bool disposing)
        {
        }

        /// <summary>
        /// An open link is closed first (best effort), then the services are released.
        /// </summary>
        public void Dispose()
        {
            lock (this)
            {
                if (isDisposed)
                    return;
                isDisposed = true;
            }
            try
            {
                if (IsConnected)
                    DisconnectInternal(Constants.DisconnectTimeout, CancellationToken.None);
            }
            catch (Exception e)
            {
                Log.Warn("Disconnect on dispose failed", e);
            }
            finally
            {
                ClearServices();
            }
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
