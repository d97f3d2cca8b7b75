using System;
using System.Threading;
using System.Threading.Tasks;
using Talralor.Bluetooth.Adapter;
using Talralor.Bluetooth.Core;
using Talralor.Bluetooth.Core.Gap;
using Talralor.Bluetooth.Core.Hci;
using Talralor.Bluetooth.Core.Smp;
using Talralor.Bluetooth.Connectivity.S132v7;
using Talralor.Bluetooth.Connectivity.S132v7.Gap;
using Talralor.Bluetooth.Connectivity.S132v7.Gattc;
using Talralor.Bluetooth.Connectivity.S132v7.Gatts;
using Talralor.DotNETLibrary.Log;

namespace Talralor.Bluetooth.Connectivity.Adapter.S132v7
{
    /// <summary>
    /// One link of the softdevice (the IConnection of this adapter). Every procedure is a softdevice
    /// command followed by the event that completes it; the events of this connection handle are
    /// taken from Softdevice.EventReceived once the adapter has listed the connection (StartEventHandling).
    /// The softdevice's serialization carries no L2CAP commands, so credit-based channels are not
    /// supported here.
    /// </summary>
    internal sealed class BleConnection : IConnection, IDisposable
    {
        private readonly ushort handle;
        private readonly BluetoothAddress address;
        private readonly Role role;
        private readonly Adapter adapter;
        private readonly Gattc gattc;
        private readonly ILog log;
        private readonly object syncRoot = new object();
        private readonly ManualResetEvent disconnectedEvent = new ManualResetEvent(false);
        private HciErrorCode disconnectReason;
        private bool started;
        private bool disposed;

        private ConnectionParameter parameter;
        private ConnectionSecurity security = new ConnectionSecurity(1, 1);
        private ConnectionDataLength dataLength = new ConnectionDataLength();
        private int attMtu = 23;
        private ConnectionPhys phys = new ConnectionPhys(Phy.OneMbps, Phy.OneMbps);

        /// <summary>
        /// Keys exchanged in the running pairing; the softdevice reports the peer's in AUTH_STATUS.
        /// </summary>
        private BleGapSecKeyset keyset;

        internal BleConnection(Adapter adapter, ushort handle, Role role, BluetoothAddress address, ConnectionParameter parameter)
        {
            this.adapter = adapter;
            this.handle = handle;
            this.role = role;
            this.address = address;
            this.parameter = parameter;
            this.log = LogManager.GetLogger(string.Format("Talralor.Bluetooth.Connectivity.Adapter.S132v7.BleConnection({0}, {1})", address, role));
            this.gattc = new Gattc(this);
        }

        #region IConnection properties

        public bool IsDisconnected { get; private set; }
        public ushort Handle { get { return this.handle; } }
        public BluetoothAddress Address { get { return this.address; } }
        public Role Role { get { return this.role; } }
        public ConnectionParameter Parameter { get { return this.parameter; } }
        public ConnectionSecurity Security { get { return this.security; } }
        public ConnectionDataLength DataLength { get { return this.dataLength; } }
        public int AttMtu { get { return this.attMtu; } }
        public ConnectionPhys Phys { get { return this.phys; } }
        public IGattc Gattc { get { return this.gattc; } }
        public IAdapter Adapter { get { return this.adapter; } }
        public ILog Log { get { return this.log; } }

        /// <summary>
        /// Held by the GATT client for a whole procedure, so request/response pairs never interleave.
        /// </summary>
        internal object SyncRoot { get { return this.syncRoot; } }

        private ISoftdevice Softdevice { get { return this.adapter.Softdevice; } }

        #endregion

        #region IConnection events

