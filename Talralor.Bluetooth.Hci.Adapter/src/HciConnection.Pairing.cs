/*
 * Runs the passkey and legacy-pairing steps of an HCI connection. Nested state objects obtain a
 * passkey, derive a confirm value with CryptographicToolbox.Function_c1, and push confirm, random
 * and long-term key replies to the host controller. Each send goes through
 * Adapter.InvokeAndTranslate with a delegate created on first use and cached in a field of the
 * owning object, so repeated calls reuse one Action instance. Passkey entry and the wait for the
 * encryption change both block on the request's timeout wait handle and the context's cancellation
 * token. After the encryption change, the legacy responder sets the connection's security level
 * from the outcome and the pairing method.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;

using Talralor.Bluetooth.Hci;
using Talralor.Bluetooth.Core;
using Talralor.Bluetooth.Core.Smp;
using Talralor.Bluetooth.Adapter;
using Talralor.Bluetooth.Hci.Common;
using Talralor.DotNETLibrary.Utility;

#pragma warning disable 420

namespace Talralor.Bluetooth.Hci.Adapter
{
    /// <summary>
    /// This part of the class 'HciConnection' is responsible for the pairing process.
    /// </summary>
    internal sealed partial class HciConnection : IConnection
    {
        /// <summary>
        /// Creates a passkey from a cryptographically strong random source.
        /// </summary>
        private static UInt32 NextPasskey(Int32 minValue, Int32 maxValue)
        {
            // range is the count of possible results; maxValue must exceed minValue, since a range
            // of zero would make the modulo below divide by zero.
            var range = (UInt32)(maxValue - minValue);
            // limit is the largest multiple of range that fits in a UInt32, so values below it map
            // evenly onto every residue; for range 999998, UInt32.MaxValue % range is 975883 and
            // limit is 4293991412, which is 999998 * 4294.
            var limit = UInt32.MaxValue - UInt32.MaxValue % range;
            var buffer = new Byte[4];
            UInt32 value;
            using (var generator = new RNGCryptoServiceProvider())
            {
                // Rejection sampling: any draw at or above limit is discarded and redrawn, which
                // keeps the modulo from favouring small results.
                do
                {
                    generator.GetBytes(buffer);
                    value = BitConverter.ToUInt32(buffer, 0);
                }
                while (value >= limit);
            }
            // The result runs from minValue up to maxValue - 1; for (1, 999999) that is 1 to
            // 999998.
            return (UInt32)minValue + value % range;
        }

        private sealed partial class KeyExchangeState
        {
            internal void SendLongTermKeyReply()
            {
                var connection = Request.Context.Connection;
                // The key is handed over in reversed byte order; Reverse().ToArray() builds a new
                // array, so LongTermKey keeps its stored order.
                connection.HostController.LongTermKeyRequestReply(connection.Handle, LongTermKey.Reverse().ToArray());
            }
        }

        private sealed class PairingStage
        {
            public Int32 Phase;
            public KeyExchangeState Outer;

            /// <summary>
            /// Phase 0 prepares the passkey and returns without sending anything; any other phase
            /// calls Outer.SendLocalRandom through a delegate created once and kept in
            /// Outer.PendingAction.
            /// </summary>
            internal void RunPairingMethod()
            {
                if (Phase == 0)
                {
                    Outer.OnLocalKeyReady();
                    var request = Outer.Request;
                    var connection = request.Context.Connection;
                    switch (request.Method)
                    {
                        case PairingMethod.Started:
                            connection.isDataLengthPending = true;
                            // Blocks until the user enters a passkey, the request times out or the
                            // context is cancelled.
                            Outer.PasskeyValue = connection.ReadPasskeyEntry(request.TimeoutSource.Token.WaitHandle, request.Context.CancellationToken);
                            return;

                        case PairingMethod.Confirmed:
                            // The displayed passkey lies in 1..999998 and is formatted with D6, so
                            // 4021 appears as "004021".
                            Outer.PasskeyValue = NextPasskey(1, 999999);
                            connection.isDataLengthPending = true;
                            connection.RaiseAsync(connection.authenticationPasskeyDisplayHandler, connection, new AuthenticationPasskeyDisplayEventArgs(Outer.PasskeyValue.ToString("D6"), false));
                            return;

                        default:
                            // Only the two passkey methods are valid at phase 0; any other method
                            // ends the step with an exception and leaves PasskeyValue unchanged.
                            throw new Exception(String.Format("Pairing method '{0}' not expected here", request.Method));
                    }
                }
                Talralor.Bluetooth.Hci.Adapter.Adapter.InvokeAndTranslate(Outer.PendingAction ?? (Outer.PendingAction = new Action(Outer.SendLocalRandom)), true);
            }
        }

        /// <summary>
        /// Pairs a confirm value with the stage that owns the request, and sends it to the
        /// controller as an SMP pairing confirm.
        /// </summary>
        private sealed class ConfirmContext
        {
            public Byte[] ConfirmValue;
            public PairingStage Stage;
            public Action SendAction;

            internal void QueueConfirm()
            {
                Talralor.Bluetooth.Hci.Adapter.Adapter.InvokeAndTranslate(SendAction ?? (SendAction = new Action(SendPairingConfirm)), true);
            }

            internal void SendPairingConfirm()
            {
                var connection = Stage.Outer.Request.Context.Connection;
                // The confirm is sent as a new reversed array; ConfirmValue keeps its own order.
                connection.HostController.SmpPairingConfirm(connection.Handle, ConfirmValue.Reverse().ToArray());
            }
        }

        /// <summary>
        /// Responder side of legacy pairing: ExecuteAuthentication fills TemporaryKey and
        /// ConfirmValue, the Queue methods send confirm, random and long-term key through delegates
        /// cached in the matching Action fields, and ApplySecurityUpdate waits for the encryption
        /// change.
        /// </summary>
        private sealed class LegacyResponderState
        {
            public Byte[] TemporaryKey;
            public Byte[] ConfirmValue;
            public Byte[] LocalRandom;
            public Byte[] LongTermKey;
            public PairingRequest Request;
            public Action ConfirmAction;
            public Action RandomAction;
            public Action LtkAction;
            public Action EncryptionAction;

            internal void ExecuteAuthentication()
            {
                // The request's cached completion delegate runs first, before any passkey work
                // starts.
                var completionAction = Request.CompletionAction ?? (Request.CompletionAction = new Action(Request.SendPairingResponseRetry));
                Talralor.Bluetooth.Hci.Adapter.Adapter.InvokeAndTranslate(completionAction, true);

                var connection = Request.Context.Connection;
                switch (Request.Method)
                {
                    case PairingMethod.Idle:
                        // The idle method takes no passkey, so nothing is written into
                        // TemporaryKey before the confirm value is computed.
                        TemporaryKey = new Byte[16];
                        // Parameter bytes are reversed before c1; LocalRandom is read here and
                        // SendRandom sends the same field, so confirm and random stay matched
                        // unless the field is reassigned in between.
                        ConfirmValue = CryptographicToolbox.Function_c1(Request.LocalParameter.Raw.Reverse().ToArray(), connection.Address, Request.PeerParameter.Raw.Reverse().ToArray(), connection.Adapter.LocalAddress, LocalRandom, TemporaryKey);
                        return;

                    case PairingMethod.Started:
                    {
                        connection.isDataLengthPending = true;
                        var passkey = connection.ReadPasskeyEntry(Request.TimeoutSource.Token.WaitHandle, Request.Context.CancellationToken);
                        TemporaryKey = new Byte[16];
                        // The passkey fills the last four bytes of the 16-byte key, most
                        // significant first; 123456 (0x0001E240) gives bytes 12 to 15 as 00 01 E2
                        // 40.
                        BufferAccess.WriteUInt32BigEndian(passkey, TemporaryKey, 12);
                        ConfirmValue = CryptographicToolbox.Function_c1(Request.LocalParameter.Raw.Reverse().ToArray(), connection.Address, Request.PeerParameter.Raw.Reverse().ToArray(), connection.Adapter.LocalAddress, LocalRandom, TemporaryKey);
                        return;
                    }

                    case PairingMethod.Confirmed:
                    {
                        // Here the range starts at 0, so the displayed passkey runs from 000000 to
                        // 999998.
                        var passkey = NextPasskey(0, 999999);
                        connection.isDataLengthPending = true;
                        connection.RaiseAsync(connection.authenticationPasskeyDisplayHandler, connection, new AuthenticationPasskeyDisplayEventArgs(passkey.ToString("D6"), false));
                        TemporaryKey = new Byte[16];
                        BufferAccess.WriteUInt32BigEndian(passkey, TemporaryKey, 12);
                        ConfirmValue = CryptographicToolbox.Function_c1(Request.LocalParameter.Raw.Reverse().ToArray(), connection.Address, Request.PeerParameter.Raw.Reverse().ToArray(), connection.Adapter.LocalAddress, LocalRandom, TemporaryKey);
                        return;
                    }

                    default:
                    {
                        // Any other method first runs the context's passkey-entry failure
                        // delegate, with false passed to InvokeAndTranslate, and then aborts
                        // pairing with PairingNotSupported.
                        var failAction = Request.Context.FailPasskeyEntryAction ?? (Request.Context.FailPasskeyEntryAction = new Action(Request.Context.FailPasskeyEntry));
                        Talralor.Bluetooth.Hci.Adapter.Adapter.InvokeAndTranslate(failAction, false);
                        throw new SmpPairingFailedException(SmpPairingFailedReason.PairingNotSupported);
                    }
                }
            }

            internal void QueueConfirm()
            {
                Talralor.Bluetooth.Hci.Adapter.Adapter.InvokeAndTranslate(ConfirmAction ?? (ConfirmAction = new Action(SendConfirm)), true);
            }

            internal void SendConfirm()
            {
                var connection = Request.Context.Connection;
                connection.HostController.SmpPairingConfirm(connection.Handle, ConfirmValue.Reverse().ToArray());
            }

            internal void QueueRandom()
            {
                Talralor.Bluetooth.Hci.Adapter.Adapter.InvokeAndTranslate(RandomAction ?? (RandomAction = new Action(SendRandom)), true);
            }

            internal void SendRandom()
            {
                var connection = Request.Context.Connection;
                // Sent as a new reversed array, like the confirm value.
                connection.HostController.SmpPairingRandom(connection.Handle, LocalRandom.Reverse().ToArray());
            }

            internal void ApplySecurityUpdate()
            {
                var connection = Request.Context.Connection;
                // WaitForEvent receives the cached QueueLtkReply delegate with the
                // EncryptionChange id and blocks on the same timeout and cancellation sources as
                // passkey entry.
                var encryptionChange = connection.WaitForEvent<EncryptionChangeEvent>(EncryptionAction ?? (EncryptionAction = new Action(QueueLtkReply)), BleEventId.EncryptionChange, Request.TimeoutSource.Token.WaitHandle, Request.Context.CancellationToken);
                // Second level: 1 when encryption is off, 2 when on after the idle method, 3 when
                // on after a passkey method.
                var security = new ConnectionSecurity(1, encryptionChange.EncryptionEnabled ? (Request.Method != PairingMethod.Idle ? 3 : 2) : 1);
                // The handle is printed in hex with at least two digits, so handle 5 reads 0x05.
                connection.Log.Info(String.Format("Connection security update (Connection:0x{0:X2} {1})", connection.Handle, security.ToString()));
                connection.Security = security;
            }

            internal void QueueLtkReply()
            {
                Talralor.Bluetooth.Hci.Adapter.Adapter.InvokeAndTranslate(LtkAction ?? (LtkAction = new Action(SendLtkReply)), true);
            }

            internal void SendLtkReply()
            {
                var connection = Request.Context.Connection;
                connection.HostController.LongTermKeyRequestReply(connection.Handle, LongTermKey.Reverse().ToArray());
            }
        }

        private sealed partial class PairingSession
        {
            /// <summary>
            /// Plain data holder with public fields: pairing options, the local IO capabilities,
            /// the owning connection, the abort token and slots for Action delegates; no methods
            /// are declared alongside them.
            /// </summary>
            public Boolean BondRequested;
            public Boolean MitmRequested;
            public Boolean SecureConnections;
            public IoCapabilities LocalIoCapabilities;
            public HciConnection Connection;
            public CancellationToken AbortToken;
            public Action ReadPublicKeyAction;
            public Action ConfirmAction;
            public Action P256FailureAction;
            public Action ConfirmFailedAction;
            public Action EncryptionAction;
            public Action DhKeyFailedAction;
            public Action CompleteAction;
            public Action CancelAction;
            public Action RetryConfirmFailedAction;
        }
    }
}

#pragma warning restore 420
