/*
 * Holds the per-step state and callbacks that an HciConnection uses to run Bluetooth LE pairing
 * and encryption over its host controller. Each state class stores the values one phase needs and
 * exposes small send methods, which are wrapped through Adapter.InvokeAndTranslate and handed to
 * the connection's WaitForEvent so a command is issued and its matching event awaited under a
 * timeout handle and an abort token. The listener classes filter incoming events by connection
 * handle and record results in fields before setting AutoResetEvent signals. Byte-array values are
 * sent in reversed order, and each exchange ends by writing a new ConnectionSecurity onto the
 * connection.
 */
using System;
using System.Linq;
using System.Threading;
using Talralor.Bluetooth.Adapter;
using Talralor.Bluetooth.Core.Hci;
using Talralor.Bluetooth.Core.Smp;
using Talralor.Bluetooth.Hci;
using Talralor.Bluetooth.Hci.Common;
using Talralor.Bluetooth.Hci.Smp;
using Talralor.DotNETLibrary.Utility;

namespace Talralor.Bluetooth.Hci.Adapter
{
    internal sealed partial class HciConnection : IConnection, IDisposable
    {
        /// <summary>
        /// Carries the values for a public-key-based exchange. The key fields are filled in order:
        /// LocalPublicKey and PeerPublicKey by ReceivePublicKey, then PairingRandom, DhKeyCheck and
        /// EncryptionKey by the caller, and each is read by the matching send method. The Action
        /// fields cache the delegates built for those methods.
        /// </summary>
        private sealed class InitiatorKeyExchangeState
        {
            public byte[] LocalPublicKey;
            public ReadLocalP256PublicKeyCompleteEvent LocalPublicKeyEvent;
            public byte[] PeerPublicKey;
            public byte[] PairingRandom;
            public Action OnComplete;
            public byte[] DhKeyCheck;
            public byte[] EncryptionKey;
            public PairingSessionContext Session;
            public Action SendPublicKeyAction;
            public Action OnPublicKeyReceived;
            public Action SendPairingRandomAction;
            /// <summary>
            /// No method in this class reads or assigns PendingAction.
            /// </summary>
            public Action PendingAction;
            public Action SendRandomReplyAction;
            public Action GenerateDhKeyAction;
            public Action SendDhKeyCheckAction;
            public Action StartEncryptionAction;
            public Action OnEncryptionChangedAction;

            /// <summary>
            /// LocalPublicKey must be copied from the controller event before waiting, because the
            /// send action runs inside WaitForEvent and reads LocalPublicKey. Afterwards
            /// PeerPublicKey holds the peer's key, which GenerateDhKey needs, so this must run
            /// before RequestGenerateDhKey.
            /// </summary>
            internal void ReceivePublicKey()
            {
                LocalPublicKey = LocalPublicKeyEvent.PublicKey;

                // The delegate is created on first use and kept in OnPublicKeyReceived, so later
                // calls pass the same instance. WaitForEvent is given that send action, the event
                // id to match, the session timeout's wait handle and the parent's abort token.
                var publicKeyEvent = Session.Parent.Connection.WaitForEvent<SmpPairingPublicKeyEvent>(
                    OnPublicKeyReceived ?? (OnPublicKeyReceived = RequestSendPublicKey),
                    BleEventId.SmpPairingPublicKey,
                    Session.TimeoutSource.Token.WaitHandle,
                    Session.Parent.AbortToken);

                PeerPublicKey = publicKeyEvent.PublicKey;
                // BinaryString.ToString renders the received key after the 0x prefix, so the log
                // line carries the peer key exactly as it arrived.
                Session.Parent.Connection.Log.Info("Public key received (0x" + BinaryString.ToString(publicKeyEvent.PublicKey) + ")");
            }

            internal void RequestSendPublicKey()
            {
                // The true argument is passed unchanged to InvokeAndTranslate for every send in
                // this file.
                Talralor.Bluetooth.Hci.Adapter.Adapter.InvokeAndTranslate(SendPublicKeyAction ?? (SendPublicKeyAction = SendPublicKey), true);
            }

