/*
 * Adapts a remote device reached through the local central to the library's generic peripheral
 * model. Each operation (connect, disconnect, service discovery, RSSI, pairing, encryption, and
 * parameter, data length, PHY and MTU updates) is wrapped in a task and run through one lazily
 * created controller that all of them share. That controller's started and completed events drive
 * the connection state. After a successful connect, the peripheral adopts the task's connection
 * and subscribes to its events, which keep the cached link settings current. When the adapter
 * reports that connection's disconnect, the connection is dropped and the caches are reset. The
 * bond is re-read from the bond manager on demand and whenever the manager reports a change.
 */
using System;
using System.Collections.Generic;
using Talralor.Bluetooth.Adapter;
using Talralor.Bluetooth.Core.Hci;
using Talralor.BleLibrary.Local;
using Talralor.BleLibrary.Remote;
using Talralor.BleLibrary.Service;
using Talralor.BleLibrary.Utility;

namespace Talralor.BleLibrary.Nordic.S132v7.Remote
{
    internal sealed class Peripheral : PeripheralBase
    {
        #region Fields
        /// <summary>
        /// Created on first use of AttController and released in Dispose; it is null before first
        /// use and after disposal.
        /// </summary>
        TaskControllerSequential taskController;
        /// <summary>
        /// Cached bond for this device's address, or null when the bond manager holds none; only
        /// RefreshBond assigns it.
        /// </summary>
        Local.Bond bond;
        #endregion

        #region Properties
        /// <summary>
        /// Reads the cached field without refreshing, so it can lag the bond manager until Bond is
        /// read or a bond event triggers RefreshBond.
        /// </summary>
        public bool HasBond => bond != null;

        /// <summary>
        /// Set only when a ConnectTask completes with Success, and cleared to null by
        /// ConnectedReset. Reply methods and completion handlers therefore check it for null before
        /// use.
        /// </summary>
        internal IConnection Connection { get; private set; }

        internal Local.Central Adapter => (Local.Central) Central;
         #endregion
        
        public override IBond Bond
        {
            get
            {
                // Refreshing first means callers always see the bond manager's current entry; this
                // can raise BondChanged from inside the getter.
                RefreshBond();
                return bond;
            }
        }

        protected override string ModuleName => "Talralor.BleLibrary.Nordic.S132v7.Remote.Peripheral";

        internal TaskControllerSequential AttController
        {
            get
            {
                // Locking on the instance ensures that concurrent first callers create and
                // subscribe exactly one controller.
                lock (this)
                {
                    if (taskController == null)
                    {
                        taskController = new TaskControllerSequential(Central.Adapter, Log);
                        // The handlers are attached once, at creation, so state tracking sees
                        // every task run through this controller.
                        taskController.TaskStarted += taskController_TaskStarted;
                        taskController.TaskCompleted += taskController_TaskCompleted;
                    }

                    return taskController;
                }
            }
        }

        #region Events
        /// <summary>
        /// Both events start with an empty delegate, so raising them needs no null check.
        /// </summary>
        internal event EventHandler<string> StringPropertyChanged = delegate { };

        internal event EventHandler<bool> BoolPropertyChanged = delegate { };
        #endregion

        #region Constructor, Destructor
        internal Peripheral(Local.Central central, Uuid uuid, BluetoothAddress bluetoothAddress, string name)
            : base(central, uuid, bluetoothAddress, name)
        {
            // Starts with no connection and publishes empty link settings (null sets and an MTU of
            // 0), the same values ConnectedReset restores after a disconnect.
            Connection = null;

            OnConnParamChanged(null);
            OnConnSecChanged(null);
            OnConnDataLenChanged(null);
            OnConnPhysChanged(null);
            OnConnAttMtuChanged(0);

            // Loads any stored bond for this address. Because the field starts null, BondChanged
            // fires here whenever a bond already exists.
            RefreshBond();
        }
        #endregion

        #region Local->Remote procedures
        protected override void Connect(int timeout, System.Threading.CancellationToken token)
        {
            // Connection is not assigned here; the completion handler adopts the task's connection
            // only when the result is Success.
            ConnectTask task = new ConnectTask(Adapter, this, BleConfiguration.ConnectAcknowledge);
            AttController.Run(task, timeout, token);
        }

