/*
 * Runs one pairing and bonding exchange with a connected peripheral through the dongle's host
 * stack. Start resets per-run state, records the connection handle, subscribes OnFrameReceived to
 * dongle frames and sends a bond command built from the constructor flags. OnFrameReceived answers
 * passkey and key requests, stores the keys and the outcome reported in bond indications, and
 * finishes the task on disconnect or when the bond operation's completion event arrives.
 * OnCompleted then closes any passkey dialog and, after a successful bonded pairing that delivered
 * both IRK and LTK, records a bond. Cleanup unsubscribes the handler.
 */
using System;
using System.Security.Cryptography;
using System.Threading;
using Talralor.BleLibrary.Local;
using Talralor.BleLibrary.BriraVo.Driver;
using Talralor.BleLibrary.BriraVo.Driver.Ceva;
using Talralor.BleLibrary.BriraVo.Local;
using Talralor.BleLibrary.Utility;
using Talralor.DotNETLibrary.Utility;

namespace Talralor.BleLibrary.BriraVo.Remote
{
	internal sealed class AuthenticateTask : ConnectionTaskBase
	{
		private bool bonding;

		private readonly bool mitm;

		private readonly bool secureConnections;

		private readonly IoCapabilities ioCapabilities;

		/// <summary>
		/// Authentication level reported by a successful pairing; OnCompleted tests its lowest bit
		/// before storing a bond.
		/// </summary>
		private GapAuth auth;

		private ushort connectionHandle;

		/// <summary>
		/// Outcome of the pairing taken from GAPC_BOND_IND; it stays null until a success or
		/// failure indication arrives, and becomes GAP_ERR_UNEXPECTED if the bond completes without
		/// one.
		/// </summary>
		private HostStackErrorCode? errorCode;

		/// <summary>
		/// Set whenever a numeric-comparison or passkey dialog was raised, so OnCompleted knows to
		/// call RequestPasswordComplete.
		/// </summary>
		private bool passkeyDialogShown;

		/// <summary>
		/// Keys received during pairing; the LTK and CSRK are sent back when the stack later
		/// requests them, and the IRK plus LTK are both needed to store a bond.
		/// </summary>
		private GapcLtk ltk;

		private GapcIrk irk;

		private GapSecKey csrk;

		public bool Bonding {
			get {
				return bonding;
			}
			private set {
				bonding = value;
			}
		}

		public bool Mitm {
			get {
				return mitm;
			}
		}

		public bool SecureConnections {
			get {
				return secureConnections;
			}
		}

		public IoCapabilities IoCapabilities {
			get {
				return ioCapabilities;
			}
		}

		public GapAuth Auth {
			get {
				return auth;
			}
			private set {
				auth = value;
			}
		}

		private ushort ConnectionHandle {
			get {
				return connectionHandle;
			}
			set {
				connectionHandle = value;
			}
		}

		private HostStackErrorCode? ErrorCode {
			get {
				return errorCode;
			}
			set {
				errorCode = value;
			}
		}

		internal AuthenticateTask(Central central, Peripheral queue, bool bonding, bool mitm, bool secureConnections, IoCapabilities ioCapabilities)
			: base(central, queue)
		{
			Bonding = bonding;
			this.mitm = mitm;
			this.secureConnections = secureConnections;
			this.ioCapabilities = ioCapabilities;
		}