            internal void SendPublicKey()
            {
                // The local key is sent in the order it is stored. Unlike the random, check and
                // key values elsewhere in this file, it is not reversed.
                Session.Parent.Connection.HostController.SmpPairingPublicKey(Session.Parent.Connection.Handle, LocalPublicKey);
            }

            internal void RequestSendPairingRandom()
            {
                Talralor.Bluetooth.Hci.Adapter.Adapter.InvokeAndTranslate(SendPairingRandomAction ?? (SendPairingRandomAction = SendPairingRandom), true);
            }

            /// <summary>
            /// Reverse().ToArray() builds a new array and leaves PairingRandom untouched, so
            /// {0x01,0x02,0x03} is sent as {0x03,0x02,0x01} and stays stored as {0x01,0x02,0x03}.
            /// </summary>
            internal void SendPairingRandom()
            {
                Session.Parent.Connection.HostController.SmpPairingRandom(Session.Parent.Connection.Handle, PairingRandom.Reverse().ToArray());
            }

            /// <summary>
            /// OnComplete must be assigned before this is called. A null value raises
            /// NullReferenceException.
            /// </summary>
            internal void InvokeCompletion()
            {
                OnComplete();
            }

            internal void RequestSendRandomReply()
            {
                Talralor.Bluetooth.Hci.Adapter.Adapter.InvokeAndTranslate(SendRandomReplyAction ?? (SendRandomReplyAction = SendRandomReply), true);
            }

            /// <summary>
            /// Sends the same reversed PairingRandom as SendPairingRandom. The two differ only in
            /// which cached delegate field calls them.
            /// </summary>
            internal void SendRandomReply()
            {
                Session.Parent.Connection.HostController.SmpPairingRandom(Session.Parent.Connection.Handle, PairingRandom.Reverse().ToArray());
            }

            internal void RequestGenerateDhKey()
            {
                Talralor.Bluetooth.Hci.Adapter.Adapter.InvokeAndTranslate(GenerateDhKeyAction ?? (GenerateDhKeyAction = GenerateDhKey), true);
            }

            /// <summary>
            /// PeerPublicKey is null until ReceivePublicKey has finished. Only the key is passed,
            /// not the connection handle.
            /// </summary>
            internal void GenerateDhKey()
            {
                Session.Parent.Connection.HostController.GenerateDHKey(PeerPublicKey);
            }

            internal void RequestSendDhKeyCheck()
            {
                Talralor.Bluetooth.Hci.Adapter.Adapter.InvokeAndTranslate(SendDhKeyCheckAction ?? (SendDhKeyCheckAction = SendDhKeyCheck), true);
            }

            internal void SendDhKeyCheck()
            {
                // DhKeyCheck must be set by the caller before this runs. It is sent reversed, like
                // the random value.
                Session.Parent.Connection.HostController.SmpPairingDHKeyCheck(Session.Parent.Connection.Handle, DhKeyCheck.Reverse().ToArray());
            }

            /// <summary>
            /// Sends the encryption start through the wait call and then turns the resulting event
            /// into a security level. Encryption on with SelectedMethod not zero gives level 4.
            /// Encryption on with SelectedMethod zero gives 2. Encryption off gives 1.
            /// </summary>
            internal void HandleEncryptionChanged()
            {
                var changeEvent = Session.Parent.Connection.WaitForEvent<EncryptionChangeEvent>(
                    OnEncryptionChangedAction ?? (OnEncryptionChangedAction = RequestStartEncryption),
                    BleEventId.EncryptionChange,
                    Session.TimeoutSource.Token.WaitHandle,
                    Session.Parent.AbortToken);

                ConnectionSecurity newSecurity = new ConnectionSecurity(1, changeEvent.EncryptionEnabled ? (Session.SelectedMethod != 0 ? 4 : 2) : 1);
                // X2 pads the handle to at least two hex digits: handle 1 logs as 0x01 and handle
                // 0x40 as 0x40, while handles above 0xFF print more digits.
                Session.Parent.Connection.Log.Info(string.Format("Connection security update (Connection:0x{0:X2} {1})", Session.Parent.Connection.Handle, newSecurity.ToString()));
                // Security is assigned only after the log line, and only once an EncryptionChange
                // event has been returned by the wait.
                Session.Parent.Connection.Security = newSecurity;
            }

