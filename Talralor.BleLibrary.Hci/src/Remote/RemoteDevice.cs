using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Talralor.BleLibrary.Hci.Local;
using Talralor.BleLibrary.Hci.Service;
using Talralor.BleLibrary.Local;
using Talralor.BleLibrary.Remote;
using Talralor.BleLibrary.Service;
using Talralor.Bluetooth.Adapter;
using Talralor.Bluetooth.Hci.Adapter;
using Talralor.DotNETLibrary.Log;
using BleAddress = Talralor.BleLibrary.Remote.BluetoothAddress;
using CorePhy = Talralor.Bluetooth.Core.Gap.Phy;
using IoCapabilities = Talralor.BleLibrary.Local.IoCapabilities;
using CharacteristicProperties = Talralor.BleLibrary.Service.CharacteristicProperties;
using AuthenticationPasskeyDisplayEventArgs = Talralor.BleLibrary.Remote.AuthenticationPasskeyDisplayEventArgs;
using AuthenticationPasskeyEntryEventArgs = Talralor.BleLibrary.Remote.AuthenticationPasskeyEntryEventArgs;
using AuthenticationPasskeyCompleteEventArgs = Talralor.BleLibrary.Remote.AuthenticationPasskeyCompleteEventArgs;
using ConnectedEventArgs = Talralor.BleLibrary.Remote.ConnectedEventArgs;
using DisconnectedEventArgs = Talralor.BleLibrary.Remote.DisconnectedEventArgs;

namespace Talralor.BleLibrary.Hci.Remote
{
    /// <summary>
    /// A remote peripheral of the HCI central. Every procedure runs as a task on the central's
    /// sequential task controller; the link state and its properties follow the task results and
    /// the events of the live HCI connection.
    /// </summary>
    internal sealed class RemoteDevice : IPeripheral
    {
        private readonly Central central;
        private readonly ILog log;
        private readonly List<IService> services = new List<IService>();
        private State state = State.Disconnected;

        internal RemoteDevice(Central central, Uuid uuid, BleAddress address, string name)
        {
            this.central = central;
            Uuid = uuid;
            Address = address;
            Name = name;
            log = LogManager.GetLogger($"Talralor.BleLibrary.Hci.Remote.RemoteDevice [{address}]");
        }

        #region Properties
        /// <summary> The central whose adapter and task controller run this device's tasks. </summary>
        internal Central Adapter => central;

        internal IConnection Connection { get; private set; }

        internal bool IsDisconnected => Connection == null || Connection.IsDisconnected;

        public ICentral Central => central;
        public Uuid Uuid { get; }
        public string Name { get; set; }
        public BleAddress Address { get; }
        public bool IsConnected => state == State.Connected && !IsDisconnected;
        public State State => state;
        public int MaxWriteLength => AttMtu - 3;
        public IBond Bond => central.BondManager.SearchBond(Address);
        public ParameterSet Parameter { get; private set; }
        public SecuritySet Security { get; private set; }
        public DataLengthSet DataLength { get; private set; }
        public PhySet Phy { get; private set; }
        public int AttMtu { get; private set; } = Talralor.BleLibrary.Constants.AttMtuDefault;
        public IEnumerable<IService> ServiceList => services;
        public ILog Log => log;
        public bool IsDisposed { get; private set; }
        #endregion

        #region Events
        public event EventHandler<StateChangedEventArgs> StateChanged = delegate { };
        public event EventHandler<ConnectedEventArgs> Connected = delegate { };
        public event EventHandler<DisconnectedEventArgs> Disconnected = delegate { };
        public event EventHandler<EncryptedEventArgs> Encrypted = delegate { };
        public event EventHandler<AuthenticationPasskeyDisplayEventArgs> AuthenticationPasskeyDisplay = delegate { };
        public event EventHandler<AuthenticationPasskeyEntryEventArgs> AuthenticationPasskeyEntry = delegate { };
        public event EventHandler<AuthenticationPasskeyCompleteEventArgs> AuthenticationPasskeyComplete = delegate { };
        public event EventHandler<BondChangedEventArgs> BondChanged = delegate { };
        public event EventHandler<ParameterChangedEventArgs> ParameterChanged = delegate { };
        public event EventHandler<ParameterChangeRequestEventArgs> ParameterChangeRequest = delegate { };
        public event EventHandler<SecurityChangedEventArgs> SecurityChanged = delegate { };
        public event EventHandler<DataLengthChangedEventArgs> DataLengthChanged = delegate { };
        public event EventHandler<PhyChangedEventArgs> PhyChanged = delegate { };
        public event EventHandler<AttMtuChangedEventArgs> AttMtuChanged = delegate { };
        #endregion

