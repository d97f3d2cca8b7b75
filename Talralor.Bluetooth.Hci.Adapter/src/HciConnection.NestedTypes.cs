/*
 * Holds the nested helper types that HciConnection uses to run requests on one link and to react
 * to what the peer or controller sends. Most of them come in two kinds. Argument holders capture a
 * call's parameters and forward them to a synchronous HciConnection method. Waiters subscribe to
 * BLE events, drop events that belong to other connection handles, store the matching event's data
 * and then set an AutoResetEvent so a blocked caller can read it. EventDispatcher takes
 * peer-initiated L2CAP, link-layer and SMP requests and either raises the registered handler or
 * answers the peer itself. EventRaiseState calls a handler and logs any exception it throws
 * instead of letting it escape.
 */
using Talralor.Bluetooth.Adapter;
using Talralor.Bluetooth.Core;
using Talralor.Bluetooth.Core.Gap;
using Talralor.Bluetooth.Core.Hci;
using Talralor.Bluetooth.Core.Smp;
using Talralor.Bluetooth.Hci.Att;
using Talralor.Bluetooth.Hci.Common;
using Talralor.Bluetooth.Hci.L2cap;
using Talralor.Bluetooth.Hci.Smp;
using Talralor.DotNETLibrary.Utility;
using System;
using System.Threading;