        public event EventHandler<ConnectionParameterUpdatedEventArgs> ParameterUpdated;
        public event EventHandler<ConnectionParameterUpdateRequestEventArgs> ParameterUpdateRequest;
        public event EventHandler<ConnectionRemoteParameterUpdateRequestEventArgs> RemoteParameterUpdateRequest;
        public event EventHandler<ConnectionSecurityUpdatedEventArgs> SecurityUpdated;
        public event EventHandler<ConnectionDataLengthUpdatedEventArgs> DataLengthUpdated;
        public event EventHandler<AttMtuUpdatedEventArgs> AttMtuUpdated;
        public event EventHandler<ConnectionPhysUpdatedEventArgs> PhysUpdated;
        public event EventHandler<AuthenticationParameterRequestEventArgs> AuthenticationParameterRequest;
        public event EventHandler<AuthenticationPasskeyDisplayEventArgs> AuthenticationPasskeyDisplay;
        public event EventHandler<AuthenticationPasskeyEntryEventArgs> AuthenticationPasskeyEntry;
        public event EventHandler<AuthenticationPasskeyCompleteEventArgs> AuthenticationPasskeyComplete;
        public event EventHandler<AuthenticationStatusEventArgs> AuthenticationStatus;
        public event EventHandler<SecurityRequestEventArgs> SecurityRequest;
        public event EventHandler<LeCreditBasedConnectionRequestEventArgs> LeCreditBasedConnectionRequest;
        public event EventHandler<LeCreditBasedConnectionCreditsReceivedEventArgs> LeCreditBasedConnectionCreditsReceived;
        public event EventHandler<LeCreditBasedConnectionClosedEventArgs> LeCreditBasedConnectionClosed;
        public event EventHandler<LeCreditBasedConnectionRxEventArgs> LeCreditBasedConnectionRx;

        #endregion

        #region Helpers the GATT classes use

        /// <summary>
        /// Starts taking this handle's softdevice events; the adapter calls it once the connection
        /// is listed and Connected has been raised.
        /// </summary>
        internal void StartEventHandling()
        {
            lock (this.syncRoot)
            {
                if (this.started)
                {
                    return;
                }
                this.started = true;
            }
            this.Softdevice.EventReceived += this.HandleSoftdeviceEvent;
        }

        /// <summary>
        /// Runs the command and waits for the event of this connection that completes it. A
        /// disconnect ends the wait with ConnectionLostException, the token with
        /// OperationCanceledException.
        /// </summary>
        internal T WaitForEventToConfirm<T>(Action command, BleEventId eventId, CancellationToken cancellationToken, int timeout = Timeout.Infinite) where T : BleEvent
        {
            T received = null;
            ManualResetEvent receivedEvent = new ManualResetEvent(false);
            EventHandler<BleEventReceivedEventArgs> handler = (sender, e) =>
            {
                BleConnEvt connEvt = e.Event as BleConnEvt;
                if (e.Event.EventId == eventId && connEvt != null && connEvt.ConnectionHandle == this.handle && e.Event is T)
                {
                    received = (T)e.Event;
                    receivedEvent.Set();
                }
            };
            this.CheckConnected();
            this.Softdevice.EventReceived += handler;
            try
            {
                command();
                int index = WaitHandle.WaitAny(new WaitHandle[] { receivedEvent, this.disconnectedEvent, cancellationToken.WaitHandle }, timeout);
                if (index == 0)
                {
                    return received;
                }
                if (index == 1)
                {
                    throw new ConnectionLostException(this.disconnectReason);
                }
                if (index == 2)
                {
                    throw new OperationCanceledException(cancellationToken);
                }
                throw new TimeoutException(string.Format("No {0} received (Timeout)", eventId));
            }
            finally
            {
                this.Softdevice.EventReceived -= handler;
            }
        }

        /// <summary>
        /// Runs the command and blocks until the completing event arrives.
        /// </summary>
        internal T BlockingTask<T>(Action command, BleEventId eventId, CancellationToken cancellationToken) where T : BleEvent
        {
            return this.WaitForEventToConfirm<T>(command, eventId, cancellationToken);
        }

        /// <summary>
        /// Raises the event on the calling thread; a handler's exception is logged.
        /// </summary>
        internal void InvokeEventOnCallerThread<T>(EventHandler<T> handler, object sender, T args)
        {
            if (handler == null)
            {
                return;
            }
            try
            {
                handler(sender, args);
            }
            catch (Exception e)
            {
                this.Log.Error("Exception in event handler", e);
            }
        }

        private void Raise<T>(EventHandler<T> handler, T args)
        {
            this.adapter.RaiseEvent(handler, this, args);
        }

        private void CheckConnected()
        {
            if (this.disposed)
            {
                throw new ConnectionClosedException();
            }
            if (this.IsDisconnected)
            {
                throw new ConnectionLostException(this.disconnectReason);
            }
        }

        private static void Check(string command, Result result)
        {
            if (result != Result.Success)
            {
                throw new SoftdeviceException(command, result);
            }
        }