        #region Procedures
        public void Connect(int timeout = Constants.ConnectTimeout, CancellationToken cancellationToken = default(CancellationToken))
        {
            ThrowIfDisposed();
            if (IsConnected)
                return;

            SetState(State.Connecting);
            ConnectTask task = new ConnectTask(central, this, true);
            try
            {
                central.Run(task, timeout, cancellationToken);
            }
            catch (Exception)
            {
                SetState(State.Disconnected);
                throw;
            }

            Connection = task.Connection;
            Subscribe();
            AttMtu = Connection.AttMtu;
            Parameter = new ParameterSet(Connection.Parameter.Interval, Connection.Parameter.SlaveLatency, Connection.Parameter.SupervisionTimeout);
            Security = new SecuritySet(Connection.Security.Mode, Connection.Security.Level);
            DataLength = new DataLengthSet(Connection.DataLength.MaxRxOctets, Connection.DataLength.MaxTxOctets);
            Phy = new PhySet(Convert(Connection.Phys.Rx), Convert(Connection.Phys.Tx));
            SetState(State.Connected);
            Raise(Connected, new ConnectedEventArgs());
        }

        public void Disconnect(int timeout = Constants.DisconnectTimeout, CancellationToken cancellationToken = default(CancellationToken))
        {
            ThrowIfDisposed();
            if (IsDisconnected)
                return;

            DisconnectOperation task = new DisconnectOperation(central, this);
            SetState(State.Disconnecting);
            central.Run(task, timeout, cancellationToken);
        }

        public List<IService> DiscoverServices(int timeout = Constants.DiscoverServicesTimeout, CancellationToken cancellationToken = default(CancellationToken))
        {
            ThrowIfDisposed();
            DiscoverServicesOperation task = new DiscoverServicesOperation(central, this);
            central.Run(task, timeout, cancellationToken);

            foreach (IService service in services)
                service.Dispose();
            services.Clear();
            services.AddRange(task.Services);
            return new List<IService>(services);
        }

        /// <summary>
        /// The HCI discovery reads the whole table; the list keeps the services asked for.
        /// </summary>
        public List<IService> DiscoverServices(IReadOnlyList<Uuid> list, int timeout = Constants.DiscoverServicesTimeout, CancellationToken cancellationToken = default(CancellationToken))
        {
            return DiscoverServices(timeout, cancellationToken).Where(service => list.Contains(service.Uuid)).ToList();
        }

        public int ReadRssi(int timeout = Constants.ReadRssiTimeout, CancellationToken cancellationToken = default(CancellationToken))
        {
            ThrowIfDisposed();
            ReadRssiOperation task = new ReadRssiOperation(central, this);
            central.Run(task, timeout, cancellationToken);
            return task.Rssi;
        }

        /// <summary>
        /// The back end has no task of its own for pairing; the HCI connection runs it and its
        /// authentication status stores the bond.
        /// </summary>
        public void Authenticate(bool bond, bool mitm, bool lesc, IoCapabilities ioCapabilities, int timeout = Constants.AuthenticateTimeout, CancellationToken cancellationToken = default(CancellationToken))
        {
            ThrowIfDisposed();
            if (IsDisconnected)
                throw new BleException(BleResult.NotConnected);

            using (CancellationTokenSource source = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken))
            {
                source.CancelAfter(timeout);
                Connection.Authenticate(bond, mitm, lesc, (Talralor.Bluetooth.Core.IoCapabilities)(int)ioCapabilities, source.Token);
            }
        }

        public void Encrypt(IBond bond, int timeout = Constants.EncryptTimeout, CancellationToken cancellationToken = default(CancellationToken))
        {
            ThrowIfDisposed();
            if (!(bond is Bond local))
                throw new ArgumentException("Bond has invalid type");

            central.Run(new EncryptTask(central, this, local), timeout, cancellationToken);
            Raise(Encrypted, new EncryptedEventArgs(BleResult.Success));
        }

        public void UpdateParameter(ParameterSet parameter, int timeout = Constants.UpdateParameterTimeout, CancellationToken cancellationToken = default(CancellationToken))
        {
            ThrowIfDisposed();
            central.Run(new UpdateParametersTask(central, this, parameter), timeout, cancellationToken);
        }

        public void UpdateDataLength(DataLengthSet requestedDataLength, int timeout = Constants.UpdateDataLengthTimeout, CancellationToken cancellationToken = default(CancellationToken))
        {
            ThrowIfDisposed();
            central.Run(new UpdateDataLengthTask(central, this, (ushort)requestedDataLength.MaxTxOctets), timeout, cancellationToken);
        }