		/// <summary>
		/// Handles every dongle frame while the task runs. Frames from GAPC or GATTC tasks are
		/// dropped unless their instance equals this connection's handle; frames from other task
		/// types are not filtered here and reach the switch.
		/// </summary>
		private void OnFrameReceived(object sender, FrameReceivedEventArgs args)
		{
			if (args.Frame.SourceTask.Type == TaskType.TASK_ID_GAPC || args.Frame.SourceTask.Type == TaskType.TASK_ID_GATTC)
			{
				if (args.Frame.SourceTask.Instance != ConnectionHandle)
				{
					return;
				}
			}
			switch (args.Frame.Id)
			{
				case MessageId.GAPC_DISCONNECT_IND:
					{
						GapcDisconnectInd val = args.Frame.ParameterObject as GapcDisconnectInd;
						if (val == null)
						{
							throw new Exception($"Unexpected object type for message {args.Frame.Id}");
						}
						// The indication carries its own handle, so a disconnect of another
						// connection does not end this task.
						if (val.Conhdl == ConnectionHandle)
						{
							Completed(BleResult.Disconnected, null);
						}
						break;
					}
				case MessageId.GAPC_BOND_REQ_IND:
					{
						GapcBondReqInd bondRequest = args.Frame.ParameterObject as GapcBondReqInd;
						if (bondRequest == null)
						{
							throw new Exception($"Unexpected object type for message {args.Frame.Id}");
						}
						// Any request value not listed below throws ArgumentOutOfRangeException
						// out of the frame handler.
						switch (bondRequest.Request)
						{
							case GapcBond.GAPC_PAIRING_REQ:
							case GapcBond.GAPC_PAIRING_RSP:
							case GapcBond.GAPC_PAIRING_SUCCEED:
							case GapcBond.GAPC_PAIRING_FAILED:
							case GapcBond.GAPC_IRK_EXCH:
							case GapcBond.GAPC_REPEATED_ATTEMPT:
							case GapcBond.GAPC_OOB_EXCH:
								Log.Debug($"GAPC_BOND_REQ_IND (Request:{bondRequest.Request})");
								break;
							case GapcBond.GAPC_NC_EXCH:
								{
									Log.Debug($"Peripheral numeric code display request (Connection:0x{args.Frame.SourceTask.Instance:X2})");
									// The numeric comparison value arrives as four little-endian
									// bytes and is shown unpadded.
									uint value = BufferAccess.ReadUInt32LittleEndian(bondRequest.Data.NcData.ArrayInst, 0);
									string numericDisplayCode = value.ToString();
									passkeyDialogShown = true;
									// No confirmation is sent here; the user's answer is sent with
									// AuthenticationDisplayMatchReply.
									Connection.DisplayPassword(numericDisplayCode, true);
									break;
								}
							case GapcBond.GAPC_TK_EXCH:
								switch (bondRequest.Data.TkType)
								{
									case GapTkType.GAP_TK_OOB:
										Log.Warn("OOB TK requested, but OOB not supported by BleLibrary");
										break;
									case GapTkType.GAP_TK_DISPLAY:
										{
											Log.Debug($"Peripheral passkey display request (Connection:0x{args.Frame.SourceTask.Instance:X2})");
											// This side shows the passkey: four random bytes are
											// reduced modulo 1000000 and padded to six digits,
											// e.g. a raw value of 1234567 gives 234567 and 42
											// gives 000042. The same text is confirmed to the
											// stack right away.
											byte[] randomBytes = new byte[4];
											using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
											{
												rng.GetBytes(randomBytes);
											}
											uint passkey = BitConverter.ToUInt32(randomBytes, 0) % 1000000;
											string text = passkey.ToString("D6");
											passkeyDialogShown = true;
											Connection.DisplayPassword(text, false);
											Central.Dongle.TransmitFrame(new Frame(MessageId.GAPC_BOND_CFM, new TaskId(TaskType.TASK_ID_APP), new TaskId(TaskType.TASK_ID_GAPC, (byte)ConnectionHandle), new GapcBondCfm(bondRequest.Request, 1, new GapcBondCfmData(new GapSecKey(Utilities.GetByteArrayAsUInt128(text))))));
											break;
										}
									case GapTkType.GAP_TK_KEY_ENTRY:
										Log.Debug($"Peripheral passkey entry request (Connection:0x{args.Frame.SourceTask.Instance:X2})");
										passkeyDialogShown = true;
										Connection.RequestPassword();
										break;
								}
								break;
							case GapcBond.GAPC_LTK_EXCH:
								{
									// An LTK can only be returned if an earlier GAPC_BOND_IND
									// supplied one; otherwise the request is only logged and gets
									// no reply.
									if (ltk != null)
									{
										Central.Dongle.TransmitFrame(new Frame(MessageId.GAPC_BOND_CFM, new TaskId(TaskType.TASK_ID_APP), new TaskId(TaskType.TASK_ID_GAPC, (byte)ConnectionHandle), new GapcBondCfm(bondRequest.Request, 1, new GapcBondCfmData(ltk))));
									}
									else
									{
										Log.Warn("Unexpected LTK request");
									}
									break;
								}
							case GapcBond.GAPC_CSRK_EXCH:
								{
									if (csrk != null)
									{
										Central.Dongle.TransmitFrame(new Frame(MessageId.GAPC_BOND_CFM, new TaskId(TaskType.TASK_ID_APP), new TaskId(TaskType.TASK_ID_GAPC, (byte)ConnectionHandle), new GapcBondCfm(bondRequest.Request, 1, new GapcBondCfmData(csrk))));
									}
									else
									{
										Log.Warn("Unexpected CSRK request");
									}
									break;
								}
							default:
								throw new ArgumentOutOfRangeException();
						}
						break;
					}
				case MessageId.GAPC_BOND_IND:
					{
						GapcBondInd bondIndication = args.Frame.ParameterObject as GapcBondInd;
						if (bondIndication == null)
						{
							throw new Exception($"Unexpected object type for message {args.Frame.Id}");
						}
						switch (bondIndication.Info)
						{
							case GapcBond.GAPC_PAIRING_REQ:
							case GapcBond.GAPC_PAIRING_RSP:
							case GapcBond.GAPC_TK_EXCH:
							case GapcBond.GAPC_REPEATED_ATTEMPT:
							case GapcBond.GAPC_OOB_EXCH:
							case GapcBond.GAPC_NC_EXCH:
								Log.Debug($"GAPC_BOND_IND (Info:{bondIndication.Info})");
								break;
							case GapcBond.GAPC_LTK_EXCH:
								ltk = bondIndication.Data.Ltk;
								break;
							case GapcBond.GAPC_IRK_EXCH:
								irk = bondIndication.Data.Irk;
								break;
							case GapcBond.GAPC_CSRK_EXCH:
								csrk = bondIndication.Data.Csrk;
								break;
							case GapcBond.GAPC_PAIRING_SUCCEED:
								// Marks success, but the task still waits for GAPC_CMP_EVT before
								// completing.
								ErrorCode = HostStackErrorCode.GAP_ERR_NO_ERROR;
								Auth = bondIndication.Data.Auth.Info;
								Log.Debug($"GAPC_BOND_IND (Info:{bondIndication.Info} Auth:{bondIndication.Data.Auth.Info} LTK Present:{bondIndication.Data.Auth.LtkPresent})");
								break;
							case GapcBond.GAPC_PAIRING_FAILED:
								ErrorCode = bondIndication.Data.Reason;
								Log.Debug($"GAPC_BOND_IND (Info:{bondIndication.Info} Reason:{bondIndication.Data.Reason})");
								break;
							default:
								throw new ArgumentOutOfRangeException();
						}
						break;
					}
				case MessageId.GAPC_CMP_EVT:
					{
						GapcCmpEvt completeEvent = args.Frame.ParameterObject as GapcCmpEvt;
						if (completeEvent == null)
						{
							throw new Exception($"Unexpected object type for message {args.Frame.Id}");
						}
						// Completion events for other GAPC operations are ignored.
						if (completeEvent.Operation == GapcOperation.GAPC_BOND)
						{
							// If no success or failure indication arrived before the bond
							// operation completed, the result is forced to an unexpected error so
							// ErrorCode.Value cannot throw.
							if (!ErrorCode.HasValue)
							{
								ErrorCode = HostStackErrorCode.GAP_ERR_UNEXPECTED;
							}
							Completed(Central.ConvertHostStackErrorCode(ErrorCode.Value), null);
						}
						break;
					}
			}
		}