        private static Task Run(Action action)
        {
            return Task.Run(action);
        }

        #endregion

        #region Link maintenance

        public void UpdateParameters(int minInterval, int maxInterval, int slaveLatency, int supervisionTimeout, int timeout = 1000, CancellationToken cancellationToken = new CancellationToken())
        {
            BleGapEvtConnParamUpdate update = this.WaitForEventToConfirm<BleGapEvtConnParamUpdate>(
                () => Check("BleGapConnParamUpdate", this.Softdevice.BleGapConnParamUpdate(this.handle, new BleGapConnParams(minInterval, maxInterval, slaveLatency, supervisionTimeout))),
                BleEventId.BLE_GAP_EVT_CONN_PARAM_UPDATE, cancellationToken, timeout);
            this.ApplyParameter(update.ConnectionParameter);
        }

        public Task UpdateParametersAsync(int minInterval, int maxInterval, int slaveLatency, int supervisionTimeout, int timeout = 1000, CancellationToken cancellationToken = new CancellationToken())
        {
            return Run(() => this.UpdateParameters(minInterval, maxInterval, slaveLatency, supervisionTimeout, timeout, cancellationToken));
        }

        /// <summary>
        /// The softdevice answers L2CAP parameter update requests itself (it reports them as
        /// CONN_PARAM_UPDATE_REQUEST); an accepted request is applied with the requested values.
        /// </summary>
        public void ParameterUpdateRequestReply(byte identifier, bool accept)
        {
            ConnectionParameterUpdateRequestEventArgs request = this.pendingParameterRequest;
            this.pendingParameterRequest = null;
            if (accept && request != null)
            {
                this.RemoteParameterUpdateRequestAccept(request.MinInterval, request.MaxInterval, request.SlaveLatency, request.SupervisionTimeout);
            }
            else if (!accept)
            {
                this.RemoteParameterUpdateRequestReject(HciErrorCode.UnacceptableConnectionParameters);
            }
        }

        private ConnectionParameterUpdateRequestEventArgs pendingParameterRequest;

        public void RemoteParameterUpdateRequestAccept(int minInterval, int maxInterval, int slaveLatency, int supervisionTimeout)
        {
            this.CheckConnected();
            Check("BleGapConnParamUpdate", this.Softdevice.BleGapConnParamUpdate(this.handle, new BleGapConnParams(minInterval, maxInterval, slaveLatency, supervisionTimeout)));
        }

        /// <summary>
        /// A central rejects a request by passing no parameters to sd_ble_gap_conn_param_update.
        /// </summary>
        public void RemoteParameterUpdateRequestReject(HciErrorCode reason)
        {
            this.CheckConnected();
            Check("BleGapConnParamUpdate", this.Softdevice.BleGapConnParamUpdate(this.handle, null));
        }

        public void UpdateDataLength(int maxTxOctets, int timeout = 1000, CancellationToken cancellationToken = new CancellationToken())
        {
            BleGapDataLengthParams parameters = new BleGapDataLengthParams
            {
                MaxTxOctets = (ushort)maxTxOctets,
                MaxRxOctets = (ushort)maxTxOctets
            };
            BleGapEvtDataLengthUpdate update = this.WaitForEventToConfirm<BleGapEvtDataLengthUpdate>(
                () => Check("BleGapDataLengthUpdate", this.Softdevice.BleGapDataLengthUpdate(this.handle, parameters, null)),
                BleEventId.BLE_GAP_EVT_DATA_LENGTH_UPDATE, cancellationToken, timeout);
            this.ApplyDataLength(update.EffectiveParams);
        }

        public Task UpdateDataLengthAsync(int maxTxOctets, int timeout = 1000, CancellationToken cancellationToken = new CancellationToken())
        {
            return Run(() => this.UpdateDataLength(maxTxOctets, timeout, cancellationToken));
        }

        public int ExchangeAttMtu(int clientRxMtu, int timeout = 1000, CancellationToken cancellationToken = new CancellationToken())
        {
            BleGattcEvtExchangeMtuRsp response = this.WaitForEventToConfirm<BleGattcEvtExchangeMtuRsp>(
                () => Check("BleGattcExchangeMtuRequest", this.Softdevice.BleGattcExchangeMtuRequest(this.handle, (ushort)clientRxMtu)),
                BleEventId.BLE_GATTC_EVT_EXCHANGE_MTU_RSP, cancellationToken, timeout);
            // The ATT MTU is the smaller of both sides' receive MTUs.
            this.ApplyAttMtu(Math.Min(clientRxMtu, response.ServerRxMtu));
            return this.attMtu;
        }