            internal void RequestStartEncryption()
            {
                Talralor.Bluetooth.Hci.Adapter.Adapter.InvokeAndTranslate(StartEncryptionAction ?? (StartEncryptionAction = StartEncryption), true);
            }

            internal void StartEncryption()
            {
                // Two new zero-filled arrays of 8 and 2 bytes are passed ahead of the reversed
                // EncryptionKey. EncryptionKey must be set before encryption is requested.
                Session.Parent.Connection.HostController.StartEncryption(Session.Parent.Connection.Handle, new byte[8], new byte[2], EncryptionKey.Reverse().ToArray());
            }
        }

        /// <summary>
        /// Sends a confirm value for the session held by KeyExchange. KeyExchange and its Session
        /// must be set before RequestSendConfirm is used.
        /// </summary>
        private sealed class ConfirmState
        {
            public byte[] ConfirmValue;
            public InitiatorKeyExchangeState KeyExchange;
            public Action SendConfirmAction;

            internal void RequestSendConfirm()
            {
                Talralor.Bluetooth.Hci.Adapter.Adapter.InvokeAndTranslate(SendConfirmAction ?? (SendConfirmAction = SendConfirm), true);
            }

            internal void SendConfirm()
            {
                // ConfirmValue is sent reversed, matching the other SMP values in this file.
                KeyExchange.Session.Parent.Connection.HostController.SmpPairingConfirm(KeyExchange.Session.Parent.Connection.Handle, ConfirmValue.Reverse().ToArray());
            }
        }

        /// <summary>
        /// The counterpart of InitiatorKeyExchangeState for legacy pairing. It sends a confirm
        /// value and a random value, then starts encryption with ShortTermKey instead of a
        /// Diffie-Hellman-derived key.
        /// </summary>
        private sealed class LegacyPairingState
        {
            public byte[] ConfirmValue;
            public byte[] RandomValue;
            public byte[] ShortTermKey;
            public PairingSessionContext Context;
            public Action SendConfirmAction;
            public Action SendRandomAction;
            public Action StartEncryptionAction;
            public Action RequestStartEncryptionAction;

            internal void RequestSendConfirm()
            {
                Talralor.Bluetooth.Hci.Adapter.Adapter.InvokeAndTranslate(SendConfirmAction ?? (SendConfirmAction = SendConfirm), true);
            }

            internal void SendConfirm()
            {
                // Context supplies the connection and handle. ConfirmValue is sent in reversed
                // byte order and is not modified.
                Context.Parent.Connection.HostController.SmpPairingConfirm(Context.Parent.Connection.Handle, ConfirmValue.Reverse().ToArray());
            }

            internal void RequestSendRandom()
            {
                Talralor.Bluetooth.Hci.Adapter.Adapter.InvokeAndTranslate(SendRandomAction ?? (SendRandomAction = SendRandom), true);
            }

            internal void SendRandom()
            {
                // RandomValue is reversed into a new array before sending, so the stored bytes
                // keep their order.
                Context.Parent.Connection.HostController.SmpPairingRandom(Context.Parent.Connection.Handle, RandomValue.Reverse().ToArray());
            }

            /// <summary>
            /// Shares its shape with the key-exchange version, but the encrypted, non-zero-method
            /// case maps to level 3 instead of 4. The encrypted, zero-method case still maps to 2,
            /// and unencrypted maps to 1.
            /// </summary>
            internal void HandleEncryptionChanged()
            {
                var changeEvent = Context.Parent.Connection.WaitForEvent<EncryptionChangeEvent>(
                    RequestStartEncryptionAction ?? (RequestStartEncryptionAction = RequestStartEncryption),
                    BleEventId.EncryptionChange,
                    Context.TimeoutSource.Token.WaitHandle,
                    Context.Parent.AbortToken);

                ConnectionSecurity newSecurity = new ConnectionSecurity(1, changeEvent.EncryptionEnabled ? (Context.SelectedMethod != 0 ? 3 : 2) : 1);
                Context.Parent.Connection.Log.Info(string.Format("Connection security update (Connection:0x{0:X2} {1})", Context.Parent.Connection.Handle, newSecurity.ToString()));
                Context.Parent.Connection.Security = newSecurity;
            }

