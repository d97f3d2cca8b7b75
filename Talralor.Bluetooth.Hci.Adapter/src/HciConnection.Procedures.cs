namespace Talralor.Bluetooth.Hci.Adapter
{
    using System;
    using System.Collections.Generic;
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
    using Talralor.DotNETLibrary.Log;

    /// <summary>
    /// Connection class.
    /// </summary>
    internal sealed partial class HciConnection : IConnection, IDisposable
    {
        /// <summary>
        /// Exchange att mtu with timeout und cancellation.
        /// </summary>
        /// <param name="attMtu">Local att mtu (endpoint RX MTU).</param>
        /// <param name="timeout">Timeout [ms].</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <returns>Att mtu.</returns>
        public int ExchangeAttMtu(int attMtu, int timeout = 1000, CancellationToken cancellationToken = default(CancellationToken))
        {
            // Every MTU exchange runs under its own lock, so concurrent callers queue here instead
            // of sending overlapping requests whose responses could not be told apart.
            lock (this.attMtuLock)
            {
                this.EnsureUsable();

                ushort remoteAttMtu = 0;
                // The handler must be attached before the request is sent, otherwise a fast
                // response could be raised before anyone listens and the wait would run into the
                // timeout.
                var attMtuExchanged = new AutoResetEvent(false);
                var disconnected = new AutoResetEvent(false);

                EventHandler<BleEventReceivedEventArgs> eventReceived = (s, e) =>
                {
                    AttExchangeMtuResponseEvent response;
                    AttErrorResponseEvent error;
                    DisconnectedEvent commandStatus;
                    ConnectedEvent connectionComplete;

                    if ((response = e.Event as AttExchangeMtuResponseEvent) != null && response.ConnectionHandle == this.Handle)
                    {
                        // Att exchange mtu response event for this connection
                        remoteAttMtu = response.ServerRxMtu;
                        attMtuExchanged.Set();
                    }
                    else if ((error = e.Event as AttErrorResponseEvent) != null && error.ConnectionHandle == this.Handle)
                    {
                        // Att error response event for this connection
                        if ((AttOpCode)error.RequestOpCode == AttOpCode.ExchangeMtuRequest)
                        {
                            // A server that refuses the exchange keeps the default ATT MTU of
                            // 23, so the minimum below is taken against that.
                            remoteAttMtu = 23;
                            attMtuExchanged.Set();
                        }
                    }
                    else if ((commandStatus = e.Event as DisconnectedEvent) != null && commandStatus.ConnectionHandle == this.Handle)
                    {
                        // Disconnection complete command status event for this connection
                        disconnected.Set();
                    }
                    else if ((connectionComplete = e.Event as ConnectedEvent) != null)
                    {
                        // Connection request event: Role turned primary / secondary
                        disconnected.Set();
                    }
                };

                this.Log.Info(string.Format("Exchange ATT MTU... (Client RX MTU:{0})", attMtu));

                try
                {
                    ((Adapter)this.Adapter).HostController.EventReceived += eventReceived;

                    // Exchange ATT MTU request
                    Talralor.Bluetooth.Hci.Adapter.Adapter.InvokeAndTranslate(() => ((Adapter)this.Adapter).HostController.AttExchangeMtuRequest(this.Handle, (ushort)attMtu), true);

                    // The wait order matters: WaitAny reports the lowest signalled index, so a
                    // disconnect that arrives together with a response wins and the call fails
                    // rather than returning a value for a dead link.
                    WaitHandle[] waitHandles =
                    {
                        disconnected,
                        attMtuExchanged,
                        cancellationToken.WaitHandle
                    };

                    int index = WaitHandle.WaitAny(waitHandles, timeout);
                    if (index == WaitHandle.WaitTimeout)
                    {
                        // No answer
                        throw new Exception("Unable to exchange ATT MTU (timeout)");
                    }
                    else if (waitHandles[index] == attMtuExchanged)
                    {
                        // ATT MTU exchange
                        int txMtu = Math.Min(remoteAttMtu, (ushort)attMtu);
                        this.AttMtu = txMtu;
                        this.Log.Info(string.Format("ATT MTU update (ATT MTU:{0}Bytes)", txMtu));
                        // Returns the field behind AttMtu, so the value is whatever the property
                        // setter stored for txMtu.
                        return this.attMtu;
                    }
                    else if (waitHandles[index] == disconnected)
                    {
                        // Disconnection complete or connection complete event
                        throw new Exception("Connection lost");
                    }
                    else if (waitHandles[index] == cancellationToken.WaitHandle)
                    {
                        throw new Exception("ATT MTU exchange cancelled");
                    }
                    else
                    {
                        throw new Exception("Unable to exchange ATT MTU");
                    }
                }
                finally
                {
                    ((Adapter)this.Adapter).HostController.EventReceived -= eventReceived;
                }
            }
        }

        /// <summary>
        /// Exchange att mtu async with timeout und cancellation.
        /// </summary>
        /// <param name="attMtu">Local att mtu (endpoint RX MTU).</param>
        /// <param name="timeout">Timeout [ms].</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <returns>Att mtu task.</returns>
        public Task<int> ExchangeAttMtuAsync(int attMtu, int timeout = 1000, CancellationToken cancellationToken = default(CancellationToken))
        {
            // The token is passed to Task.Run as well, so a token that is already cancelled gives
            // a cancelled task without the exchange being started.
            return Task.Run(() => this.ExchangeAttMtu(attMtu, timeout, cancellationToken), cancellationToken);
        }

        /// <summary>
        /// Update phys with timeout und cancellation.
        /// </summary>
        /// <param name="rx">Phy rx tranceiver preference bitmask.</param>
        /// <param name="tx">Phy tx tranceiver preference bitmask.</param>
        /// <param name="timeout">Timeout [ms].</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        public void UpdatePhys(Phy rx, Phy tx, int timeout = 1000, CancellationToken cancellationToken = default(CancellationToken))
        {
            // Phy updates and RSSI reads share one lock, so an RSSI read waits until a phy update
            // in progress has finished or failed.
            lock (this.procedureLock)
            {
                this.EnsureUsable();

                // Some checks
                if (rx == Phy.Phy2M || tx == Phy.Phy2M)
                {
                    // Feature checks run before anything goes to the controller, so an unsupported
                    // phy request fails at once instead of after a controller error or timeout.
                    if (!((Adapter)this.Adapter).HostController.LocalSupportedFeatures.LE2MPHY)
                    {
                        throw new NotSupportedException("This dongle doesn't support 2MBit Phy");
                    }
                }

                // Each preference is compared for equality, so a combined bitmask that includes
                // Coded alongside another phy is not caught by this check.
                if (rx == Phy.PhyCoded || tx == Phy.PhyCoded)
                {
                    if (!((Adapter)this.Adapter).HostController.LocalSupportedFeatures.LECodedPHY)
                    {
                        throw new NotSupportedException("This dongle doesn't support Coded Phy");
                    }
                }

                var updated = new AutoResetEvent(false);
                var disconnected = new AutoResetEvent(false);
                HciErrorCode status = HciErrorCode.Success;

                EventHandler<BleEventReceivedEventArgs> eventReceived = (s, e) =>
                {
                    PhyUpdateEvent completeEvent;
                    DisconnectedEvent disconnectionComplete;

                    if ((completeEvent = e.Event as PhyUpdateEvent) != null && completeEvent.ConnectionHandle == this.Handle)
                    {
                        // Phy update complete event for this connection; a failed status is
                        // thrown in the waiting caller below.
                        status = completeEvent.Status;
                        updated.Set();
                    }
                    else if ((disconnectionComplete = e.Event as DisconnectedEvent) != null && disconnectionComplete.ConnectionHandle == this.Handle)
                    {
                        // Disconnection complete event for this connection
                        disconnected.Set();
                    }
                };

                // Only used for the log line; the controller call below takes tx before rx, the
                // reverse of this method's parameters.
                var phy = new ConnectionPhys(rx, tx);
                this.Log.Info(string.Format("Update phy... ({0})", phy));

                try
                {
                    ((Adapter)this.Adapter).HostController.EventReceived += eventReceived;

                    // Phy update
                    ((Adapter)this.Adapter).HostController.PhyUpdate(this.Handle, tx, rx);

                    WaitHandle[] waitHandles =
                    {
                        disconnected,
                        updated,
                        cancellationToken.WaitHandle
                    };

                    // Connection loss is listed first so it takes precedence over a completion
                    // signalled at the same time.
                    int index = WaitHandle.WaitAny(waitHandles, timeout);
                    if (index == WaitHandle.WaitTimeout)
                    {
                        // No answer
                        throw new Exception("Unable to update the phy (timeout)");
                    }
                    else if (waitHandles[index] == updated)
                    {
                        if (status != HciErrorCode.Success)
                        {
                            throw new HciStatusException("Unable to update Phys", status);
                        }

                        // Phy updated
                        return;
                    }
                    else if (waitHandles[index] == disconnected)
                    {
                        // Disconnection complete event
                        throw new Exception("Connection lost");
                    }
                    else if (waitHandles[index] == cancellationToken.WaitHandle)
                    {
                        throw new Exception("Phy update cancelled");
                    }
                    else
                    {
                        throw new Exception("Unable to update the phy");
                    }
                }
                finally
                {
                    ((Adapter)this.Adapter).HostController.EventReceived -= eventReceived;
                }
            }
        }

        /// <summary>
        /// Update phys async with timeout und cancellation.
        /// </summary>
        /// <param name="rx">Phy rx tranceiver preference bitmask.</param>
        /// <param name="tx">Phy tx tranceiver preference bitmask.</param>
        /// <param name="timeout">Timeout [ms].</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        public Task UpdatePhysAsync(Phy rx, Phy tx, int timeout = 1000, CancellationToken cancellationToken = default(CancellationToken))
        {
            // Runs the blocking update on a pool thread; a cancelled token before start yields a
            // cancelled task without touching the controller.
            return Task.Run(() => this.UpdatePhys(rx, tx, timeout, cancellationToken), cancellationToken);
        }

        /// <summary>
        /// Read rssi.
        /// </summary>
        /// <param name="timeout">Timeout [ms].</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <returns>Rssi value.</returns>
        public sbyte ReadRssi(int timeout = 1000, CancellationToken cancellationToken = default(CancellationToken))
        {
            // Timeout and token are not used by the read; the call blocks for as long as the
            // controller read takes.
            lock (this.procedureLock)
            {
                this.EnsureUsable();

                sbyte rssi = ((Adapter)this.Adapter).HostController.ReadRssi(this.Handle);
                // An RSSI of 127 is treated as a failed read and raised as an error instead of
                // being returned as a signal level.
                if (rssi == 127)
                {
                    throw new Exception("Unable to read RSSI value");
                }

                return rssi;
            }
        }

        /// <summary>
        /// Read rssi async.
        /// </summary>
        /// <param name="timeout">Timeout [ms].</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <returns>Rssi value.</returns>
        public Task<sbyte> ReadRssiAsync(int timeout = 1000, CancellationToken cancellationToken = default(CancellationToken))
        {
            return Task.Run(() => this.ReadRssi(timeout, cancellationToken), cancellationToken);
        }

        /// <summary>
        /// Authenticate.
        /// </summary>
        /// <param name="bond">True if bonding is required, false otherwise.</param>
        /// <param name="mitm">True if man in the middle protection is required, false otherwise.</param>
        /// <param name="lesc">True if LE secure connections are requested, false otherwise.</param>
        /// <param name="ioCapabilities">Io capabilities.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        public void Authenticate(bool bond, bool mitm, bool lesc, IoCapabilities ioCapabilities, CancellationToken cancellationToken = default(CancellationToken))
        {
            // Authentication and encryption share this lock, so on one connection they never run
            // at the same time from these methods.
            lock (this.pendingLock)
            {
                // Only the central side may start pairing; a peripheral has to ask the peer
                // through RequestSecurity.
                if (this.Role == Role.Peripheral)
                {
                    throw new NotSupportedException("Authenticate is only allowed when connection role is master.");
                }

                this.EnsureUsable();

                // The inner lock on the object guards pairingTask, the one field that marks a
                // pairing in progress.
                lock (this)
                {
                    // A second pairing while one is running is refused with a pairing failure
                    // instead of starting a parallel procedure.
                    if (this.pairingTask != null)
                    {
                        // Pairing procedure already in progress
                        throw new SmpPairingFailedException(SmpPairingFailedReason.BrEdrPairingInProgress);
                    }

                    // Start task
                    this.pairingTask = this.StartAuthentication(bond, mitm, lesc, ioCapabilities, cancellationToken);
                }

                // Wait for completion
                try
                {
                    // Cancelling the token stops this wait with OperationCanceledException; the
                    // pairing task keeps running under its own token and pairingTask is not reset
                    // here.
                    this.pairingTask.Wait(cancellationToken);
                }
                catch (AggregateException e)
                {
                    // Throw inner exception
                    foreach (Exception ex in e.InnerExceptions)
                    {
                        // Rethrows the first inner exception only; its original stack trace is
                        // replaced by this throw.
                        throw ex;
                    }
                }
            }
        }

        /// <summary>
        /// Authenticate async.
        /// </summary>
        /// <param name="bond">True if bonding is required, false otherwise.</param>
        /// <param name="mitm">True if man in the middle protection is required, false otherwise.</param>
        /// <param name="lesc">True if LE secure connections are requested, false otherwise.</param>
        /// <param name="ioCapabilities">Io capabilities.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        public Task AuthenticateAsync(bool bond, bool mitm, bool lesc, IoCapabilities ioCapabilities, CancellationToken cancellationToken = default(CancellationToken))
        {
            // The blocking authentication runs on a pool thread; an already cancelled token yields
            // a cancelled task without starting it.
            return Task.Run(() => this.Authenticate(bond, mitm, lesc, ioCapabilities, cancellationToken), cancellationToken);
        }

        /// <summary>
        /// Send SMP pairing response in reply to pairing paramater request event.
        /// </summary>
        /// <param name="mitmProtectionRequired">True if man in the middle protection is required, false otherwise.</param>
        /// <param name="oobDataPresent">True if Out Of Bound data is present, false otherwise.</param>
        /// <param name="bondingRequired">True if bonding is required, false otherwise.</param>
        /// <param name="ioCapabilities">Peripheral Io capabilities.</param>
        public void AuthenticationParameterReply(bool mitmProtectionRequired, bool oobDataPresent, bool bondingRequired, IoCapabilities ioCapabilities)
        {
            // The reply is handed straight to the stored handler; no state or role is checked
            // here, so it is only meaningful while a parameter request is waiting for it.
            this.authParameterReplyHandler(this, new AuthenticationParameterArgs(mitmProtectionRequired, oobDataPresent, bondingRequired, ioCapabilities));
        }

        /// <summary>
        /// Send SMP pairing failed in reply to pairing paramater request event.
        /// </summary>
        /// <param name="reason">Smp pairing failed reason.</param>
        public void AuthenticationParameterReply(SmpPairingFailedReason reason)
        {
            // Hands the failure reason to the stored handler, which ends a pairing that is waiting
            // for parameters.
            this.smpPairingFailedHandler(this, reason);
        }

        /// <summary>
        /// Send SMP pairing confirm in reply to passkey entry request.
        /// </summary>
        /// <param name="passKey">Passkey. Six character string 000000-999999.</param>
        public void AuthenticationPasskeyEntryReply(string passKey)
        {
            // The passkey is passed on as given; its format is not checked here.
            this.passkeyEntryReplyHandler(this, passKey);
        }

        /// <summary>
        /// Send SMP pairing confirm in reply to display match request.
        /// </summary>
        /// <param name="match">True when user validated match, false when user canceled validation.</param>
        public void AuthenticationDisplayMatchReply(bool match)
        {
            // Passes the user's decision on; false is the path for a cancelled comparison.
            this.displayMatchReplyHandler(this, match);
        }

        /// <summary>
        /// Encrypt with timeout und cancellation.
        /// </summary>
        /// <param name="encKey">Enc key.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        public void Encrypt(EncKey encKey, CancellationToken cancellationToken = default(CancellationToken))
        {
            // Encryption shares the lock with Authenticate, so a key cannot be applied while
            // pairing is still running on this connection.
            lock (this.pendingLock)
            {
                // Only the central side may start encryption with a stored key.
                if (this.Role == Role.Peripheral)
                {
                    throw new NotSupportedException("Encrypt is only allowed when connection role is master.");
                }

                this.EnsureUsable();

                // Written by the event handler before encryptionChangedEvent is set, so it is
                // always assigned when that handle wins the wait.
                EncryptionChangeEvent encryptionChanged = null;

                // Encrypt start
                var encryptionChangedEvent = new AutoResetEvent(false);
                // An already encrypted link answers with a key refresh instead of an encryption
                // change, so both count as success.
                var keyRefreshedEvent = new AutoResetEvent(false);
                // Keeps UnspecifiedError when the loss is reported without a reason from the
                // disconnection or connection event.
                HciErrorCode reason = HciErrorCode.UnspecifiedError;
                var disconnected = new AutoResetEvent(false);

                // Delegate for various eventing
                EventHandler<BleEventReceivedEventArgs> eventReceived = (s, f) =>
                {
                    EncryptionChangeEvent encryptionChangeEvent = f.Event as EncryptionChangeEvent;
                    DisconnectedEvent disconnectionCompleteEvent;
                    ConnectedEvent connectionCompleteEvent;

                    if (encryptionChangeEvent != null && encryptionChangeEvent.ConnectionHandle == this.Handle)
                    {
                        // Encryption change
                        encryptionChanged = encryptionChangeEvent;
                        encryptionChangedEvent.Set();
                    }
                    else if (f.Event.EventId == BleEventId.EncryptionKeyRefresh)
                    {
                        // Encryption key refreshed on an already encrypted link
                        keyRefreshedEvent.Set();
                    }
                    else if ((disconnectionCompleteEvent = f.Event as DisconnectedEvent) != null && disconnectionCompleteEvent.ConnectionHandle == this.Handle)
                    {
                        // Disconnection complete event
                        reason = disconnectionCompleteEvent.Reason;
                        disconnected.Set();
                    }
                    else if ((connectionCompleteEvent = f.Event as ConnectedEvent) != null)
                    {
                        // Connection complete event
                        reason = connectionCompleteEvent.Status;
                        // A connection complete for any handle ends this wait as a lost
                        // connection, with that event's status as the reason.
                        disconnected.Set();
                    }
                };

                this.Log.Info("Encryption establish...");

                try
                {
                    ((Adapter)this.Adapter).HostController.EventReceived += eventReceived;

                    // Things are prepared, lets start the encryption
                    ((Adapter)this.Adapter).HostController.StartEncryption(this.Handle, encKey.MasterIdentification.Rand.Reverse().ToArray(), encKey.MasterIdentification.Ediv.Reverse().ToArray(), encKey.EncInfo.LongTermKey.Reverse().ToArray());

                    WaitHandle[] waitHandles =
                    {
                        disconnected,
                        encryptionChangedEvent,
                        keyRefreshedEvent,
                        cancellationToken.WaitHandle
                    };

                    // Encryption uses a fixed wait of 5000 ms; there is no timeout parameter on
                    // this method.
                    int index = WaitHandle.WaitAny(waitHandles, 5000);
                    if (index == WaitHandle.WaitTimeout)
                    {
                        // No answer
                        throw new Exception("Unable to encrypt (timeout)");
                    }
                    else if (waitHandles[index] == encryptionChangedEvent)
                    {
                        // Encrypt start
                        if (encryptionChanged.Status != HciErrorCode.Success)
                        {
                            throw new HciStatusException("Encryption failed", encryptionChanged.Status);
                        }

                        // A success status alone is not enough; the event must also report that
                        // encryption is on.
                        if (!encryptionChanged.EncryptionEnabled)
                        {
                            throw new Exception("Encryption not enabled");
                        }
                    }
                    else if (waitHandles[index] == keyRefreshedEvent)
                    {
                        // Encryption key refreshed
                    }
                    else if (waitHandles[index] == disconnected)
                    {
                        // Disconnection complete or connection complete event
                        throw new ConnectionLostException(reason);
                    }
                    else if (waitHandles[index] == cancellationToken.WaitHandle)
                    {
                        throw new Exception("Encrypt cancelled");
                    }
                    else
                    {
                        throw new Exception("Unable to encrypt");
                    }

                    // Security level follows the key: 2 for an unauthenticated key, 3 for an
                    // authenticated one, and 4 when it is also an LE secure connections key; the
                    // first value is always 1.
                    var security = new ConnectionSecurity(
                        1,
                        encKey.EncInfo.Auth ? (encKey.EncInfo.Lesc ? 4 : 3) : 2);
                    this.Log.Info(string.Format("Connection security update (Connection:0x{0:X2} {1})", this.Handle, security.ToString()));
                    // Security is only updated after success; every failure path throws before
                    // this line and leaves the old value.
                    this.Security = security;
                }
                finally
                {
                    ((Adapter)this.Adapter).HostController.EventReceived -= eventReceived;
                }
            }
        }

        /// <summary>
        /// Encrypt async with timeout und cancellation.
        /// </summary>
        /// <param name="encKey">Enc key.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        public Task EncryptAsync(EncKey encKey, CancellationToken cancellationToken = default(CancellationToken))
        {
            return Task.Run(() => this.Encrypt(encKey, cancellationToken), cancellationToken);
        }

        /// <summary>
        /// Security request.
        /// </summary>
        /// <param name="mitmProtectionRequired">True if man in the middle protection is required, false otherwise.</param>
        /// <param name="oobDataPresent">True if Out Of Bound data is present, false otherwise.</param>
        /// <param name="bondingRequired">True if bonding is required, false otherwise.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        public void RequestSecurity(bool mitmProtectionRequired, bool oobDataPresent, bool bondingRequired, CancellationToken cancellationToken = default(CancellationToken))
        {
            lock (this.pendingLock)
            {
                // Only the peripheral side may ask the central for security; the request is sent
                // without waiting for any answer.
                if (this.Role == Role.Central)
                {
                    throw new NotSupportedException("RequestSecurity is only allowed when connection role is slave.");
                }

                ((Adapter)this.Adapter).HostController.SmpSecurityRequest(this.Handle, mitmProtectionRequired, oobDataPresent, bondingRequired);
            }
        }

        /// <summary>
        /// Security request async.
        /// </summary>
        /// <param name="mitmProtectionRequired">True if man in the middle protection is required, false otherwise.</param>
        /// <param name="oobDataPresent">True if Out Of Bound data is present, false otherwise.</param>
        /// <param name="bondingRequired">True if bonding is required, false otherwise.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        public Task RequestSecurityAsync(bool mitmProtectionRequired, bool oobDataPresent, bool bondingRequired, CancellationToken cancellationToken = default(CancellationToken))
        {
            // The token only affects whether the task starts; the request itself is sent without a
            // wait.
            return Task.Run(() => this.RequestSecurity(mitmProtectionRequired, oobDataPresent, bondingRequired, cancellationToken), cancellationToken);
        }

        /// <summary>
        /// Le credit based connection setup with timeout und cancellation.
        /// </summary>
        /// <param name="leSpsm">LE PSM.</param>
        /// <param name="mtu">Client RxMTU.</param>
        /// <param name="mps">Client RxMPS.</param>
        /// <param name="initialCredits">Client initial credits.</param>
        /// <param name="timeout">Timeout [ms].</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <returns>Local Cid.</returns>
        public ushort LeCreditBasedConnectionSetup(ushort leSpsm, ushort mtu, ushort mps, ushort initialCredits, int timeout = 1000, CancellationToken cancellationToken = default(CancellationToken))
        {
            // Channel setup, close, transmit and request replies share this lock, so the channel
            // table and request identifiers change under one lock only.
            lock (this.creditLock)
            {
                this.EnsureUsable();

                L2capSignalingLeCreditBasedConnectionResponseEvent leCreditBasedConnectionResponse = null;

                var responseReceivedResetEvent = new AutoResetEvent(false);
                var connectionLost = new AutoResetEvent(false);

                EventHandler<BleEventReceivedEventArgs> eventReceived = (s, e) =>
                {
                    L2capSignalingLeCreditBasedConnectionResponseEvent leCreditBasedConnectionResponseEvent;
                    DisconnectedEvent disconnectionCompleteEvent;
                    ConnectedEvent connectionCompleteEvent;

                    if ((leCreditBasedConnectionResponseEvent = e.Event as L2capSignalingLeCreditBasedConnectionResponseEvent) != null && leCreditBasedConnectionResponseEvent.ConnectionHandle == this.Handle)
                    {
                        // Le credit based connection response for this connection
                        leCreditBasedConnectionResponse = leCreditBasedConnectionResponseEvent;
                        responseReceivedResetEvent.Set();
                    }
                    else if ((disconnectionCompleteEvent = e.Event as DisconnectedEvent) != null && disconnectionCompleteEvent.ConnectionHandle == this.Handle)
                    {
                        // Disconnection complete event for this connection
                        connectionLost.Set();
                    }
                    else if ((connectionCompleteEvent = e.Event as ConnectedEvent) != null)
                    {
                        // Connection complete event: Role turned primary / secondary
                        connectionLost.Set();
                    }
                };

                this.Log.Info(string.Format("Setup LE credit based connection... (LE PSM:{0}, MTU:{1}, MPS:{2}, Initial Credits:{3})", leSpsm, mtu, mps, initialCredits));

                // Zero marks that no CID was allocated yet, so the catch block only releases a CID
                // that was actually taken.
                ushort localCid = 0;

                try
                {
                    ((Adapter)this.Adapter).HostController.EventReceived += eventReceived;

                    // The CID is only reserved by not being in the table or the pending request;
                    // it is added to the table only once the peer accepts.
                    localCid = this.AllocateLocalCid();

                    // Le credit based connection request
                    ((Adapter)this.Adapter).HostController.L2capSignalingLeCreditBasedConnectionRequest(this.Handle, this.requestIdentifier++, leSpsm, localCid, mtu, mps, initialCredits);

                    WaitHandle[] waitHandles =
                    {
                        connectionLost,
                        responseReceivedResetEvent,
                        cancellationToken.WaitHandle
                    };

                    int index = WaitHandle.WaitAny(waitHandles, timeout);
                    if (index == WaitHandle.WaitTimeout)
                    {
                        // No answer
                        throw new Exception("Unable to setup LE credit based connection (timeout)");
                    }
                    else if (waitHandles[index] == responseReceivedResetEvent)
                    {
                        // Le credit based connection response
                        if (leCreditBasedConnectionResponse.Result != L2cap.LeCreditBasedConnectionResponseResult.ConnectionSuccessful)
                        {
                            // A reject from the peer ends the setup with the peer's result code;
                            // no channel entry is created.
                            throw new LeCreditBasedConnectionRejectException((Talralor.Bluetooth.Adapter.LeCreditBasedConnectionResponseResult)leCreditBasedConnectionResponse.Result);
                        }

                        // The peer's CID is stored against the local one so later close requests
                        // can address the peer's end.
                        this.AddChannel(localCid, leCreditBasedConnectionResponse.DestinationCid);
                        return localCid;
                    }
                    else if (waitHandles[index] == connectionLost)
                    {
                        // Disconnection complete or connection complete event
                        throw new Exception("Connection lost");
                    }
                    else if (waitHandles[index] == cancellationToken.WaitHandle)
                    {
                        throw new Exception("LE credit based connection setup cancelled");
                    }
                    else
                    {
                        throw new Exception("Unable to setup LE credit based connection");
                    }
                }
                catch (Exception)
                {
                    // Any failure after allocation removes the CID again; before the peer accepts
                    // there is no entry, so the remove leaves the table unchanged.
                    if (localCid != 0)
                    {
                        this.RemoveChannel(localCid);
                    }

                    throw;
                }
                finally
                {
                    ((Adapter)this.Adapter).HostController.EventReceived -= eventReceived;
                }
            }
        }

        /// <summary>
        /// Le credit based connection setup async with timeout und cancellation.
        /// </summary>
        /// <param name="leSpsm">LE PSM.</param>
        /// <param name="mtu">Client RxMTU.</param>
        /// <param name="mps">Client RxMPS.</param>
        /// <param name="initialCredits">Client initial credits.</param>
        /// <param name="timeout">Timeout [ms].</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <returns>Local Cid.</returns>
        public Task<ushort> LeCreditBasedConnectionSetupAsync(ushort leSpsm, ushort mtu, ushort mps, ushort initialCredits, int timeout = 1000, CancellationToken cancellationToken = default(CancellationToken))
        {
            return Task.Run(() => this.LeCreditBasedConnectionSetup(leSpsm, mtu, mps, initialCredits, timeout, cancellationToken), cancellationToken);
        }

        /// <summary>
        /// Le credit based connection credits with timeout und cancellation.
        /// </summary>
        /// <param name="localCid">Local Cid.</param>
        /// <param name="credits">Credits.</param>
        /// <param name="timeout">Timeout [ms].</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        public void LeCreditBasedConnectionCredits(ushort localCid, ushort credits, int timeout = 1000, CancellationToken cancellationToken = default(CancellationToken))
        {
            lock (this.creditLock)
            {
                this.EnsureUsable();

                // An unknown local CID fails here before any credit is sent.
                this.FindChannel(localCid, true);

                this.Log.Info(string.Format("Send LE credits... (Local CID:{0}, Credits:{1})", localCid, credits));

                // LE Flow Control Credit: the CID is the local (source) CID of the channel that
                // grants the credits; the peer sends no response.
                var data = new byte[4];
                Talralor.DotNETLibrary.Utility.BufferAccess.WriteUInt16LittleEndian(localCid, data, 0);
                Talralor.DotNETLibrary.Utility.BufferAccess.WriteUInt16LittleEndian(credits, data, 2);
                ((Adapter)this.Adapter).HostController.SendL2capSignalingData(this.Handle, L2capSignalingCode.LeFlowControlCredit, this.requestIdentifier++, data);
            }
        }

        /// <summary>
        /// Le credit based connection credits too low async with timeout und cancellation.
        /// </summary>
        /// <param name="localCid">Local Cid.</param>
        /// <param name="credits">Credits.</param>
        /// <param name="timeout">Timeout [ms].</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        public Task LeCreditBasedConnectionCreditsAsync(ushort localCid, ushort credits, int timeout = 1000, CancellationToken cancellationToken = default(CancellationToken))
        {
            // Runs the credits call on a pool thread; an already cancelled token yields a
            // cancelled task without sending.
            return Task.Run(() => this.LeCreditBasedConnectionCredits(localCid, credits, timeout, cancellationToken), cancellationToken);
        }

        /// <summary>
        /// Le credit based connection close with timeout und cancellation.
        /// </summary>
        /// <param name="localCid">Local Cid.</param>
        /// <param name="timeout">Timeout [ms].</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        public void LeCreditBasedConnectionClose(ushort localCid, int timeout = 1000, CancellationToken cancellationToken = default(CancellationToken))
        {
            lock (this.creditLock)
            {
                this.EnsureUsable();

                // An unknown local CID fails here before any request is sent.
                var leCreditBasedConnection = this.FindChannel(localCid, true);
                L2capSignalingDisconnectionResponseEvent disconnectionResponse = null;

                var disconnectionResponseReceivedResetEvent = new AutoResetEvent(false);
                var connectionLost = new AutoResetEvent(false);

                EventHandler<BleEventReceivedEventArgs> eventReceived = (s, e) =>
                {
                    L2capSignalingDisconnectionResponseEvent disconnectionResponseEvent;
                    DisconnectedEvent disconnectionCompleteEvent;
                    ConnectedEvent connectionCompleteEvent;

                    if ((disconnectionResponseEvent = e.Event as L2capSignalingDisconnectionResponseEvent) != null && disconnectionResponseEvent.ConnectionHandle == this.Handle)
                    {
                        // Le credit based disconnection response for this connection.
                        disconnectionResponse = disconnectionResponseEvent;
                        disconnectionResponseReceivedResetEvent.Set();
                    }
                    else if ((disconnectionCompleteEvent = e.Event as DisconnectedEvent) != null && disconnectionCompleteEvent.ConnectionHandle == this.Handle)
                    {
                        // Disconnection complete event for this connection
                        connectionLost.Set();
                    }
                    else if ((connectionCompleteEvent = e.Event as ConnectedEvent) != null)
                    {
                        // Connection complete event: Role turned primary / secondary
                        connectionLost.Set();
                    }
                };

                this.Log.Info(string.Format("Close LE credit based connection... (Local CID:{0})", localCid));

                try
                {
                    ((Adapter)this.Adapter).HostController.EventReceived += eventReceived;

                    // Le credit based disconnection request
                    ((Adapter)this.Adapter).HostController.L2capSignalingDisconnectionRequest(this.Handle, this.requestIdentifier++, leCreditBasedConnection.Cid, localCid);

                    // Connection loss is first in the list so it wins over a disconnection
                    // response signalled at the same moment.
                    WaitHandle[] waitHandles =
                    {
                        connectionLost,
                        disconnectionResponseReceivedResetEvent,
                        cancellationToken.WaitHandle
                    };

                    int index = WaitHandle.WaitAny(waitHandles, timeout);
                    if (index == WaitHandle.WaitTimeout)
                    {
                        // No answer
                        throw new Exception("Unable to close LE credit based connection (timeout)");
                    }
                    else if (waitHandles[index] == connectionLost)
                    {
                        // Disconnection complete or connection complete event
                        throw new Exception("Connection lost");
                    }
                    else if (waitHandles[index] == cancellationToken.WaitHandle)
                    {
                        throw new Exception("LE credit based connection close cancelled");
                    }
                    else if (waitHandles[index] == disconnectionResponseReceivedResetEvent)
                    {
                        // Le credit based disconnection response: the channel is closed
                        this.RemoveChannel(localCid);
                    }
                    else
                    {
                        throw new Exception("Unable to close LE credit based connection");
                    }
                }
                finally
                {
                    ((Adapter)this.Adapter).HostController.EventReceived -= eventReceived;
                }
            }
        }

        /// <summary>
        /// Le credit based connection close async.
        /// </summary>
        /// <param name="localCid">Local Cid.</param>
        /// <param name="timeout">Timeout [ms].</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        public Task LeCreditBasedConnectionCloseAsync(ushort localCid, int timeout = 1000, CancellationToken cancellationToken = default(CancellationToken))
        {
            // Close runs on a pool thread; an already cancelled token yields a cancelled task
            // without sending.
            return Task.Run(() => this.LeCreditBasedConnectionClose(localCid, timeout, cancellationToken), cancellationToken);
        }

        /// <summary>
        /// Le credit based connection data transmit.
        /// </summary>
        /// <param name="localCid">Local Cid.</param>
        /// <param name="txData">Tx data.</param>
        /// <param name="timeout">Timeout [ms].</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        public void LeCreditBasedConnectionTx(ushort localCid, byte[] txData, int timeout = 1000, CancellationToken cancellationToken = default(CancellationToken))
        {
            lock (this.creditLock)
            {
                // The hex dump is only built when debug logging is on, sparing the string work for
                // large payloads.
                if (this.Log.Level >= LogLevel.Debug)
                {
                    this.Log.Debug(string.Format("Send L2CAP data... (CID:{0} Data:0x{1})", localCid, Talralor.DotNETLibrary.Utility.BinaryString.ToString(txData)));
                }

                // The frame is addressed to the peer's end of the channel.
                ((Adapter)this.Adapter).HostController.SendL2capData(this.Handle, this.FindChannel(localCid, true).Cid, txData);
            }
        }

        /// <summary>
        /// Le credit based connection data transmit async.
        /// </summary>
        /// <param name="localCid">Local Cid.</param>
        /// <param name="txData">Tx data.</param>
        /// <param name="timeout">Timeout [ms].</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        public Task LeCreditBasedConnectionTxAsync(ushort localCid, byte[] txData, int timeout = 1000, CancellationToken cancellationToken = default(CancellationToken))
        {
            // Transmit runs on a pool thread; an already cancelled token yields a cancelled task
            // without sending.
            return Task.Run(() => this.LeCreditBasedConnectionTx(localCid, txData, timeout, cancellationToken), cancellationToken);
        }

        /// <summary>
        /// Accpet a le credit based connection request.
        /// </summary>
        /// <param name="identifier">Request identifier.</param>
        /// <param name="localCid">Local Cid.</param>
        /// <param name="mtu">MTU.</param>
        /// <param name="mps">MPS.</param>
        /// <param name="initialCredits">Initial credits.</param>
        public void LeCreditBasedConnectionRequestAccept(byte identifier, ushort localCid, ushort mtu, ushort mps, ushort initialCredits)
        {
            // Only one incoming request is held at a time; accept and reject both have to match
            // its identifier and local CID.
            lock (this.creditLock)
            {
                if (this.pendingRequest == null)
                {
                    throw new Exception("No LE credit based connection request pending");
                }

                if (identifier != this.pendingRequest.Request.Identifier)
                {
                    throw new ArgumentException("Identifier not matching the pending request");
                }

                if (localCid != this.pendingRequest.LocalCid)
                {
                    throw new ArgumentException("Local CID not matching the pending request");
                }

                ((Adapter)this.Adapter).HostController.L2capSignalingLeCreditBasedConnectionResponse(this.Handle, identifier, localCid, mtu, mps, initialCredits, L2cap.LeCreditBasedConnectionResponseResult.ConnectionSuccessful);
                // The peer's source CID becomes the remote CID of the new channel.
                this.AddChannel(localCid, this.pendingRequest.Request.SourceCid);

                // Clearing the pending request frees its CID reservation for AllocateLocalCid.
                this.pendingRequest = null;
            }
        }

        /// <summary>
        /// Reject a le credit based connection request.
        /// </summary>
        /// <param name="identifier">Request identifier.</param>
        /// <param name="cid">Local Cid.</param>
        /// <param name="result">Result.</param>
        public void LeCreditBasedConnectionRequestReject(byte identifier, ushort cid, Talralor.Bluetooth.Adapter.LeCreditBasedConnectionResponseResult result)
        {
            lock (this.creditLock)
            {
                if (this.pendingRequest == null)
                {
                    throw new Exception("No LE credit based connection request pending");
                }

                if (identifier != this.pendingRequest.Request.Identifier)
                {
                    throw new ArgumentException("Identifier not matching the pending request");
                }

                if (cid != this.pendingRequest.LocalCid)
                {
                    throw new ArgumentException("Local CID not matching the pending request");
                }

                // A reject must carry a failure result; a successful result is only possible
                // through the accept path.
                if (result == Talralor.Bluetooth.Adapter.LeCreditBasedConnectionResponseResult.Successful)
                {
                    throw new ArgumentException(string.Format("Result must not be {0} on a reject", Talralor.Bluetooth.Adapter.LeCreditBasedConnectionResponseResult.Successful), "result");
                }

                ((Adapter)this.Adapter).HostController.L2capSignalingLeCreditBasedConnectionResponse(this.Handle, identifier, 0, 0, 0, 0, (L2cap.LeCreditBasedConnectionResponseResult)result);
            }
        }

        /// <summary>
        /// Check connection state.
        /// </summary>
        private void EnsureUsable()
        {
            // The disposed check comes first, so a disposed connection reports disposal even when
            // it is also disconnected.
            if (this.disposed)
            {
                throw new ObjectDisposedException("Connection");
            }

            if (this.IsDisconnected)
            {
                throw new ConnectionClosedException();
            }
        }

        /// <summary>
        /// Event handling. (blocking wait for event to appear or user or connection cancellation)
        /// </summary>
        /// <typeparam name="T">Event type.</typeparam>
        /// <param name="startRequest">Delegate invoked for starting the request.</param>
        /// <param name="eventId">Request completion event id.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <returns>Request completion event.</returns>
        internal T WaitForEvent<T>(Action startRequest, BleEventId eventId, CancellationToken cancellationToken) where T : BleEvent
        {
            // Event handling
            T eventResult = default(T);
            var eventReceivedEvent = new AutoResetEvent(false);
            HciErrorCode errorCode = HciErrorCode.UnspecifiedError;
            var connectionLossEvent = new AutoResetEvent(false);

            EventHandler<BleEventReceivedEventArgs> eventReceived = (s, e) =>
            {
                DisconnectedEvent disconnectionCompleteEvent;
                ConnectedEvent connectionCompleteEvent;
                ConnectionEvent connectionEvent = e.Event as ConnectionEvent;

                // Matches on the event id and type; an event that names a connection must name
                // this one.
                if (e.Event.EventId == eventId && e.Event is T && (connectionEvent == null || connectionEvent.ConnectionHandle == this.Handle))
                {
                    // Event received
                    eventResult = e.Event as T;
                    eventReceivedEvent.Set();
                }
                else if ((disconnectionCompleteEvent = e.Event as DisconnectedEvent) != null && disconnectionCompleteEvent.ConnectionHandle == this.Handle)
                {
                    // Disconnection complete event
                    errorCode = disconnectionCompleteEvent.Reason;
                    connectionLossEvent.Set();
                }
                else if ((connectionCompleteEvent = e.Event as ConnectedEvent) != null)
                {
                    // Connection request event: Role turned primary / secondary
                    errorCode = connectionCompleteEvent.Status;
                    connectionLossEvent.Set();
                }
            };

            try
            {
                // Subscribes before startRequest runs so a completion raised during the start is
                // not missed.
                this.HostController.EventReceived += eventReceived;

                if (startRequest != null)
                {
                    // Start request
                    startRequest();
                }

                // Wait for completion or cancellation
                WaitHandle[] waitHandles =
                {
                    eventReceivedEvent,
                    connectionLossEvent,
                    cancellationToken.WaitHandle
                };

                // This wait has no timeout, so the timeout branch below is never taken; only the
                // event, connection loss or the token end the wait.
                int index = WaitHandle.WaitAny(waitHandles);
                if (index == WaitHandle.WaitTimeout)
                {
                    // No answer
                    throw new TimeoutException(string.Format("Timeout while waiting for '{0}' event", eventId));
                }
                else if (waitHandles[index] == cancellationToken.WaitHandle)
                {
                    throw new OperationCanceledException(string.Format("Waiting for '{0}' event canceled", eventId));
                }
                else if (waitHandles[index] == connectionLossEvent)
                {
                    throw new ConnectionLostException(errorCode);
                }
                else if (waitHandles[index] == eventReceivedEvent)
                {
                    return eventResult;
                }
                else
                {
                    throw new Exception("Unexpected event in event handling");
                }
            }
            finally
            {
                this.HostController.EventReceived -= eventReceived;
            }
        }

        /// <summary>
        /// Event raising.
        /// </summary>
        /// <typeparam name="T">Event args type.</typeparam>
        /// <param name="eventHandler">EventHandler to raise.</param>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event args.</param>
        internal void RaiseAsync<T>(EventHandler<T> eventHandler, object sender, T e)
        {
            if (eventHandler == null)
            {
                return;
            }

            // Fire and forget task queue
            this.AdapterExecutionQueue.QueueUserWorkItem(o => eventHandler(sender, e), null);
        }

        /// <summary>
        /// Dispose.
        /// </summary>
        public void Dispose()
        {
            // The disposed flag is set under the object lock so two Dispose calls unregister only
            // once.
            lock (this)
            {
                if (this.disposed)
                {
                    return;
                }

                this.disposed = true;
            }

            // Unregister event received delegate
            ((Adapter)this.Adapter).HostController.EventReceived -= this.OnEventReceived;
        }

        /// <summary>
        /// Get free L2cap le credit based connection cid.
        /// </summary>
        /// <returns>Free L2cap le credit based connection cid.</returns>
        private ushort AllocateLocalCid()
        {
            // Try all possibities
            for (int cid = 0x0040; cid <= 0xFFFF; cid++)
            {
                if (!this.channels.ContainsKey((ushort)cid) && (this.pendingRequest?.LocalCid ?? null) != cid)
                {
                    return (ushort)cid;
                }
            }

            // Reached only when every CID from 0x0040 to 0xFFFF is taken.
            throw new Exception("No free CID found");
        }

        /// <summary>
        /// Add L2cap le credit based connection cid.
        /// </summary>
        /// <param name="localCid">Local Cid.</param>
        /// <param name="remoteCid">Remote Cid.</param>
        private void AddChannel(ushort localCid, ushort remoteCid)
        {
            // A duplicate local CID is refused with an error instead of replacing the existing
            // channel.
            if (this.channels.ContainsKey(localCid))
            {
                throw new Exception(string.Format("Local cid 0x{0:X4} is already in use", localCid));
            }

            var leCreditBasedConnection = new ChannelEntry(remoteCid);
            this.channels.Add(localCid, leCreditBasedConnection);
        }

        /// <summary>
        /// Get L2cap le credit based connection cid.
        /// </summary>
        /// <param name="localCid">Local Cid.</param>
        /// <param name="fail">Exception if no connection found.</param>
        /// <returns>Cid</returns>
        private ChannelEntry FindChannel(ushort localCid, bool fail)
        {
            if (!this.channels.ContainsKey(localCid))
            {
                if (fail)
                {
                    throw new Exception(string.Format("No connection with local CID 0x{0:X4}", localCid));
                }

                return null;
            }

            return this.channels[localCid];
        }

        /// <summary>
        /// Remove L2cap le credit based connection cid.
        /// </summary>
        /// <param name="localCid">Local Cid.</param>
        private void RemoveChannel(ushort localCid)
        {
            // Removing an unknown CID is a no-op.
            if (this.channels.ContainsKey(localCid))
            {
                this.channels.Remove(localCid);
            }
        }

        /// <summary>
        /// Event received notification.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event args.</param>
        private void OnEventReceived(object sender, BleEventReceivedEventArgs e)
        {
            // Events arriving after Dispose are ignored.
            if (this.disposed)
            {
                return;
            }

            ConnectionEvent connectionEvent = e.Event as ConnectionEvent;
            // Events for other connection handles are dropped; events without a handle pass on to
            // every connection.
            if (connectionEvent != null && connectionEvent.ConnectionHandle != this.Handle)
            {
                // Not for me
                return;
            }

            // While buffering is on, events are stored in order and handled later, so nothing is
            // processed before the list is drained.
            lock (this.eventLock)
            {
                // Add event to list if buffering is enabled
                if (this.bleEvents != null)
                {
                    this.bleEvents.Add(e.Event);
                    return;
                }

                // Event handling
                this.HandleEvent(e.Event);
            }
        }
    }
}