        public Task<int> ExchangeAttMtuAsync(int clientRxMtu, int timeout = 1000, CancellationToken cancellationToken = new CancellationToken())
        {
            return Task.Run(() => this.ExchangeAttMtu(clientRxMtu, timeout, cancellationToken));
        }

        public void UpdatePhys(Phy rxPhy, Phy txPhy, int timeout = 1000, CancellationToken cancellationToken = new CancellationToken())
        {
            BleGapPhys request = new BleGapPhys(ToBleGapPhys(txPhy), ToBleGapPhys(rxPhy));
            BleGapEvtPhyUpdate update = this.WaitForEventToConfirm<BleGapEvtPhyUpdate>(
                () => Check("BleGapPhyUpdate", this.Softdevice.BleGapPhyUpdate(this.handle, request)),
                BleEventId.BLE_GAP_EVT_PHY_UPDATE, cancellationToken, timeout);
            if (update.Status != HciErrorCode.Success)
            {
                throw new Exception(string.Format("PHY update failed ({0})", update.Status));
            }
            this.ApplyPhys(update.RxPhys, update.TxPhys);
        }

        public Task UpdatePhysAsync(Phy rxPhy, Phy txPhy, int timeout = 1000, CancellationToken cancellationToken = new CancellationToken())
        {
            return Run(() => this.UpdatePhys(rxPhy, txPhy, timeout, cancellationToken));
        }

        /// <summary>
        /// The adapter starts RSSI reporting when it acknowledges the link, so the last value can
        /// be read at once.
        /// </summary>
        public sbyte ReadRssi(int timeout = 1000, CancellationToken cancellationToken = new CancellationToken())
        {
            this.CheckConnected();
            sbyte rssi;
            byte channel;
            Check("BleGapRssiGet", this.Softdevice.BleGapRssiGet(this.handle, out rssi, out channel));
            return rssi;
        }

        public Task<sbyte> ReadRssiAsync(int timeout = 1000, CancellationToken cancellationToken = new CancellationToken())
        {
            return Task.Run(() => this.ReadRssi(timeout, cancellationToken));
        }

        #endregion

        #region Pairing and encryption

        public void Authenticate(bool bond, bool mitm, bool lesc, IoCapabilities ioCaps, CancellationToken cancellationToken = new CancellationToken())
        {
            BleGapSecParams parameters = this.CreateSecParams(bond, mitm, lesc, ioCaps);
            BleGapEvtAuthStatus status = this.WaitForEventToConfirm<BleGapEvtAuthStatus>(
                () =>
                {
                    this.pendingParameters = parameters;
                    Check("BleGapAuthenticate", this.Softdevice.BleGapAuthenticate(this.handle, parameters));
                },
                BleEventId.BLE_GAP_EVT_AUTH_STATUS, cancellationToken);
            if (status.AuthStatus != BleGapSecStatus.BLE_GAP_SEC_STATUS_SUCCESS)
            {
                throw new Exception(string.Format("Authentication failed ({0})", status.AuthStatus));
            }
        }

        public Task AuthenticateAsync(bool bond, bool mitm, bool lesc, IoCapabilities ioCaps, CancellationToken cancellationToken = new CancellationToken())
        {
            return Run(() => this.Authenticate(bond, mitm, lesc, ioCaps, cancellationToken));
        }

        /// <summary>
        /// Parameters of a pairing started here; the central replies to the softdevice's
        /// SEC_PARAMS_REQUEST with them.
        /// </summary>
        private BleGapSecParams pendingParameters;

        public void AuthenticationParameterReply(bool bond, bool mitm, bool lesc, IoCapabilities ioCaps)
        {
            this.CheckConnected();
            this.SecParamsReply(BleGapSecStatus.BLE_GAP_SEC_STATUS_SUCCESS, this.CreateSecParams(bond, mitm, lesc, ioCaps));
        }