        protected override void Disconnect(int timeout, System.Threading.CancellationToken token)
        {
            DisconnectOperation task = new DisconnectOperation(Adapter, this);
            AttController.Run(task, timeout, token);
        }

        protected override List<IService> DiscoverServices(int timeout, System.Threading.CancellationToken token)
        {
            DiscoverServicesOperation task = new DiscoverServicesOperation(Adapter, this);
            AttController.Run(task, timeout, token);
            // Wraps the discovered services in a new list, so the returned list is separate from
            // the task's collection.
            return new List<IService>(task.Services);
        }

        protected override int ReadRssi(int timeout, System.Threading.CancellationToken token)
        {
            ReadRssiOperation task = new ReadRssiOperation(Adapter, this);
            AttController.Run(task, timeout, token);
            return task.Rssi;
        }

        protected override void Authenticate(bool bonding, bool mitm, bool lesc, IoCapabilities ioCaps, int timeout, System.Threading.CancellationToken token)
        {
            AuthenticateOperation task = new AuthenticateOperation(Adapter, this, bonding, mitm, lesc, ioCaps);
            AttController.Run(task, timeout, token);
        }

        protected override void Encrypt(IBond bond, int timeout, System.Threading.CancellationToken token)
        {
            // Only a Local.Bond from this library's bond manager can be used to re-encrypt; any
            // other type, and null, is rejected with ArgumentException.
            if (!(bond is Local.Bond local))
                throw new ArgumentException("Bond has invalid type");

            EncryptOperation task = new EncryptOperation(Adapter, this, local);
            AttController.Run(task, timeout, token);
        }

        protected override void UpdateParameters(ParameterSet parameter, int timeout, System.Threading.CancellationToken token)
        {
            // Rebuilds the requested set with each field cast to ushort, the form the update task
            // takes.
            ParameterUpdateTask task = new ParameterUpdateTask(Adapter, this, new ParameterSet((ushort)parameter.Interval, (ushort)parameter.SlaveLatency, (ushort)parameter.SupervisionTimeout));
            AttController.Run(task, timeout, token);
        }

        protected override void UpdateDataLength(DataLengthSet set, int timeout, System.Threading.CancellationToken token)
        {
            // Only the maximum transmit octets are requested; the resulting receive and transmit
            // values are re-read from the connection when the task completes.
            DataLengthUpdateTask task = new DataLengthUpdateTask(Adapter, this, (ushort)set.MaxTxOctets);
            AttController.Run(task, timeout, token);
        }

        protected override void UpdatePhy(PhySet set, int timeout, System.Threading.CancellationToken token)
        {
            PhyUpdateTask task = new PhyUpdateTask(Adapter, this, set);
            AttController.Run(task, timeout, token);
        }

        protected override int ExchangeAttMtu(int mtu, int timeout, System.Threading.CancellationToken token)
        {
            ExchangeAttMtuTask task = new ExchangeAttMtuTask(Adapter, this, mtu);
            AttController.Run(task, timeout, token);
            // Caps the reported size at the requested one. For example, requesting 247 when the
            // exchange returns 517 gives 247, while a return of 185 gives 185. If the task never
            // set ResultMtu, it is 0 and 0 is reported.
            int n_mtu = Math.Min(task.ResultMtu, mtu);
            Log.Debug($"ATT MTU update (Connection:0x{task.Connection.Handle:X2} ATT MTU:{n_mtu}Bytes)");
            // Published after Run returns, so this capped value replaces the uncapped
            // Connection.AttMtu that the completion handler publishes for the same task.
            OnConnAttMtuChanged(n_mtu);
            return n_mtu;
        }
        #endregion

        #region Local->Remote Authentication

        protected override void ReplyParameterUpdate(ParameterChangeRequest request, bool accept)
        {
            // With no live connection the reply is silently dropped, and the same holds for the
            // passkey and display-match replies below.
            Connection?.ParameterUpdateRequestReply(request.Identifier, accept);
        }

        protected override void ReplyPasskeyEntry(string passkey)
        {
            Connection?.AuthenticationPasskeyEntryReply(passkey);
        }

        protected override void ReplyDisplayMatch(bool isMatch)
        {
            Connection?.AuthenticationDisplayMatchReply(isMatch);
        }
        #endregion

        protected override ICharacteristic GetCharacteristic(Uuid uuid, CharacteristicProperties characteristicProperties, ushort valueNativeHandle,
                                                                ushort cccdNativeHandle)
        {
            return null;
        }