        public void UpdatePhy(PhySet requestedPhy, int timeout = Constants.UpdatePhyTimeout, CancellationToken cancellationToken = default(CancellationToken))
        {
            ThrowIfDisposed();
            central.Run(new UpdatePhyTask(central, this, requestedPhy), timeout, cancellationToken);
        }

        public int ExchangeAttMtu(int clientRxMtu, int timeout = Constants.ExchangeAttMtuTimeout, CancellationToken cancellationToken = default(CancellationToken))
        {
            ThrowIfDisposed();
            if (IsDisconnected)
                throw new BleException(BleResult.NotConnected);

            AttMtu = Connection.ExchangeAttMtu(clientRxMtu, timeout, cancellationToken);
            return AttMtu;
        }

        public Task ConnectAsync(int timeout = Constants.ConnectTimeout, CancellationToken cancellationToken = default(CancellationToken)) => Task.Run(() => Connect(timeout, cancellationToken), cancellationToken);
        public Task DisconnectAsync(int timeout = Constants.DisconnectTimeout, CancellationToken cancellationToken = default(CancellationToken)) => Task.Run(() => Disconnect(timeout, cancellationToken), cancellationToken);
        public Task<List<IService>> DiscoverServicesAsync(int timeout = Constants.DiscoverServicesTimeout, CancellationToken cancellationToken = default(CancellationToken)) => Task.Run(() => DiscoverServices(timeout, cancellationToken), cancellationToken);
        public Task<int> ReadRssiAsync(int timeout = Constants.ReadRssiTimeout, CancellationToken cancellationToken = default(CancellationToken)) => Task.Run(() => ReadRssi(timeout, cancellationToken), cancellationToken);
        public Task AuthenticateAsync(bool bond, bool mitm, bool lesc, IoCapabilities ioCapabilities, int timeout = Constants.AuthenticateTimeout, CancellationToken cancellationToken = default(CancellationToken)) => Task.Run(() => Authenticate(bond, mitm, lesc, ioCapabilities, timeout, cancellationToken), cancellationToken);
        public Task EncryptAsync(IBond bond, int timeout = Constants.EncryptTimeout, CancellationToken cancellationToken = default(CancellationToken)) => Task.Run(() => Encrypt(bond, timeout, cancellationToken), cancellationToken);
        public Task UpdateParameterAsync(ParameterSet parameter, int timeout = Constants.UpdateParameterTimeout, CancellationToken cancellationToken = default(CancellationToken)) => Task.Run(() => UpdateParameter(parameter, timeout, cancellationToken), cancellationToken);
        public Task UpdateDataLengthAsync(DataLengthSet requestedDataLength, int timeout = Constants.UpdateDataLengthTimeout, CancellationToken cancellationToken = default(CancellationToken)) => Task.Run(() => UpdateDataLength(requestedDataLength, timeout, cancellationToken), cancellationToken);
        public Task UpdatePhyAsync(PhySet requestedPhy, int timeout = Constants.UpdatePhyTimeout, CancellationToken cancellationToken = default(CancellationToken)) => Task.Run(() => UpdatePhy(requestedPhy, timeout, cancellationToken), cancellationToken);
        public Task<int> ExchangeAttMtuAsync(int clientRxMtu, int timeout = Constants.ExchangeAttMtuTimeout, CancellationToken cancellationToken = default(CancellationToken)) => Task.Run(() => ExchangeAttMtu(clientRxMtu, timeout, cancellationToken), cancellationToken);
        #endregion

        #region Lookup
        public IService FindService(string uuid) => FindService(new Uuid(uuid));

        public IService FindService(Uuid uuid) => services.FirstOrDefault(service => service.Uuid == uuid);

        public ICharacteristic FindCharacteristic(string uuid) => FindCharacteristic(new Uuid(uuid));

        public ICharacteristic FindCharacteristic(Uuid uuid) => services.SelectMany(service => service.Characteristics).FirstOrDefault(characteristic => characteristic.Uuid == uuid);

