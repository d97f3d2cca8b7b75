/*
 * Handles incoming controller and protocol events for one connection and runs the security pairing
 * steps. HandleEvent sorts each BleEvent by id. Link-parameter events update the connection's
 * properties in place. L2CAP signaling and security requests are handed to an EventDispatcher and
 * queued on AdapterExecutionQueue. SMP pairing and long-term-key requests start a background Task
 * that is stored in pairingTask under lock(this). The Start methods wrap a context object in
 * Task.Run, and each wait helper subscribes to HostController.EventReceived and any user reply
 * event, triggers its step, blocks in WaitAny until the reply, a peer failure, a disconnect, the
 * caller's timeout handle or cancellation, and unsubscribes in finally.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Talralor.Bluetooth.Adapter;
using Talralor.Bluetooth.Core;
using Talralor.Bluetooth.Core.Gap;
using Talralor.Bluetooth.Core.Hci;
using Talralor.Bluetooth.Core.Smp;
using Talralor.Bluetooth.Hci.Att;
using Talralor.Bluetooth.Hci.Common;
using Talralor.Bluetooth.Hci.L2cap;
using Talralor.Bluetooth.Hci.Smp;
using Talralor.DotNETLibrary.Log;
using ConnectionParameter = Talralor.Bluetooth.Adapter.ConnectionParameter;

namespace Talralor.Bluetooth.Hci.Adapter
{
    internal sealed partial class HciConnection : IConnection, IDisposable
    {
        private partial class AuthenticationParameterArgs : EventArgs
        {
            /// <summary>
            /// Read-only values of a user reply; AwaitPairingResponse copies Bond, Mitm, Lesc and
            /// IoCapabilities from it into the SecurityParameter it returns.
            /// </summary>
            private readonly bool bond;
            private readonly bool mitm;
            private readonly bool lesc;
            private readonly IoCapabilities ioCapabilities;

            /// <summary>
            /// Bond also sets the key distribution built in AwaitPairingResponse: when true, Enc
            /// and Id are asked for on both sides, and Sign is asked for in no case.
            /// </summary>
            public bool Bond
            {
                get { return bond; }
            }

            public bool Mitm
            {
                get { return mitm; }
            }

            public bool Lesc
            {
                get { return lesc; }
            }
        }

        /// <summary>
        /// A 5 by 5 table of PairingMethod values. There is one row per IO capability, labeled on
        /// the right, and one column per IO capability, labeled in the header, both in the order
        /// DisplayOnly, DisplayYesNo, KeyboardOnly, NoInputNoOutput, KeyboardDisplay. Every cell in
        /// the NoInputNoOutput row and column is Idle. Example: [2, 0] is the KeyboardOnly row and
        /// DisplayOnly column, which holds Confirmed.
        /// </summary>
        private static readonly PairingMethod[,] LegacyInitiatorMethods = new PairingMethod[,]
        {
            // DisplayOnly              DisplayYesNo            KeyboardOnly            NoInputNoOutput         KeyboardDisplay
           {PairingMethod.Idle,         PairingMethod.Idle,         PairingMethod.Started,      PairingMethod.Idle,     PairingMethod.Started},      // DisplayOnly
           {PairingMethod.Idle,         PairingMethod.Idle,         PairingMethod.Started,      PairingMethod.Idle,     PairingMethod.Started},      // DisplayYesNo
           {PairingMethod.Confirmed,    PairingMethod.Confirmed,    PairingMethod.Started,      PairingMethod.Idle,     PairingMethod.Confirmed},    // KeyboardOnly
           {PairingMethod.Idle,         PairingMethod.Idle,         PairingMethod.Idle,         PairingMethod.Idle,     PairingMethod.Idle},         // NoInputNoOutput
           {PairingMethod.Confirmed,    PairingMethod.Confirmed,    PairingMethod.Started,      PairingMethod.Idle,     PairingMethod.Confirmed},    // KeyboardDisplay
        };

        /// <summary>
        /// Same layout as LegacyInitiatorMethods and equal to it except where both row and column
        /// are DisplayYesNo or KeyboardDisplay. Those four cells hold Completed here: [1, 1] is
        /// Completed but Idle in the legacy table, and [4, 4] is Completed but Confirmed there.
        /// </summary>
        private static readonly PairingMethod[,] SecureInitiatorMethods = new PairingMethod[,]
        {
            // DisplayOnly              DisplayYesNo            KeyboardOnly            NoInputNoOutput         KeyboardDisplay
           {PairingMethod.Idle,         PairingMethod.Idle,         PairingMethod.Started,      PairingMethod.Idle,     PairingMethod.Started},      // DisplayOnly
           {PairingMethod.Idle,         PairingMethod.Completed,    PairingMethod.Started,      PairingMethod.Idle,     PairingMethod.Completed},    // DisplayYesNo
           {PairingMethod.Confirmed,    PairingMethod.Confirmed,    PairingMethod.Started,      PairingMethod.Idle,     PairingMethod.Confirmed},    // KeyboardOnly
           {PairingMethod.Idle,         PairingMethod.Idle,         PairingMethod.Idle,         PairingMethod.Idle,     PairingMethod.Idle},         // NoInputNoOutput
           {PairingMethod.Confirmed,    PairingMethod.Completed,    PairingMethod.Started,      PairingMethod.Idle,     PairingMethod.Completed},    // KeyboardDisplay
        };

        /// <summary>
        /// Responder counterpart of LegacyInitiatorMethods: each Started cell of the initiator
        /// table is Confirmed here and each Confirmed cell is Started, except KeyboardOnly against
        /// KeyboardOnly, [2, 2], which is Started in both; all Idle cells are the same.
        /// </summary>
        private static readonly PairingMethod[,] LegacyResponderMethods = new PairingMethod[,]
        {
            // DisplayOnly              DisplayYesNo            KeyboardOnly            NoInputNoOutput         KeyboardDisplay
           {PairingMethod.Idle,         PairingMethod.Idle,         PairingMethod.Confirmed,    PairingMethod.Idle,     PairingMethod.Confirmed},    // DisplayOnly
           {PairingMethod.Idle,         PairingMethod.Idle,         PairingMethod.Confirmed,    PairingMethod.Idle,     PairingMethod.Confirmed},    // DisplayYesNo
           {PairingMethod.Started,      PairingMethod.Started,      PairingMethod.Started,      PairingMethod.Idle,     PairingMethod.Started},      // KeyboardOnly
           {PairingMethod.Idle,         PairingMethod.Idle,         PairingMethod.Idle,         PairingMethod.Idle,     PairingMethod.Idle},         // NoInputNoOutput
           {PairingMethod.Started,      PairingMethod.Started,      PairingMethod.Confirmed,    PairingMethod.Idle,     PairingMethod.Started},      // KeyboardDisplay
        };

        /// <summary>
        /// LegacyResponderMethods with the same four DisplayYesNo and KeyboardDisplay cells set to
        /// Completed, mirroring how SecureInitiatorMethods differs from its legacy table.
        /// </summary>
        private static readonly PairingMethod[,] SecureResponderMethods = new PairingMethod[,]
        {
            // DisplayOnly              DisplayYesNo            KeyboardOnly            NoInputNoOutput         KeyboardDisplay
           {PairingMethod.Idle,         PairingMethod.Idle,         PairingMethod.Confirmed,    PairingMethod.Idle,     PairingMethod.Confirmed},    // DisplayOnly
           {PairingMethod.Idle,         PairingMethod.Completed,    PairingMethod.Confirmed,    PairingMethod.Idle,     PairingMethod.Completed},    // DisplayYesNo
           {PairingMethod.Started,      PairingMethod.Started,      PairingMethod.Started,      PairingMethod.Idle,     PairingMethod.Started},      // KeyboardOnly
           {PairingMethod.Idle,         PairingMethod.Idle,         PairingMethod.Idle,         PairingMethod.Idle,     PairingMethod.Idle},         // NoInputNoOutput
           {PairingMethod.Started,      PairingMethod.Completed,    PairingMethod.Confirmed,    PairingMethod.Idle,     PairingMethod.Completed},    // KeyboardDisplay
        };

        /// <summary>
        /// Each block tests its own BleEventId, so at most one block acts on a given event. Blocks
        /// that must reply or need longer work pass the typed event to the dispatcher and queue it,
        /// so this method does not wait on the peer. The pairing blocks return once they act; in
        /// every other case control falls through to id checks that cannot match.
        /// </summary>
        private void HandleEvent(BleEvent e)
        {
            // A fresh dispatcher per call, so each queued callback sees only the event it was
            // queued for, even if another event arrives before it runs.
            var dispatcher = new EventDispatcher();
            dispatcher.Connection = this;

            if (e.EventId == BleEventId.ConnectionParameterUpdate)
            {
                // LE Connection Update Complete event
                var connectionUpdateEvent = e as ConnectionParameterUpdateEvent;
                // Only a successful update is applied; a failed one leaves Parameter unchanged.
                // The values are copied into the adapter-level ConnectionParameter type aliased at
                // the top.
                if (connectionUpdateEvent != null && connectionUpdateEvent.Status == HciErrorCode.Success)
                {
                    ConnectionParameter connectionParameter = new ConnectionParameter(connectionUpdateEvent.ConnectionParameter.Interval,
                        connectionUpdateEvent.ConnectionParameter.SlaveLatency,
                        connectionUpdateEvent.ConnectionParameter.SupervisionTimeout);
                    Log.Info($"Connection parameter update ({connectionParameter})");
                    Parameter = connectionParameter;
                }
            }

            if (e.EventId == BleEventId.L2capSignalingConnectionParameterUpdateRequest)
            {
                dispatcher.ConnectionParameterUpdateRequest = e as L2capSignalingConnectionParameterUpdateRequestEvent;
                if (dispatcher.ConnectionParameterUpdateRequest != null)
                {
                    // L2CAP Signaling - Connection Parameter Update Response
                    AdapterExecutionQueue.QueueUserWorkItem(new WaitCallback(dispatcher.OnConnectionParameterUpdateRequest), null);
                }
            }

            if (e.EventId == BleEventId.L2capSignalingDisconnectionRequest)
            {
                dispatcher.DisconnectionRequest = e as L2capSignalingDisconnectionRequestEvent;
                // A disconnection request is only answered when FindChannel locates a channel with
                // the requested destination CID; a request for any other CID gets no queued reply
                // from this method.
                if (dispatcher.DisconnectionRequest != null && FindChannel(dispatcher.DisconnectionRequest.DestinationCid, false) != null)
                {
                    // L2CAP Signaling - Disconnection Response
                    AdapterExecutionQueue.QueueUserWorkItem(new WaitCallback(dispatcher.OnDisconnectionRequest), null);
                }
            }

            if (e.EventId == BleEventId.L2capSignalingLeCreditBasedConnectionRequest)
            {
                dispatcher.LeCreditConnectionRequest = e as L2capSignalingLeCreditBasedConnectionRequestEvent;
                if (dispatcher.LeCreditConnectionRequest != null)
                {
                    // L2CAP Signaling - LE Credit Based Connection Response
                    AdapterExecutionQueue.QueueUserWorkItem(new WaitCallback(dispatcher.OnLeCreditConnectionRequest), null);
                }
            }

            if (e.EventId == BleEventId.L2capLeCreditBasedDataReceived)
            {
                dispatcher.LeCreditDataReceived = e as L2capLeCreditBasedDataReceivedEvent;
                if (dispatcher.LeCreditDataReceived != null)
                {
                    // Data delivery is queued as well, so HandleEvent returns before the received
                    // data is processed.
                    AdapterExecutionQueue.QueueUserWorkItem(new WaitCallback(dispatcher.OnLeCreditDataReceived), null);
                }
            }

            if (e.EventId == BleEventId.RemoteConnectionParameterRequest)
            {
                dispatcher.RemoteConnectionParameterRequest = e as RemoteConnectionParameterRequestEvent;
                if (dispatcher.RemoteConnectionParameterRequest != null)
                {
                    // LE Remote Connection Parameter Request Reply
                    AdapterExecutionQueue.QueueUserWorkItem(new WaitCallback(dispatcher.OnRemoteConnectionParameterRequest), null);
                }
            }

            if (e.EventId == BleEventId.AttExchangeMtuRequest)
            {
                var requestEvent = e as AttExchangeMtuRequestEvent;
                if (requestEvent != null)
                {
                    // Notify HCI controller about the ATT MTU supported by the host
                    ushort hostAttMtu = Configuration.MaxAttMtu;
                    ((Adapter)Adapter).HostController.AttExchangeMtuResponse(requestEvent.ConnectionHandle, hostAttMtu);

                    // The ATT MTU used for the connection is the minimum of the client supported value and the server/ host supported value.
                    int attMtu = Math.Min(requestEvent.ClientRxMtu, hostAttMtu);
                    Log.Info($"ATT MTU update ({attMtu} Bytes)");
                    // The host maximum is sent back before AttMtu changes. Example: ClientRxMtu
                    // 517 with MaxAttMtu 247 stores 247, while ClientRxMtu 23 stores 23.
                    AttMtu = attMtu;
                }
            }

            if (e.EventId == BleEventId.DataLengthUpdate)
            {
                // Event: LE Data Length Update Complete
                var dataLengthUpdateEvent = e as DataLengthUpdateEvent;
                // Unlike the parameter and PHY blocks, no status is checked, so any
                // DataLengthUpdateEvent replaces DataLength; each field is cast to int for
                // ConnectionDataLength.
                if (dataLengthUpdateEvent != null)
                {
                    ConnectionDataLength dataLength = new ConnectionDataLength((int)dataLengthUpdateEvent.MaxRxOctets,
                        (int)dataLengthUpdateEvent.MaxRxTimeUs,
                        (int)dataLengthUpdateEvent.MaxTxOctets,
                        (int)dataLengthUpdateEvent.MaxTxTimeUs);
                    Log.Info($"Data length update ({dataLength})");
                    DataLength = dataLength;
                }
            }

            if (e.EventId == BleEventId.PhyUpdate)
            {
                var phyUpdateEvent = e as PhyUpdateEvent;
                // Only a successful PHY update is recorded, as the pair of receive and transmit
                // PHYs.
                if (phyUpdateEvent != null && phyUpdateEvent.Status == HciErrorCode.Success)
                {
                    ConnectionPhys phys = new ConnectionPhys(phyUpdateEvent.RxPhy, phyUpdateEvent.TxPhy);
                    Log.Info($"Phy update ({phys})");
                    Phys = phys;
                }
            }

            if (e.EventId == BleEventId.SmpPairingRequest)
            {
                var pairingRequestEvent = e as SmpPairingRequestEvent;
                // Only a peripheral starts pairing on this request; in the central role the event
                // passes on and nothing is done.
                if (pairingRequestEvent != null && Role == Role.Peripheral)
                {
                    // Pairing request from the central
                    lock (this)
                    {
                        // The lock makes the pairingTask check and assignment one step against
                        // other code that locks this connection. While a task is stored, a new
                        // request is refused with a Pairing Failed that carries
                        // BrEdrPairingInProgress.
                        if (pairingTask != null)
                        {
                            // pairing pending
                            ((Adapter)Adapter).HostController.SmpPairingFailed(pairingRequestEvent.ConnectionHandle, SmpPairingFailedReason.BrEdrPairingInProgress);
                        }
                        else
                        {
                            // StartSmpPairing returns once the task is queued, so the lock is held
                            // only for the check and the assignment.
                            pairingTask = StartSmpPairing(pairingRequestEvent.Params);
                        }
                    }
                    return;
                }
            }

            if (e.EventId == BleEventId.SmpSecurityRequest)
            {
                dispatcher.SecurityRequest2 = e as SmpSecurityRequestEvent;
                // Only a central reacts to a security request. Unlike the pairing request, no task
                // is stored here; OnSecurityRequest is queued and runs later, outside this lock.
                if (dispatcher.SecurityRequest2 != null && Role == Role.Central)
                {
                    // Security request from the peripheral
                    lock (this)
                    {
                        if (pairingTask != null)
                        {
                            // pairing pending
                            ((Adapter)Adapter).HostController.SmpPairingFailed(dispatcher.SecurityRequest2.ConnectionHandle, SmpPairingFailedReason.BrEdrPairingInProgress);
                        }
                        else
                        {
                            AdapterExecutionQueue.QueueUserWorkItem(new WaitCallback(dispatcher.OnSecurityRequest), null);
                        }
                    }
                    return;
                }
            }

            if (e.EventId == BleEventId.LongTermKeyRequest)
            {
                var keyRequestEvent = e as LongTermKeyRequestEvent;
                // Only a peripheral answers a long-term-key request, and only when no pairing task
                // is stored; with a task present, this block sends no response.
                if (keyRequestEvent != null && Role == Role.Peripheral)
                {
                    // Encryption request from the master
                    lock (this)
                    {
                        if (pairingTask == null)
                        {
                            // start encryption
                            EncKey encKey = null;
                            // The ?. makes a missing DeviceDatabase act like an unknown device:
                            // deviceRecord is null and encKey stays null. A stored LocalEncKey for
                            // this Address is passed on as the bonded key.
                            IDeviceRecord deviceRecord = Adapter.DeviceDatabase?.Search(Address);
                            if (deviceRecord != null && deviceRecord.LocalEncKey != null)
                            {
                                // Bonded
                                encKey = deviceRecord.LocalEncKey;
                            }
                            // The new task is stored in pairingTask, so later pairing or security
                            // requests are answered with Pairing Failed while it is set.
                            pairingTask = StartLongTermKeyResponse(encKey);
                        }
                    }
                    return;
                }
            }

            if (e.EventId == BleEventId.Disconnected)
            {
                // LE Connection Closed event
                var connectionCloseEvent = e as DisconnectedEvent;
                // Only a close with Success status marks the connection as disconnected.
                if (connectionCloseEvent != null && connectionCloseEvent.Status == HciErrorCode.Success)
                {
                    IsDisconnected = true;

                    // Cancel passkey entry
                    if (isDataLengthPending == true)
                    {
                        // The flag is cleared and the completion event is raised with default
                        // arguments through RaiseAsync, without waiting for its handlers.
                        isDataLengthPending = false;
                        RaiseAsync(authenticationPasskeyCompleteHandler, this, new AuthenticationPasskeyCompleteEventArgs());
                    }
                }
            }
        }

        #region Pairing

        /// <summary>
        /// Handle a pairing request received from the central
        /// </summary>
        /// <param name="encParameterReceived">paring parameter received from the central</param>
        /// <param name="cancellationToken">cancellation token</param>
        /// <returns>task</returns>
        private Task StartSmpPairing(SecurityParameter encParameterReceived, CancellationToken cancellationToken = default(CancellationToken))
        {
            // The context carries the received request, this connection and the token, and
            // RunPairing does the work on a thread-pool thread. If the token is already canceled
            // when Task.Run is called, RunPairing never runs and the task ends canceled.
            var context = new PairingContext();
            context.SecurityParameter = encParameterReceived;
            context.Connection = this;
            context.CancellationToken = cancellationToken;
            return Task.Run(new Action(context.RunPairing), context.CancellationToken);
        }

        /// <summary>
        /// Start the authentication process
        /// </summary>
        /// <returns>task</returns>
        private Task StartAuthentication(bool bond, bool mitm, bool lesc, IoCapabilities ioCapabilities, CancellationToken cancellationToken = default(CancellationToken))
        {
            // Same pattern as StartSmpPairing for locally started authentication: the requested
            // bond, MITM, secure-connections and IO capability values go into a PairingSession
            // that Task.Run executes, with the same early-cancel rule.
            var session = new PairingSession();
            session.BondRequested = bond;
            session.MitmRequested = mitm;
            session.SecureConnections = lesc;
            session.LocalIoCapabilities = ioCapabilities;
            session.Connection = this;
            session.AbortToken = cancellationToken;
            return Task.Run(new Action(session.RunPairing), session.AbortToken);
        }

        /// <summary>
        /// Handle the central initiated encryption start
        /// </summary>
        /// <param name="encKey">the stored encryption key, null if not bonded yet</param>
        /// <returns>task</returns>
        private Task StartLongTermKeyResponse(EncKey encKey, CancellationToken cancellationToken = default(CancellationToken))
        {
            // A null encKey is passed on unchanged as EncryptionKey; per the summary it means no
            // bond is stored.
            var state = new EncryptionStartState();
            state.EncryptionKey = encKey;
            state.Connection = this;
            state.AbortToken = cancellationToken;
            // The Task is returned without waiting; HandleEvent stores the Task of this method and
            // of StartSmpPairing in pairingTask.
            return Task.Run(new Action(state.ExecuteEncryptionStart), state.AbortToken);
        }

        /// <summary>
        /// Wait for a single event from the peer
        /// </summary>
        private T WaitForEvent<T>(Action action, BleEventId eventId, WaitHandle timeoutEvent, CancellationToken cancellationToken) where T : BleEvent
        {
            // Returns the first event reported by the context's handler for this id, or throws for
            // every other outcome. The failure and disconnect reasons start as CommandNotSupported
            // and UnspecifiedError, and they are thrown with those values if the handler signals
            // without setting them.
            var context = new EventWaitContext<T>();
            context.Connection = this;
            context.EventId = eventId;
            context.Event = default(T);
            context.EventSignal = new AutoResetEvent(false);
            context.DisconnectReason = HciErrorCode.UnspecifiedError;
            context.DisconnectSignal = new AutoResetEvent(false);
            context.FailureSignal = new AutoResetEvent(false);
            context.FailureReason = SmpPairingFailedReason.CommandNotSupported;

            EventHandler<BleEventReceivedEventArgs> bleEventReceivedEventHandler = new EventHandler<BleEventReceivedEventArgs>(context.OnEventReceived);

            try
            {
                // Prepare ble event monitoring
                HostController.EventReceived += bleEventReceivedEventHandler;

                // The action runs only after the handler is subscribed, so a reply that arrives
                // while the action is still running is caught. If the action throws, the finally
                // block still unsubscribes.
                if (action != null)
                {
                    action();
                }

                // WaitAny returns the lowest index when several handles are set, so a received
                // event wins over a failure, disconnect, timeout or cancellation set at the same
                // moment. timeoutEvent must not be null, or WaitAny throws ArgumentNullException.
                WaitHandle[] signals = new WaitHandle[] { context.EventSignal, context.FailureSignal, context.DisconnectSignal, timeoutEvent, cancellationToken.WaitHandle };
                int signalIndex = WaitHandle.WaitAny(signals);

                if (signalIndex == WaitHandle.WaitTimeout)
                {
                    // Command status not received, time out occurred
                    throw new TimeoutException("Pairing timeout");
                }

                if (signals[signalIndex] == timeoutEvent)
                {
                    // Pairing timeout occurred
                    throw new TimeoutException("Pairing timeout");
                }

                if (signals[signalIndex] == cancellationToken.WaitHandle)
                {
                    // Cancellation requested
                    throw new OperationCanceledException("Authentication canceled");
                }

                if (signals[signalIndex] == context.DisconnectSignal)
                {
                    // Connection lost
                    throw new ConnectionLostException(context.DisconnectReason);
                }

                if (signals[signalIndex] == context.FailureSignal)
                {
                    // Pairing failure received
                    throw new SmpPairingFailedException(context.FailureReason, $"Authentication failed with reason '{context.FailureReason}'");
                }

                if (signals[signalIndex] == context.EventSignal)
                {
                    return context.Event;
                }

                throw new Exception("Unexpected event in event handling");
            }
            finally
            {
                // Stop ble event monitoring
                HostController.EventReceived -= bleEventReceivedEventHandler;
            }
        }

        /// <summary>
        /// Ask the user for the authentication parameters of a received pairing request
        /// </summary>
        private SecurityParameter AwaitPairingResponse(SecurityParameter encParameterReceived, WaitHandle timeoutEvent, CancellationToken cancellationToken)
        {
            // Blocks until the application accepts through AuthenticationParameterReplied or
            // rejects through PairingFailed, or until the peer fails, the link drops, the timeout
            // handle is set or the token is canceled. A user reject starts with reason
            // PairingNotSupported, a peer failure with CommandNotSupported.
            var state = new PairingFailureWaitState();
            state.Connection = this;
            state.CallbackResponse = null;
            state.ResponseSignal = new AutoResetEvent(false);
            state.CallbackFailureReason = SmpPairingFailedReason.PairingNotSupported;
            state.CallbackFailureSignal = new AutoResetEvent(false);
            state.DisconnectReason = HciErrorCode.UnspecifiedError;
            state.DisconnectSignal = new AutoResetEvent(false);
            state.EventFailureSignal = new AutoResetEvent(false);
            state.FailureReason = SmpPairingFailedReason.CommandNotSupported;

            EventHandler<BleEventReceivedEventArgs> bleEventReceivedEventHandler = new EventHandler<BleEventReceivedEventArgs>(state.OnEventReceived);
            EventHandler<AuthenticationParameterArgs> responseHandler = new EventHandler<AuthenticationParameterArgs>(state.OnResponseReceived);
            EventHandler<SmpPairingFailedReason> failureHandler = new EventHandler<SmpPairingFailedReason>(state.OnFailureReceived);

            try
            {
                // Prepare ble event monitoring
                HostController.EventReceived += bleEventReceivedEventHandler;
                // All three subscriptions are made before the request is raised, so a reply given
                // at once is not lost; the finally block removes them on every exit path.
                AuthenticationParameterReplied += responseHandler;
                PairingFailed += failureHandler;

                // The handler is copied to a local first, so the null check and the raise use the
                // same delegate even if subscribers change in between.
                EventHandler<AuthenticationParameterRequestEventArgs> handler = authParameterRequestHandler;
                if (handler == null)
                {
                    // No pairing parameter received registered
                    Log.Warn("Event AuthenticationParameterRequest not registered. Authentication parameter request is rejected.");
                    // With no handler to ask, the peer is sent Pairing Failed through
                    // InvokeAndTranslate before the exception is thrown, so both the peer and the
                    // caller see the rejection.
                    Talralor.Bluetooth.Hci.Adapter.Adapter.InvokeAndTranslate(new Action(state.SendPairingFailedDefault), false);

                    throw new SmpPairingFailedException(SmpPairingFailedReason.PairingNotSupported);
                }

                // RaiseAsync does not wait for the handler; the answer comes back later through
                // the events subscribed above.
                RaiseAsync(handler, this, new AuthenticationParameterRequestEventArgs(encParameterReceived.Bond,
                    encParameterReceived.Mitm,
                    encParameterReceived.Lesc,
                    encParameterReceived.IoCaps));

                // Wait for connection accept/reject or cancellation or timeout/ connection lost
                WaitHandle[] signals = new WaitHandle[] { state.ResponseSignal, state.CallbackFailureSignal, state.EventFailureSignal, state.DisconnectSignal, timeoutEvent, cancellationToken.WaitHandle };
                // Array order sets priority: an accept outranks a user reject, which outranks a
                // peer failure, a disconnect, the timeout and cancellation when several are set
                // together.
                int signalIndex = WaitHandle.WaitAny(signals);

                if (signalIndex == WaitHandle.WaitTimeout)
                {
                    // Command status not received, time out occurred
                    throw new TimeoutException("Pairing response timeout");
                }

                if (signals[signalIndex] == timeoutEvent)
                {
                    // Pairing timeout occurred
                    throw new TimeoutException("Pairing response timeout");
                }

                if (signals[signalIndex] == cancellationToken.WaitHandle)
                {
                    // Cancellation requested
                    throw new OperationCanceledException("Authentication canceled");
                }

                if (signals[signalIndex] == state.DisconnectSignal)
                {
                    // Connection lost
                    throw new ConnectionLostException(state.DisconnectReason);
                }

                if (signals[signalIndex] == state.EventFailureSignal)
                {
                    // Pairing failure received
                    throw new SmpPairingFailedException(state.FailureReason, $"Authentication failed with reason '{state.FailureReason}'");
                }

                // Only the user-reject path and the missing-handler path send Pairing Failed to
                // the peer from this method; peer failure, disconnect, timeout and cancellation
                // only throw.
                if (signals[signalIndex] == state.CallbackFailureSignal)
                {
                    // Reject authentication request from the peer device
                    Talralor.Bluetooth.Hci.Adapter.Adapter.InvokeAndTranslate(new Action(state.SendPairingFailed), false);

                    throw new SmpPairingFailedException(state.CallbackFailureReason);
                }

                if (signals[signalIndex] == state.ResponseSignal)
                {
                    // Accept authentication request from the peer device
                    AuthenticationParameterArgs response = state.CallbackResponse;
                    // The reply becomes the local pairing response, with the two false arguments
                    // fixed and key sizes from Configuration. Both key distributions ask for Enc
                    // and Id exactly when Bond is true and never for Sign. Example: Bond false
                    // gives Enc, Id and Sign all false on both sides.
                    return new SecurityParameter(response.Bond,
                        response.Mitm,
                        response.Lesc,
                        false,
                        response.IoCapabilities,
                        false,
                        (byte)Configuration.MinKeySize,
                        (byte)Configuration.MaxKeySize,
                        new KeyDistribution { Enc = response.Bond, Id = response.Bond, Sign = false },
                        new KeyDistribution { Enc = response.Bond, Id = response.Bond, Sign = false });
                }

                throw new Exception("Unexpected event in event handling");
            }
            finally
            {
                // Stop ble event monitoring
                HostController.EventReceived -= bleEventReceivedEventHandler;
                AuthenticationParameterReplied -= responseHandler;
                PairingFailed -= failureHandler;
            }
        }

        /// <summary>
        /// Receive passkey entry by the user
        /// </summary>
        /// <returns>passkey</returns>
        private uint ReadPasskeyEntry(WaitHandle timeoutEvent, CancellationToken cancellationToken)
        {
            // Wait for passkey entry
            var context = new PasskeyEntryContext();
            context.Connection = this;
            // Passkey starts null, so a signal with no stored string takes the no-entry path
            // below.
            context.Passkey = null;
            context.PasskeySignal = new AutoResetEvent(false);
            context.DisconnectReason = HciErrorCode.UnspecifiedError;
            context.DisconnectSignal = new AutoResetEvent(false);
            context.FailureSignal = new AutoResetEvent(false);
            context.FailureReason = SmpPairingFailedReason.CommandNotSupported;

            EventHandler<BleEventReceivedEventArgs> bleEventReceivedEventHandler = new EventHandler<BleEventReceivedEventArgs>(context.OnEventReceived);
            EventHandler<string> passkeyEntryHandler = new EventHandler<string>(context.OnPasskeyReceived);

            try
            {
                // Prepare ble event monitoring
                HostController.EventReceived += bleEventReceivedEventHandler;
                // The typed passkey arrives through PasskeyEntryReplied, so that subscription must
                // be in place before the prompt is raised.
                PasskeyEntryReplied += passkeyEntryHandler;

                // Handle passkey entry authentication
                RaiseAsync(authenticationPasskeyEntryHandler, this, new AuthenticationPasskeyEntryEventArgs());

                // Wait for connection accept/reject or cancellation or timeout/ connection lost
                WaitHandle[] waitSignals = new WaitHandle[] { context.PasskeySignal, context.FailureSignal, context.DisconnectSignal, timeoutEvent, cancellationToken.WaitHandle };
                // As in the other waits, the lowest set index wins, so an entered passkey outranks
                // a failure or disconnect set at the same time.
                int passkeyWaitIndex = WaitHandle.WaitAny(waitSignals);

                if (passkeyWaitIndex == WaitHandle.WaitTimeout)
                {
                    // Command status not received, time out occurred
                    throw new TimeoutException("Pairing response timeout");
                }

                if (waitSignals[passkeyWaitIndex] == timeoutEvent)
                {
                    // Pairing timeout occurred
                    throw new TimeoutException("Pairing response timeout");
                }

                if (waitSignals[passkeyWaitIndex] == cancellationToken.WaitHandle)
                {
                    // Cancellation requested
                    throw new OperationCanceledException("Authentication canceled");
                }

                if (waitSignals[passkeyWaitIndex] == context.DisconnectSignal)
                {
                    // Connection lost
                    throw new ConnectionLostException(context.DisconnectReason);
                }

                if (waitSignals[passkeyWaitIndex] == context.FailureSignal)
                {
                    // Pairing failure received
                    throw new SmpPairingFailedException(context.FailureReason, $"Authentication failed with reason '{context.FailureReason}'");
                }

                if (waitSignals[passkeyWaitIndex] == context.PasskeySignal)
                {
                    // check if passkey has been entered
                    if (context.Passkey == null)
                    {
                        // No passkey has been entered
                        Log.InfoFormat($"No passkey has been entered");
                        // A missing entry sends the default Pairing Failed and an unparsable one
                        // sends SendPairingFailed; both then throw PasskeyEntryFailed.
                        Talralor.Bluetooth.Hci.Adapter.Adapter.InvokeAndTranslate(new Action(context.SendPairingFailedDefault), false);

                        throw new SmpPairingFailedException(SmpPairingFailedReason.PasskeyEntryFailed);
                    }
                    uint pk;
                    // uint.TryParse with its default style: "123456" gives 123456 and " 42 " gives
                    // 42, while "12a", "-1" and "4294967296", which is too large for uint, fail
                    // and fall through to the reject below.
                    if (uint.TryParse(context.Passkey, out pk))
                    {
                        return pk;
                    }

                    // Invalid passkey has been entered
                    Log.InfoFormat($"Invalid passkey has been entered");
                    Talralor.Bluetooth.Hci.Adapter.Adapter.InvokeAndTranslate(new Action(context.SendPairingFailed), false);

                    throw new SmpPairingFailedException(SmpPairingFailedReason.PasskeyEntryFailed);
                }

                throw new Exception("Unexpected event in event handling");
            }
            finally
            {
                // Stop ble event monitoring
                PasskeyEntryReplied -= passkeyEntryHandler;
                // Unsubscribing in finally covers every throw above, so a late reply no longer
                // reaches this context.
                HostController.EventReceived -= bleEventReceivedEventHandler;
            }
        }

        /// <summary>
        /// Shows a value for comparison and returns normally only when the user confirms. A reject
        /// sends the default Pairing Failed and throws NumericComparisonFailed; the other outcomes
        /// throw as in WaitForEvent.
        /// </summary>
        private void ShowPasskeyDisplay(uint matchingKey, WaitHandle timeoutEvent, CancellationToken cancellationToken)
        {
            // Wait for passkey match confirmation
            var state = new ConfirmWaitState();
            state.Connection = this;
            // Confirmed starts false, so a confirmation signal with no answer stored counts as a
            // reject.
            state.Confirmed = false;
            state.ConfirmedSignal = new AutoResetEvent(false);
            state.DisconnectReason = HciErrorCode.UnspecifiedError;
            state.DisconnectSignal = new AutoResetEvent(false);
            state.FailureSignal = new AutoResetEvent(false);
            state.FailureReason = SmpPairingFailedReason.CommandNotSupported;

            EventHandler<BleEventReceivedEventArgs> bleEventReceivedEventHandler = new EventHandler<BleEventReceivedEventArgs>(state.OnEventReceived);
            EventHandler<bool> passkeyMatchConfirmHandler = new EventHandler<bool>(state.OnConfirmationReceived);

            try
            {
                // Prepare ble event monitoring
                HostController.EventReceived += bleEventReceivedEventHandler;
                // The user's yes or no arrives through DisplayMatchReplied, subscribed before
                // the display is raised.
                DisplayMatchReplied += passkeyMatchConfirmHandler;

                // Handle passkey match request
                RaiseAsync(authenticationPasskeyDisplayHandler, this, new AuthenticationPasskeyDisplayEventArgs(matchingKey.ToString("D6"), true));

                // Wait for connection accept/reject or cancellation or timeout/ connection lost
                WaitHandle[] waitSignals = new WaitHandle[] { state.ConfirmedSignal, state.FailureSignal, state.DisconnectSignal, timeoutEvent, cancellationToken.WaitHandle };
                // The value is shown via ToString("D6"), zero-padded to at least six digits: 1234
                // appears as "001234" and 999999 as "999999", passed together with true to the
                // display handler.
                int passkeyWaitIndex = WaitHandle.WaitAny(waitSignals);

                if (passkeyWaitIndex == WaitHandle.WaitTimeout)
                {
                    // Command status not received, time out occurred
                    throw new TimeoutException("Pairing response timeout");
                }

                if (waitSignals[passkeyWaitIndex] == timeoutEvent)
                {
                    // Pairing timeout occurred
                    throw new TimeoutException("Pairing response timeout");
                }

                if (waitSignals[passkeyWaitIndex] == cancellationToken.WaitHandle)
                {
                    // Cancellation requested
                    throw new OperationCanceledException("Authentication canceled");
                }

                if (waitSignals[passkeyWaitIndex] == state.DisconnectSignal)
                {
                    // Connection lost
                    throw new ConnectionLostException(state.DisconnectReason);
                }

                if (waitSignals[passkeyWaitIndex] == state.FailureSignal)
                {
                    // Pairing failure received
                    throw new SmpPairingFailedException(state.FailureReason, $"Authentication failed with reason '{state.FailureReason}'");
                }

                // This method returns nothing, so leaving this block after a confirmed match is
                // the success path.
                if (waitSignals[passkeyWaitIndex] == state.ConfirmedSignal)
                {
                    // check if passkey match has been confirmed
                    if (!state.Confirmed)
                    {
                        Log.InfoFormat($"Passkey match not confirmed");
                        Talralor.Bluetooth.Hci.Adapter.Adapter.InvokeAndTranslate(new Action(state.SendPairingFailedDefault), false);

                        throw new SmpPairingFailedException(SmpPairingFailedReason.NumericComparisonFailed);
                    }
                }
                else
                {
                    throw new Exception("Unexpected event in event handling");
                }
            }
            finally
            {
                // Stop ble event monitoring
                DisplayMatchReplied -= passkeyMatchConfirmHandler;
                HostController.EventReceived -= bleEventReceivedEventHandler;
            }
        }

        /// <summary>
        /// Collects the keys announced in encPairingRequest.KdistResponder and returns them once
        /// every expected piece has arrived; only the responder distribution flags are read. The
        /// action runs after subscribing, so the first key cannot arrive unseen.
        /// </summary>
        private SecurityKeys WaitForSecurityKeys(Action action, SecurityParameter encPairingRequest, bool authenticated, bool lesc, WaitHandle timeoutEvent, CancellationToken cancellationToken)
        {
            var state = new EncryptionInfoWaitState();
            state.Connection = this;

            // Wait for the keys distributed by the peer
            SecurityKeys binding = new SecurityKeys();

            // All five key slots start null; the loop below treats null as not received yet.
            state.InformationSignal = new AutoResetEvent(false);
            state.EncryptionInfo = null;
            state.MasterIdentification = null;
            state.IdentityInformation = null;
            state.IdentityAddressInformation = null;
            state.SigningInformation = null;
            state.DisconnectReason = HciErrorCode.UnspecifiedError;
            state.DisconnectSignal = new AutoResetEvent(false);
            state.FailureSignal = new AutoResetEvent(false);
            state.FailureReason = SmpPairingFailedReason.CommandNotSupported;

            EventHandler<BleEventReceivedEventArgs> bleEventReceivedEventHandler = new EventHandler<BleEventReceivedEventArgs>(state.OnEventReceived);

            try
            {
                // Prepare ble event monitoring
                HostController.EventReceived += bleEventReceivedEventHandler;

                if (action != null)
                {
                    action();
                }

                // InformationSignal is an AutoResetEvent, so one signal may stand for several
                // pieces that arrived close together. Each wake re-checks every slot instead of
                // counting signals, and any missing piece sends the loop back to wait. The same
                // timeoutEvent bounds the whole collection, not each piece.
                while (true)
                {
                    // Wait for keys
                    WaitHandle[] signals = new WaitHandle[] { state.InformationSignal, state.FailureSignal, state.DisconnectSignal, timeoutEvent, cancellationToken.WaitHandle };
                    int signalIndex = WaitHandle.WaitAny(signals);

                    if (signalIndex == WaitHandle.WaitTimeout)
                    {
                        // Command status not received, time out occurred
                        throw new TimeoutException("Pairing response timeout");
                    }

                    if (signals[signalIndex] == timeoutEvent)
                    {
                        // Pairing timeout occurred
                        throw new TimeoutException("Pairing response timeout");
                    }

                    if (signals[signalIndex] == cancellationToken.WaitHandle)
                    {
                        // Cancellation requested
                        throw new OperationCanceledException("Authentication canceled");
                    }

                    if (signals[signalIndex] == state.DisconnectSignal)
                    {
                        // Connection lost
                        throw new ConnectionLostException(state.DisconnectReason);
                    }

                    if (signals[signalIndex] == state.FailureSignal)
                    {
                        // Pairing failure received
                        throw new SmpPairingFailedException(state.FailureReason, $"Authentication failed with reason '{state.FailureReason}'");
                    }

                    if (signals[signalIndex] != state.InformationSignal)
                    {
                        throw new Exception("Unexpected event in event handling");
                    }

                    // With lesc true, the Enc pair is not waited for even if KdistResponder.Enc is
                    // set, and it is not stored below either. Example: lesc false, Enc and Id set,
                    // Sign clear: the loop leaves only after EncryptionInfo, MasterIdentification,
                    // IdentityInformation and IdentityAddressInformation are all non-null.
                    if (!lesc && encPairingRequest.KdistResponder.Enc)
                    {
                        // Enc
                        if (state.EncryptionInfo == null)
                        {
                            continue;
                        }
                        if (state.MasterIdentification == null)
                        {
                            continue;
                        }
                    }

                    if (encPairingRequest.KdistResponder.Id)
                    {
                        // Id
                        if (state.IdentityInformation == null)
                        {
                            continue;
                        }
                        if (state.IdentityAddressInformation == null)
                        {
                            continue;
                        }
                    }

                    // Sign
                    if (!encPairingRequest.KdistResponder.Sign || state.SigningInformation != null)
                    {
                        // Getting here means Enc and Id are complete or not required; the loop
                        // exits once the signing key is either not required or present.
                        break;
                    }
                }

                // The LTK, EDIV and Rand byte arrays are each reversed before storing, so the
                // stored key holds the opposite byte order of the received fields; authenticated
                // becomes the key's authenticated flag.
                if (encPairingRequest.KdistResponder.Enc && !lesc)
                {
                    binding.EncKey = new EncKey(new EncryptionInformation(state.EncryptionInfo.Ltk.Reverse().ToArray(),
                        authenticated,
                        false),
                        new MasterIdentification(state.MasterIdentification.EDiv.Reverse().ToArray(),
                        state.MasterIdentification.Rand.Reverse().ToArray()));
                }

                if (encPairingRequest.KdistResponder.Id)
                {
                    // The identity address is stored as received; only the IRK bytes are reversed.
                    binding.IdKey = new IdKey(state.IdentityAddressInformation.Address,
                        new Irk(state.IdentityInformation.Irk.Reverse().ToArray()));
                }

                if (encPairingRequest.KdistResponder.Sign)
                {
                    // A key whose distribution flag is clear stays unset in the returned
                    // SecurityKeys.
                    binding.SignKey = new SignKey(state.SigningInformation.SignatureKey.Reverse().ToArray());
                }

                // Return new keys to the initiator
                return binding;
            }
            finally
            {
                // Stop ble event monitoring
                HostController.EventReceived -= bleEventReceivedEventHandler;
            }
        }

        #endregion
    }
}
