/*
 * Represents one remote BLE peripheral reached through the central's dongle. Each public operation
 * (connect, disconnect, service discovery, RSSI, pairing, encryption, parameter, data length and
 * PHY updates, MTU exchange) builds a task and runs it on the central's shared parallel task
 * controller. The operation methods do not update the peripheral's state themselves. The
 * TaskStarted and TaskCompleted handlers apply a finished task's results, and a dongle
 * FrameReceived handler applies indications for this connection's handle. Frame handling is
 * attached when a ConnectTask starts and detached on reset or dispose. The bond is looked up by
 * address from the bond manager on demand and on every bond-manager event, and a change event is
 * raised only when the looked-up object differs.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Talralor.BleLibrary.Local;
using Talralor.BleLibrary.BriraVo.Driver;
using Talralor.BleLibrary.BriraVo.Driver.Ceva;
using Talralor.BleLibrary.BriraVo.Local;
using Talralor.BleLibrary.Remote;
using Talralor.BleLibrary.Service;
using Talralor.BleLibrary.Utility;

namespace Talralor.BleLibrary.BriraVo.Remote
{
    internal sealed class Peripheral : ArrayPeripheral
    {
        /// <summary>
        /// ResetConnectionProperties stores this in Connection, so after a disconnect or failed
        /// connect the handle no longer matches a live link's frames.
        /// </summary>
        private const ushort InvalidConnectionHandle = 65535;

        /// <summary>
        /// Taken from Central on first use of TaskController, and detached and cleared in Dispose.
        /// </summary>
        private TaskControllerParallel taskController;
        /// <summary>
        /// Result of the last bond lookup for this address; null means no bond.
        /// </summary>
        private IBond bond;
        /// <summary>
        /// Handle taken from a successful ConnectTask. It is cast to byte as the GAPC task instance
        /// in outgoing frames, and it is compared against incoming frames to filter them.
        /// </summary>
        private ushort connection;

        /// <summary>
        /// Reads the cached field without a new lookup, unlike the Bond getter, so it can be stale
        /// until a bond event or a Bond read refreshes it.
        /// </summary>
        public new bool IsBonded
        {
            get { return bond != null; }   
        }

        internal new Central Central
        {
            get { return (Central)base.Central; }
        }

        /// <summary>
        /// The lock keeps the two handlers from being attached twice when threads race on first
        /// access. The controller is shared with Central, so the handlers also see other
        /// peripherals' tasks and must filter them.
        /// </summary>
        internal TaskControllerParallel TaskController
        {
            get
            {
                lock (this)
                {
                    if (taskController == null)
                    {
                        taskController = Central.TaskController;
                        taskController.TaskStarted += TaskController_TaskStarted;
                        taskController.TaskCompleted += TaskController_TaskCompleted;
                    }
                }
                return taskController;
            }
        }

        /// <summary>
        /// Every read repeats the lookup, so reading this property can itself raise the
        /// bond-changed event.
        /// </summary>
        public override IBond Bond
        {
            get
            {
                UpdateBond();
                return bond;
            }
        }

        internal ushort Connection
        {
            get { return connection; }
            private set { connection = value; }
        }

        protected override string LogDefaultCategory
        {
            get { return typeof (Peripheral).FullName; }
        }

        /// <summary>
        /// Starts with all connection properties empty. Because bond starts null, UpdateBond raises
        /// the bond-changed event here if a bond for this address already exists.
        /// </summary>
        internal Peripheral(Central central, Uuid uuid, BluetoothAddress address, string name) :
            base(central, uuid, address, name)
        {
            SetConnectionParameter(null);
            SetSecurity(null);
            SetDataLength(null);
            SetPhy(null);
            SetAttMtu(0);
            UpdateBond();
        }

        /// <summary>
        /// Like the other Internal methods, this only builds and runs a task. The connection state
        /// and properties change later in TaskController_TaskStarted and
        /// TaskController_TaskCompleted.
        /// </summary>
        protected override void ConnectInternal(int timeout, CancellationToken cancellationToken)
        {
            ConnectTask task = new ConnectTask(Central, this);
            TaskController.Run(task, timeout, cancellationToken);
        }

        protected override void DisconnectInternal(int timeout, CancellationToken cancellationToken)
        {
            DisconnectTask task = new DisconnectTask(Central, this);
            TaskController.Run(task, timeout, cancellationToken);
        }

        protected override List<IService> GetServicesInternal(int timeout, CancellationToken cancellationToken)
        {
            DiscoverServices task = new DiscoverServices(Central, this);
            TaskController.Run(task, timeout, cancellationToken);
            // Reads the result right after Run and returns a separate list, so callers cannot
            // alter the task's collection.
            return new List<IService>(task.Services);
        }

        protected override int GetRssiInternal(int timeout, CancellationToken cancellationToken)
        {
            ReadRssiOperation task = new ReadRssiOperation(Central, this);
            TaskController.Run(task, timeout, cancellationToken);
            return task.Rssi;
        }

        protected override void AuthenticateInternal(bool bond, bool mitmProtection, bool lesc,
            IoCapabilities ioCapabilities, int timeout, CancellationToken cancellationToken)
        {
            AuthenticateTask task = new AuthenticateTask(Central, this, bond, mitmProtection, lesc, ioCapabilities);
            TaskController.Run(task, timeout, cancellationToken);
        }

        protected override void EncryptInternal(IBond bond, int timeout, CancellationToken cancellationToken)
        {
            // Only bonds created by this library's bond manager can be used, because the task
            // needs the concrete Bond type.
            if (!(bond is Bond))
                throw new ArgumentException("Bond has invalid type");
            EncryptTask task = new EncryptTask(Central, this, (Bond)bond);
            TaskController.Run(task, timeout, cancellationToken);
        }

        protected override void UpdateConnectionParameterInternal(ParameterSet parameter, int timeout, CancellationToken cancellationToken)
        {
            // Each value passes through ushort, so only the low 16 bits survive. For example, an
            // interval of 70000 reaches the task as 4464.
            UpdateConnectionParametersTask task = new UpdateConnectionParametersTask(Central,
                this, new ParameterSet((int)(ushort)parameter.Interval, (int)(ushort)parameter.SlaveLatency,
                    (int)(ushort)parameter.SupervisionTimeout));
            TaskController.Run(task, timeout, cancellationToken);
        }

        protected override void UpdateDataLengthInternal(DataLengthSet dataLength, int timeout, CancellationToken cancellationToken)
        {
            // The octet counts are narrowed to 16 bits in the same way before they reach the task.
            UpdateDataLengthTask task = new UpdateDataLengthTask(Central, this,
                (ushort) dataLength.MaxRxOctets, (ushort) dataLength.MaxTxOctets);
            TaskController.Run(task, timeout, cancellationToken);
        }

        protected override void UpdatePhyInternal(PhySet phy, int timeout, CancellationToken cancellationToken)
        {
            UpdatePhysTask task = new UpdatePhysTask(Central, this, phy);
            TaskController.Run(task, timeout, cancellationToken);
        }

        /// <summary>
        /// The task is built without maxAttMtu, so the exchange requests the configured maximum.
        /// The return value is then capped, so with a configured 247, a requested 100 and a
        /// negotiated 185, this returns 100. The GATTC_MTU_CHANGED_IND handler may still store 185
        /// through SetAttMtu.
        /// </summary>
        protected override int ExchangeMtuInternal(int maxAttMtu, int timeout, CancellationToken cancellationToken)
        {
            if (BleConfiguration.MaxAttMtu != maxAttMtu)
                Log.Warn(
                    "The ATT MTU exchange will always use the preconfigured max ATT MTU value (see BleConfiguration.MaxAttMtu)");

            MtuExchangeOperation task = new MtuExchangeOperation(Central, this);
            TaskController.Run(task, timeout, cancellationToken);
            return Math.Min(task.Mtu, maxAttMtu);
        }

        /// <summary>
        /// Answers a connection parameter update request on this connection's GAPC instance. Accept
        /// is sent as 1 or 0, together with the configured minimum and maximum connection event
        /// lengths.
        /// </summary>
        protected override void ChangeParameter(ParameterChangeRequest request, bool accept)
        {
            Central.Dongle.TransmitFrame(new Frame(
                MessageId.GAPC_PARAM_UPDATE_CFM,
                new TaskId(TaskType.TASK_ID_APP),
                new TaskId(TaskType.TASK_ID_GAPC, (byte)Connection),
                new GapcParamUpdateCfm(accept ? (byte)1 : (byte)0, BleConfiguration.MinConnectionEventLength, BleConfiguration.MaxConnectionEventLength)));
        }

        /// <summary>
        /// A null passkey sends no confirm frame at all. Otherwise the string is turned into a
        /// 128-bit value for the key-exchange confirm, with the accept flag set to 1.
        /// </summary>
        protected override void SendPasskey(String passkey)
        {
            if (null == passkey)
            {
                Log.InfoFormat("No passkey has been entered");
                return;
            }
            Central.Dongle.TransmitFrame(new Frame(
                MessageId.GAPC_BOND_CFM,
                new TaskId(TaskType.TASK_ID_APP),
                new TaskId(TaskType.TASK_ID_GAPC, (byte)Connection),
                new GapcBondCfm(
                    GapcBond.GAPC_TK_EXCH,
                    1,
                    new GapcBondCfmData(new GapSecKey(Utilities.GetByteArrayAsUInt128(passkey))))));
        }

        protected override void SendDisplayMatch(Boolean match)
        {
            // Only the accept flag answers a numeric comparison; the key field is left empty.
            Central.Dongle.TransmitFrame(new Frame(
                MessageId.GAPC_BOND_CFM,
                new TaskId(TaskType.TASK_ID_APP),
                new TaskId(TaskType.TASK_ID_GAPC, (byte)Connection),
                new GapcBondCfm(
                    GapcBond.GAPC_NC_EXCH,
                    match ? (byte)1 : (byte)0,
                    new GapcBondCfmData(new GapSecKey(new byte[16])))));
        }

        /// <summary>
        /// Compares by reference, so a re-created bond object for the same address also counts as a
        /// change. A removal makes the lookup return null, which raises the event with a null bond.
        /// </summary>
        private void UpdateBond()
        {
            Bond currentBond = ((BriraVo.Local.BondManager)base.Central.BondManager).LookupBond(Address);
            if (bond == currentBond)
                return;
            bond = currentBond;
            OnBondChanged(this, new BondChangedEventArgs(currentBond));
        }

        /// <summary>
        /// Dispose also removes these three handlers directly, so teardown does not depend on
        /// UnsubscribeAdapterDependentEvents having run.
        /// </summary>
        protected override void SubscribeAdapterDependentEvents()
        {
            Central.BondManager.BondAdded += BondManager_BondAdded;
            Central.BondManager.BondRemoved += BondManager_BondRemoved;
            Central.BondManager.BondUpdated += BondManager_BondUpdated;
        }

        protected override void UnsubscribeAdapterDependentEvents()
        {
            Central.BondManager.BondAdded -= BondManager_BondAdded;
            Central.BondManager.BondRemoved -= BondManager_BondRemoved;
            Central.BondManager.BondUpdated -= BondManager_BondUpdated;
        }

        /// <summary>
        /// Used after a failed connect and after a disconnect indication. Frame handling is
        /// detached first, so no further indication can refill the cleared values. The Disconnected
        /// state is raised last, so listeners see the properties already cleared.
        /// </summary>
        private void ResetConnectionProperties()
        {
            UnsubscribeFrameReceived();
            ClearServices();
            Connection = InvalidConnectionHandle;
            SetConnectionParameter(null);
            SetSecurity(null);
            SetDataLength(null);
            SetPhy(null);
            SetAttMtu(0);
            OnStateChanged(State.Disconnected);
        }

        /// <summary>
        /// Called each time a ConnectTask starts, so indications that arrive while the connect is
        /// running are already handled.
        /// </summary>
        private void SubscribeFrameReceived()
        {
            Central.Dongle.FrameReceived += Dongle_FrameReceived;
        }

        /// <summary>
        /// The dongle can be null here, for example during teardown, so the removal is skipped
        /// then.
        /// </summary>
        private void UnsubscribeFrameReceived()
        {
            var dongle = Central.Dongle;
            if (dongle != null)
                dongle.FrameReceived -= Dongle_FrameReceived;
        }
        
        /// <summary>
        /// Rates other than 1M and 2M throw, and because this runs inside Dongle_FrameReceived, the
        /// exception leaves that handler.
        /// </summary>
        private Phy GetPhyFromGapRate(GapRate rate)
        {
            switch (rate)
            {
                case GapRate.GAP_RATE_ANY:
                    throw new Exception("Phy ANY is not expected as phy");
                case GapRate.GAP_RATE_LE_1MBPS:
                    return BleLibrary.Remote.Phy.Le1Mbps;
                case GapRate.GAP_RATE_LE_2MBPS:
                    return BleLibrary.Remote.Phy.Le2Mbps;
                default:
                    throw new ArgumentOutOfRangeException("rate", rate, null);
            }
        }

        /// <summary>
        /// Drops ConnectionTaskBase tasks that belong to other peripherals. Tasks that do not
        /// derive from ConnectionTaskBase pass this check, and the type tests below decide whether
        /// they matter.
        /// </summary>
        private void TaskController_TaskStarted(object sender, TaskStartedEventArgs e)
        {
            ConnectionTaskBase typedTask = e.Task as ConnectionTaskBase;
            if (typedTask != null && typedTask.Connection != this)
                return;
            if (e.Task is ConnectTask)
            {
                SubscribeFrameReceived();
                OnStateChanged(State.Connecting);
            }
            // Moves to Disconnecting only from a connected or connecting state, so a disconnect on
            // an idle peripheral causes no state change.
            if (e.Task is DisconnectTask && State != State.Disconnected)
                OnStateChanged(State.Disconnecting);
        }

        /// <summary>
        /// Applies a finished task's results to this peripheral, using the same ownership filter as
        /// the start handler. More than one type block below could match a single task, and each
        /// block is tested in turn.
        /// </summary>
        private void TaskController_TaskCompleted(object sender, TaskCompletedEventArgs e)
        {
            ConnectionTaskBase typedTask = e.Task as ConnectionTaskBase;
            if (typedTask != null && typedTask.Connection != this)
                return;
            ConnectTask connectTask = e.Task as ConnectTask;
            if (connectTask != null)
            {
                if (e.Result == BleResult.Success)
                {
                    // On success the handle is stored before the defaults are set, so frames for
                    // the new link pass the filter in Dongle_FrameReceived.
                    Connection = connectTask.ConnectionHandle;
                    SetConnectionParameter(connectTask.ConnectionParameters);
                    SetSecurity(new SecuritySet(1, 1));
                    SetDataLength(new DataLengthSet(Constants.DataLengthDefault, Constants.DataLengthDefault));
                    SetPhy(new PhySet(BleLibrary.Remote.Phy.Le1Mbps, BleLibrary.Remote.Phy.Le1Mbps));
                    SetAttMtu(Constants.AttMtuDefault);
                    OnStateChanged(State.Connected);
                }
                else if (e.Result == BleResult.AlreadyConnected)
                {
                    Log.InfoFormat("The peripheral is already connected");
                    OnStateChanged(State.Connected);
                }
                else
                {
                    // The reset also detaches the frame handler that was attached when this
                    // ConnectTask started.
                    Log.Error(string.Format("Connect failed (Result:{0})", e.Result));
                    ResetConnectionProperties();
                }
                if (e.Result == BleResult.Success)
                    OnConnected(this, new ConnectedEventArgs());
                // Runs after every ConnectTask completion, whatever the result.
                Central.OnTaskStarted();
            }

            DisconnectTask disconnectTask = e.Task as DisconnectTask;
            // A failed disconnect is only logged. The state is reset only by a GAPC_DISCONNECT_IND
            // frame.
            if ((disconnectTask != null) && (e.Result != BleResult.Success))
                Log.Error(string.Format("Disconnect failed (Result:{0})", e.Result));

            DiscoverServices getServicesTask = e.Task as DiscoverServices;
            if (getServicesTask != null)
            {
                // On failure the previously discovered services are kept. On success they are
                // fully replaced, not merged.
                if (e.Result == BleResult.Success)
                {
                    ClearServices();
                    SetServices(getServicesTask.Services);
                }
            }
            AuthenticateTask authenticateTask = e.Task as AuthenticateTask;
            if (null != authenticateTask)
            {
                // Security is updated only on success, but the encrypted event is raised for every
                // result so waiting subscribers always get an answer.
                if (e.Result == BleResult.Success)
                    SetSecurity(Utilities.CreateSecuritySet(true, authenticateTask.Auth));
                OnEncrypted(this, new EncryptedEventArgs(e.Result));
            }
            EncryptTask encryptTask = e.Task as EncryptTask;
            if (encryptTask != null)
            {
                // An EncryptTask ends by reporting through the same encrypted event as
                // AuthenticateTask, so subscribers see one kind of result for both.
                if (e.Result == BleResult.Success)
                    SetSecurity(Utilities.CreateSecuritySet(true, encryptTask.Auth));
                OnEncrypted(this, new EncryptedEventArgs(e.Result));
            }
        }

        /// <summary>
        /// Raises the base passkey-display event; passkey and confirm reach subscribers unchanged.
        /// </summary>
        internal void DisplayPassword(String passkey, Boolean confirm)
        {
            OnPasskeyDisplay(this, new AuthenticationPasskeyDisplayEventArgs(passkey, confirm));
        }

        /// <summary>
        /// Raises the base passkey-entry event; the entered value is sent back to the controller by
        /// SendPasskey.
        /// </summary>
        internal void RequestPassword()
        {
            OnPasskeyEntry(this, new AuthenticationPasskeyEntryEventArgs());
        }

        /// <summary>
        /// Raises the base event that tells subscribers the passkey step is over.
        /// </summary>
        internal void RequestPasswordComplete()
        {
            OnPasskeyComplete(this, new AuthenticationPasskeyCompleteEventArgs());
        }

        /// <summary>
        /// All three bond events trigger a full lookup. Events about other addresses raise nothing,
        /// because UpdateBond finds the same object again.
        /// </summary>
        private void BondManager_BondAdded(object sender, BondAddedEventArgs e)
        {
            UpdateBond();
        }

        private void BondManager_BondRemoved(object sender, BondRemovedEventArgs e)
        {
            UpdateBond();
        }

        private void BondManager_BondUpdated(object sender, BondUpdatedEventArgs e)
        {
            UpdateBond();
        }

        /// <summary>
        /// Drops GAPC frames from other connection instances. Frames from other task types pass
        /// this check, so the disconnect case checks the handle again.
        /// </summary>
        private void Dongle_FrameReceived(object sender, FrameReceivedEventArgs e)
        {
            if ((e.Frame.SourceTask.Type == TaskType.TASK_ID_GAPC)
                && (e.Frame.SourceTask.Instance != Connection))
                return;

            switch (e.Frame.Id)
            {
                case MessageId.GAPC_DISCONNECT_IND:
                    GapcDisconnectInd disconnectInd = e.Frame.ParameterObject as GapcDisconnectInd;
                    if (disconnectInd == null)
                        throw new Exception(string.Format("Unexpected object type for message {0}", e.Frame.Id));
                    // The state is read before ResetConnectionProperties sets Disconnected, so the
                    // default case can still tell whether the host started the disconnect.
                    State state = State;
                    if (disconnectInd.Conhdl != Connection)
                        return;
                    Log.Info(string.Format("Peripheral disconnected (Connection: 0x{0:X2} Reason: 0x{1:X2})",
                        disconnectInd.Conhdl, disconnectInd.Reason));
                    ResetConnectionProperties();
                    DisconnectReason reason;
                    // Listed reason codes map directly. Any other code falls back on the saved
                    // state: a peripheral that was Disconnecting reports RequestedByHost, and
                    // every other state reports RequestedByPeripheral.
                    switch (disconnectInd.Reason)
                    {
                        case (byte) 0x08:
                            reason = DisconnectReason.LinkLossTimeout;
                            break;
                        case (byte)0x16:
                            reason = DisconnectReason.RequestedByHost;
                            break;
                        case (byte) 0x13:
                            reason = DisconnectReason.RequestedByPeripheral;
                            break;
                        case (byte) 0x22:
                            reason = DisconnectReason.LinkLayerResponseTimeout;
                            break;
                        case (byte) 0x3b:
                            reason = DisconnectReason.ConnectionParametersRejected;
                            break;
                        case (byte) 0x3d:
                            reason = DisconnectReason.Teardown;
                            break;
                        case (byte) 0x3e:
                            reason = DisconnectReason.ConnectionFailed;
                            break;
                        default:
                            reason = state == State.Disconnecting ? DisconnectReason.RequestedByHost : DisconnectReason.RequestedByPeripheral;
                            break;
                    }
                    OnDisconnected(this, new DisconnectedEventArgs(reason));
                    break;
                case MessageId.GAPC_PARAM_UPDATE_REQ_IND:
                    GapcParamUpdateReqInd paramUpdateReqInd = e.Frame.ParameterObject as GapcParamUpdateReqInd;
                    if (paramUpdateReqInd == null)
                        throw new Exception(string.Format("Unexpected object type for message {0}", e.Frame.Id));
                    // The request is passed to subscribers with its raw values; no confirm frame
                    // is sent from here.
                    OnParameterChangeRequested(new ParameterChangeRequest(paramUpdateReqInd.IntvMin,
                        paramUpdateReqInd.IntvMax,
                        paramUpdateReqInd.Latency,
                        paramUpdateReqInd.TimeOut));
                    break;
                case MessageId.GAPC_PARAM_UPDATED_IND:
                    GapcParamUpdatedInd paramUpdatedInd = e.Frame.ParameterObject as GapcParamUpdatedInd;
                    if (paramUpdatedInd == null)
                        throw new Exception(string.Format("Unexpected object type for message {0}", e.Frame.Id));
                    // The log converts units, while the stored set keeps raw values. For example,
                    // ConInterval 24 is logged as 30 ms and SupTo 400 as 4000 ms.
                    Log.Info(
                        string.Format(
                            "Connection parameter update (Connection:0x{0:X2} Interval:{1}ms Latency:{2} Timeout:{3}ms)",
                            Connection, paramUpdatedInd.ConInterval*1.25f, paramUpdatedInd.ConLatency,
                            paramUpdatedInd.SupTo*10));
                    SetConnectionParameter(new ParameterSet(paramUpdatedInd.ConInterval, paramUpdatedInd.ConLatency, paramUpdatedInd.SupTo));
                    break;
                case MessageId.GAPC_LE_PKT_SIZE_IND:
                    GapcLePktSizeInd lePktSizeInd = e.Frame.ParameterObject as GapcLePktSizeInd;
                    if (lePktSizeInd == null)
                        throw new Exception(string.Format("Unexpected object type for message {0}", e.Frame.Id));
                    // The set takes RX before TX, while the log line below prints TX first.
                    var dataLength = new DataLengthSet(lePktSizeInd.MaxRxOctets, lePktSizeInd.MaxTxOctets);
                    Log.Info(
                        string.Format(
                            "Connection data length update (Connection:0x{0:X2} TX:{1}Bytes,{2}us RX:{3}Bytes,{4}us)",
                            Connection, lePktSizeInd.MaxTxOctets, lePktSizeInd.MaxTxTime, lePktSizeInd.MaxRxOctets,
                            lePktSizeInd.MaxRxTime));
                    SetDataLength(dataLength);
                    break;
                case MessageId.GATTC_MTU_CHANGED_IND:
                    GattcMtuChangedInd gattcMtuChangedInd = e.Frame.ParameterObject as GattcMtuChangedInd;
                    if (gattcMtuChangedInd == null)
                        throw new Exception(string.Format("Unexpected object type for message {0}", e.Frame.Id));
                    Log.Info(string.Format("ATT MTU exchanged (Connection:0x{0:X2} MTU:{1})", Connection, gattcMtuChangedInd.Mtu));
                    SetAttMtu(gattcMtuChangedInd.Mtu);
                    break;
                case MessageId.GAPC_LE_PHY_IND:
                    GapcLePhyInd leChPhyValInd = e.Frame.ParameterObject as GapcLePhyInd;
                    if (null == leChPhyValInd)
                        throw new Exception(string.Format("Unexpected object type for message {0}", e.Frame.Id));
                    // PhySet also takes RX before TX. The RX rate is mapped first, so an unmapped
                    // RX rate throws before the TX rate is checked.
                    var phy = new PhySet(GetPhyFromGapRate(leChPhyValInd.RxRate), GetPhyFromGapRate(leChPhyValInd.TxRate));
                    Log.Info(string.Format("Connection phy update (Connection:0x{0:X2} TX:{1} RX:{2})", Connection, leChPhyValInd.TxRate, leChPhyValInd.RxRate));
                    SetPhy(phy);
                    break;
            }
        }

        /// <summary>
        /// Detaches the frame, task controller and bond-manager handlers. Clearing taskController
        /// means a later TaskController read would fetch and attach the controller again.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                UnsubscribeFrameReceived();
                if (taskController != null)
                {
                    taskController.TaskStarted -= TaskController_TaskStarted;
                    taskController.TaskCompleted -= TaskController_TaskCompleted;
                    taskController = null;
                }
                Central.BondManager.BondAdded -= BondManager_BondAdded;
                Central.BondManager.BondRemoved -= BondManager_BondRemoved;
                Central.BondManager.BondUpdated -= BondManager_BondUpdated;
            }
            base.Dispose(disposing);
        }
    }
}