        public void AuthenticationParameterReply(SmpPairingFailedReason reason)
        {
            this.CheckConnected();
            // The softdevice's SMP failure statuses are 0x80 plus the SMP reason code.
            Check("BleGapSecParamsReply", this.Softdevice.BleGapSecParamsReply(this.handle, (BleGapSecStatus)(0x80 | (int)reason), null, null));
        }

        public void AuthenticationPasskeyEntryReply(string passkey)
        {
            this.CheckConnected();
            Check("BleGapAuthKeyReply", this.Softdevice.BleGapAuthKeyReply(this.handle, BleGapAuthKeyType.BLE_GAP_AUTH_KEY_TYPE_PASSKEY, System.Text.Encoding.ASCII.GetBytes(passkey.PadLeft(6, '0'))));
        }

        /// <summary>
        /// Numeric comparison: a match is confirmed with the passkey key type and no key, a
        /// mismatch with key type none.
        /// </summary>
        public void AuthenticationDisplayMatchReply(bool match)
        {
            this.CheckConnected();
            Check("BleGapAuthKeyReply", this.Softdevice.BleGapAuthKeyReply(this.handle,
                match ? BleGapAuthKeyType.BLE_GAP_AUTH_KEY_TYPE_PASSKEY : BleGapAuthKeyType.BLE_GAP_AUTH_KEY_TYPE_NONE, null));
        }

        public void Encrypt(EncKey encryptionKey, CancellationToken cancellationToken = new CancellationToken())
        {
            if (encryptionKey == null)
            {
                throw new ArgumentNullException("encryptionKey");
            }
            BleGapMasterId masterId = new BleGapMasterId(
                (ushort)(encryptionKey.MasterIdentification.Ediv[0] | (encryptionKey.MasterIdentification.Ediv[1] << 8)),
                encryptionKey.MasterIdentification.Rand);
            BleGapEncInfo encInfo = new BleGapEncInfo(encryptionKey.EncInfo.LongTermKey, encryptionKey.EncInfo.Auth, encryptionKey.EncInfo.Lesc);
            this.WaitForEventToConfirm<BleGapEvtConnSecUpdate>(
                () => Check("BleGapEncrypt", this.Softdevice.BleGapEncrypt(this.handle, masterId, encInfo)),
                BleEventId.BLE_GAP_EVT_CONN_SEC_UPDATE, cancellationToken);
        }

        public Task EncryptAsync(EncKey encryptionKey, CancellationToken cancellationToken = new CancellationToken())
        {
            return Run(() => this.Encrypt(encryptionKey, cancellationToken));
        }

        /// <summary>
        /// In the peripheral role sd_ble_gap_authenticate sends a Security Request; the central's
        /// pairing then ends in AUTH_STATUS.
        /// </summary>
        public void RequestSecurity(bool bond, bool mitm, bool lesc, CancellationToken cancellationToken = new CancellationToken())
        {
            this.Authenticate(bond, mitm, lesc, IoCapabilities.NoInputNoOutput, cancellationToken);
        }

        public Task RequestSecurityAsync(bool bond, bool mitm, bool lesc, CancellationToken cancellationToken = new CancellationToken())
        {
            return Run(() => this.RequestSecurity(bond, mitm, lesc, cancellationToken));
        }

        private BleGapSecParams CreateSecParams(bool bond, bool mitm, bool lesc, IoCapabilities ioCaps)
        {
            return new BleGapSecParams
            {
                Bond = bond,
                Mitm = mitm,
                Lesc = lesc,
                IoCaps = (BleGapIoCaps)(int)ioCaps,
                MinKeySize = (byte)Configuration.MinKeySize,
                MaxKeySize = (byte)Configuration.MaxKeySize,
                KdistOwn = new BleGapSecKdist(bond, bond, false, false),
                KdistPeer = new BleGapSecKdist(bond, bond, false, false)
            };
        }

        /// <summary>
        /// Replies with the parameters (a central sends none: they went out with authenticate)
        /// and a keyset for the keys to exchange, with the adapter's LESC public key.
        /// </summary>
        private void SecParamsReply(BleGapSecStatus status, BleGapSecParams parameters)
        {
            this.keyset = new BleGapSecKeyset();
            this.keyset.KeysOwn.Pk = this.adapter.LescPublicKey;
            Check("BleGapSecParamsReply", this.Softdevice.BleGapSecParamsReply(this.handle, status,
                this.role == Role.Central ? null : parameters, this.keyset));
        }