		/// <summary>
		/// Resets the keys, error and dialog flag so a restarted task does not reuse earlier
		/// results. When the link is down it completes with NotConnected without subscribing or
		/// sending anything.
		/// </summary>
		protected override void Start(CancellationToken cancellationToken = default)
		{
			ErrorCode = null;
			ltk = null;
			irk = null;
			csrk = null;
			passkeyDialogShown = false;
			if (!Connection.IsConnected)
			{
				Completed(BleResult.NotConnected, null);
				return;
			}
			ConnectionHandle = Connection.Connection;
			// Subscribes before sending the bond command so that no reply to it is missed.
			Central.Dongle.FrameReceived += OnFrameReceived;
			SendBondCommand();
		}

		/// <summary>
		/// Prevents running alongside other tasks that act on this link; the check compares exact
		/// runtime types, so a derived class matches only if it is listed itself.
		/// </summary>
		public override bool IsParallelExecutionProhibited(ITask task)
		{
			if (task.GetType() == typeof(DisconnectTask) || task.GetType() == typeof(AuthenticateTask) || task.GetType() == typeof(EncryptTask) || task.GetType() == typeof(UpdateConnectionParametersTask) || task.GetType() == typeof(ValueChangeTask))
			{
				return true;
			}
			return false;
		}