            internal void RequestStartEncryption()
            {
                Talralor.Bluetooth.Hci.Adapter.Adapter.InvokeAndTranslate(StartEncryptionAction ?? (StartEncryptionAction = StartEncryption), true);
            }

            internal void StartEncryption()
            {
                // ShortTermKey takes the place of EncryptionKey here. The zero-filled 8- and
                // 2-byte arrays are the same as in the other StartEncryption.
                Context.Parent.Connection.HostController.StartEncryption(Context.Parent.Connection.Handle, new byte[8], new byte[2], ShortTermKey.Reverse().ToArray());
            }
        }

        /// <summary>
        /// Answers a controller's request for a long-term key on a reconnection. When EncryptionKey
        /// is set it sends the stored key and waits for the resulting encryption change. When
        /// EncryptionKey is null it sends a negative reply and does not wait.
        /// </summary>
        private sealed class EncryptionStartState
        {
            public EncKey EncryptionKey;
            public HciConnection Connection;
            public CancellationToken AbortToken;
            public Action LongTermKeyReplyAction;
            public Action OnEncryptionRequestedAction;
            public Action NegativeReplyAction;

            internal void ExecuteEncryptionStart()
            {
                // The 30000 ms source cancels itself after 30 seconds, and its token's wait handle
                // serves as the timeout for the wait below.
                var cts = new CancellationTokenSource(30000);
                try
                {
                    if (EncryptionKey != null)
                    {
                        var changeEvent = Connection.WaitForEvent<EncryptionChangeEvent>(
                            OnEncryptionRequestedAction ?? (OnEncryptionRequestedAction = RequestLongTermKeyReply),
                            BleEventId.EncryptionChange,
                            cts.Token.WaitHandle,
                            AbortToken);
                        // Level 1 stays in place when the event reports encryption off.
                        int security = 1;

                        if (changeEvent.EncryptionEnabled)
                        {
                            // The stored key's flags select the level: Auth with Lesc gives 4,
                            // Auth without Lesc gives 3, and no Auth gives 2.
                            if (EncryptionKey.EncInfo.Auth)
                                security = EncryptionKey.EncInfo.Lesc ? 4 : 3;
                            else
                                security = 2;
                        }

                        ConnectionSecurity newSecurity = new ConnectionSecurity(1, security);
                        Connection.Log.Info(string.Format("Connection security update (Connection:0x{0:X2} {1})", Connection.Handle, newSecurity.ToString()));
                        Connection.Security = newSecurity;
                        // Returning here skips the negative reply. The finally block still runs.
                        return;
                    }

                    // Reached only when no key is stored. The negative reply is sent without
                    // waiting for any event.
                    Talralor.Bluetooth.Hci.Adapter.Adapter.InvokeAndTranslate(NegativeReplyAction ?? (NegativeReplyAction = SendLongTermKeyNegativeReply), true);
                }
                finally
                {
                    // Runs on success, on the negative-reply path and on exceptions, so
                    // pairingTask is cleared after every attempt, even if the wait throws.
                    if (cts != null)
                    {
                        cts.Dispose();
                    }
                    Connection.pairingTask = null;
                }
            }

            internal void RequestLongTermKeyReply()
            {
                Talralor.Bluetooth.Hci.Adapter.Adapter.InvokeAndTranslate(LongTermKeyReplyAction ?? (LongTermKeyReplyAction = SendLongTermKeyReply), true);
            }

            internal void SendLongTermKeyReply()
            {
                // The stored long-term key is sent reversed. This runs only on the non-null
                // EncryptionKey path.
                Connection.HostController.LongTermKeyRequestReply(Connection.Handle, EncryptionKey.EncInfo.LongTermKey.Reverse().ToArray());
            }

            internal void SendLongTermKeyNegativeReply()
            {
                Connection.HostController.LongTermKeyRequestNegativeReply(Connection.Handle);
            }
        }