        #region Refresh Bond
        void RefreshBond()
        {
            // Looks the bond up by the core form of the address. The cast requires the central's
            // bond manager to be a Local.BondManager.
            Local.Bond bondNew = ((Local.BondManager)Central.BondManager).FindBond(BleTypeMapper.ToCoreAddress(Address));
            // This is a reference comparison, so BondChanged fires only when a different instance
            // (or null) is found, and repeated refreshes with no change stay silent.
            if (bond == bondNew)
                return;

            bond = bondNew;
            BondChanged(this, new BondChangedEventArgs(bondNew));
        }

        protected override void SubscribeBondEvents()
        {
            // All three bond manager events feed the same refresh; Dispose detaches them as well,
            // in case the base class never calls UnsubscribeBondEvents.
            Adapter.BondManager.BondAdded += BondManager_BondChanged;
            Adapter.BondManager.BondRemoved += BondManager_BondChanged;
            Adapter.BondManager.BondUpdated += BondManager_BondChanged;
        }

        protected override void UnsubscribeBondEvents()
        {
            Adapter.BondManager.BondAdded -= BondManager_BondChanged;
            Adapter.BondManager.BondRemoved -= BondManager_BondChanged;
            Adapter.BondManager.BondUpdated -= BondManager_BondChanged;
        }

        /// <summary>
        /// There is one overload per event-args type so that one method name can be attached to
        /// each event; every overload just re-reads the bond.
        /// </summary>
        void BondManager_BondChanged(object sender, BondAddedEventArgs e) => RefreshBond();
        void BondManager_BondChanged(object sender, BondRemovedEventArgs e) => RefreshBond();
        void BondManager_BondChanged(object sender, BondUpdatedEventArgs e) => RefreshBond();
        #endregion

        #region Connect, Disconnect, Reset

        void ConnectedReset()
        {
            // Detaches before clearing because UnsubscribeConnection needs the old Connection
            // reference; clearing it first would leave the handlers attached to the dead
            // connection.
            UnsubscribeConnection();
            ResetServices();

            Connection = null;
            OnConnParamChanged(null);
            OnConnSecChanged(null);
            OnConnDataLenChanged(null);
            OnConnPhysChanged(null);
            OnConnAttMtuChanged(0);
            // Used both after a failed connect and after the live connection drops, so
            // Disconnected is the state either way.
            SetState(State.Disconnected);
        }

        #endregion
        
        #region Events
        void SubscribeConnection()
        {
            // Disconnects are reported by the adapter for all of its connections, not by this
            // connection, so HciConnection_Disconnected must filter by connection.
            Connection.Adapter.Disconnected += HciConnection_Disconnected;

            // BLE Parameter Change
            Connection.ParameterUpdateRequest += HciConnection_ConnectionParameterUpdateRequest;
            Connection.ParameterUpdated += HciConnection_ConnectionParameterUpdated;

            // BLE DLE & PHY Change
            Connection.DataLengthUpdated += HciConnection_DataLengthUpdated;
            Connection.AttMtuUpdated += HciConnection_AttMtuUpdated;
            Connection.PhysUpdated += HciConnection_PhysUpdated;

            // BLE Security Change
            Connection.AuthenticationStatus += HciConnection_AuthenticationStatus;
            Connection.SecurityUpdated += HciConnection_SecuritySet;
            Connection.AuthenticationPasskeyEntry += HciConnection_AuthenticationPasskeyEntry;
            Connection.AuthenticationPasskeyDisplay += HciConnection_AuthenticationPasskeyDisplay;
            Connection.AuthenticationPasskeyComplete += HciConnection_AuthenticationPasskeyComplete;
        }