        #endregion

        #region LE credit-based channels

        private static NotSupportedException NoL2cap()
        {
            return new NotSupportedException("LE credit-based channels are not supported by the S132v7 softdevice serialization.");
        }

        public ushort LeCreditBasedConnectionSetup(ushort lePsm, ushort mtu, ushort mps, ushort initialCredits, int timeout = 1000, CancellationToken cancellationToken = new CancellationToken())
        {
            throw NoL2cap();
        }

        public Task<ushort> LeCreditBasedConnectionSetupAsync(ushort lePsm, ushort mtu, ushort mps, ushort initialCredits, int timeout = 1000, CancellationToken cancellationToken = new CancellationToken())
        {
            throw NoL2cap();
        }

        public void LeCreditBasedConnectionCredits(ushort cid, ushort credits, int timeout = 1000, CancellationToken cancellationToken = new CancellationToken())
        {
            throw NoL2cap();
        }

        public Task LeCreditBasedConnectionCreditsAsync(ushort cid, ushort credits, int timeout = 1000, CancellationToken cancellationToken = new CancellationToken())
        {
            throw NoL2cap();
        }

        public void LeCreditBasedConnectionClose(ushort cid, int timeout = 1000, CancellationToken cancellationToken = new CancellationToken())
        {
            throw NoL2cap();
        }

        public Task LeCreditBasedConnectionCloseAsync(ushort cid, int timeout = 1000, CancellationToken cancellationToken = new CancellationToken())
        {
            throw NoL2cap();
        }

        public void LeCreditBasedConnectionTx(ushort cid, byte[] data, int timeout = 1000, CancellationToken cancellationToken = new CancellationToken())
        {
            throw NoL2cap();
        }

        public Task LeCreditBasedConnectionTxAsync(ushort cid, byte[] data, int timeout = 1000, CancellationToken cancellationToken = new CancellationToken())
        {
            throw NoL2cap();
        }

        public void LeCreditBasedConnectionRequestAccept(byte identifier, ushort cid, ushort mtu, ushort mps, ushort initialCredits)
        {
            throw NoL2cap();
        }

        public void LeCreditBasedConnectionRequestReject(byte identifier, ushort cid, LeCreditBasedConnectionResponseResult result)
        {
            throw NoL2cap();
        }

        #endregion

        #region Softdevice events

        private void HandleSoftdeviceEvent(object sender, BleEventReceivedEventArgs e)
        {
            BleConnEvt connEvt = e.Event as BleConnEvt;
            if (connEvt == null || connEvt.ConnectionHandle != this.handle)
            {
                return;
            }
            try
            {
                this.HandleEvent(e.Event);
            }
            catch (Exception ex)
            {
                this.Log.Error(string.Format("Handling {0} failed", e.Event.EventId), ex);
            }
        }