        /// <summary>
        /// Listens for one awaited event type on one connection, while also watching for
        /// disconnection and pairing failure. Each outcome has its own signal, so a waiter can tell
        /// them apart.
        /// </summary>
        private sealed class EventWaitContext<TEvent> where TEvent : BleEvent
        {
            public HciConnection Connection;
            public BleEventId EventId;
            public TEvent Event;
            public AutoResetEvent EventSignal;
            public HciErrorCode DisconnectReason;
            public AutoResetEvent DisconnectSignal;
            public SmpPairingFailedReason FailureReason;
            public AutoResetEvent FailureSignal;

            internal void OnEventReceived(object sender, BleEventReceivedEventArgs e)
            {
                var connectionEvent = e.Event as ConnectionEvent;
                // Events that are not ConnectionEvent instances pass this filter, as do those on
                // this handle. Only connection events for other handles are dropped.
                if (connectionEvent != null && connectionEvent.ConnectionHandle != Connection.Handle)
                    return;

                // The awaited event is matched on both ID and type; it is stored before its
                // signal is set.
                if (e.Event.EventId == EventId && e.Event is TEvent)
                {
                    Event = (TEvent)e.Event;
                    EventSignal.Set();
                }

                // A disconnect is recorded only when its Status is Success. Other statuses leave
                // DisconnectSignal unset.
                if (e.Event.EventId == BleEventId.Disconnected)
                {
                    var disconnectedEvent = e.Event as DisconnectedEvent;
                    if (disconnectedEvent != null && disconnectedEvent.Status == HciErrorCode.Success)
                    {
                        DisconnectReason = disconnectedEvent.Reason;
                        DisconnectSignal.Set();
                    }
                }

                // Both the id and the runtime type must match before the cast, so an event
                // carrying this id but another type is ignored.
                if (e.Event.EventId == BleEventId.SmpPairingFailed && e.Event is SmpPairingFailedEvent)
                {
                    FailureReason = ((SmpPairingFailedEvent)e.Event).Reason;
                    FailureSignal.Set();
                }
            }
        }

        /// <summary>
        /// Collects outcomes from two sources. Peer events fill DisconnectReason and FailureReason,
        /// while local callbacks fill CallbackResponse or CallbackFailureReason. Each outcome has
        /// its own AutoResetEvent.
        /// </summary>
        private sealed class PairingFailureWaitState
        {
            public HciConnection Connection;
            public HciErrorCode DisconnectReason;
            public AutoResetEvent DisconnectSignal;
            public SmpPairingFailedReason FailureReason;
            public AutoResetEvent EventFailureSignal;
            public AuthenticationParameterArgs CallbackResponse;
            public AutoResetEvent ResponseSignal;
            public SmpPairingFailedReason CallbackFailureReason;
            public AutoResetEvent CallbackFailureSignal;

            internal void OnEventReceived(object sender, BleEventReceivedEventArgs e)
            {
                var connectionEvent = e.Event as ConnectionEvent;
                if (connectionEvent != null && connectionEvent.ConnectionHandle != Connection.Handle)
                    return;

                if (e.Event.EventId == BleEventId.Disconnected)
                {
                    var disconnectedEvent = e.Event as DisconnectedEvent;
                    if (disconnectedEvent != null && disconnectedEvent.Status == HciErrorCode.Success)
                    {
                        DisconnectReason = disconnectedEvent.Reason;
                        DisconnectSignal.Set();
                    }
                }

                if (e.Event.EventId == BleEventId.SmpPairingFailed && e.Event is SmpPairingFailedEvent)
                {
                    FailureReason = ((SmpPairingFailedEvent)e.Event).Reason;
                    EventFailureSignal.Set();
                }
            }

            /// <summary>
            /// The response is stored before ResponseSignal is set, so a waiter released by the
            /// signal reads the stored value.
            /// </summary>
            internal void OnResponseReceived(object sender, AuthenticationParameterArgs e)
            {
                CallbackResponse = e;
                ResponseSignal.Set();
            }