        void UnsubscribeConnection()
        {
            // This guard makes repeated calls harmless, since ConnectedReset and Dispose both call
            // this even when no connection was ever made.
            if (Connection == null)
                return;

            Connection.Adapter.Disconnected -= HciConnection_Disconnected;

            // BLE Parameter Change
            Connection.ParameterUpdateRequest -= HciConnection_ConnectionParameterUpdateRequest;
            Connection.ParameterUpdated -= HciConnection_ConnectionParameterUpdated;

            // BLE DLE & PHY Change
            Connection.DataLengthUpdated -= HciConnection_DataLengthUpdated;
            Connection.AttMtuUpdated -= HciConnection_AttMtuUpdated;
            Connection.PhysUpdated -= HciConnection_PhysUpdated;

            // BLE Security Change
            Connection.AuthenticationStatus -= HciConnection_AuthenticationStatus;
            Connection.SecurityUpdated -= HciConnection_SecuritySet;
            Connection.AuthenticationPasskeyEntry -= HciConnection_AuthenticationPasskeyEntry;
            Connection.AuthenticationPasskeyDisplay -= HciConnection_AuthenticationPasskeyDisplay;
            Connection.AuthenticationPasskeyComplete -= HciConnection_AuthenticationPasskeyComplete;
        }

        void taskController_TaskStarted(object sender, TaskStartedEventArgs e)
        {
            // Only connect and disconnect tasks change state when they start; every other task
            // leaves the state alone until completion.
            if (e.Task is ConnectTask)
            {
                // Stop scanning, restarted after connections are complete.
                Adapter.HostAdapter.StopScan();

                // Update connection state
                SetState(State.Connecting);
            }

            if (e.Task is DisconnectOperation)
            {
                // Update connection state
                if (this.State != State.Disconnected)
                    SetState(State.Disconnecting);
            }
        }

        void taskController_TaskCompleted(object sender, TaskCompletedEventArgs e)
        {

            ConnectTask connect = e.Task as ConnectTask;
            if (connect != null)
            {
                // Scanning restarts after every connect outcome, matching the StopScan issued when
                // the task started.
                Adapter.RestartScan();

                // Connection established
                if (e.Result == BleResult.Success)
                {
                    // The task's connection is adopted before subscribing because
                    // SubscribeConnection attaches to Connection; the initial link settings are
                    // then read from that connection and published.
                    Connection = connect.Connection;
                    SubscribeConnection();

                    OnConnParamChanged(new ParameterSet(
                        Connection.Parameter.Interval,
                        Connection.Parameter.SlaveLatency,
                        Connection.Parameter.SupervisionTimeout));

                    OnConnSecChanged(new SecuritySet(
                        Connection.Security.Mode,
                        Connection.Security.Level));

                    OnConnDataLenChanged(new DataLengthSet(
                        Connection.DataLength.MaxRxOctets,
                        Connection.DataLength.MaxTxOctets));

                    OnConnPhysChanged(new PhySet(
                        ConvertPhys(Connection.Phys.Rx),
                        ConvertPhys(Connection.Phys.Tx)));

                    OnConnAttMtuChanged(Connection.AttMtu);
                    SetState(State.Connected);
                }
                else if (e.Result == BleResult.DeviceBusyException)
                {
                    // A busy device is treated as already connected: the state becomes Connected,
                    // but Connection is not replaced and ConnectedEvent is not raised.
                    Log.InfoFormat("The peripheral is already connected");
                    SetState(State.Connected);
                }
                else
                {
                    Log.Error($"Connect failed (Result:{e.Result})");
                    // Connect failed, wait for next connection attempt
                    ConnectedReset();
                }

                // Notify
                if (e.Result == BleResult.Success)
                    ConnectedEvent(this, new BleLibrary.Remote.ConnectedEventArgs());
            }

            DisconnectOperation disconnect = e.Task as DisconnectOperation;
            // NotConnected counts as an acceptable disconnect outcome. The Disconnected state
            // itself is set by the adapter's disconnect event, not here.
            if (disconnect != null && e.Result != BleResult.Success && e.Result != BleResult.NotConnected)
            {
                Log.Error($"Disconnect failed (Result:{e.Result})");
            }

            DiscoverServicesOperation discover = e.Task as DiscoverServicesOperation;
            // The cached services are replaced only on success, so a failed discovery keeps the
            // previous list.
            if (discover != null && e.Result == BleResult.Success)
            {
                ResetServices();
                OnServicesChanged(discover.Services);
            }

            // Pairing and re-encryption both report through EncryptedEvent, carrying the task's
            // result whether it succeeded or not.
            if (e.Task is AuthenticateOperation)
            {
                EncryptedEvent(this, new EncryptedEventArgs(e.Result));
            }

            if (e.Task is EncryptOperation)
            {
                EncryptedEvent(this, new EncryptedEventArgs(e.Result));
            }
            
            ParameterUpdateTask configure = e.Task as ParameterUpdateTask;
            // After each update task, whatever its result, the cached values are re-read from the
            // connection instead of taken from the task. The step is skipped once the connection
            // is gone.
            if (configure != null && Connection != null)
            {
                OnConnParamChanged(new ParameterSet(
                    Connection.Parameter.Interval,
                    Connection.Parameter.SlaveLatency,
                    Connection.Parameter.SupervisionTimeout));
            }

            DataLengthUpdateTask dataLen = e.Task as DataLengthUpdateTask;
            if (dataLen != null && Connection != null)
            {
                OnConnDataLenChanged(new DataLengthSet(
                    Connection.DataLength.MaxRxOctets,
                    Connection.DataLength.MaxTxOctets));
            }

            PhyUpdateTask phy = e.Task as PhyUpdateTask;
            if (phy != null && Connection != null)
            {
                OnConnPhysChanged(new PhySet(
                    ConvertPhys(Connection.Phys.Rx),
                    ConvertPhys(Connection.Phys.Tx)));
            }

            ExchangeAttMtuTask mtu = e.Task as ExchangeAttMtuTask;
            if (mtu != null && Connection != null)
            {
                OnConnAttMtuChanged(Connection.AttMtu);
            }
        }