        private void HandleEvent(BleEvent bleEvent)
        {
            switch (bleEvent.EventId)
            {
                case BleEventId.BLE_GAP_EVT_DISCONNECTED:
                    this.disconnectReason = ((BleGapEvtDisconnected)bleEvent).Reason;
                    this.IsDisconnected = true;
                    this.disconnectedEvent.Set();
                    break;
                case BleEventId.BLE_GAP_EVT_CONN_PARAM_UPDATE:
                    this.ApplyParameter(((BleGapEvtConnParamUpdate)bleEvent).ConnectionParameter);
                    break;
                case BleEventId.BLE_GAP_EVT_CONN_PARAM_UPDATE_REQUEST:
                {
                    BleGapConnParams p = ((BleGapEvtConnParamUpdateRequest)bleEvent).ConnectionParameter;
                    this.pendingParameterRequest = new ConnectionParameterUpdateRequestEventArgs(0, p.MinInterval, p.MaxInterval, p.SlaveLatency, p.SupervisionTimeout);
                    this.Raise(this.ParameterUpdateRequest, this.pendingParameterRequest);
                    this.Raise(this.RemoteParameterUpdateRequest, new ConnectionRemoteParameterUpdateRequestEventArgs(p.MinInterval, p.MaxInterval, p.SlaveLatency, p.SupervisionTimeout));
                    break;
                }
                case BleEventId.BLE_GAP_EVT_DATA_LENGTH_UPDATE:
                    this.ApplyDataLength(((BleGapEvtDataLengthUpdate)bleEvent).EffectiveParams);
                    break;
                case BleEventId.BLE_GAP_EVT_DATA_LENGTH_UPDATE_REQUEST:
                    // Let the softdevice choose the largest values it supports.
                    this.Softdevice.BleGapDataLengthUpdate(this.handle, null, null);
                    break;
                case BleEventId.BLE_GAP_EVT_PHY_UPDATE:
                {
                    BleGapEvtPhyUpdate update = (BleGapEvtPhyUpdate)bleEvent;
                    if (update.Status == HciErrorCode.Success)
                    {
                        this.ApplyPhys(update.RxPhys, update.TxPhys);
                    }
                    break;
                }
                case BleEventId.BLE_GAP_EVT_PHY_UPDATE_REQUEST:
                    // Follow the peer's preference (automatic choice).
                    this.Softdevice.BleGapPhyUpdate(this.handle, new BleGapPhys(BleGapPhy.BLE_GAP_PHY_AUTO, BleGapPhy.BLE_GAP_PHY_AUTO));
                    break;
                case BleEventId.BLE_GATTS_EVT_EXCHANGE_MTU_REQUEST:
                {
                    ushort clientRxMtu = ((BleGattsEvtExchangeMtuRequest)bleEvent).ClientRxMtu;
                    this.Softdevice.BleGattsExchangeMtuReply(this.handle, Configuration.MaxAttMtu);
                    this.ApplyAttMtu(Math.Min(clientRxMtu, (int)Configuration.MaxAttMtu));
                    break;
                }
                case BleEventId.BLE_GATTS_EVT_SYS_ATTR_MISSING:
                    this.Softdevice.BleGattsSysAttrSet(this.handle, null, 0);
                    break;
                case BleEventId.BLE_GAP_EVT_SEC_PARAMS_REQUEST:
                {
                    BleGapSecParams peer = ((BleGapEvtSecParamsRequest)bleEvent).PeerParameter;
                    if (this.role == Role.Central || this.pendingParameters != null)
                    {
                        BleGapSecParams own = this.pendingParameters ?? peer;
                        this.pendingParameters = null;
                        this.SecParamsReply(BleGapSecStatus.BLE_GAP_SEC_STATUS_SUCCESS, own);
                    }
                    else
                    {
                        this.Raise(this.AuthenticationParameterRequest, new AuthenticationParameterRequestEventArgs(peer.Bond, peer.Mitm, peer.Lesc, (IoCapabilities)(int)peer.IoCaps));
                    }
                    break;
                }
                case BleEventId.BLE_GAP_EVT_SEC_REQUEST:
                {
                    BleGapEvtSecRequest request = (BleGapEvtSecRequest)bleEvent;
                    this.Raise(this.SecurityRequest, new SecurityRequestEventArgs(request.Bond, request.Mitm, request.Lesc));
                    break;
                }
                case BleEventId.BLE_GAP_EVT_PASSKEY_DISPLAY:
                {
                    BleGapEvtPasskeyDisplay display = (BleGapEvtPasskeyDisplay)bleEvent;
                    this.Raise(this.AuthenticationPasskeyDisplay, new AuthenticationPasskeyDisplayEventArgs(System.Text.Encoding.ASCII.GetString(display.Passkey), display.MatchRequest));
                    break;
                }
                case BleEventId.BLE_GAP_EVT_AUTH_KEY_REQUEST:
                    if (((BleGapEvtAuthKeyRequest)bleEvent).KeyType == BleGapAuthKeyType.BLE_GAP_AUTH_KEY_TYPE_PASSKEY)
                    {
                        this.Raise(this.AuthenticationPasskeyEntry, new AuthenticationPasskeyEntryEventArgs());
                    }
                    break;
                case BleEventId.BLE_GAP_EVT_LESC_DHKEY_REQUEST:
                {
                    BleGapEvtLescDhKeyRequest request = (BleGapEvtLescDhKeyRequest)bleEvent;
                    byte[] dhKey = this.adapter.Ecc.ComputeSharedSecret(this.adapter.LescPrivateKey.Data, request.PublicKeyPeer.Data);
                    Check("BleGapLescDhKeyReply", this.Softdevice.BleGapLescDhKeyReply(this.handle, new BleGapLescDhKey(dhKey)));
                    break;
                }
                case BleEventId.BLE_GAP_EVT_AUTH_STATUS:
                    this.HandleAuthStatus((BleGapEvtAuthStatus)bleEvent);
                    break;
                case BleEventId.BLE_GAP_EVT_CONN_SEC_UPDATE:
                {
                    BleGapConnSec sec = ((BleGapEvtConnSecUpdate)bleEvent).ConnectionSecurity;
                    this.security = new ConnectionSecurity(sec.SecMode.Mode, sec.SecMode.Level);
                    this.Raise(this.SecurityUpdated, new ConnectionSecurityUpdatedEventArgs(this.security));
                    break;
                }
            }
        }