        /// <summary>
        /// Builds a characteristic on the live connection from known handles, without discovery.
        /// </summary>
        public ICharacteristic CreateCharacteristicByHandle(Uuid uuid, CharacteristicProperties properties, ushort handleValue, ushort handleClientCharacteristicConfiguration = 0)
        {
            if (!(Connection is HciConnection connection) || connection.IsDisconnected)
                throw new BleException(BleResult.NotConnected);

            GattcService service = new GattcService(connection, uuid, (ushort)(handleValue - 1), 0xFFFF);
            GattcCharacteristic native = new GattcCharacteristic(service, uuid, (Talralor.Bluetooth.Core.Gatt.CharacteristicProperties)(int)properties, (ushort)(handleValue - 1), handleValue);
            native.HandleCccd = handleClientCharacteristicConfiguration;

            HciCharacteristic characteristic = new HciCharacteristic(this, native);
            if (handleClientCharacteristicConfiguration != 0)
                characteristic.Descriptors.Add(DescriptorType.ClientCharacteristicConfiguration, new HciDescriptor(characteristic, DescriptorType.ClientCharacteristicConfiguration, handleClientCharacteristicConfiguration));
            return characteristic;
        }
        #endregion

        #region Replies
        public void ParameterChangeRequestReply(ParameterChangeRequest parameterChangeRequest, bool accept)
        {
            Connection?.ParameterUpdateRequestReply(parameterChangeRequest.Identifier, accept);
        }

        public void AuthenticationPasskeyEntryReply(string passkey)
        {
            Connection?.AuthenticationPasskeyEntryReply(passkey);
        }

        public void AuthenticationDisplayMatchReply(bool match)
        {
            Connection?.AuthenticationDisplayMatchReply(match);
        }
        #endregion

        #region Connection events
        private void Subscribe()
        {
            central.HostAdapter.Disconnected += OnDisconnected;
            Connection.ParameterUpdated += OnParameterUpdated;
            Connection.ParameterUpdateRequest += OnParameterUpdateRequest;
            Connection.SecurityUpdated += OnSecurityUpdated;
            Connection.DataLengthUpdated += OnDataLengthUpdated;
            Connection.PhysUpdated += OnPhysUpdated;
            Connection.AttMtuUpdated += OnAttMtuUpdated;
            Connection.AuthenticationStatus += OnAuthenticationStatus;
            Connection.AuthenticationPasskeyDisplay += OnAuthenticationPasskeyDisplay;
            Connection.AuthenticationPasskeyEntry += OnAuthenticationPasskeyEntry;
            Connection.AuthenticationPasskeyComplete += OnAuthenticationPasskeyComplete;
        }

        private void Unsubscribe()
        {
            if (Connection == null)
                return;

            central.HostAdapter.Disconnected -= OnDisconnected;
            Connection.ParameterUpdated -= OnParameterUpdated;
            Connection.ParameterUpdateRequest -= OnParameterUpdateRequest;
            Connection.SecurityUpdated -= OnSecurityUpdated;
            Connection.DataLengthUpdated -= OnDataLengthUpdated;
            Connection.PhysUpdated -= OnPhysUpdated;
            Connection.AttMtuUpdated -= OnAttMtuUpdated;
            Connection.AuthenticationStatus -= OnAuthenticationStatus;
            Connection.AuthenticationPasskeyDisplay -= OnAuthenticationPasskeyDisplay;
            Connection.AuthenticationPasskeyEntry -= OnAuthenticationPasskeyEntry;
            Connection.AuthenticationPasskeyComplete -= OnAuthenticationPasskeyComplete;
        }

        private void OnDisconnected(object sender, Talralor.Bluetooth.Adapter.DisconnectedEventArgs e)
        {
            if (!ReferenceEquals(e.Connection, Connection))
                return;

            Unsubscribe();
            Connection = null;
            SetState(State.Disconnected);
            Raise(Disconnected, new DisconnectedEventArgs(Convert(e.Reason)));
        }

        private void OnParameterUpdated(object sender, ConnectionParameterUpdatedEventArgs e)
        {
            Parameter = new ParameterSet(e.Parameter.Interval, e.Parameter.SlaveLatency, e.Parameter.SupervisionTimeout);
            Raise(ParameterChanged, new ParameterChangedEventArgs(Parameter));
        }

        private void OnParameterUpdateRequest(object sender, ConnectionParameterUpdateRequestEventArgs e)
        {
            Raise(ParameterChangeRequest, new ParameterChangeRequestEventArgs(new ParameterChangeRequest(e.Identifier, e.MinInterval, e.MaxInterval, e.SlaveLatency, e.SupervisionTimeout)));
        }

        private void OnSecurityUpdated(object sender, ConnectionSecurityUpdatedEventArgs e)
        {
            Security = new SecuritySet(e.Security.Mode, e.Security.Level);
            Raise(SecurityChanged, new SecurityChangedEventArgs(Security));
        }

        private void OnDataLengthUpdated(object sender, ConnectionDataLengthUpdatedEventArgs e)
        {
            DataLength = new DataLengthSet(e.DataLength.MaxRxOctets, e.DataLength.MaxTxOctets);
            Raise(DataLengthChanged, new DataLengthChangedEventArgs(DataLength));
        }