        void HciConnection_ConnectionParameterUpdateRequest(object sender, ConnectionParameterUpdateRequestEventArgs e)
        {
            // The identifier is passed through so that a later ReplyParameterUpdate can answer
            // this specific request.
            OnConnParamRequest(new ParameterChangeRequest(
                e.Identifier,
                e.MinInterval,
                e.MaxInterval,
                e.SlaveLatency,
                e.SupervisionTimeout));
        }
        void HciConnection_ConnectionParameterUpdated(object sender, ConnectionParameterUpdatedEventArgs e)
        {
            var parameter = new ParameterSet(
                e.Parameter.Interval,
                e.Parameter.SlaveLatency,
                e.Parameter.SupervisionTimeout);

            OnConnParamChanged(parameter);
        }

        void HciConnection_DataLengthUpdated(object sender, ConnectionDataLengthUpdatedEventArgs e)
        {
            var dataLength = new DataLengthSet(
                e.DataLength.MaxRxOctets,
                e.DataLength.MaxTxOctets);

            OnConnDataLenChanged(dataLength);
        }
        void HciConnection_AttMtuUpdated(object sender, AttMtuUpdatedEventArgs e) => OnConnAttMtuChanged(e.AttMtu);

        void HciConnection_PhysUpdated(object sender, ConnectionPhysUpdatedEventArgs e)
        {
            var phys = new PhySet(
                ConvertPhys(e.Phys.Rx),
                ConvertPhys(e.Phys.Tx));

            OnConnPhysChanged(phys);
        }

        void HciConnection_AuthenticationStatus(object sender, AuthenticationStatusEventArgs e)
        {
            // Hands the exchanged own and peer encryption keys and the peer identity key to the
            // bond manager under this address. The null-conditional skips the call when there is
            // no bond manager.
            Log.Debug($"Connection authentication status (Connection:0x{(sender as IConnection).Handle:X2}");
            ((Local.BondManager)Central.BondManager)?.StoreBond(BleTypeMapper.ToCoreAddress(Address), e.OwnEncKey, e.PeerEncKey, e.PeerIdKey);
        }

        void HciConnection_SecuritySet(object sender, ConnectionSecurityUpdatedEventArgs e)
        {
            var security = new SecuritySet(
                e.Security.Mode,
                e.Security.Level);

            OnConnSecChanged(security);
        }

        void HciConnection_AuthenticationPasskeyEntry(object sender, Bluetooth.Adapter.AuthenticationPasskeyEntryEventArgs e)
        {
            // LESC Pairing always in Bonding, MITM & LESC combination. The
            // role of the central the determines the key entry response. 
            HandlePasskeyEntry();
        }

        void HciConnection_AuthenticationPasskeyDisplay(object sender, Bluetooth.Adapter.AuthenticationPasskeyDisplayEventArgs e)
        {
            // LESC Pairing always in Bonding, LESC & MITM combination, this node
            // is the display if the matching request is true. Passkey response
            // context is drive based on the display match response received.
            HandlePasskeyDisplay(e.Passkey, e.MatchRequest);
        }