        private void HandleAuthStatus(BleGapEvtAuthStatus status)
        {
            if (status.AuthStatus != BleGapSecStatus.BLE_GAP_SEC_STATUS_SUCCESS)
            {
                this.Raise(this.AuthenticationPasskeyComplete, new AuthenticationPasskeyCompleteEventArgs());
                return;
            }
            this.Raise(this.AuthenticationPasskeyComplete, new AuthenticationPasskeyCompleteEventArgs());
            BleGapSecKeyset keys = status.Keyset ?? this.keyset;
            IdKey peerIdKey = null;
            EncKey peerEncKey = null;
            EncKey ownEncKey = null;
            if (keys != null)
            {
                peerIdKey = ToIdKey(keys.KeysPeer.IdKey);
                peerEncKey = ToEncKey(keys.KeysPeer.EncKey);
                ownEncKey = ToEncKey(keys.KeysOwn.EncKey);
            }
            this.Raise(this.AuthenticationStatus, new AuthenticationStatusEventArgs(peerIdKey, peerEncKey, ownEncKey));
        }

        private static IdKey ToIdKey(BleGapIdKey key)
        {
            return key == null ? null : new IdKey(key.IdAddrInfo, new Irk(key.IdInfo.Data));
        }

        private static EncKey ToEncKey(BleGapEncKey key)
        {
            if (key == null)
            {
                return null;
            }
            byte[] ediv = new byte[] { (byte)key.MasterId.Ediv, (byte)(key.MasterId.Ediv >> 8) };
            return new EncKey(new EncryptionInformation(key.EncInfo.LongTermKey, key.EncInfo.Auth, key.EncInfo.Lesc),
                new MasterIdentification(ediv, key.MasterId.Rand));
        }

        private void ApplyParameter(BleGapConnParams p)
        {
            this.parameter = new ConnectionParameter(p.MaxInterval, p.SlaveLatency, p.SupervisionTimeout);
            this.Raise(this.ParameterUpdated, new ConnectionParameterUpdatedEventArgs(this.parameter));
        }

        private void ApplyDataLength(BleGapDataLengthParams p)
        {
            this.dataLength = new ConnectionDataLength(p.MaxRxOctets, p.MaxRxTimeUs, p.MaxTxOctets, p.MaxTxTimeUs);
            this.Raise(this.DataLengthUpdated, new ConnectionDataLengthUpdatedEventArgs(this.dataLength));
        }

        private void ApplyAttMtu(int mtu)
        {
            this.attMtu = mtu;
            this.Raise(this.AttMtuUpdated, new AttMtuUpdatedEventArgs(mtu));
        }

        private void ApplyPhys(BleGapPhy rx, BleGapPhy tx)
        {
            this.phys = new ConnectionPhys(GapTypeMapper.ToCorePhy(rx), GapTypeMapper.ToCorePhy(tx));
            this.Raise(this.PhysUpdated, new ConnectionPhysUpdatedEventArgs(this.phys));
        }

        private static BleGapPhy ToBleGapPhys(Phy phy)
        {
            return phy == Phy.Any ? BleGapPhy.BLE_GAP_PHY_AUTO : GapTypeMapper.ToBleGapPhy(phy);
        }

        #endregion

        public void Dispose()
        {
            if (this.disposed)
            {
                return;
            }
            this.disposed = true;
            this.IsDisconnected = true;
            this.disconnectedEvent.Set();
            if (this.started)
            {
                this.Softdevice.EventReceived -= this.HandleSoftdeviceEvent;
            }
            this.gattc.Dispose();
        }

        public override string ToString()
        {
            return string.Format("Connection 0x{0:X4} to {1} ({2})", this.handle, this.address, this.role);
        }
    }
}
