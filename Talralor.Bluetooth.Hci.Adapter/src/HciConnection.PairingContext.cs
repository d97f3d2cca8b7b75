/*
 * Runs the responder side of an LE Security Manager pairing on one connection: it picks LE Secure
 * Connections or legacy pairing from both sides' parameters, checks the peer's confirm and check
 * values, sets the link security, and exchanges bonding keys. RunPairing drives every step in a
 * fixed order. Each Connection.WaitForEvent call gets the outgoing step as a delegate, together
 * with the event id expected back, so each send is paired with the wait for its reply.
 * PairingRequest holds the state both branches share, and KeyExchangeState holds the Secure
 * Connections values and the send methods for each step. Most byte arrays are kept in the order
 * the cryptographic functions take and are reversed when sent to or received from the peer.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using Talralor.Bluetooth.Adapter;
using Talralor.Bluetooth.Core;
using Talralor.Bluetooth.Core.Hci;
using Talralor.Bluetooth.Core.Smp;
using Talralor.Bluetooth.Hci.Common;
using Talralor.Bluetooth.Hci.Smp;
using Talralor.DotNETLibrary.Utility;
using HciAdapter = Talralor.Bluetooth.Hci.Adapter.Adapter;

namespace Talralor.Bluetooth.Hci.Adapter
{
    internal sealed partial class HciConnection {
        private sealed partial class PairingContext {
            /// <summary>
            /// Blocks until pairing ends. A failed check first sends SMP Pairing Failed and then
            /// throws SmpPairingFailedException; timeouts and cancellation come out of the waits.
            /// The finally block runs on every exit, including the early return when either side
            /// does not bond.
            /// </summary>
            internal void RunPairing() {
                PairingRequest request = new PairingRequest();
                request.Context = this;
                // One 30000 ms timer covers the whole run. Every wait below uses this same wait
                // handle, so the 30 seconds are a budget for all steps together, not a limit per
                // step.
                request.TimeoutSource = new CancellationTokenSource(30000);
                try {
                    request.LocalParameter = SecurityParameter;
                    SecurityKeys keys = null;
                    request.DistributedKeys = new SecurityKeys();
                    // PeerParameter is read by every later step, so this wait for the peer's
                    // parameters must come first.
                    request.PeerParameter = Connection.AwaitPairingResponse(request.LocalParameter, request.TimeoutSource.Token.WaitHandle, CancellationToken);

                    // Both IoCaps values are used as indexes into the method tables below. A value
                    // above KeyboardDisplay ends pairing with AuthenticationRequirements before it
                    // can index them.
                    if (request.LocalParameter.IoCaps > IoCapabilities.KeyboardDisplay
                        || request.PeerParameter.IoCaps > IoCapabilities.KeyboardDisplay) {
                        throw new SmpPairingFailedException(SmpPairingFailedReason.AuthenticationRequirements);
                    }

                    // Secure Connections is used only when both sides set Lesc; if either side
                    // lacks it, the legacy table is used.
                    bool lescPair = request.LocalParameter.Lesc && request.PeerParameter.Lesc;
                    // Both tables are indexed as [peer IoCaps, local IoCaps].
                    request.Method = lescPair ?
                        SecureResponderMethods[(int) request.PeerParameter.IoCaps, (int) request.LocalParameter.IoCaps] :
                        LegacyResponderMethods[(int) request.PeerParameter.IoCaps, (int) request.LocalParameter.IoCaps];
                    Connection.Log.Info(string.Format("Pairing phase 1 completed -> pairing method '{0}' {1}selected", request.Method, lescPair ? "with LESC " : ""));

                    // Set by whichever branch runs and called once after it, so the encryption
                    // step always comes before any key distribution.
                    Action completeSecurityUpdate = null;
                    if (lescPair) {
                        #region LESC pairing

                        KeyExchangeState exchange = new KeyExchangeState();
                        exchange.Request = request;
                        // The pairing response goes out only after the method has been chosen, and
                        // before the wait for the peer's public key.
                        HciAdapter.InvokeAndTranslate(exchange.Request.SendPairingResponse, true);

                        byte[] remoteRandom = null;
                        // LocalNonce is 16 random bytes. PasskeyValue starts at 0; its bits choose
                        // the f4 z byte in the rounds below, and it also fills r for f6.
                        exchange.LocalNonce = new byte[16];
                        FillRandom(exchange.LocalNonce);
                        exchange.PasskeyValue = 0;

                        // The peer's public key is awaited first; the local key is read from the
                        // controller only after it arrives.
                        SmpPairingPublicKeyEvent publicKeyEvent = Connection.WaitForEvent<SmpPairingPublicKeyEvent>(
                            CachedCallbacks.Instance.OnIdle,
                            BleEventId.SmpPairingPublicKey,
                            exchange.Request.TimeoutSource.Token.WaitHandle, CancellationToken);
                        exchange.RemotePublicKey = publicKeyEvent.PublicKey;
                        Connection.Log.Info(string.Format("Public key received (0x{0})", BinaryString.ToString(publicKeyEvent.PublicKey)));

                        // ScheduleP256Read asks the controller for its P-256 public key. The
                        // delegate is created once and kept in ScheduleP256ReadAction, then reused
                        // on later calls.
                        var pubKeyCompleteEvent =
                            Connection.WaitForEvent<ReadLocalP256PublicKeyCompleteEvent>(
                                ScheduleP256ReadAction ?? (ScheduleP256ReadAction = ScheduleP256Read),
                                BleEventId.ReadLocalP256PublicKeyComplete,
                                exchange.Request.TimeoutSource.Token.WaitHandle, CancellationToken);
                        // A failed read sends Pairing Failed with UnspecifiedReason and then
                        // throws, so the peer is told before the local exception.
                        if (pubKeyCompleteEvent.Status != HciErrorCode.Success) {
                            Connection.Log.Warn(string.Format("Read P256 public key failed with reason '{0}'", pubKeyCompleteEvent.Status));
                            HciAdapter.InvokeAndTranslate(FailPublicKeyAction ?? (FailPublicKeyAction = FailPublicKey), false);
                            throw new SmpPairingFailedException(SmpPairingFailedReason.UnspecifiedReason);
                        }
                        exchange.LocalPublicKey = pubKeyCompleteEvent.PublicKey;
                        // The local public key is not sent here. ContinueAfterPublicKey calls
                        // OnLocalKeyReady before it sends the local confirm.
                        exchange.OnLocalKeyReady = exchange.ScheduleSendPublicKey;

                        // Methods Started and Confirmed take the 20-round path; every other method
                        // takes the single-confirm path in the else branch.
                        if (exchange.Request.Method == PairingMethod.Started || exchange.Request.Method == PairingMethod.Confirmed) {
                            PairingStage stage = new PairingStage();
                            stage.Outer = exchange;
                            stage.Phase = 0;
                            // Each of the 20 rounds handles one bit of PasskeyValue, lowest bit
                            // first, selected by stage.Phase.
                            while (stage.Phase < 20) {
                                ConfirmContext confirm = new ConfirmContext();
                                confirm.Stage = stage;
                                // RunPairingMethod is the step run for this wait. The peer's
                                // confirm arrives in wire order and is reversed so it can be
                                // compared byte for byte with f4 output.
                                byte[] cb = Connection.WaitForEvent<SmpPairingConfirmEvent>(
                                    confirm.Stage.RunPairingMethod,
                                    BleEventId.SmpPairingConfirm,
                                    confirm.Stage.Outer.Request.TimeoutSource.Token.WaitHandle, CancellationToken).ConfirmValue.Reverse().ToArray();

                                // A fresh local nonce is drawn each round. After the loop, only
                                // the final round's nonce remains in LocalNonce for f5 and f6.
                                FillRandom(confirm.Stage.Outer.LocalNonce);

                                // n and pka take the first 32 bytes of the remote and local public
                                // keys; those are the only parts passed to f4.
                                byte[] n = new byte[32];
                                Array.Copy(confirm.Stage.Outer.RemotePublicKey, 0, n, 0, 32);
                                byte[] pka = new byte[32];
                                Array.Copy(confirm.Stage.Outer.LocalPublicKey, 0, pka, 0, 32);

                                // The z byte is 0x81 when bit Phase of PasskeyValue is set,
                                // otherwise 0x80. For example, PasskeyValue 5 (binary 101) gives
                                // 0x81 in round 0, 0x80 in round 1 and 0x81 in round 2, and a
                                // PasskeyValue of 0 gives 0x80 in every round.
                                confirm.ConfirmValue = CryptographicToolbox.Function_f4(pka.Reverse().ToArray(), n.Reverse().ToArray(), confirm.Stage.Outer.LocalNonce, (confirm.Stage.Outer.PasskeyValue >> confirm.Stage.Phase & 0x01) == 0x01 ? (byte) 0x81 : (byte) 0x80);

                                // QueueConfirm is the step run for this wait, and the peer's
                                // random is what comes back. remoteRandom keeps the last round's
                                // value for f5 and f6.
                                remoteRandom = Connection.WaitForEvent<SmpPairingRandomEvent>(
                                    confirm.QueueConfirm,
                                    BleEventId.SmpPairingRandom,
                                    confirm.Stage.Outer.Request.TimeoutSource.Token.WaitHandle, CancellationToken).RandomValue.Reverse().ToArray();

                                Connection.Log.Info("Pairing random received -> check confirm value");

                                // The peer's confirm is recomputed with the key order swapped
                                // (remote key first) and with the peer's random; the result must
                                // equal cb or pairing fails.
                                byte[] cbCheck = CryptographicToolbox.Function_f4(n.Reverse().ToArray(), pka.Reverse().ToArray(), remoteRandom, (confirm.Stage.Outer.PasskeyValue >> confirm.Stage.Phase & 0x01) == 0x01 ? (byte) 0x81 : (byte) 0x80);

                                if (!cb.SequenceEqual(cbCheck)) {
                                    Connection.Log.Warn("Confirm check failed");
                                    HciAdapter.InvokeAndTranslate(FailConfirmAction ?? (FailConfirmAction = FailConfirm), false);
                                    throw new SmpPairingFailedException(SmpPairingFailedReason.ConfirmValueFailed);
                                }
                                Connection.Log.Info("Confirm check passed");

                                // A round counts only after its check passes, so any mismatch ends
                                // the loop through the exception.
                                stage.Phase = stage.Phase + 1;
                            }
                            // After the last round, the current LocalNonce is sent to the peer.
                            HciAdapter.InvokeAndTranslate(exchange.SendRandomAfterRounds, true);
                        }
                        else {
                            // z is 0 here and the local key goes first, the reverse of the
                            // peer-confirm order used in the rounds.
                            byte z = 0;
                            byte[] n = new byte[32];
                            Array.Copy(exchange.RemotePublicKey, 0, n, 0, 32);
                            byte[] pka = new byte[32];
                            Array.Copy(exchange.LocalPublicKey, 0, pka, 0, 32);

                            exchange.LocalConfirm = CryptographicToolbox.Function_f4(pka.Reverse().ToArray(), n.Reverse().ToArray(), exchange.LocalNonce, z);
                            // ContinueAfterPublicKey sends the local public key and then the
                            // confirm computed just above; the peer answers with its random.
                            remoteRandom = Connection.WaitForEvent<SmpPairingRandomEvent>(
                                exchange.ContinueAfterPublicKey,
                                BleEventId.SmpPairingRandom,
                                exchange.Request.TimeoutSource.Token.WaitHandle, CancellationToken).RandomValue.Reverse().ToArray();
                            Connection.Log.Info("Pairing random received -> send random back");

                            // The local nonce is sent only after the peer's random has arrived.
                            HciAdapter.InvokeAndTranslate(exchange.SendRandomReply, true);

                            if (exchange.Request.Method == PairingMethod.Completed) {
                                // The shown number is the first four bytes of g2, read big-endian,
                                // modulo 1000000, so it has at most six decimal digits. For
                                // example, 0x0012D687 (1234567) is shown as 234567. g2 takes the
                                // peer's key and random before the local ones.
                                uint key = BufferAccess.ReadUInt32BigEndian(CryptographicToolbox.Function_g2(n.Reverse().ToArray(), pka.Reverse().ToArray(), remoteRandom, exchange.LocalNonce), 0) % 1000000;
                                Connection.ShowPasskeyDisplay(key, exchange.Request.TimeoutSource.Token.WaitHandle, CancellationToken);
                            }
                        }

                        // The peer's check value arrives before the DH key is requested. It is
                        // kept here and compared once the key exists.
                        byte[] remoteAuthenticationTag = Connection.WaitForEvent<SmpPairingDHKeyCheckEvent>(
                            CachedCallbacks.Instance.OnReset,
                            BleEventId.SmpPairingDHKeyCheck,
                            exchange.Request.TimeoutSource.Token.WaitHandle, CancellationToken).CheckValue.Reverse().ToArray();
                        Connection.Log.Info(string.Format("DHKey check received (0x{0})", BinaryString.ToString(remoteAuthenticationTag)));

                        // ScheduleDhKey asks the controller for the shared key from
                        // RemotePublicKey. A non-success status sends Pairing Failed and throws; a
                        // success result is reversed into the order f5 takes.
                        var dhKeyCompleteEvent = Connection.WaitForEvent<GenerateDHKeyCompleteEvent>(exchange.ScheduleDhKey, BleEventId.GenerateDHKeyComplete,
                            exchange.Request.TimeoutSource.Token.WaitHandle, CancellationToken);

                        if (dhKeyCompleteEvent.Status != HciErrorCode.Success) {
                            Connection.Log.Warn(string.Format("DHKey generation failed with reason '{0}'", dhKeyCompleteEvent.Status));
                            HciAdapter.InvokeAndTranslate(FailDhKeyAction ?? (FailDhKeyAction = FailDhKey), false);
                            throw new SmpPairingFailedException(SmpPairingFailedReason.UnspecifiedReason);
                        }

                        byte[] dhKey = dhKeyCompleteEvent.DHKey.Reverse().ToArray();

                        byte[] a1 = new byte[7];
                        // Each address field is 7 bytes: a type byte (0 public, 1 random) and then
                        // the 6 address bytes most significant first, the order f5 and f6 take
                        // (as the initiator side builds them).
                        a1[0] = Connection.Address.IsPublic ? (byte) 0x00 : (byte) 0x01;
                        Array.Copy(Connection.Address.GetAddress(Endianness.BigEndian), 0, a1, 1, 6);
                        byte[] a2 = new byte[7];
                        a2[0] = Connection.Adapter.LocalAddress.IsPublic ? (byte) 0x00 : (byte) 0x01;
                        Array.Copy(Connection.Adapter.LocalAddress.GetAddress(Endianness.BigEndian), 0, a2, 1, 6);

                        byte[] mackey = null;
                        // f5 takes the peer's nonce and address before the local ones and returns
                        // both the MAC key and the long term key.
                        CryptographicToolbox.Function_f5(dhKey, remoteRandom, exchange.LocalNonce, a1, a2, out mackey, out exchange.LongTermKey);

                        // payload2 holds the local side's AuthReq, OOB flag and IoCaps, in that
                        // order.
                        byte[] payload2 = new byte[3];
                        payload2[0] = exchange.Request.LocalParameter.AuthReq;
                        payload2[1] = exchange.Request.LocalParameter.Oob ? (byte) 0x01 : (byte) 0x00;
                        payload2[2] = (byte) exchange.Request.LocalParameter.IoCaps;

                        // r is 16 zero bytes, except for the two passkey-round methods, where
                        // PasskeyValue fills the last four bytes big-endian. For example, 123456
                        // (0x0001E240) gives r[12..15] = 00 01 E2 40.
                        byte[] r = new byte[16];
                        if (exchange.Request.Method == PairingMethod.Started || exchange.Request.Method == PairingMethod.Confirmed) {
                            BufferAccess.WriteUInt32BigEndian(exchange.PasskeyValue, r, 12);
                        }

                        // The expected peer tag puts the peer's nonce and address first. A
                        // mismatch sends DhKeyCheckFailed and throws.
                        byte[] ea = CryptographicToolbox.Function_f6(mackey, remoteRandom, exchange.LocalNonce, r, payload2, a1, a2);
                        if (!ea.SequenceEqual(remoteAuthenticationTag)) {
                            Connection.Log.Warn("DHKey check failed");
                            HciAdapter.InvokeAndTranslate(FailDhKeyCheckAction ?? (FailDhKeyCheckAction = FailDhKeyCheck), false);
                            throw new SmpPairingFailedException(SmpPairingFailedReason.DhKeyCheckFailed);
                        }
                        Connection.Log.Info("DHKey check passed");

                        // payload1 holds the peer's values. With the nonce and address order
                        // swapped, it gives the local check value, which is sent during the next
                        // wait.
                        byte[] payload1 = new byte[3];
                        payload1[0] = exchange.Request.PeerParameter.AuthReq;
                        payload1[1] = exchange.Request.PeerParameter.Oob ? (byte) 0x01 : (byte) 0x00;
                        payload1[2] = (byte) exchange.Request.PeerParameter.IoCaps;

                        r = new byte[16];
                        if (exchange.Request.Method == PairingMethod.Started || exchange.Request.Method == PairingMethod.Confirmed) {
                            BufferAccess.WriteUInt32BigEndian(exchange.PasskeyValue, r, 12);
                        }

                        exchange.DhKeyCheck = CryptographicToolbox.Function_f6(mackey, exchange.LocalNonce, remoteRandom, r, payload1, a2, a1);

                        // The local check value goes out as the step for this wait, which then
                        // blocks until the controller reports a long term key request.
                        Connection.WaitForEvent<LongTermKeyRequestEvent>(exchange.ScheduleDhKeyCheck, BleEventId.LongTermKeyRequest,
                            exchange.Request.TimeoutSource.Token.WaitHandle, CancellationToken);

                        // Keys to distribute are built only when both sides ask to bond, the same
                        // condition under which they are later sent.
                        if (exchange.Request.LocalParameter.Bond && exchange.Request.PeerParameter.Bond) {
                            // Here the encryption key is the f5 long term key, with zero-filled 2-
                            // and 8-byte identification values. Its second flag is true for every
                            // method except Idle; its third is true here and false in the legacy
                            // branch.
                            exchange.Request.DistributedKeys.EncKey = new EncKey(new EncryptionInformation(exchange.LongTermKey, exchange.Request.Method != PairingMethod.Idle, true), new MasterIdentification(new byte[2], new byte[8]));
                            // The IRK and CSRK come from d1 over the adapter's IrKey and ErKey
                            // with fixed arguments, so they depend only on those adapter keys.
                            byte[] irk = CryptographicToolbox.Function_d1(((HciAdapter) Connection.Adapter).IrKey, new byte[] { 0x00, 0x01 }, new byte[2]);
                            exchange.Request.DistributedKeys.IdKey = new IdKey(Connection.Adapter.LocalAddress, new Irk(irk));
                            byte[] csrk = CryptographicToolbox.Function_d1(((HciAdapter) Connection.Adapter).ErKey, new byte[2], new byte[] { 0x00, 0x01 });
                            exchange.Request.DistributedKeys.SignKey = new SignKey(csrk);
                        }

                        // After this branch, ApplyEncryptionChange waits for the encryption change
                        // and sets Connection.Security.
                        completeSecurityUpdate = exchange.ApplyEncryptionChange;

                        #endregion
                    }
                    else {
                        LegacyResponderState legacy = new LegacyResponderState();
                        legacy.Request = request;
                        legacy.TemporaryKey = null;
                        byte[] securityRandomRemote = null;
                        legacy.ConfirmValue = null;
                        legacy.LocalRandom = new byte[16];
                        // LocalRandom is the local 16-byte random later used in s1.
                        FillRandom(legacy.LocalRandom);

                        // ExecuteAuthentication is the step run for this wait, which ends when the
                        // peer's confirm arrives.
                        byte[] remoteSecurityConfirm = Connection.WaitForEvent<SmpPairingConfirmEvent>(
                            legacy.ExecuteAuthentication,
                            BleEventId.SmpPairingConfirm,
                            legacy.Request.TimeoutSource.Token.WaitHandle, CancellationToken).ConfirmValue.Reverse().ToArray();
                        Connection.Log.Info("Pairing confirm from master received -> send slave pairing confirm");
                        // QueueConfirm runs for this wait. The peer's random that answers it is
                        // needed to check the peer's confirm.
                        securityRandomRemote = Connection.WaitForEvent<SmpPairingRandomEvent>(
                            legacy.QueueConfirm,
                            BleEventId.SmpPairingRandom,
                            legacy.Request.TimeoutSource.Token.WaitHandle, CancellationToken).RandomValue.Reverse().ToArray();
                        Connection.Log.Info("Pairing random from master received -> send slave pairing random");

                        // c1 covers both sides' raw parameters (reversed), the peer's and local
                        // addresses, the peer's random and TemporaryKey, and must equal the peer's
                        // confirm.
                        byte[] localSecurityConfirm = CryptographicToolbox.Function_c1(
                            legacy.Request.LocalParameter.Raw.Reverse().ToArray(),
                            Connection.Address,
                            legacy.Request.PeerParameter.Raw.Reverse().ToArray(),
                            Connection.Adapter.LocalAddress,
                            securityRandomRemote,
                            legacy.TemporaryKey);

                        if (!remoteSecurityConfirm.SequenceEqual(localSecurityConfirm)) {
                            Connection.Log.Warn("Confirm check failed");
                            HciAdapter.InvokeAndTranslate(FailSlaveConfirmAction ?? (FailSlaveConfirmAction = FailSlaveConfirm), false);
                            throw new SmpPairingFailedException(SmpPairingFailedReason.ConfirmValueFailed);
                        }

                        // The legacy key is s1 of TemporaryKey with the local random before the
                        // peer's.
                        legacy.LongTermKey = CryptographicToolbox.Function_s1(legacy.TemporaryKey, legacy.LocalRandom, securityRandomRemote);

                        // QueueRandom runs for this wait, which returns when the controller
                        // reports a long term key request.
                        Connection.WaitForEvent<LongTermKeyRequestEvent>(legacy.QueueRandom, BleEventId.LongTermKeyRequest,
                            legacy.Request.TimeoutSource.Token.WaitHandle, CancellationToken);

                        if (legacy.Request.LocalParameter.Bond && legacy.Request.PeerParameter.Bond) {
                            // Legacy bonding draws a random 2-byte EDIV and derives the
                            // distributed LTK and CSRK from it with d1 over ErKey. The IRK uses
                            // the same fixed arguments as in the Secure Connections branch.
                            byte[] ediv = new byte[2];
                            FillRandom(ediv);
                            byte[] ltk = CryptographicToolbox.Function_d1(((HciAdapter) Connection.Adapter).ErKey, ediv, new byte[2]);
                            legacy.Request.DistributedKeys.EncKey = new EncKey(new EncryptionInformation(ltk, legacy.Request.Method != PairingMethod.Idle, false), new MasterIdentification(ediv));
                            byte[] irk = CryptographicToolbox.Function_d1(((HciAdapter) Connection.Adapter).IrKey, new byte[] { 0x00, 0x01 }, new byte[2]);
                            legacy.Request.DistributedKeys.IdKey = new IdKey(Connection.Adapter.LocalAddress, new Irk(irk));
                            byte[] csrk = CryptographicToolbox.Function_d1(((HciAdapter) Connection.Adapter).ErKey, ediv, new byte[] { 0x00, 0x01 });
                            legacy.Request.DistributedKeys.SignKey = new SignKey(csrk);
                        }

                        completeSecurityUpdate = legacy.ApplySecurityUpdate;
                    }

                    // The branch's encryption step runs before any key is sent.
                    completeSecurityUpdate();

                    // If either side does not bond, nothing is exchanged or stored; the finally
                    // block still runs.
                    if (!request.LocalParameter.Bond || !request.PeerParameter.Bond) {
                        return;
                    }

                    Connection.Log.Info("Initiating pairing key exchange");
                    #region send keys to master
                    // The encryption key is sent only for legacy pairing when the peer's
                    // KdistInitiator.Enc is set. The Secure Connections key is never sent.
                    if (!lescPair && request.PeerParameter.KdistInitiator.Enc) {
                        HciAdapter.InvokeAndTranslate(request.SendEncryptionKeys, true);
                    }
                    // Each later key is sent only if the peer's KdistInitiator has the matching
                    // flag set, identity keys before the signing key.
                    if (request.PeerParameter.KdistInitiator.Id) {
                        HciAdapter.InvokeAndTranslate(request.SendIdentityKeys, true);
                    }
                    if (request.PeerParameter.KdistInitiator.Sign) {
                        HciAdapter.InvokeAndTranslate(request.SendSigningKey, true);
                    }
                    #endregion

                    // Blocks for the peer's keys. It passes whether the method is anything other
                    // than Idle and whether Secure Connections was used.
                    keys = Connection.WaitForSecurityKeys(null, request.PeerParameter, request.Method != PairingMethod.Idle, lescPair, request.TimeoutSource.Token.WaitHandle, CancellationToken);

                    // The keys are stored under the peer's address, with the local and peer
                    // encryption keys and the peer's identity key; this is skipped when the
                    // adapter has no DeviceDatabase.
                    Connection.Adapter.DeviceDatabase?.Add(Connection.Address, request.DistributedKeys.EncKey, keys.EncKey, keys.IdKey);

                    Connection.RaiseAsync(Connection.authenticationStatusHandler, Connection, new AuthenticationStatusEventArgs(keys.IdKey, keys.EncKey, request.DistributedKeys.EncKey));
                }
                finally {
                    // Whatever the outcome, a pending data-length flag raises the passkey complete
                    // event. The timer is then disposed and pairingTask cleared.
                    if (Connection.isDataLengthPending) {
                        Connection.RaiseAsync(Connection.authenticationPasskeyCompleteHandler, Connection, new AuthenticationPasskeyCompleteEventArgs());
                    }
                    request.TimeoutSource?.Dispose();
                    Connection.pairingTask = null;
                }
            }

            /// <summary>
            /// This is the step run for the wait on ReadLocalP256PublicKeyComplete; it issues the
            /// read through a delegate cached in ReadLocalP256KeyAction.
            /// </summary>
            internal void ScheduleP256Read() {
                HciAdapter.InvokeAndTranslate(ReadLocalP256KeyAction ?? (ReadLocalP256KeyAction = ReadLocalP256Key), true);
            }

            internal void ReadLocalP256Key() {
                Connection.HostController.ReadLocalP256PublicKey();
            }

            /// <summary>
            /// Sends Pairing Failed with UnspecifiedReason, the same reason RunPairing throws when
            /// the P-256 read fails.
            /// </summary>
            internal void FailPublicKey() {
                Connection.HostController.SmpPairingFailed(Connection.Handle, SmpPairingFailedReason.UnspecifiedReason);
            }

            /// <summary>
            /// Sends ConfirmValueFailed when a Secure Connections round check does not match.
            /// </summary>
            internal void FailConfirm() {
                Connection.HostController.SmpPairingFailed(Connection.Handle, SmpPairingFailedReason.ConfirmValueFailed);
            }

            internal void FailDhKey() {
                Connection.HostController.SmpPairingFailed(Connection.Handle, SmpPairingFailedReason.UnspecifiedReason);
            }

            /// <summary>
            /// Sends DhKeyCheckFailed just before RunPairing throws the same reason.
            /// </summary>
            internal void FailDhKeyCheck() {
                Connection.HostController.SmpPairingFailed(Connection.Handle, SmpPairingFailedReason.DhKeyCheckFailed);
            }

            internal void FailPasskeyEntry() {
                Connection.HostController.SmpPairingFailed(Connection.Handle, SmpPairingFailedReason.PairingNotSupported);
            }

            /// <summary>
            /// Sends ConfirmValueFailed when the legacy c1 check does not match.
            /// </summary>
            internal void FailSlaveConfirm() {
                Connection.HostController.SmpPairingFailed(Connection.Handle, SmpPairingFailedReason.ConfirmValueFailed);
            }

            /// <summary>
            /// A new generator is created and disposed on each call. The buffer is filled in place,
            /// so callers pass the array they keep.
            /// </summary>
            private static void FillRandom(byte[] buffer) {
                using (RandomNumberGenerator generator = RandomNumberGenerator.Create()) {
                    generator.GetBytes(buffer);
                }
            }
        }

        /// <summary>
        /// Per-run state shared by both branches. Its key-sending methods read DistributedKeys,
        /// which RunPairing fills only when both sides bond, so they may only run under that
        /// condition.
        /// </summary>
        private sealed class PairingRequest {
            public CancellationTokenSource TimeoutSource;
            public SecurityParameter PeerParameter;
            public PairingMethod Method;
            public SecurityParameter LocalParameter;
            public SecurityKeys DistributedKeys;
            public PairingContext Context;
            public Action CompletionAction;

            internal void SendPairingResponse() {
                Context.Connection.HostController.SmpPairingResponse(Context.Connection.Handle, PeerParameter);
            }

            internal void SendPairingResponseRetry() {
                Context.Connection.HostController.SmpPairingResponse(Context.Connection.Handle, PeerParameter);
            }

            /// <summary>
            /// Sends the LTK, then EDIV and Rand, each reversed into wire order.
            /// </summary>
            internal void SendEncryptionKeys() {
                Context.Connection.HostController.SmpEncryptionInformation(Context.Connection.Handle, DistributedKeys.EncKey.EncInfo.LongTermKey.Reverse().ToArray());
                Context.Connection.HostController.SmpMasterIdentification(Context.Connection.Handle, DistributedKeys.EncKey.MasterIdentification.Ediv.Reverse().ToArray(), DistributedKeys.EncKey.MasterIdentification.Rand.Reverse().ToArray());
            }

            /// <summary>
            /// Sends the reversed IRK, then the identity address.
            /// </summary>
            internal void SendIdentityKeys() {
                Context.Connection.HostController.SmpIdentityInformation(Context.Connection.Handle, DistributedKeys.IdKey.IdInfo.Data.Reverse().ToArray());
                Context.Connection.HostController.SmpIdentityAddressInformation(Context.Connection.Handle, DistributedKeys.IdKey.IdAddrInfo);
            }

            /// <summary>
            /// Sends the CSRK reversed into wire order.
            /// </summary>
            internal void SendSigningKey() {
                Context.Connection.HostController.SmpSigningInformation(Context.Connection.Handle, DistributedKeys.SignKey.Csrk.Reverse().ToArray());
            }
        }

        private sealed partial class KeyExchangeState {
            /// <summary>
            /// Public keys are sent and used in the order the controller gives them, with no
            /// reversal. The nonce, confirm and check values are reversed when sent.
            /// </summary>
            public byte[] LocalPublicKey;
            /// <summary>
            /// Called by ContinueAfterPublicKey; RunPairing sets it to ScheduleSendPublicKey once
            /// the local key has been read.
            /// </summary>
            public Action OnLocalKeyReady;
            public uint PasskeyValue;
            public byte[] LocalNonce;
            public byte[] LocalConfirm;
            public byte[] RemotePublicKey;
            public byte[] DhKeyCheck;
            public byte[] LongTermKey;
            public PairingRequest Request;
            public Action SendPublicKeyAction;
            public Action PendingAction;
            public Action SendConfirmAction;
            public Action GenerateDhKeyAction;
            public Action SendDhKeyCheckAction;
            public Action AfterEncryptionAction;
            public Action EncryptionChangeAction;

            /// <summary>
            /// Each Schedule method passes a send method to InvokeAndTranslate, creating its
            /// delegate once and keeping it in a field for reuse.
            /// </summary>
            internal void ScheduleSendPublicKey() {
                HciAdapter.InvokeAndTranslate(SendPublicKeyAction ?? (SendPublicKeyAction = SendPublicKey), true);
            }

            internal void SendPublicKey() {
                Request.Context.Connection.HostController.SmpPairingPublicKey(Request.Context.Connection.Handle, LocalPublicKey);
            }

            internal void SendLocalRandom() {
                Request.Context.Connection.HostController.SmpPairingRandom(Request.Context.Connection.Handle, LocalNonce.Reverse().ToArray());
            }

            /// <summary>
            /// SendLocalRandom, SendRandomAfterRounds and SendRandomReply all send LocalNonce
            /// reversed. RunPairing uses the last two.
            /// </summary>
            internal void SendRandomAfterRounds() {
                Request.Context.Connection.HostController.SmpPairingRandom(Request.Context.Connection.Handle, LocalNonce.Reverse().ToArray());
            }

            /// <summary>
            /// Order matters: the public key goes out before the confirm computed from it.
            /// </summary>
            internal void ContinueAfterPublicKey() {
                OnLocalKeyReady();
                HciAdapter.InvokeAndTranslate(SendConfirmAction ?? (SendConfirmAction = SendLocalConfirm), true);
            }

            internal void SendLocalConfirm() {
                Request.Context.Connection.HostController.SmpPairingConfirm(Request.Context.Connection.Handle, LocalConfirm.Reverse().ToArray());
            }

            internal void SendRandomReply() {
                Request.Context.Connection.HostController.SmpPairingRandom(Request.Context.Connection.Handle, LocalNonce.Reverse().ToArray());
            }

            internal void ScheduleDhKey() {
                HciAdapter.InvokeAndTranslate(GenerateDhKeyAction ?? (GenerateDhKeyAction = RequestDhKey), true);
            }

            internal void RequestDhKey() {
                // The controller answers this request with GenerateDHKeyComplete, which RunPairing
                // awaits.
                Request.Context.Connection.HostController.GenerateDHKey(RemotePublicKey);
            }

            internal void ScheduleDhKeyCheck() {
                HciAdapter.InvokeAndTranslate(SendDhKeyCheckAction ?? (SendDhKeyCheckAction = SendDhKeyCheck), true);
            }

            internal void SendDhKeyCheck() {
                Request.Context.Connection.HostController.SmpPairingDHKeyCheck(Request.Context.Connection.Handle, DhKeyCheck.Reverse().ToArray());
            }

            /// <summary>
            /// Waits for the encryption change while ScheduleEncryptionUpdate sends the long term
            /// key reply, then sets Connection.Security from the result.
            /// </summary>
            internal void ApplyEncryptionChange() {
                EncryptionChangeEvent encryptionChange = Request.Context.Connection.WaitForEvent<EncryptionChangeEvent>(
                    EncryptionChangeAction ?? (EncryptionChangeAction = ScheduleEncryptionUpdate),
                    BleEventId.EncryptionChange,
                    Request.TimeoutSource.Token.WaitHandle, Request.Context.CancellationToken);
                // Security level: 4 if encrypted and authenticated, 2 if encrypted with the
                // Idle method, 1 if not encrypted.
                ConnectionSecurity security = new ConnectionSecurity(1, encryptionChange.EncryptionEnabled ? Request.Method != PairingMethod.Idle ? 4 : 2 : 1);
                Request.Context.Connection.Log.Info(string.Format("Connection security update (Connection:0x{0:X2} {1})", Request.Context.Connection.Handle, security));
                Request.Context.Connection.Security = security;
            }

            /// <summary>
            /// This is the step run for the encryption change wait; it sends SendLongTermKeyReply
            /// through a cached delegate.
            /// </summary>
            internal void ScheduleEncryptionUpdate() {
                HciAdapter.InvokeAndTranslate(AfterEncryptionAction ?? (AfterEncryptionAction = SendLongTermKeyReply), true);
            }
        }
    }
}
