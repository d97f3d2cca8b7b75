/*
 * Runs Bluetooth LE pairing with this side as the initiator, over an HCI host controller, and ends
 * with the exchanged keys stored and reported. RunPairing drives the whole exchange as one
 * blocking sequence of WaitForEvent calls, each handed an action that sends the next SMP or HCI
 * command. After the pairing request and response, it uses either the LE Secure Connections path
 * (P-256 keys, passkey or compare rounds, DHKey check) or the legacy path (TK, confirm, STK). All
 * waits share one 30-second timeout. PairingSessionContext holds the state that the small send and
 * report methods need when they are handed on as delegates.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using Talralor.DotNETLibrary.Utility;
using Talralor.Bluetooth.Core;
using Talralor.Bluetooth.Core.Hci;
using Talralor.Bluetooth.Core.Smp;
using Talralor.Bluetooth.Hci.Smp;
using Talralor.Bluetooth.Hci.Common;
using Talralor.Bluetooth.Adapter;

namespace Talralor.Bluetooth.Hci.Adapter
{
	internal sealed partial class HciConnection : IConnection, IDisposable
	{
		private sealed partial class PairingSession
		{
			/// <summary>
			/// A single generator is shared by every session. It supplies pairing randoms, passkeys
			/// and EDIV values.
			/// </summary>
			private static readonly RandomNumberGenerator SecureRandom = RandomNumberGenerator.Create();

			/// <summary>
			/// Reads four random bytes as a uint, reduces it modulo the span and adds minValue. The
			/// upper bound is excluded, so NextSecureValue(1, 999999) returns a value from 1 to
			/// 999998.
			/// </summary>
			private static uint NextSecureValue(uint minValue, uint maxValue)
			{
				var buffer = new byte[4];
				SecureRandom.GetBytes(buffer);
				return minValue + BitConverter.ToUInt32(buffer, 0) % (maxValue - minValue);
			}

			/// <summary>
			/// Blocks until pairing finishes or fails. Each failure is first reported to the peer
			/// through SmpPairingFailed and then thrown as SmpPairingFailedException with the same
			/// reason. The finally block runs on every exit path.
			/// </summary>
			internal void RunPairing()
			{
				// The context is the shared state used by the delegates passed below; Parent lets
				// those delegates reach the connection.
				var context = new PairingSessionContext();
				context.Parent = this;
				// This token source cancels itself after 30 seconds. Its WaitHandle is passed to
				// every wait, so the whole pairing shares one time budget rather than each step
				// getting its own.
				context.TimeoutSource = new CancellationTokenSource(30000);
				try
				{
					// Send pairing request
					context.DistributedKeys = new SecurityKeys();

					// Our request offers Enc and Id key distribution in both directions, and never
					// Sign. The key size bounds come from Configuration.
					context.LocalParameters = new SecurityParameter(this.BondRequested, this.MitmRequested, this.SecureConnections, false, this.LocalIoCapabilities, false, (byte)Configuration.MinKeySize, (byte)Configuration.MaxKeySize, new KeyDistribution { Enc = true, Id = true, Sign = false }, new KeyDistribution { Enc = true, Id = true, Sign = false });
					// The action passed in is the one that sends our pairing request:
					// OnPairingResponse calls SendPairingRequest. The result is the responder's
					// parameters taken from the pairing response event.
					SecurityParameter responderParameter = this.Connection.WaitForEvent<SmpPairingResponseEvent>(context.OnPairingResponse, BleEventId.SmpPairingResponse, context.TimeoutSource.Token.WaitHandle, this.AbortToken).Params;

					this.Connection.Log.Info("Pairing response received");

					// Rejecting IoCaps above KeyboardDisplay keeps both values inside the bounds
					// of the method tables that are indexed just below.
					if (context.LocalParameters.IoCaps > IoCapabilities.KeyboardDisplay || responderParameter.IoCaps > IoCapabilities.KeyboardDisplay)
						throw new SmpPairingFailedException(SmpPairingFailedReason.AuthenticationRequirements);

					// according to spec only if both have set the LESC flag, the LESC mode is activated
					bool lescMode = context.LocalParameters.Lesc && responderParameter.Lesc;

					// In both pairing mechanism, the initiator device is the Central role and the responding device is the Peripheral role.
					if (lescMode)
						context.SelectedMethod = SecureInitiatorMethods[(byte)responderParameter.IoCaps, (byte)context.LocalParameters.IoCaps];
					else
						context.SelectedMethod = LegacyInitiatorMethods[(byte)responderParameter.IoCaps, (byte)context.LocalParameters.IoCaps];

					// From here the selected method decides every later branch. Started and
					// Confirmed are the passkey cases, Completed shows a compare value, and Idle
					// counts as unauthenticated when the keys are stored.
					this.Connection.Log.Info(string.Format("Pairing phase 1 completed -> pairing method '{0}' {1}selected", context.SelectedMethod, lescMode ? "with LESC " : ""));

					// Each branch sets this handler. It is run directly when bonding is not
					// mutual, or handed to WaitForSecurityKeys when it is.
					Action additionalCustomAction = null;
					if (lescMode)
					{
						var keyExchange = new InitiatorKeyExchangeState();
						keyExchange.Session = context;
						byte[] peerRandom = null;
						byte[] macKey = null;
						uint passkey = 0;

						// Generate randomness
						keyExchange.PairingRandom = new byte[16];
						// This array is refilled in each passkey round below. After the loop it
						// holds the last round's random, and that value is what f5 and f6 use.
						SecureRandom.GetBytes(keyExchange.PairingRandom);
						// Both keys start as null and are read by the confirm computations below,
						// so they must be filled in before those run.
						keyExchange.LocalPublicKey = null;
						keyExchange.PeerPublicKey = null;

						// Read P-256 public key
						keyExchange.LocalPublicKeyEvent = this.Connection.WaitForEvent<ReadLocalP256PublicKeyCompleteEvent>(this.ConfirmAction ?? (this.ConfirmAction = this.ReadPublicKeyStart), BleEventId.ReadLocalP256PublicKeyComplete, context.TimeoutSource.Token.WaitHandle, this.AbortToken);
						if (keyExchange.LocalPublicKeyEvent.Status != HciErrorCode.Success)
						{
							this.Connection.Log.Warn(string.Format("Read P256 public key failed with reason '{0}'", keyExchange.LocalPublicKeyEvent.Status));
							// The peer is told UnspecifiedReason, which matches the exception
							// thrown next.
							Talralor.Bluetooth.Hci.Adapter.Adapter.InvokeAndTranslate(this.P256FailureAction ?? (this.P256FailureAction = this.ReportP256Failure), false);
							throw new SmpPairingFailedException(SmpPairingFailedReason.UnspecifiedReason);
						}

						// Exchange public keys
						keyExchange.OnComplete = keyExchange.ReceivePublicKey;

						// Additional authentication steps based on selected pairing method
						if (context.SelectedMethod == PairingMethod.Started || context.SelectedMethod == PairingMethod.Confirmed)
						{ // Passkey entry
							// In the passkey methods the public key completion step is run
							// directly here. In the other branch, InvokeCompletion is instead
							// passed as the action of the first confirm wait.
							keyExchange.OnComplete();

							switch (context.SelectedMethod)
							{
								case PairingMethod.Started:
									// Setting this flag makes the finally block raise the passkey
									// complete event once user interaction has begun.
									this.Connection.isDataLengthPending = true;
									passkey = this.Connection.ReadPasskeyEntry(context.TimeoutSource.Token.WaitHandle, this.AbortToken);
									break;
								case PairingMethod.Confirmed:
									// The displayed passkey is drawn from 1 to 999998 and shown as
									// six digits, for example 42 is shown as "000042".
									passkey = NextSecureValue(1, 999999);
									this.Connection.isDataLengthPending = true;
									this.Connection.RaiseAsync(this.Connection.authenticationPasskeyDisplayHandler, this.Connection, new AuthenticationPasskeyDisplayEventArgs(passkey.ToString("D6"), false));
									break;
								default:
									throw new Exception(string.Format("Pairing method '{0}' not expected here", context.SelectedMethod));
							}

							// one confirm/random exchange per passkey bit
							for (int bit = 0; bit < 20; bit++)
							{
								var confirm = new ConfirmState();
								confirm.KeyExchange = keyExchange;
								// Each round uses a fresh random, written into the same
								// PairingRandom array that keyExchange shares.
								SecureRandom.GetBytes(confirm.KeyExchange.PairingRandom);
								byte[] localX = new byte[32];
								// Only the first 32 bytes of each public key feed f4. They are
								// reversed into the byte order f4 takes.
								Array.Copy(confirm.KeyExchange.LocalPublicKey, 0, localX, 0, 32);
								byte[] peerX = new byte[32];
								Array.Copy(confirm.KeyExchange.PeerPublicKey, 0, peerX, 0, 32);
								// Each round commits to one passkey bit. For passkey 5 (binary
								// 101), rounds 0 and 2 use 0x81 and round 1 uses 0x80. Twenty
								// rounds cover every value up to 999999.
								byte r = (passkey & (1u << bit)) != 0 ? (byte)0x81 : (byte)0x80;

								// This is our confirm, f4(our X, peer X, our random, r).
								confirm.ConfirmValue = CryptographicToolbox.Function_f4(localX.Reverse().ToArray(), peerX.Reverse().ToArray(), confirm.KeyExchange.PairingRandom, r);
								byte[] peerConfirm = this.Connection.WaitForEvent<SmpPairingConfirmEvent>(confirm.RequestSendConfirm, BleEventId.SmpPairingConfirm, confirm.KeyExchange.Session.TimeoutSource.Token.WaitHandle, this.AbortToken).ConfirmValue.Reverse().ToArray();
								this.Connection.Log.Info("Pairing confirm received -> send pairing random");

								// Once cached in PendingAction, the send-random delegate is reused
								// in the later rounds because keyExchange is shared.
								peerRandom = this.Connection.WaitForEvent<SmpPairingRandomEvent>(confirm.KeyExchange.PendingAction ?? (confirm.KeyExchange.PendingAction = confirm.KeyExchange.RequestSendPairingRandom), BleEventId.SmpPairingRandom, confirm.KeyExchange.Session.TimeoutSource.Token.WaitHandle, this.AbortToken).RandomValue.Reverse().ToArray();
								this.Connection.Log.Info("Pairing random received -> check confirm value");

								// The peer's confirm is rebuilt with the X values swapped and the
								// peer's revealed random. Any mismatch in any of the 20 rounds
								// ends the pairing.
								byte[] expectedConfirm = CryptographicToolbox.Function_f4(peerX.Reverse().ToArray(), localX.Reverse().ToArray(), peerRandom, r);
								if (!peerConfirm.SequenceEqual(expectedConfirm))
								{
									this.Connection.Log.Warn("Confirm check failed");
									Talralor.Bluetooth.Hci.Adapter.Adapter.InvokeAndTranslate(this.ConfirmFailedAction ?? (this.ConfirmFailedAction = this.ReportConfirmFailure), false);
									throw new SmpPairingFailedException(SmpPairingFailedReason.ConfirmValueFailed);
								}
								this.Connection.Log.Info("Confirm check passed");
							}
						}
						else
						{ // Numeric Comparison and Just Works
							// The confirm is received from the peer, and our random is sent only
							// after that, so the peer has committed before it sees our random.
							byte[] peerConfirm = this.Connection.WaitForEvent<SmpPairingConfirmEvent>(keyExchange.InvokeCompletion, BleEventId.SmpPairingConfirm, keyExchange.Session.TimeoutSource.Token.WaitHandle, this.AbortToken).ConfirmValue.Reverse().ToArray();
							this.Connection.Log.Info("Pairing confirm received -> send pairing random");

							peerRandom = this.Connection.WaitForEvent<SmpPairingRandomEvent>(keyExchange.RequestSendRandomReply, BleEventId.SmpPairingRandom, keyExchange.Session.TimeoutSource.Token.WaitHandle, this.AbortToken).RandomValue.Reverse().ToArray();
							this.Connection.Log.Info("Pairing random received -> check confirm value");

							byte[] localX = new byte[32];
							Array.Copy(keyExchange.LocalPublicKey, 0, localX, 0, 32);
							byte[] peerX = new byte[32];
							Array.Copy(keyExchange.PeerPublicKey, 0, peerX, 0, 32);
							// These methods have no passkey bit, so z is 0.
							byte[] expectedConfirm = CryptographicToolbox.Function_f4(peerX.Reverse().ToArray(), localX.Reverse().ToArray(), peerRandom, 0);
							if (!peerConfirm.SequenceEqual(expectedConfirm))
							{
								this.Connection.Log.Warn("Confirm check failed");
								Talralor.Bluetooth.Hci.Adapter.Adapter.InvokeAndTranslate(this.EncryptionAction ?? (this.EncryptionAction = this.ReportLegacyConfirmFailure), false);
								throw new SmpPairingFailedException(SmpPairingFailedReason.ConfirmValueFailed);
							}
							this.Connection.Log.Info("Confirm check passed");

							// Only Completed shows a compare value to the user; for the other
							// method the confirm check is the last step before the DHKey.
							if (keyExchange.Session.SelectedMethod == PairingMethod.Completed)
							{
								// prompt user with the six digit comparison value
								uint compareValue = BufferAccess.ReadUInt32BigEndian(CryptographicToolbox.Function_g2(localX.Reverse().ToArray(), peerX.Reverse().ToArray(), keyExchange.PairingRandom, peerRandom), 0) % 1000000u;
								this.Connection.ShowPasskeyDisplay(compareValue, keyExchange.Session.TimeoutSource.Token.WaitHandle, this.AbortToken);
							}
						}

						// generate DHKey
						GenerateDHKeyCompleteEvent generateDHKey = this.Connection.WaitForEvent<GenerateDHKeyCompleteEvent>(keyExchange.RequestGenerateDhKey, BleEventId.GenerateDHKeyComplete, keyExchange.Session.TimeoutSource.Token.WaitHandle, this.AbortToken);
						if (generateDHKey.Status != HciErrorCode.Success)
						{
							this.Connection.Log.Warn(string.Format("DHKey generation failed with reason '{0}'", generateDHKey.Status));
							Talralor.Bluetooth.Hci.Adapter.Adapter.InvokeAndTranslate(this.DhKeyFailedAction ?? (this.DhKeyFailedAction = this.ReportDhKeyFailure), false);
							throw new SmpPairingFailedException(SmpPairingFailedReason.UnspecifiedReason);
						}

						// Reversed into the byte order f5 takes, as done with the other
						// controller-supplied values.
						byte[] dhKey = generateDHKey.DHKey.Reverse().ToArray();

						// compute DHKey check
						byte[] A = new byte[7];
						// The address block is seven bytes: a type byte (0x00 public, 0x01
						// otherwise) followed by the six address bytes big-endian. A is the local
						// initiator and B is the peer.
						A[0] = this.Connection.Adapter.LocalAddress.IsPublic ? (byte)0x00 : (byte)0x01;
						Array.Copy(this.Connection.Adapter.LocalAddress.GetAddress(Endianness.Big), 0, A, 1, 6);

						byte[] B = new byte[7];
						B[0] = this.Connection.Address.IsPublic ? (byte)0x00 : (byte)0x01;
						Array.Copy(this.Connection.Address.GetAddress(Endianness.Big), 0, B, 1, 6);

						// f5 derives the MacKey used by both f6 checks and the EncryptionKey that
						// becomes the LTK.
						CryptographicToolbox.Function_f5(dhKey, keyExchange.PairingRandom, peerRandom, A, B, out macKey, out keyExchange.EncryptionKey);

						// IOcapA packs AuthReq, the OOB flag and the IO capability, in that order.
						byte[] IOcapA = new byte[3];
						IOcapA[0] = keyExchange.Session.LocalParameters.AuthReq;
						IOcapA[1] = keyExchange.Session.LocalParameters.Oob ? (byte)0x01 : (byte)0x00;
						IOcapA[2] = (byte)keyExchange.Session.LocalParameters.IoCaps;

						// Ra is all zeros except in the passkey methods, where the passkey fills
						// the last four bytes. For example 123456 = 0x0001E240 gives bytes 12..15
						// = 00 01 E2 40.
						byte[] Ra = new byte[16];
						if (keyExchange.Session.SelectedMethod == PairingMethod.Started || keyExchange.Session.SelectedMethod == PairingMethod.Confirmed)
							BufferAccess.WriteUInt32BigEndian(passkey, Ra, 12);

						// send our DHKey check
						keyExchange.DhKeyCheck = CryptographicToolbox.Function_f6(macKey, keyExchange.PairingRandom, peerRandom, Ra, IOcapA, A, B);
						// Our check value is sent through the passed action, and the peer's check
						// comes back from the event.
						byte[] peerDhKeyCheck = this.Connection.WaitForEvent<SmpPairingDHKeyCheckEvent>(keyExchange.RequestSendDhKeyCheck, BleEventId.SmpPairingDHKeyCheck, keyExchange.Session.TimeoutSource.Token.WaitHandle, this.AbortToken).CheckValue.Reverse().ToArray();
						this.Connection.Log.Info(string.Concat("DHKey check received (0x", BinaryString.ToString(peerDhKeyCheck), ")"));

						byte[] IOcapB = new byte[3];
						IOcapB[0] = responderParameter.AuthReq;
						IOcapB[1] = responderParameter.Oob ? (byte)0x01 : (byte)0x00;
						IOcapB[2] = (byte)responderParameter.IoCaps;

						byte[] Rb = new byte[16];
						if (keyExchange.Session.SelectedMethod == PairingMethod.Started || keyExchange.Session.SelectedMethod == PairingMethod.Confirmed)
							BufferAccess.WriteUInt32BigEndian(passkey, Rb, 12);

						// The peer's check is recomputed with every role swapped: its random
						// first, then Rb, IOcapB, B and A.
						if (!CryptographicToolbox.Function_f6(macKey, peerRandom, keyExchange.PairingRandom, Rb, IOcapB, B, A).SequenceEqual(peerDhKeyCheck))
						{
							this.Connection.Log.Warn("DHKey check failed");
							Talralor.Bluetooth.Hci.Adapter.Adapter.InvokeAndTranslate(this.CompleteAction ?? (this.CompleteAction = this.ReportDhKeyCheckFailure), false);
							throw new SmpPairingFailedException(SmpPairingFailedReason.DHKeyCheckFailed);
						}

						this.Connection.Log.Info("DHKey check passed");

						// key exchange as initiator
						if (keyExchange.Session.LocalParameters.Bond && responderParameter.Bond)
						{
							// The LESC LTK is the f5 EncryptionKey, with EDIV and Rand left as
							// zeros. It is marked authenticated for every method except Idle.
							keyExchange.Session.DistributedKeys.EncKey = new EncKey(new EncryptionInformation(keyExchange.EncryptionKey, keyExchange.Session.SelectedMethod != PairingMethod.Idle, true), new MasterIdentification(new byte[2], new byte[8]));
							// The IRK and CSRK are derived from the adapter's root keys with fixed
							// inputs, so they are the same in every pairing on that adapter.
							var irk = CryptographicToolbox.Function_d1(((Adapter)this.Connection.Adapter).IrKey, new byte[] { 0x00, 0x01 }, new byte[2]);
							keyExchange.Session.DistributedKeys.IdKey = new IdKey(this.Connection.Adapter.LocalAddress, new Irk(irk));
							var signKey = CryptographicToolbox.Function_d1(((Adapter)this.Connection.Adapter).ErKey, new byte[2], new byte[] { 0x00, 0x01 });
							keyExchange.Session.DistributedKeys.SignKey = new SignKey(signKey);
						}

						additionalCustomAction = keyExchange.HandleEncryptionChanged;
					}
					else
					{
						// Legacy pairing uses one random per session and a TK whose value depends
						// on the chosen method.
						var legacy = new LegacyPairingState();
						legacy.Context = context;
						byte[] tk = null;
						byte[] peerRandom = null;

						// Generate randomness
						legacy.RandomValue = new byte[16];
						SecureRandom.GetBytes(legacy.RandomValue);

						switch (legacy.Context.SelectedMethod)
						{
							case PairingMethod.Idle:
								// Idle uses an all-zero TK.
								tk = new byte[16];
								legacy.ConfirmValue = CryptographicToolbox.Function_c1(legacy.Context.LocalParameters.Raw.Reverse().ToArray(), this.Connection.Adapter.LocalAddress, responderParameter.Raw.Reverse().ToArray(), this.Connection.Address, legacy.RandomValue, tk);
								break;
							case PairingMethod.Started:
								this.Connection.isDataLengthPending = true;
								uint enteredPasskey = this.Connection.ReadPasskeyEntry(legacy.Context.TimeoutSource.Token.WaitHandle, this.AbortToken);
								tk = new byte[16];
								// The passkey fills the last four bytes of the 16-byte TK,
								// big-endian.
								BufferAccess.WriteUInt32BigEndian(enteredPasskey, tk, 12);
								legacy.ConfirmValue = CryptographicToolbox.Function_c1(legacy.Context.LocalParameters.Raw.Reverse().ToArray(), this.Connection.Adapter.LocalAddress, responderParameter.Raw.Reverse().ToArray(), this.Connection.Address, legacy.RandomValue, tk);
								break;
							case PairingMethod.Confirmed:
								// Here the range starts at 0, so the displayed legacy passkey
								// ranges from 0 to 999998.
								uint displayedPasskey = NextSecureValue(0, 999999);
								this.Connection.isDataLengthPending = true;
								this.Connection.RaiseAsync(this.Connection.authenticationPasskeyDisplayHandler, this.Connection, new AuthenticationPasskeyDisplayEventArgs(displayedPasskey.ToString("D6"), false));
								tk = new byte[16];
								BufferAccess.WriteUInt32BigEndian(displayedPasskey, tk, 12);
								legacy.ConfirmValue = CryptographicToolbox.Function_c1(legacy.Context.LocalParameters.Raw.Reverse().ToArray(), this.Connection.Adapter.LocalAddress, responderParameter.Raw.Reverse().ToArray(), this.Connection.Address, legacy.RandomValue, tk);
								break;
							default:
								// Any other method cannot arise in the legacy path, and it is
								// reported to the peer as PairingNotSupported.
								Talralor.Bluetooth.Hci.Adapter.Adapter.InvokeAndTranslate(this.CancelAction ?? (this.CancelAction = this.ReportUnexpectedMethod), true);
								throw new SmpPairingFailedException(SmpPairingFailedReason.PairingNotSupported);
						}

						byte[] peerConfirm = this.Connection.WaitForEvent<SmpPairingConfirmEvent>(legacy.RequestSendConfirm, BleEventId.SmpPairingConfirm, legacy.Context.TimeoutSource.Token.WaitHandle, this.AbortToken).ConfirmValue.Reverse().ToArray();
						this.Connection.Log.Info("Pairing confirm received -> send pairing random");

						peerRandom = this.Connection.WaitForEvent<SmpPairingRandomEvent>(legacy.RequestSendRandom, BleEventId.SmpPairingRandom, legacy.Context.TimeoutSource.Token.WaitHandle, this.AbortToken).RandomValue.Reverse().ToArray();
						this.Connection.Log.Info("Pairing random received -> check confirm value");

						// c1 takes its inputs in initiator/responder order, so only the random
						// changes when the peer's confirm is checked.
						byte[] expectedConfirm = CryptographicToolbox.Function_c1(legacy.Context.LocalParameters.Raw.Reverse().ToArray(), this.Connection.Adapter.LocalAddress, responderParameter.Raw.Reverse().ToArray(), this.Connection.Address, peerRandom, tk);
						if (!peerConfirm.SequenceEqual(expectedConfirm))
						{
							this.Connection.Log.Warn("Confirm check failed");
							Talralor.Bluetooth.Hci.Adapter.Adapter.InvokeAndTranslate(this.RetryConfirmFailedAction ?? (this.RetryConfirmFailedAction = this.ReportRetryConfirmFailure), false);
							throw new SmpPairingFailedException(SmpPairingFailedReason.ConfirmValueFailed);
						}

						// The STK takes the responder's random before the initiator's.
						legacy.ShortTermKey = CryptographicToolbox.Function_s1(tk, peerRandom, legacy.RandomValue);

						// key exchange as initiator
						if (legacy.Context.LocalParameters.Bond && responderParameter.Bond)
						{
							byte[] ediv = new byte[2];
							// The LTK and CSRK are derived from ErKey and this EDIV, so the same
							// EDIV reproduces them later. MasterIdentification stores it for that
							// reason.
							SecureRandom.GetBytes(ediv);
							var longTermKey = CryptographicToolbox.Function_d1(((Adapter)this.Connection.Adapter).ErKey, ediv, new byte[2]);
							legacy.Context.DistributedKeys.EncKey = new EncKey(new EncryptionInformation(longTermKey, legacy.Context.SelectedMethod != PairingMethod.Idle, false), new MasterIdentification(ediv));
							var irk = CryptographicToolbox.Function_d1(((Adapter)this.Connection.Adapter).IrKey, new byte[] { 0x00, 0x01 }, new byte[2]);
							legacy.Context.DistributedKeys.IdKey = new IdKey(this.Connection.Adapter.LocalAddress, new Irk(irk));
							var signKey = CryptographicToolbox.Function_d1(((Adapter)this.Connection.Adapter).ErKey, ediv, new byte[] { 0x00, 0x01 });
							legacy.Context.DistributedKeys.SignKey = new SignKey(signKey);
						}

						additionalCustomAction = legacy.HandleEncryptionChanged;
					}

					// Without mutual bonding there are no keys to exchange. The handler is run
					// directly, and the finally block still runs after the return.
					if (!context.LocalParameters.Bond || !responderParameter.Bond)
					{
						additionalCustomAction();
						return;
					}

					this.Connection.Log.Info("Start encryption and wait for key exchange");

					// start encryption
					var keys = this.Connection.WaitForSecurityKeys(additionalCustomAction, responderParameter, context.SelectedMethod != PairingMethod.Idle, lescMode, context.TimeoutSource.Token.WaitHandle, this.AbortToken);

					// Only legacy mode sends a separate LTK, because in LESC both sides derive it
					// from f5. Which keys are sent is decided by the responder's KdistInitiator
					// flags.
					if (!lescMode && responderParameter.KdistInitiator.Enc)
						Talralor.Bluetooth.Hci.Adapter.Adapter.InvokeAndTranslate(context.SendEncryptionKeys, true);
					if (responderParameter.KdistInitiator.Id)
						Talralor.Bluetooth.Hci.Adapter.Adapter.InvokeAndTranslate(context.SendIdentityKeys, true);
					if (responderParameter.KdistInitiator.Sign)
						Talralor.Bluetooth.Hci.Adapter.Adapter.InvokeAndTranslate(context.SendSigningKey, true);

					// add the device to the backup storage
					this.Connection.Adapter.DeviceDatabase?.Add(this.Connection.Address, context.DistributedKeys.EncKey, keys.EncKey, keys.IdKey);

					// inform user
					this.Connection.RaiseAsync(this.Connection.authenticationStatusHandler, this.Connection, new AuthenticationStatusEventArgs(keys.IdKey, keys.EncKey, context.DistributedKeys.EncKey));
				}
				finally
				{
					// The flag is set only where a passkey was entered or displayed, so the
					// complete event is raised only for those methods.
					if (this.Connection.isDataLengthPending)
						this.Connection.RaiseAsync(this.Connection.authenticationPasskeyCompleteHandler, this.Connection, new AuthenticationPasskeyCompleteEventArgs());
					context.TimeoutSource?.Dispose();
					// The connection's pairingTask reference is cleared on every exit, whether by
					// success, timeout or exception.
					this.Connection.pairingTask = null;
				}
			}

			internal void ReadPublicKeyStart()
			{
				// The send delegate is created on first use and cached in ReadPublicKeyAction.
				Talralor.Bluetooth.Hci.Adapter.Adapter.InvokeAndTranslate(this.ReadPublicKeyAction ?? (this.ReadPublicKeyAction = this.SendReadPublicKey), true);
			}

			internal void SendReadPublicKey()
			{
				this.Connection.HostController.ReadLocalP256PublicKey();
			}

			internal void ReportP256Failure()
			{
				// Reports a failed local P-256 key read to the peer with UnspecifiedReason.
				this.Connection.HostController.SmpPairingFailed(this.Connection.Handle, SmpPairingFailedReason.UnspecifiedReason);
			}

			internal void ReportConfirmFailure()
			{
				// Used by each failed passkey-round confirm check.
				this.Connection.HostController.SmpPairingFailed(this.Connection.Handle, SmpPairingFailedReason.ConfirmValueFailed);
			}

			internal void ReportLegacyConfirmFailure()
			{
				// Used by the confirm check in the Numeric Comparison and Just Works branch.
				this.Connection.HostController.SmpPairingFailed(this.Connection.Handle, SmpPairingFailedReason.ConfirmValueFailed);
			}

			internal void ReportDhKeyFailure()
			{
				// Reports a failed DHKey generation to the peer with UnspecifiedReason.
				this.Connection.HostController.SmpPairingFailed(this.Connection.Handle, SmpPairingFailedReason.UnspecifiedReason);
			}

			internal void ReportDhKeyCheckFailure()
			{
				// Sent when the peer's f6 check value does not match.
				this.Connection.HostController.SmpPairingFailed(this.Connection.Handle, SmpPairingFailedReason.DHKeyCheckFailed);
			}

			internal void ReportUnexpectedMethod()
			{
				// Sent when the legacy path meets a method it cannot handle.
				this.Connection.HostController.SmpPairingFailed(this.Connection.Handle, SmpPairingFailedReason.PairingNotSupported);
			}

			internal void ReportRetryConfirmFailure()
			{
				// Used by the legacy confirm check.
				this.Connection.HostController.SmpPairingFailed(this.Connection.Handle, SmpPairingFailedReason.ConfirmValueFailed);
			}
		}

		/// <summary>
		/// Holds the per-session state that RunPairing and the send delegates share. Parent links
		/// back to the session and its connection.
		/// </summary>
		private sealed class PairingSessionContext
		{
			public CancellationTokenSource TimeoutSource;
			public SecurityParameter LocalParameters;
			public PairingMethod SelectedMethod;
			public SecurityKeys DistributedKeys;
			public PairingSession Parent;
			public Action SendRequestAction;

			internal void OnPairingResponse()
			{
				// The pairing request sender is cached in SendRequestAction on first use.
				Talralor.Bluetooth.Hci.Adapter.Adapter.InvokeAndTranslate(this.SendRequestAction ?? (this.SendRequestAction = this.SendPairingRequest), true);
			}

			internal void SendPairingRequest()
			{
				// Sends LocalParameters, so the fields it reads must be set before the pairing
				// response wait starts.
				this.Parent.Connection.HostController.SmpPairingRequest(this.Parent.Connection.Handle, this.LocalParameters);
			}

			internal void SendEncryptionKeys()
			{
				// Sends the LTK, then EDIV and Rand, each reversed into wire byte order. It needs
				// DistributedKeys.EncKey, which is set only when bonding is mutual.
				this.Parent.Connection.HostController.SmpEncryptionInformation(this.Parent.Connection.Handle, this.DistributedKeys.EncKey.EncInfo.LongTermKey.Reverse().ToArray());
				this.Parent.Connection.HostController.SmpMasterIdentification(this.Parent.Connection.Handle, this.DistributedKeys.EncKey.MasterIdentification.Ediv.Reverse().ToArray(), this.DistributedKeys.EncKey.MasterIdentification.Rand.Reverse().ToArray());
			}

			internal void SendIdentityKeys()
			{
				// Sends the IRK, then the identity address. It relies on the IdKey set during the
				// bonding step.
				this.Parent.Connection.HostController.SmpIdentityInformation(this.Parent.Connection.Handle, this.DistributedKeys.IdKey.IdInfo.Data.Reverse().ToArray());
				this.Parent.Connection.HostController.SmpIdentityAddressInformation(this.Parent.Connection.Handle, this.DistributedKeys.IdKey.IdAddrInfo);
			}

			internal void SendSigningKey()
			{
				// Sends the CSRK reversed. RunPairing calls this only if the responder's
				// KdistInitiator.Sign flag is set.
				this.Parent.Connection.HostController.SmpSigningInformation(this.Parent.Connection.Handle, this.DistributedKeys.SignKey.Csrk.Reverse().ToArray());
			}
		}
	}
}