            /// <summary>
            /// CallbackFailureReason is written before CallbackFailureSignal is set.
            /// SendPairingFailed later sends this stored reason.
            /// </summary>
            internal void OnFailureReceived(object sender, SmpPairingFailedReason e)
            {
                CallbackFailureReason = e;
                CallbackFailureSignal.Set();
            }

            /// <summary>
            /// Used when no callback reason applies. It always sends PairingNotSupported.
            /// </summary>
            internal void SendPairingFailedDefault()
            {
                Connection.HostController.SmpPairingFailed(Connection.Handle, SmpPairingFailedReason.PairingNotSupported);
            }

            internal void SendPairingFailed()
            {
                // Reads CallbackFailureReason, so it is meaningful only after OnFailureReceived
                // has run.
                Connection.HostController.SmpPairingFailed(Connection.Handle, CallbackFailureReason);
            }
        }

        /// <summary>
        /// Waits for a passkey string from a callback, alongside disconnect and peer-failure
        /// events. The passkey is stored before PasskeySignal is set.
        /// </summary>
        private sealed class PasskeyEntryContext
        {
            public HciConnection Connection;
            public HciErrorCode DisconnectReason;
            public AutoResetEvent DisconnectSignal;
            public SmpPairingFailedReason FailureReason;
            public AutoResetEvent FailureSignal;
            public string Passkey;
            public AutoResetEvent PasskeySignal;

            internal void OnEventReceived(object sender, BleEventReceivedEventArgs e)
            {
                var connectionEvent = e.Event as ConnectionEvent;
                if (connectionEvent != null && connectionEvent.ConnectionHandle != Connection.Handle)
                    return;

                if (e.Event.EventId == BleEventId.Disconnected)
                {
                    var disconnectedEvent = e.Event as DisconnectedEvent;
                    if (disconnectedEvent != null && disconnectedEvent.Status == HciErrorCode.Success)
                    {
                        DisconnectReason = disconnectedEvent.Reason;
                        DisconnectSignal.Set();
                    }
                }

                if (e.Event.EventId == BleEventId.SmpPairingFailed && e.Event is SmpPairingFailedEvent)
                {
                    FailureReason = ((SmpPairingFailedEvent)e.Event).Reason;
                    FailureSignal.Set();
                }
            }

            internal void OnPasskeyReceived(object sender, string passkey)
            {
                Passkey = passkey;
                PasskeySignal.Set();
            }

            /// <summary>
            /// SendPairingFailedDefault and SendPairingFailed both send PasskeyEntryFailed.
            /// </summary>
            internal void SendPairingFailedDefault()
            {
                Connection.HostController.SmpPairingFailed(Connection.Handle, SmpPairingFailedReason.PasskeyEntryFailed);
            }

            internal void SendPairingFailed()
            {
                Connection.HostController.SmpPairingFailed(Connection.Handle, SmpPairingFailedReason.PasskeyEntryFailed);
            }
        }

        /// <summary>
        /// Waits for a yes or no confirmation from a callback, alongside disconnect and
        /// peer-failure events. Confirmed is written before ConfirmedSignal is set.
        /// </summary>
        private sealed class ConfirmWaitState
        {
            public HciConnection Connection;
            public HciErrorCode DisconnectReason;
            public AutoResetEvent DisconnectSignal;
            public SmpPairingFailedReason FailureReason;
            public AutoResetEvent FailureSignal;
            public bool Confirmed;
            public AutoResetEvent ConfirmedSignal;

            internal void OnEventReceived(object sender, BleEventReceivedEventArgs e)
            {
                var connectionEvent = e.Event as ConnectionEvent;
                if (connectionEvent != null && connectionEvent.ConnectionHandle != Connection.Handle)
                    return;

                if (e.Event.EventId == BleEventId.Disconnected)
                {
                    var disconnectedEvent = e.Event as DisconnectedEvent;
                    if (disconnectedEvent != null && disconnectedEvent.Status == HciErrorCode.Success)
                    {
                        DisconnectReason = disconnectedEvent.Reason;
                        DisconnectSignal.Set();
                    }
                }

                if (e.Event.EventId == BleEventId.SmpPairingFailed && e.Event is SmpPairingFailedEvent)
                {
                    FailureReason = ((SmpPairingFailedEvent)e.Event).Reason;
                    FailureSignal.Set();
                }
            }