namespace Talralor.Bluetooth.Hci.Adapter
{
    internal sealed partial class HciConnection : IConnection, IDisposable
    {
        private partial class AuthenticationParameterArgs : EventArgs
        {
            /// <summary>
            /// Exposes the I/O capabilities given to the constructor; the other three flags are
            /// stored alongside it.
            /// </summary>
            public IoCapabilities IoCapabilities
            {
                get
                {
                    return ioCapabilities;
                }
            }
            /// <summary>
            /// Stores bond, MITM and LE Secure Connections flags plus I/O capabilities as given,
            /// with no validation of the combination.
            /// </summary>
            public AuthenticationParameterArgs(bool bondValue, bool mitmValue, bool lescValue, IoCapabilities ioCapabilitiesValue)
            {
                bond = bondValue;
                mitm = mitmValue;
                lesc = lescValue;
                ioCapabilities = ioCapabilitiesValue;
            }
        }
        /// <summary>
        /// Wraps a single L2CAP channel ID in an object, so LeCreditCloseState can hold the
        /// destination CID as a reference and read it through Cid each time an event arrives.
        /// </summary>
        private class ChannelEntry
        {
            private readonly ushort cid = 0;
            public ushort Cid
            {
                get
                {
                    return cid;
                }
            }
            /// <summary>
            /// Keeps the CID exactly as passed; no range check is made here.
            /// </summary>
            public ChannelEntry(ushort cid)
            {
                this.cid = cid;
            }
        }
        /// <summary>
        /// Pairs a locally allocated CID with the peer's LE credit-based connection request, so
        /// both can be kept together until the request is answered.
        /// </summary>
        private class PendingLeCreditRequest
        {
            private readonly ushort localCid = 0;
            private readonly L2capSignalingLeCreditBasedConnectionRequestEvent request = null;
            public ushort LocalCid
            {
                get
                {
                    return localCid;
                }
            }
            public L2capSignalingLeCreditBasedConnectionRequestEvent Request
            {
                get
                {
                    return request;
                }
            }
            /// <summary>
            /// Both values are read-only after construction, so a pending request cannot be
            /// half-updated.
            /// </summary>
            public PendingLeCreditRequest(ushort localCid, L2capSignalingLeCreditBasedConnectionRequestEvent request)
            {
                this.localCid = localCid;
                this.request = request;
            }
        }
        /// <summary>
        /// Static delegate fields and one shared Instance whose methods have empty bodies; each
        /// method matches the signature of one delegate field, so binding one of them to an event
        /// simply returns without doing anything.
        /// </summary>
        [Serializable]
        private sealed class CachedCallbacks
        {
            public static EventHandler<ConnectionParameterUpdatedEventArgs> ConnectionParameterUpdatedHandler;
            public static EventHandler<ConnectionSecurityUpdatedEventArgs> ConnectionSecurityUpdatedHandler;
            public static EventHandler<ConnectionDataLengthUpdatedEventArgs> ConnectionDataLengthUpdatedHandler;
            public static EventHandler<AttMtuUpdatedEventArgs> AttMtuUpdatedHandler;
            public static EventHandler<ConnectionPhysUpdatedEventArgs> ConnectionPhysUpdatedHandler;
            public static EventHandler<AuthenticationPasskeyDisplayEventArgs> PasskeyDisplayHandler;
            public static EventHandler<AuthenticationPasskeyEntryEventArgs> PasskeyEntryHandler;
            public static EventHandler<AuthenticationPasskeyCompleteEventArgs> PasskeyCompleteHandler;
            public static EventHandler<AuthenticationStatusEventArgs> AuthenticationStatusHandler;
            public static EventHandler<SecurityRequestEventArgs> SecurityRequestHandler;
            public static EventHandler<LeCreditBasedConnectionCreditsReceivedEventArgs> LeCreditCreditsReceivedHandler;
            public static EventHandler<LeCreditBasedConnectionClosedEventArgs> LeCreditClosedHandler;
            public static EventHandler<LeCreditBasedConnectionRxEventArgs> LeCreditRxHandler;
            public static EventHandler<AuthenticationParameterArgs> PairingRequestHandler;
            public static EventHandler<SmpPairingFailedReason> SmpPairingFailedHandler;
            public static EventHandler<string> StringHandler;
            public static EventHandler<bool> BoolHandler;
            public static Action SignalAction;
            public static Action ResetAction;
            /// <summary>
            /// A single shared object created once when the type is initialised; its methods read
            /// no fields, so any HciConnection can use it.
            /// </summary>
            public static readonly CachedCallbacks Instance = new CachedCallbacks();
            /// <summary>
            /// Every handler below returns at once and ignores sender and arguments.
            /// </summary>
            internal void OnConnectionParameterUpdated(object sender, ConnectionParameterUpdatedEventArgs e)
            {
            }
            internal void OnConnectionSecurityUpdated(object sender, ConnectionSecurityUpdatedEventArgs e)
            {
            }
            internal void OnConnectionDataLengthUpdated(object sender, ConnectionDataLengthUpdatedEventArgs e)
            {
            }
            internal void OnAttMtuUpdated(object sender, AttMtuUpdatedEventArgs e)
            {
            }
            internal void OnConnectionPhysUpdated(object sender, ConnectionPhysUpdatedEventArgs e)
            {
            }
            internal void OnPasskeyDisplay(object sender, AuthenticationPasskeyDisplayEventArgs e)
            {
            }
            internal void OnPasskeyEntry(object sender, AuthenticationPasskeyEntryEventArgs e)
            {
            }
            internal void OnPasskeyComplete(object sender, AuthenticationPasskeyCompleteEventArgs e)
            {
            }
            internal void OnAuthenticationStatus(object sender, AuthenticationStatusEventArgs e)
            {
            }
            internal void OnSecurityRequest(object sender, SecurityRequestEventArgs e)
            {
            }
            internal void OnLeCreditCreditsReceived(object sender, LeCreditBasedConnectionCreditsReceivedEventArgs e)
            {
            }
            internal void OnLeCreditClosed(object sender, LeCreditBasedConnectionClosedEventArgs e)
            {
            }
            internal void OnLeCreditRx(object sender, LeCreditBasedConnectionRxEventArgs e)
            {
            }
            internal void OnPairingRequest(object sender, AuthenticationParameterArgs e)
            {
            }
            internal void OnSmpPairingFailed(object sender, SmpPairingFailedReason e)
            {
            }
            internal void OnStringMessage(object sender, string e)
            {
            }
            internal void OnBoolMessage(object sender, bool e)
            {
            }
            /// <summary>
            /// These two match the Action signature of SignalAction and ResetAction rather than an
            /// event handler signature.
            /// </summary>
            internal void OnIdle()
            {
            }
            internal void OnReset()
            {
            }
        }
        /// <summary>
        /// Collects the results of a connection parameter update: the peer's L2CAP response and the
        /// controller's update event, each with its own AutoResetEvent, plus a signal for link loss
        /// so a waiter can stop early.
        /// </summary>
        private sealed class ConnectionParameterUpdateWaiter
        {
            public HciConnection Connection;
            public AutoResetEvent ConnectionCompleteSignal;
            public L2capSignalingConnectionParameterUpdateResponseEvent UpdateResponse;
            public AutoResetEvent UpdateResponseSignal;
            public ConnectionParameterUpdateEvent UpdateEvent;
            public AutoResetEvent UpdateEventSignal;
            /// <summary>
            /// Runs for each BLE event while subscribed; Connection and all three signals must be
            /// assigned before subscribing, or the first matching event throws a
            /// NullReferenceException.
            /// </summary>
            internal void OnBleEventReceived(object sender, BleEventReceivedEventArgs e)
            {
                ConnectionEvent connectionEvent = e.Event as ConnectionEvent;
                // Events for other connection handles are dropped. Events that are not
                // ConnectionEvent instances skip this check and fall through to the ID tests.
                if (connectionEvent != null && connectionEvent.ConnectionHandle != Connection.Handle)
                {
                    return;
                }
                // Setting this signal lets a waiter blocked on the link leave its wait instead of
                // hanging after a disconnect.
                if (e.Event.EventId == BleEventId.Disconnected)
                {
                    ConnectionCompleteSignal.Set();
                }
                if (e.Event.EventId == BleEventId.L2capSignalingConnectionParameterUpdateResponse)
                {
                    L2capSignalingConnectionParameterUpdateResponseEvent l2capSignalingConnectionParameterUpdateResponseEvent = e.Event as L2capSignalingConnectionParameterUpdateResponseEvent;
                    if (l2capSignalingConnectionParameterUpdateResponseEvent != null)
                    {
                        // The response is stored before the signal is set, so a thread woken by
                        // the signal reads the new value rather than the old one.
                        UpdateResponse = l2capSignalingConnectionParameterUpdateResponseEvent;
                        UpdateResponseSignal.Set();
                    }
                }
                if (e.Event.EventId == BleEventId.ConnectionParameterUpdate)
                {
                    ConnectionParameterUpdateEvent eventConnectionParameterUpdateEvent = e.Event as ConnectionParameterUpdateEvent;
                    if (eventConnectionParameterUpdateEvent != null)
                    {
                        // Stored before setting the signal for the same reason; a second update
                        // event overwrites the first.
                        UpdateEvent = eventConnectionParameterUpdateEvent;
                        UpdateEventSignal.Set();
                    }
                }
            }
        }
        /// <summary>
        /// Captures the five connection parameters and a token so UpdateParameters can be started
        /// later through a parameterless method.
        /// </summary>
        private sealed class ParameterUpdateAsyncState
        {
            public HciConnection Connection;
            public int Interval;
            public int Latency;
            public int SupervisionTimeout;
            public int MinCeLength;
            public int MaxCeLength;
            public CancellationToken CancellationToken;
            internal void InvokeUpdateParameters()
            {
                Connection.UpdateParameters(Interval, Latency, SupervisionTimeout, MinCeLength, MaxCeLength, CancellationToken);
            }
        }
        /// <summary>
        /// Waits on a data length change: only the fact that it happened is signalled, and the
        /// event's contents are not kept.
        /// </summary>
        private sealed class DataLengthUpdateState
        {
            public HciConnection Connection;
            public AutoResetEvent ConnectionCompleteSignal;
            public AutoResetEvent DataLengthSignal;
            internal void OnBleEventReceived(object sender, BleEventReceivedEventArgs e)
            {
                ConnectionEvent connectionEvent = e.Event as ConnectionEvent;
                if (connectionEvent != null && connectionEvent.ConnectionHandle != Connection.Handle)
                {
                    return;
                }
                if (e.Event.EventId == BleEventId.Disconnected)
                {
                    ConnectionCompleteSignal.Set();
                }
                // The ID test and the type test must both pass, so an event carrying the right ID
                // but of another type is ignored.
                if (e.Event.EventId == BleEventId.DataLengthUpdate && e.Event is DataLengthUpdateEvent)
                {
                    DataLengthSignal.Set();
                }
            }
        }
        /// <summary>
        /// Captures the requested TX octets, TX time and token so UpdateDataLength can be called
        /// later through a parameterless method.
        /// </summary>
        private sealed class DataLengthUpdateAsyncState
        {
            public HciConnection Connection;
            public int TxOctets;
            public int TxTime;
            public CancellationToken CancellationToken;
            internal void InvokeUpdateDataLength()
            {
                Connection.UpdateDataLength(TxOctets, TxTime, CancellationToken);
            }
        }
        /// <summary>
        /// Holds the connection and desired MTU for one ATT Exchange MTU request.
        /// </summary>
        private sealed class AttMtuExchangeState
        {
            public HciConnection Connection;
            public int Mtu;
            /// <summary>
            /// Mtu is cast to ushort in the default unchecked context, so values above 65535 wrap
            /// around; for example 70000 becomes 4464. Connection.Adapter must be an Adapter, or
            /// the cast throws InvalidCastException.
            /// </summary>
            internal void SendMtuRequest()
            {
                ((Adapter)Connection.Adapter).HostController.AttExchangeMtuRequest(Connection.Handle, (ushort)Mtu);
            }
        }
        /// <summary>
        /// Waits for the peer's ATT Exchange MTU Response and keeps the server's receive MTU from
        /// it.
        /// </summary>
        private sealed class AttMtuExchangeWaiter
        {
            public AutoResetEvent ConnectionCompleteSignal;
            public ushort ServerRxMtu;
            public AutoResetEvent ResponseSignal;
            public AttMtuExchangeState Request;
            /// <summary>
            /// The handle filter reads Request.Connection, so Request must be set before this
            /// handler is subscribed.
            /// </summary>
            internal void OnBleEventReceived(object sender, BleEventReceivedEventArgs e)
            {
                ConnectionEvent connectionEvent = e.Event as ConnectionEvent;
                if (connectionEvent != null && connectionEvent.ConnectionHandle != Request.Connection.Handle)
                {
                    return;
                }
                if (e.Event.EventId == BleEventId.Disconnected)
                {
                    ConnectionCompleteSignal.Set();
                }
                if (e.Event.EventId == BleEventId.AttExchangeMtuResponse)
                {
                    AttExchangeMtuResponseEvent attExchangeMtuResponseEvent = e.Event as AttExchangeMtuResponseEvent;
                    if (attExchangeMtuResponseEvent != null)
                    {
                        // Only the server RX MTU is kept; the caller reads it after ResponseSignal
                        // wakes it. A later response overwrites it.
                        ServerRxMtu = attExchangeMtuResponseEvent.ServerRxMtu;
                        ResponseSignal.Set();
                    }
                }
            }
        }
        /// <summary>
        /// Captures MTU, timeout and token and returns whatever ExchangeAttMtu returns, so the
        /// result survives being run through a parameterless call.
        /// </summary>
        private sealed class ExchangeAttMtuAsyncState
        {
            public HciConnection Connection;
            public int Mtu;
            public int Timeout;
            public CancellationToken CancellationToken;
            internal int Execute()
            {
                return Connection.ExchangeAttMtu(Mtu, Timeout, CancellationToken);
            }
        }
        /// <summary>
        /// Same pattern as DataLengthUpdateState, for PHY changes: a PHY update event of the right
        /// type sets PhyUpdateSignal without keeping its contents.
        /// </summary>
        private sealed class PhyUpdateWaiter
        {
            public HciConnection Connection;
            public AutoResetEvent ConnectionCompleteSignal;
            public AutoResetEvent PhyUpdateSignal;
            internal void OnBleEventReceived(object sender, BleEventReceivedEventArgs e)
            {
                ConnectionEvent connectionEvent = e.Event as ConnectionEvent;
                if (connectionEvent != null && connectionEvent.ConnectionHandle != Connection.Handle)
                {
                    return;
                }
                if (e.Event.EventId == BleEventId.Disconnected)
                {
                    ConnectionCompleteSignal.Set();
                }
                if (e.Event.EventId == BleEventId.PhyUpdate && e.Event is PhyUpdateEvent)
                {
                    PhyUpdateSignal.Set();
                }
            }
        }
        /// <summary>
        /// Captures TX and RX PHY, PHY options and token for a later call to UpdatePhys.
        /// </summary>
        private sealed class UpdatePhysAsyncState
        {
            public HciConnection Connection;
            public Phy TxPhy;
            public Phy RxPhy;
            public int PhyOptions;
            public CancellationToken CancellationToken;
            internal void InvokeUpdatePhys()
            {
                Connection.UpdatePhys(TxPhy, RxPhy, PhyOptions, CancellationToken);
            }
        }
        /// <summary>
        /// Captures Handle2 and a token, and hands back the signed RSSI byte that ReadRssi returns.
        /// </summary>
        private sealed class ReadRssiAsyncState
        {
            public HciConnection Connection;
            public int Handle2;
            public CancellationToken CancellationToken;
            internal sbyte InvokeReadRssi()
            {
                return Connection.ReadRssi(Handle2, CancellationToken);
            }
        }
        /// <summary>
        /// Captures the pairing flags, I/O capability and token for a later call to Authenticate.
        /// </summary>
        private sealed class AuthenticateAsyncState
        {
            public HciConnection Connection;
            public bool Bond;
            public bool Mitm;
            public bool Lesc;
            public IoCapabilities IoCapability;
            public CancellationToken CancellationToken;
            internal void InvokeAuthenticate()
            {
                Connection.Authenticate(Bond, Mitm, Lesc, IoCapability, CancellationToken);
            }
        }
        /// <summary>
        /// Tracks events that matter when dropping or encrypting a link: a successful disconnect
        /// with its reason, an encryption change with its event, and a key refresh.
        /// </summary>
        private sealed class DisconnectWaiter
        {
            public HciConnection Connection;
            public HciErrorCode Reason;
            public AutoResetEvent DisconnectSignal;
            public EncryptionChangeEvent EncryptionChange;
            public AutoResetEvent EncryptionChangeSignal;
            public AutoResetEvent KeyRefreshSignal;
            internal void OnBleEventReceived(object sender, BleEventReceivedEventArgs e)
            {
                ConnectionEvent connectionEvent = e.Event as ConnectionEvent;
                if (connectionEvent != null && connectionEvent.ConnectionHandle != Connection.Handle)
                {
                    return;
                }
                if (e.Event.EventId == BleEventId.Disconnected)
                {
                    DisconnectedEvent disconnectedEvent = e.Event as DisconnectedEvent;
                    // Disconnect events with a non-success status are ignored here, so a waiter on
                    // DisconnectSignal keeps waiting instead of reading a reason from a failed
                    // attempt.
                    if (disconnectedEvent != null && disconnectedEvent.Status == HciErrorCode.Success)
                    {
                        Reason = disconnectedEvent.Reason;
                        DisconnectSignal.Set();
                    }
                }
                // Unlike the disconnect case, the encryption change is stored whatever its status;
                // the caller must check the event.
                if (e.Event.EventId == BleEventId.EncryptionChange)
                {
                    EncryptionChangeEvent encryptionChangeEvent = e.Event as EncryptionChangeEvent;
                    if (encryptionChangeEvent != null)
                    {
                        EncryptionChange = encryptionChangeEvent;
                        EncryptionChangeSignal.Set();
                    }
                }
                // Only the fact of a refresh is signalled; nothing from the event is kept.
                if (e.Event.EventId == BleEventId.EncryptionKeyRefresh)
                {
                    KeyRefreshSignal.Set();
                }
            }
        }
        /// <summary>
        /// Captures the key and token for a later call to Encrypt.
        /// </summary>
        private sealed class EncryptAsyncState
        {
            public HciConnection Connection;
            public EncKey Key;
            public CancellationToken CancellationToken;
            internal void InvokeEncrypt()
            {
                Connection.Encrypt(Key, CancellationToken);
            }
        }
        /// <summary>
        /// Captures bond, MITM and LE Secure Connections flags and a token for a later call to
        /// RequestSecurity.
        /// </summary>
        private sealed class RequestSecurityAsyncState
        {
            public HciConnection Connection;
            public bool Bond;
            public bool Mitm;
            public bool Lesc;
            public CancellationToken CancellationToken;
            internal void InvokeRequestSecurity()
            {
                Connection.RequestSecurity(Bond, Mitm, Lesc, CancellationToken);
            }
        }
        /// <summary>
        /// Waits for the peer's LE credit-based connection response, or for link loss, on this
        /// connection.
        /// </summary>
        private sealed class LeCreditConnectWaiter
        {
            public HciConnection Connection;
            public AutoResetEvent ConnectionCompleteSignal;
            public L2capSignalingLeCreditBasedConnectionResponseEvent Response;
            public AutoResetEvent ResponseSignal;
            internal void OnBleEventReceived(object sender, BleEventReceivedEventArgs e)
            {
                ConnectionEvent connectionEvent = e.Event as ConnectionEvent;
                if (connectionEvent != null && connectionEvent.ConnectionHandle != Connection.Handle)
                {
                    return;
                }
                if (e.Event.EventId == BleEventId.Disconnected)
                {
                    ConnectionCompleteSignal.Set();
                }
                if (e.Event.EventId == BleEventId.L2capSignalingLeCreditBasedConnectionResponse)
                {
                    L2capSignalingLeCreditBasedConnectionResponseEvent l2capSignalingLeCreditBasedConnectionResponseEvent = e.Event as L2capSignalingLeCreditBasedConnectionResponseEvent;
                    if (l2capSignalingLeCreditBasedConnectionResponseEvent != null)
                    {
                        // The whole response is kept so the caller can read its result and channel
                        // values after waking; a second response overwrites the first.
                        Response = l2capSignalingLeCreditBasedConnectionResponseEvent;
                        ResponseSignal.Set();
                    }
                }
            }
        }
        /// <summary>
        /// Captures the LE PSM, MTU, MPS, initial credits, timeout and token, and returns the
        /// ushort that LeCreditBasedConnectionSetup produces.
        /// </summary>
        private sealed class LeCreditSetupAsyncState
        {
            public HciConnection Connection;
            public ushort LePsm;
            public ushort Mtu;
            public ushort Mps;
            public ushort InitialCredits;
            public int Timeout;
            public CancellationToken CancellationToken;
            internal ushort InvokeLeCreditSetup()
            {
                return Connection.LeCreditBasedConnectionSetup(LePsm, Mtu, Mps, InitialCredits, Timeout, CancellationToken);
            }
        }
        /// <summary>
        /// Captures a channel ID, a credit count, a timeout and a token for a later call to
        /// LeCreditBasedConnectionCredits.
        /// </summary>
        private sealed class LeCreditCreditsAsyncState
        {
            public HciConnection Connection;
            public ushort Cid;
            public ushort Credits;
            public int Timeout;
            public CancellationToken CancellationToken;
            internal void InvokeLeCreditCredits()
            {
                Connection.LeCreditBasedConnectionCredits(Cid, Credits, Timeout, CancellationToken);
            }
        }
        /// <summary>
        /// Waits for the L2CAP disconnection response that closes one credit-based channel, or for
        /// the link to drop.
        /// </summary>
        private sealed class LeCreditCloseState
        {
            public HciConnection Connection;
            public ushort SourceCid;
            public AutoResetEvent ConnectionCompleteSignal;
            public ChannelEntry DestinationCid;
            public L2capSignalingDisconnectionResponseEvent DisconnectionResponse;
            public AutoResetEvent DisconnectionResponseSignal;
            internal void OnBleEventReceived(object sender, BleEventReceivedEventArgs e)
            {
                ConnectionEvent connectionEvent = e.Event as ConnectionEvent;
                if (connectionEvent != null && connectionEvent.ConnectionHandle != Connection.Handle)
                {
                    return;
                }
                if (e.Event.EventId == BleEventId.Disconnected)
                {
                    ConnectionCompleteSignal.Set();
                }
                if (e.Event.EventId == BleEventId.L2capSignalingDisconnectionResponse)
                {
                    L2capSignalingDisconnectionResponseEvent l2capSignalingDisconnectionResponseEvent = e.Event as L2capSignalingDisconnectionResponseEvent;
                    // The response is accepted only when both channel IDs match this channel. For
                    // example, with DestinationCid.Cid 0x0041 and SourceCid 0x0040, a response
                    // carrying 0x0041/0x0040 is taken, while one carrying 0x0042/0x0040 is
                    // ignored. DestinationCid must be set before any such event arrives.
                    if (l2capSignalingDisconnectionResponseEvent != null && l2capSignalingDisconnectionResponseEvent.DestinationCid == DestinationCid.Cid && l2capSignalingDisconnectionResponseEvent.SourceCid == SourceCid)
                    {
                        DisconnectionResponse = l2capSignalingDisconnectionResponseEvent;
                        DisconnectionResponseSignal.Set();
                    }
                }
            }
        }
        /// <summary>
        /// Captures a channel ID, a timeout and a token for a later call to
        /// LeCreditBasedConnectionClose.
        /// </summary>
        private sealed class LeCreditCloseAsyncState
        {
            public HciConnection Connection;
            public ushort Cid;
            public int Timeout;
            public CancellationToken CancellationToken;
            internal void InvokeLeCreditClose()
            {
                Connection.LeCreditBasedConnectionClose(Cid, Timeout, CancellationToken);
            }
        }
        /// <summary>
        /// Captures the channel, the payload array, the count of bytes to send and a token for a
        /// later call to LeCreditBasedConnectionTx; the array is held by reference, not copied
        /// here.
        /// </summary>
        private sealed class LeCreditTxAsyncState
        {
            public HciConnection Connection;
            public ushort Cid;
            public byte[] Payload;
            public int Length;
            public CancellationToken CancellationToken;
            internal void InvokeLeCreditTx()
            {
                Connection.LeCreditBasedConnectionTx(Cid, Payload, Length, CancellationToken);
            }
        }
        /// <summary>
        /// A generic slot for waiting on one event ID: the typed event and a status, each with its
        /// own AutoResetEvent. No handler is defined here, so whoever fills it must set each value
        /// before its signal.
        /// </summary>
        private sealed class EventWaitState<T> where T : BleEvent
        {
            public HciConnection Connection;
            public BleEventId EventId;
            public T Event;
            public AutoResetEvent EventSignal;
            public HciErrorCode Status;
            public AutoResetEvent StatusSignal;
        }
        /// <summary>
        /// Bundles a handler with its sender and arguments so the call can be run later through the
        /// object-state method below.
        /// </summary>
        private sealed class EventRaiseState<T>
        {
            public EventHandler<T> Handler;
            public object Sender;
            public T Args;
            public HciConnection Connection;
            /// <summary>
            /// The state parameter is ignored; everything comes from the fields. Any exception from
            /// the handler is caught and logged, so a failing subscriber cannot break the thread
            /// that raised the event.
            /// </summary>
            internal void InvokeSafely(object state)
            {
                try
                {
                    Handler(Sender, Args);
                }
                catch (Exception e)
                {
                    // A static handler has no Target, so the log then names the object as
                    // "unknown".
                    object obj = (Handler.Target != null) ? Handler.Target : "unknown";
                    // Falls back to "unknown" when the Method or its Name is null; otherwise the
                    // log names the handler method, for example "OnRx".
                    string text = (!(Handler.Method != null) || Handler.Method.Name == null) ? "unknown" : Handler.Method.Name;
                    Connection.Log.Error((object)string.Format("Exception in event handler '{0}' in '{1}'", text, obj), e);
                }
            }
        }
        /// <summary>
        /// Holds the last request of each kind and the connection, and offers one object-state
        /// callback per request kind. The field each callback reads must be assigned before that
        /// callback runs.
        /// </summary>
        private sealed class EventDispatcher
        {
            public L2capSignalingConnectionParameterUpdateRequestEvent ConnectionParameterUpdateRequest;
            public HciConnection Connection;
            public L2capSignalingDisconnectionRequestEvent DisconnectionRequest;
            public L2capSignalingLeCreditBasedConnectionRequestEvent LeCreditConnectionRequest;
            public L2capLeCreditBasedDataReceivedEvent LeCreditDataReceived;
            public RemoteConnectionParameterRequestEvent RemoteConnectionParameterRequest;
            public SmpSecurityRequestEvent SecurityRequest2;
            /// <summary>
            /// Builds a ConnectionParameterRequest only for logging. If a handler is registered,
            /// the request is passed to it; otherwise it is accepted on the spot.
            /// </summary>
            internal void OnConnectionParameterUpdateRequest(object state)
            {
                ConnectionParameterRequest request = new ConnectionParameterRequest(ConnectionParameterUpdateRequest.MinInterval, ConnectionParameterUpdateRequest.MaxInterval, ConnectionParameterUpdateRequest.SlaveLatency, ConnectionParameterUpdateRequest.SupervisionTimeout);
                EventHandler<ConnectionParameterUpdateRequestEventArgs> eventConnectionParameterUpdateRequest = Connection.parameterUpdateRequestHandler;
                // Reading the handler into a local first means the null test and the trigger use
                // the same delegate even if the field changes in between.
                if (eventConnectionParameterUpdateRequest != null)
                {
                    Connection.Log.Info((object)string.Format("Update connection parameter request ({0})", request));
                    // The arguments, including the signalling Identifier, are kept in
                    // pendingParameterUpdateRequest before the event is raised, replacing any
                    // earlier pending request.
                    Connection.pendingParameterUpdateRequest = new ConnectionParameterUpdateRequestEventArgs(ConnectionParameterUpdateRequest.Identifier, ConnectionParameterUpdateRequest.MinInterval, ConnectionParameterUpdateRequest.MaxInterval, ConnectionParameterUpdateRequest.SlaveLatency, ConnectionParameterUpdateRequest.SupervisionTimeout);
                    EventHelper.TriggerEvent<ConnectionParameterUpdateRequestEventArgs>(eventConnectionParameterUpdateRequest, (object)Connection, Connection.pendingParameterUpdateRequest);
                }
                else
                {
                    Connection.Log.Info((object)string.Format("Update connection parameter request auto accepted ({0})", request));
                    // Auto-accept path: the accepting L2CAP response is sent first, then the
                    // controller is asked to apply the peer's interval, latency and timeout with a
                    // CE length range of 0 to 65535.
                    Connection.HostController.L2capSignalingConnectionParameterUpdateResponse(((ConnectionEvent)ConnectionParameterUpdateRequest).ConnectionHandle, ConnectionParameterUpdateRequest.Identifier, true);
                    Connection.HostController.ConnectionParameterUpdate(((ConnectionEvent)ConnectionParameterUpdateRequest).ConnectionHandle, ConnectionParameterUpdateRequest.MinInterval, ConnectionParameterUpdateRequest.MaxInterval, ConnectionParameterUpdateRequest.SlaveLatency, ConnectionParameterUpdateRequest.SupervisionTimeout, 0, 65535);
                }
            }
            /// <summary>
            /// The disconnection response echoes the request's Identifier and both CIDs back to the
            /// peer before subscribers hear of it. Subscribers get the Identifier and the
            /// DestinationCid.
            /// </summary>
            internal void OnDisconnectionRequest(object state)
            {
                Connection.HostController.L2capSignalingDisconnectionResponse(((ConnectionEvent)DisconnectionRequest).ConnectionHandle, DisconnectionRequest.Identifier, DisconnectionRequest.DestinationCid, DisconnectionRequest.SourceCid);
                LeCreditBasedConnectionClosedEventArgs eventArgs = new LeCreditBasedConnectionClosedEventArgs(DisconnectionRequest.Identifier, DisconnectionRequest.DestinationCid);
                EventHelper.TriggerEvent<LeCreditBasedConnectionClosedEventArgs>(Connection.leCreditBasedConnectionClosedHandler, (object)Connection, eventArgs);
            }
            /// <summary>
            /// A handler is needed to answer the peer; without one, the request is refused.
            /// </summary>
            internal void OnLeCreditConnectionRequest(object state)
            {
                EventHandler<LeCreditBasedConnectionRequestEventArgs> eventLeCreditBasedConnectionRequest = Connection.leCreditBasedConnectionRequestHandler;
                if (eventLeCreditBasedConnectionRequest != null)
                {
                    // A local CID is allocated only when a handler exists. It is stored with the
                    // request in pendingRequest, replacing any earlier one, and is also passed to
                    // the handler in the event arguments.
                    ushort num = Connection.AllocateLocalCid();
                    Connection.pendingRequest = new PendingLeCreditRequest(num, LeCreditConnectionRequest);
                    LeCreditBasedConnectionRequestEventArgs eventArgs = new LeCreditBasedConnectionRequestEventArgs(LeCreditConnectionRequest.Identifier, LeCreditConnectionRequest.LePsm, LeCreditConnectionRequest.Mtu, LeCreditConnectionRequest.Mps, LeCreditConnectionRequest.InitialCredits, num);
                    EventHelper.TriggerEvent<LeCreditBasedConnectionRequestEventArgs>(eventLeCreditBasedConnectionRequest, (object)Connection, eventArgs);
                }
                else
                {
                    // Refusal path: MTU, MPS, credits and CID are all sent as 0, with the result
                    // "LE_PSM not supported".
                    Connection.HostController.L2capSignalingLeCreditBasedConnectionResponse(((ConnectionEvent)LeCreditConnectionRequest).ConnectionHandle, LeCreditConnectionRequest.Identifier, 0, 0, 0, 0, L2cap.LeCreditBasedConnectionResponseResult.ConnectionRefusedLePsmNotSupported);
                }
            }
            /// <summary>
            /// Passes received channel data on to the Rx subscribers, tagged with the channel ID.
            /// </summary>
            internal void OnLeCreditDataReceived(object state)
            {
                // The hex dump is only built when the log level is 5 or higher, so large payloads
                // are not formatted when debug output is off.
                if ((int)Connection.Log.Level >= 5)
                {
                    Connection.Log.Debug((object)string.Format("Received L2CAP data... (CID:{0} Data:0x{1})", LeCreditDataReceived.Cid, BinaryString.ToString(LeCreditDataReceived.Data)));
                }
                LeCreditBasedConnectionRxEventArgs eventArgs = new LeCreditBasedConnectionRxEventArgs(LeCreditDataReceived.Cid, LeCreditDataReceived.Data);
                EventHelper.TriggerEvent<LeCreditBasedConnectionRxEventArgs>(Connection.leCreditBasedConnectionRxHandler, (object)Connection, eventArgs);
            }
            /// <summary>
            /// Handles the controller's remote connection parameter request the same way as the
            /// L2CAP one, except that nothing is stored as pending.
            /// </summary>
            internal void OnRemoteConnectionParameterRequest(object state)
            {
                ConnectionParameterRequest parameterRequest = new ConnectionParameterRequest(RemoteConnectionParameterRequest.MinInterval, RemoteConnectionParameterRequest.MaxInterval, RemoteConnectionParameterRequest.SlaveLatency, RemoteConnectionParameterRequest.SupervisionTimeout);
                EventHandler<ConnectionRemoteParameterUpdateRequestEventArgs> eventConnectionRemoteParameterUpdateRequest = Connection.remoteParameterUpdateRequestHandler;
                // If a handler is registered it gets the four requested values and must give the
                // answer itself.
                if (eventConnectionRemoteParameterUpdateRequest != null)
                {
                    Connection.Log.Info((object)string.Format("Remote connection parameter update request ({0})", parameterRequest));
                    EventHelper.TriggerEvent<ConnectionRemoteParameterUpdateRequestEventArgs>(eventConnectionRemoteParameterUpdateRequest, (object)Connection, new ConnectionRemoteParameterUpdateRequestEventArgs(RemoteConnectionParameterRequest.MinInterval, RemoteConnectionParameterRequest.MaxInterval, RemoteConnectionParameterRequest.SlaveLatency, RemoteConnectionParameterRequest.SupervisionTimeout));
                }
                else
                {
                    Connection.Log.Info((object)string.Format("Remote connection parameter update request auto accepted ({0})", parameterRequest));
                    // Auto-accept path: the controller is told to accept the peer's values with a
                    // CE length range of 0 to 65535.
                    Connection.HostController.RemoteConnectionParameterRequestReply(((ConnectionEvent)RemoteConnectionParameterRequest).ConnectionHandle, RemoteConnectionParameterRequest.MinInterval, RemoteConnectionParameterRequest.MaxInterval, RemoteConnectionParameterRequest.SlaveLatency, RemoteConnectionParameterRequest.SupervisionTimeout, 0, 65535);
                }
            }
            /// <summary>
            /// Forwards the peer's SMP security request flags to a registered handler; without one,
            /// the request is refused.
            /// </summary>
            internal void OnSecurityRequest(object state)
            {
                EventHandler<SecurityRequestEventArgs> eventSecurityRequest = Connection.securityRequestHandler;
                if (eventSecurityRequest != null)
                {
                    EventHelper.TriggerEvent<SecurityRequestEventArgs>(eventSecurityRequest, (object)Connection, new SecurityRequestEventArgs(SecurityRequest2.Bond, SecurityRequest2.Mitm, SecurityRequest2.Lesc));
                }
                else
                {
                    // The refusal sends an SMP Pairing Failed with PairingNotSupported through the
                    // Adapter's host controller; Connection.Adapter must be an Adapter for the
                    // cast to work.
                    Connection.Log.Warn((object)"Event SecurityRequest not registered. Security request is rejected.");
                    ((Adapter)Connection.Adapter).HostController.SmpPairingFailed(((ConnectionEvent)SecurityRequest2).ConnectionHandle, SmpPairingFailedReason.PairingNotSupported);
                }
            }
        }
        private sealed partial class PairingContext
        {
            /// <summary>
            /// Shared state for one pairing run: the security parameters, the owning connection and
            /// the cancellation token, plus Action delegates that are assigned to each step so the
            /// steps can be invoked later without arguments.
            /// </summary>
            public SecurityParameter SecurityParameter;
            public HciConnection Connection;
            public CancellationToken CancellationToken;
            /// <summary>
            /// These two delegates are for reading and scheduling the read of the local P-256
            /// public key.
            /// </summary>
            public Action ReadLocalP256KeyAction;
            public Action ScheduleP256ReadAction;
            /// <summary>
            /// Each Fail… delegate is a separate Action, so each pairing step's failure can be
            /// invoked on its own.
            /// </summary>
            public Action FailPublicKeyAction;
            public Action FailConfirmAction;
            public Action FailDhKeyAction;
            public Action FailDhKeyCheckAction;
            public Action FailSlaveConfirmAction;
            public Action FailPasskeyEntryAction;
        }
    }
}