		private void SendBondCommand()
		{
			GapIoCap pairingPreferences = CevaConverter.ToGapIoCap(IoCapabilities);
			GapSecReq securityRequirement = GapSecReq.GAP_NO_SEC;
			// Bit 1 requests bonding, 4 MITM protection and 8 secure connections; e.g. bonding
			// with MITM gives 5.
			byte authMask = 0;
			if (Bonding)
			{
				authMask |= 1;
			}
			if (Mitm)
			{
				authMask |= 4;
			}
			if (SecureConnections)
			{
				authMask |= 8;
			}
			GapAuth authRequest = (GapAuth)authMask;
			// Offers and requests encryption, identity and link keys in both directions, with no
			// out-of-band data.
			Central.Dongle.TransmitFrame(new Frame(MessageId.GAPC_BOND_CMD, new TaskId(TaskType.TASK_ID_APP), new TaskId(TaskType.TASK_ID_GAPC, (byte)ConnectionHandle), new GapcBondCmd(GapcOperation.GAPC_BOND, new GapcPairing(pairingPreferences, GapOob.GAP_OOB_AUTH_DATA_NOT_PRESENT, authRequest, 16, GapKdist.GAP_KDIST_ENCKEY | GapKdist.GAP_KDIST_IDKEY | GapKdist.GAP_KDIST_LINKKEY, GapKdist.GAP_KDIST_ENCKEY | GapKdist.GAP_KDIST_IDKEY | GapKdist.GAP_KDIST_LINKKEY, securityRequirement))));
		}

		protected override void OnCompleted(BleResult result)
		{
			if (passkeyDialogShown)
			{
				Connection.RequestPasswordComplete();
			}
			if (result == BleResult.Success)
			{
				// A bond is stored only when the reported auth has the bonding bit set and both
				// IRK and LTK were received.
				if (((byte)Auth & 1) != 0 && irk != null && ltk != null)
				{
					((BondManager)Central.BondManager).AddBond(new Bond(Connection.Name, Auth, irk, ltk));
				}
				Log.Debug($"Authenticated (Connection:0x{ConnectionHandle:X2})");
			}
			else
			{
				Log.Error($"Authenticate failed (Connection:0x{ConnectionHandle:X2} Result:{result}{(ErrorCode.HasValue ? $" ({ErrorCode.Value})" : "")}");
			}
		}

		protected override void Cleanup()
		{
			// Detaching the handler keeps later frames from reaching this finished task.
			Central.Dongle.FrameReceived -= OnFrameReceived;
			base.Cleanup();
		}

		public override string ToString()
		{
			return "Authenticate (Address:" + Connection.Address.ToExtendedString() + ")";
		}
	}
}