        void HciConnection_AuthenticationPasskeyComplete(object sender, Bluetooth.Adapter.AuthenticationPasskeyCompleteEventArgs e)
        {
            HandlePasskeyComplete();
        }

        void HciConnection_Disconnected(object sender, Bluetooth.Adapter.DisconnectedEventArgs e)
        {
            // Events for other connections are ignored, as is any event while this peripheral
            // holds no connection.
            if (e.Connection != Connection)
                return;

            // The state is captured before ConnectedReset forces Disconnected, so the default case
            // can still tell a requested disconnect from an unexpected one.
            var stateOld = State;

            Log.InfoFormat($"Peripheral disconnected (Connection: 0x{e.Connection.Handle:X2} Reason: {e.Reason})");

            ConnectedReset();

            DisconnectReason reason;
            switch (e.Reason)
            {
                case HciErrorCode.ConnectionTimeout: reason = DisconnectReason.Timeout;
                    break;
                case HciErrorCode.LocalHostTerminatedConnection: reason = DisconnectReason.LocalHost;
                    break;
                case HciErrorCode.RemoteUserTerminatedConnection: reason = DisconnectReason.RemoteUser;
                    break;
                case HciErrorCode.LlResponseTimeout: reason = DisconnectReason.ResponseTimeout;
                    break;
                case HciErrorCode.UnacceptableConnectionParameters: reason = DisconnectReason.UnacceptableParameters;
                    break;
                case HciErrorCode.ConnectionTerminatedDueToMicFailure: reason = DisconnectReason.MichFailure;
                    break;
                case HciErrorCode.ConnectionFailedToBeEstablished: reason = DisconnectReason.FailedToEstablish;
                    break;
                default:
                    // Unlisted codes fall back on the prior state. For example, such a code
                    // arriving while Disconnecting is reported as LocalHost, and in any other
                    // state it is reported as RemoteUser.
                    reason = (stateOld == State.Disconnecting) ? DisconnectReason.LocalHost : DisconnectReason.RemoteUser;
                    break;
            }

            // Raised after the reset, so handlers already see the Disconnected state, no
            // connection and empty link settings.
            DisconnectedEvent(this, new BleLibrary.Remote.DisconnectedEventArgs(reason));
        }
        #endregion

        #region Authentication
        internal void HandlePasskeyDisplay(string passkey, bool match)
        {
            MatchDisplay(this, new BleLibrary.Remote.AuthenticationPasskeyDisplayEventArgs(passkey, match));
        }

        internal void HandlePasskeyEntry()
        {
            PasskeyEntry(this, new BleLibrary.Remote.AuthenticationPasskeyEntryEventArgs());
        }

        internal void HandlePasskeyComplete()
        {
            PairComplete(this, new BleLibrary.Remote.AuthenticationPasskeyCompleteEventArgs());
        }

        BleLibrary.Remote.Phy ConvertPhys(Bluetooth.Core.Gap.Phy phy)
        {
            // Maps each of the three core PHY values to the library's own; any other value throws
            // ArgumentOutOfRangeException to whoever triggered the conversion.
            switch (phy)
            {
                case Bluetooth.Core.Gap.Phy.Le1M: return BleLibrary.Remote.Phy.Le1M;
                case Bluetooth.Core.Gap.Phy.Le2M: return BleLibrary.Remote.Phy.Le2M;
                case Bluetooth.Core.Gap.Phy.LeCoded: return BleLibrary.Remote.Phy.LeCoded;
                default: throw new ArgumentOutOfRangeException(nameof (phy), phy, null);
            }
        }
        #endregion

        #region Dispose
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Detaches from the connection, the controller and the bond manager before the
                // base disposes. Because the controller is also disposed and nulled, a later
                // AttController access would build a new one.
                UnsubscribeConnection();

                if (taskController != null)
                {
                    taskController.TaskStarted -= taskController_TaskStarted;
                    taskController.TaskCompleted -= taskController_TaskCompleted;
                    taskController.Dispose();
                    taskController = null;
                }

                Adapter.BondManager.BondAdded -= BondManager_BondChanged;
                Adapter.BondManager.BondRemoved -= BondManager_BondChanged;
                Adapter.BondManager.BondUpdated -= BondManager_BondChanged;
            }

            base.Dispose(disposing);
        }
        #endregion
    }
}