        private void OnPhysUpdated(object sender, ConnectionPhysUpdatedEventArgs e)
        {
            Phy = new PhySet(Convert(e.Phys.Rx), Convert(e.Phys.Tx));
            Raise(PhyChanged, new PhyChangedEventArgs(Phy));
        }

        private void OnAttMtuUpdated(object sender, AttMtuUpdatedEventArgs e)
        {
            AttMtu = e.AttMtu;
            Raise(AttMtuChanged, new AttMtuChangedEventArgs(AttMtu));
        }

        /// <summary>
        /// The keys of a completed pairing become this device's bond.
        /// </summary>
        private void OnAuthenticationStatus(object sender, AuthenticationStatusEventArgs e)
        {
            Bond bond = ((LocalBondManager)central.BondManager).StoreBond(Address, e.OwnEncKey, e.PeerEncKey, e.PeerIdKey);
            Raise(BondChanged, new BondChangedEventArgs(bond));
        }

        private void OnAuthenticationPasskeyDisplay(object sender, Talralor.Bluetooth.Adapter.AuthenticationPasskeyDisplayEventArgs e)
        {
            Raise(AuthenticationPasskeyDisplay, new AuthenticationPasskeyDisplayEventArgs(e.Passkey, e.MatchRequest));
        }

        private void OnAuthenticationPasskeyEntry(object sender, Talralor.Bluetooth.Adapter.AuthenticationPasskeyEntryEventArgs e)
        {
            Raise(AuthenticationPasskeyEntry, new AuthenticationPasskeyEntryEventArgs());
        }

        private void OnAuthenticationPasskeyComplete(object sender, Talralor.Bluetooth.Adapter.AuthenticationPasskeyCompleteEventArgs e)
        {
            Raise(AuthenticationPasskeyComplete, new AuthenticationPasskeyCompleteEventArgs());
        }
        #endregion

        #region Helpers
        private void SetState(State newState)
        {
            State oldState = state;
            state = newState;
            if (oldState != newState)
                Raise(StateChanged, new StateChangedEventArgs(this, oldState, newState));
        }

        private void Raise<T>(EventHandler<T> handler, T args)
        {
            central.Adapter.TriggerEvent(handler, this, args);
        }

        private static Talralor.BleLibrary.Remote.Phy Convert(CorePhy phy)
        {
            switch (phy)
            {
                case CorePhy.TwoMbps: return Talralor.BleLibrary.Remote.Phy.TwoMbps;
                case CorePhy.Coded: return Talralor.BleLibrary.Remote.Phy.CodedS8;
                default: return Talralor.BleLibrary.Remote.Phy.OneMbps;
            }
        }

        private static DisconnectReason Convert(Talralor.Bluetooth.Core.Hci.HciErrorCode reason)
        {
            switch (reason)
            {
                case Talralor.Bluetooth.Core.Hci.HciErrorCode.RemoteUserTerminatedConnection: return DisconnectReason.RemoteUserTerminatedConnection;
                case Talralor.Bluetooth.Core.Hci.HciErrorCode.ConnectionTerminatedByLocalHost: return DisconnectReason.LocalHostTerminatedConnection;
                case Talralor.Bluetooth.Core.Hci.HciErrorCode.ConnectionTimeout: return DisconnectReason.ConnectionTimeout;
                case Talralor.Bluetooth.Core.Hci.HciErrorCode.UnacceptableConnectionParameters: return DisconnectReason.UnacceptableConnectionParameters;
                case Talralor.Bluetooth.Core.Hci.HciErrorCode.LlResponseTimeout: return DisconnectReason.LLResponseTimeout;
                case Talralor.Bluetooth.Core.Hci.HciErrorCode.ConnectionTerminatedDueToMicFailure: return DisconnectReason.MICFailure;
                case Talralor.Bluetooth.Core.Hci.HciErrorCode.ConnectionFailedToBeEstablished: return DisconnectReason.ConnectionFailedToBeEstablished;
                default: return DisconnectReason.Unknown;
            }
        }

        private void ThrowIfDisposed()
        {
            if (IsDisposed)
                throw new ObjectDisposedException(GetType().FullName);
        }
        #endregion

        public override string ToString()
        {
            return $"{Address} ({Name})";
        }

        public void Dispose()
        {
            if (IsDisposed)
                return;

            IsDisposed = true;
            Unsubscribe();
            foreach (IService service in services)
                service.Dispose();
            services.Clear();
        }
    }
}