            internal void OnConfirmationReceived(object sender, bool confirmed)
            {
                Confirmed = confirmed;
                ConfirmedSignal.Set();
            }

            internal void SendPairingFailedDefault()
            {
                // The only failure method in this class. It always reports
                // NumericComparisonFailed.
                Connection.HostController.SmpPairingFailed(Connection.Handle, SmpPairingFailedReason.NumericComparisonFailed);
            }
        }

        /// <summary>
        /// Collects the key-distribution events a peer may send after pairing. Each type has its
        /// own field, but all five share InformationSignal.
        /// </summary>
        private sealed class EncryptionInfoWaitState
        {
            public HciConnection Connection;
            public SmpEncryptionInformationEvent EncryptionInfo;
            /// <summary>
            /// Because this is an AutoResetEvent, several events arriving before a waiter wakes
            /// release it only once. The waiter has to check which fields are non-null, not count
            /// signals.
            /// </summary>
            public AutoResetEvent InformationSignal;
            public SmpMasterIdentificationEvent MasterIdentification;
            public SmpIdentityInformationEvent IdentityInformation;
            public SmpIdentityAddressInformationEvent IdentityAddressInformation;
            public SmpSigningInformationEvent SigningInformation;
            public HciErrorCode DisconnectReason;
            public AutoResetEvent DisconnectSignal;
            public SmpPairingFailedReason FailureReason;
            public AutoResetEvent FailureSignal;

            internal void OnEventReceived(object sender, BleEventReceivedEventArgs e)
            {
                var connectionEvent = e.Event as ConnectionEvent;
                if (connectionEvent != null && connectionEvent.ConnectionHandle != Connection.Handle)
                    return;

                if (e.Event.EventId == BleEventId.SmpEncryptionInformation && e.Event is SmpEncryptionInformationEvent)
                {
                    // A later event of the same type overwrites the stored one, so only the most
                    // recent of each kind is kept.
                    EncryptionInfo = (SmpEncryptionInformationEvent)e.Event;
                    InformationSignal.Set();
                }

                if (e.Event.EventId == BleEventId.SmpMasterIdentification && e.Event is SmpMasterIdentificationEvent)
                {
                    MasterIdentification = (SmpMasterIdentificationEvent)e.Event;
                    InformationSignal.Set();
                }

                if (e.Event.EventId == BleEventId.SmpIdentityInformation && e.Event is SmpIdentityInformationEvent)
                {
                    IdentityInformation = (SmpIdentityInformationEvent)e.Event;
                    InformationSignal.Set();
                }

                if (e.Event.EventId == BleEventId.SmpIdentityAddressInformation && e.Event is SmpIdentityAddressInformationEvent)
                {
                    IdentityAddressInformation = (SmpIdentityAddressInformationEvent)e.Event;
                    InformationSignal.Set();
                }

                if (e.Event.EventId == BleEventId.SmpSigningInformation && e.Event is SmpSigningInformationEvent)
                {
                    SigningInformation = (SmpSigningInformationEvent)e.Event;
                    InformationSignal.Set();
                }

                if (e.Event.EventId == BleEventId.Disconnected)
                {
                    var disconnectedEvent = e.Event as DisconnectedEvent;
                    if (disconnectedEvent != null && disconnectedEvent.Status == HciErrorCode.Success)
                    {
                        DisconnectReason = disconnectedEvent.Reason;
                        DisconnectSignal.Set();
                    }
                }

                if (e.Event.EventId == BleEventId.SmpPairingFailed && e.Event is SmpPairingFailedEvent)
                {
                    FailureReason = ((SmpPairingFailedEvent)e.Event).Reason;
                    FailureSignal.Set();
                }
            }
        }

        /// <summary>
        /// Values run from Idle through Started and Confirmed to Completed, numbered 0 to 3.
        /// </summary>
        private enum PairingMethod
        {
            Idle = 0,
            Started = 1,
            Confirmed = 2,
            Completed = 3
        }
    }
}
