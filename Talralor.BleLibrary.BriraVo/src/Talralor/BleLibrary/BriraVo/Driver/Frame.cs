/*
 * Models one message exchanged over the dongle link together with its addressing. A Frame holds
 * the message id, the destination and source tasks, the raw parameter bytes and a decoded
 * parameter object, and keeps the two representations in step. Built from bytes, it decodes them
 * into a typed object chosen by message id; built from an IEncodable, it encodes that object into
 * bytes. TaskId pairs a task type with an instance number, and FrameReceivedEventArgs carries a
 * received Frame to event subscribers. A shared logger is created on first use under a lock and
 * reused afterwards.
 */
using System;
using System.Linq;

namespace Talralor.BleLibrary.BriraVo.Driver
{
	public class Frame
	{
		/// <summary>
		/// The header is the id (2 bytes), destination type and instance, source type and instance,
		/// and parameter length (2 bytes), for 8 bytes in all. The CRC adds 2 more, so 10 bytes is
		/// the smallest frame the receiver accepts.
		/// </summary>
		public const int HeaderLength = 8;
		public const int CrcLength = 2;

		private readonly static Object mLogLock = new object();
		private static Talralor.DotNETLibrary.Log.ILog mLog = null;
		/// <summary>
		/// Static, so every Frame shares one logger; the lock ensures only one is created even if
		/// the first calls race.
		/// </summary>
		public static Talralor.DotNETLibrary.Log.ILog Log
		{
			get
			{
				lock (Frame.mLogLock)
				{
					if (Frame.mLog != null)
					{
						return Frame.mLog;
					}
					Frame.mLog = Talralor.DotNETLibrary.Log.LogManager.GetLogger("BriraVo.RSL10.Driver.Frame");
					return Frame.mLog;
				}
			}
		}

		private MessageId mId;
		/// <summary>
		/// The setters are protected, so only these constructors and derived classes can change a
		/// frame after it is built.
		/// </summary>
		public MessageId Id { get { return this.mId; } protected set { this.mId = value; } }
		private TaskId mDestinationTask;
		public TaskId DestinationTask { get { return this.mDestinationTask; } protected set { this.mDestinationTask = value; } }
		private TaskId mSourceTask;
		public TaskId SourceTask { get { return this.mSourceTask; } protected set { this.mSourceTask = value; } }
		private byte[] mParameterData;
		public byte[] ParameterData { get { return this.mParameterData; } protected set { this.mParameterData = value; } }
		/// <summary>
		/// Holds the typed message decoded from ParameterData, or the IEncodable that was passed
		/// in. It is null when there are no parameters, when the id has no decoder, or when
		/// decoding failed.
		/// </summary>
		private object mParameterObject;
		public object ParameterObject { get { return this.mParameterObject; } protected set { this.mParameterObject = value; } }

		/// <summary>
		/// Passes an empty array, so ParameterData is never null and ParameterObject stays null.
		/// </summary>
		public Frame(MessageId id, TaskId sourceTask, TaskId destinationTask) : this(id, sourceTask, destinationTask, new byte[0]) { }

		/// <summary>
		/// The parameter order is source then destination, while the wire layout puts the
		/// destination first.
		/// </summary>
		public Frame(MessageId id, TaskId sourceTask, TaskId destinationTask, byte[] parameterData)
		{
			this.Id = id;
			this.SourceTask = sourceTask;
			this.DestinationTask = destinationTask;
			this.ParameterData = parameterData;
			// Decoding runs in the constructor, so every received frame carries its typed
			// parameters before FrameReceived is raised.
			this.ParameterObject = _DecodeParameterData(id, parameterData);
		}

		public Frame(MessageId id, TaskId sourceTask, TaskId destinationTask, IEncodable parameterObject)
		{
			this.Id = id;
			this.SourceTask = sourceTask;
			this.DestinationTask = destinationTask;
			this.ParameterObject = parameterObject;
			// ParameterData holds the bytes Encode returned at this point; they are not recomputed
			// later.
			this.ParameterData = parameterObject.Encode().ToArray();
		}

		/// <summary>
		/// The switch picks the decoder from the message id. Each decoder reads data starting at
		/// index 0 and advances index by ref.
		/// </summary>
		private object _DecodeParameterData(MessageId id, byte[] data)
		{
			// An empty payload yields no object, even for ids that have a decoder.
			if (data.Length == 0)
			{
				return null;
			}

			try
			{
				int index = 0;
				switch (id)
				{
					// GATTC
					case MessageId.GATTC_CMP_EVT: return new Ceva.GattcCmpEvt(data, ref index);
					case MessageId.GATTC_MTU_CHANGED_IND: return new Ceva.GattcMtuChangedInd(data, ref index);
					case MessageId.GATTC_DISC_SVC_IND: return new Ceva.GattcDiscSvcInd(data, ref index);
					case MessageId.GATTC_DISC_SVC_INCL_IND: return new Ceva.GattcDiscSvcInclInd(data, ref index);
					case MessageId.GATTC_DISC_CHAR_IND: return new Ceva.GattcDiscCharInd(data, ref index);
					case MessageId.GATTC_DISC_CHAR_DESC_IND: return new Ceva.GattcDiscCharDescInd(data, ref index);
					case MessageId.GATTC_READ_IND: return new Ceva.GattcReadInd(data, ref index);
					case MessageId.GATTC_EVENT_IND: return new Ceva.GattcEventInd(data, ref index);
					case MessageId.GATTC_EVENT_REQ_IND: return new Ceva.GattcEventReqInd(data, ref index);
					case MessageId.GATTC_SVC_CHANGED_CFG_IND: return new Ceva.GattcSvcChangedCfgInd(data, ref index);
					case MessageId.GATTC_READ_REQ_IND: return new Ceva.GattcReadReqInd(data, ref index);
					case MessageId.GATTC_WRITE_REQ_IND: return new Ceva.GattcWriteReqInd(data, ref index);
					case MessageId.GATTC_ATT_INFO_REQ_IND: return new Ceva.GattcAttInfoReqInd(data, ref index);
					case MessageId.GATTC_SDP_SVC_IND: return new Ceva.GattcSdpSvcInd(data, ref index);
					// GAPM
					case MessageId.GAPM_CMP_EVT: return new Ceva.GapmCmpEvt(data, ref index);
					case MessageId.GAPM_DEVICE_READY_IND: return new Ceva.GapmDeviceReadyInd(data, ref index);
					case MessageId.GAPM_DEV_VERSION_IND: return new Ceva.GapmDevVersionInd(data, ref index);
					case MessageId.GAPM_DEV_BDADDR_IND: return new Ceva.GapmDevBdaddrInd(data, ref index);
					case MessageId.GAPM_DEV_ADV_TX_POWER_IND: return new Ceva.GapmDevAdvTxPowerInd(data, ref index);
					case MessageId.GAPM_WHITE_LIST_SIZE_IND: return new Ceva.GapmWhiteListSizeInd(data, ref index);
					case MessageId.GAPM_ADV_REPORT_IND: return new Ceva.GapmAdvReportInd(data, ref index);
					case MessageId.GAPM_PEER_NAME_IND: return new Ceva.GapmPeerNameInd(data, ref index);
					case MessageId.GAPM_ADDR_SOLVED_IND: return new Ceva.GapmAddrSolvedInd(data, ref index);
					case MessageId.GAPM_USE_ENC_BLOCK_IND: return new Ceva.GapmUseEncBlockInd(data, ref index);
					case MessageId.GAPM_GEN_RAND_NB_IND: return new Ceva.GapmGenRandNbInd(data, ref index);
					case MessageId.GAPM_PROFILE_ADDED_IND: return new Ceva.GapmProfileAddedInd(data, ref index);
					case MessageId.GAPM_SUGG_DFLT_DATA_LEN_IND: return new Ceva.GapmSuggDfltDataLenInd(data, ref index);
					case MessageId.GAPM_RAL_SIZE_IND: return new Ceva.GapmRalSizeInd(data, ref index);
					case MessageId.GAPM_RAL_ADDR_IND: return new Ceva.GapmRalAddrInd(data, ref index);
					// GAPC
					case MessageId.GAPC_CMP_EVT: return new Ceva.GapcCmpEvt(data, ref index);
					case MessageId.GAPC_CONNECTION_REQ_IND: return new Ceva.GapcConnectionReqInd(data, ref index);
					case MessageId.GAPC_DISCONNECT_IND: return new Ceva.GapcDisconnectInd(data, ref index);
					case MessageId.GAPC_PEER_ATT_INFO_IND: return new Ceva.GapcPeerAttInfoInd(data, ref index);
					case MessageId.GAPC_PEER_VERSION_IND: return new Ceva.GapcPeerVersionInd(data, ref index);
					case MessageId.GAPC_PEER_FEATURES_IND: return new Ceva.GapcPeerFeaturesInd(data, ref index);
					case MessageId.GAPC_CON_RSSI_IND: return new Ceva.GapcConRssiInd(data, ref index);
					case MessageId.GAPC_GET_DEV_INFO_REQ_IND: return new Ceva.GapcGetDevInfoReqInd(data, ref index);
					case MessageId.GAPC_SET_DEV_INFO_REQ_IND: return new Ceva.GapcSetDevInfoReqInd(data, ref index);
					case MessageId.GAPC_PARAM_UPDATE_REQ_IND: return new Ceva.GapcParamUpdateReqInd(data, ref index);
					case MessageId.GAPC_PARAM_UPDATED_IND: return new Ceva.GapcParamUpdatedInd(data, ref index);
					case MessageId.GAPC_BOND_REQ_IND: return new Ceva.GapcBondReqInd(data, ref index);
					case MessageId.GAPC_BOND_IND: return new Ceva.GapcBondInd(data, ref index);
					case MessageId.GAPC_ENCRYPT_REQ_IND: return new Ceva.GapcEncryptReqInd(data, ref index);
					case MessageId.GAPC_ENCRYPT_IND: return new Ceva.GapcEncryptInd(data, ref index);
					case MessageId.GAPC_SECURITY_IND: return new Ceva.GapcSecurityInd(data, ref index);
					case MessageId.GAPC_SIGN_COUNTER_IND: return new Ceva.GapcSignCounterInd(data, ref index);
					case MessageId.GAPC_CON_CHANNEL_MAP_IND: return new Ceva.GapcConChannelMapInd(data, ref index);
					case MessageId.GAPC_LE_PING_TO_VAL_IND: return new Ceva.GapcLePingToValInd(data, ref index);
					case MessageId.GAPC_LE_PKT_SIZE_IND: return new Ceva.GapcLePktSizeInd(data, ref index);
					case MessageId.GAPC_KEY_PRESS_NOTIFICATION_IND: return new Ceva.GapcKeyPressNotifInd(data, ref index);
					case MessageId.GAPC_LE_PHY_IND: return new Ceva.GapcLePhyInd(data, ref index);
					// APP
					case MessageId.APP_VERSION_RESP: return new App.AppVersionResp(data, ref index);
					case MessageId.APP_LED_RESP: return new App.AppLedResp(data, ref index);
					case MessageId.APP_TX_PWR_RESP: return new App.AppTxPwrResp(data, ref index);
				}
			}
			catch (Exception ex)
			{
				// A decoder that throws is logged, and the frame keeps its raw bytes with a null
				// ParameterObject.
				Log.WarnFormat("Unable to decode parameter data", ex);
			}
			// Ids that are not in the switch also end here and get no object.
			return null;
		}

		public override string ToString()
		{
			// Shows the id both by name and as four hex digits, and the parameters as one hex
			// string. For parameters {0x01, 0xAB} that part reads 0x01AB, and an empty payload
			// prints a dash.
			return String.Format("ID:{0}(0x{1:X4}) Source:{2} Destination:{3} Parameters:{4}", this.Id, (ushort)this.Id, this.SourceTask, this.DestinationTask, this.ParameterData.Length == 0 ? "-" : "0x" + Utility.BinaryToString(this.ParameterData, 0, this.ParameterData.Length));
		}
	}

	public class FrameReceivedEventArgs : EventArgs
	{
		private Frame mFrame;
		public Frame Frame { get { return this.mFrame; } private set { this.mFrame = value; } }

		public FrameReceivedEventArgs(Frame frame)
		{
			this.Frame = frame;
		}
	}

	/// <summary>
	/// Addresses a task on the link; the type and the instance each take one byte in the frame
	/// header.
	/// </summary>
	public class TaskId
	{
		private TaskType mType;
		public TaskType Type { get { return this.mType; } private set { this.mType = value; } }
		private byte mInstance;
		public byte Instance { get { return this.mInstance; } private set { this.mInstance = value; } }

		/// <summary>
		/// The instance defaults to 0.
		/// </summary>
		public TaskId(TaskType type) : this(type, 0) { }

		public TaskId(TaskType type, byte instance)
		{
			this.Type = type;
			this.Instance = instance;
		}

		public override string ToString()
		{
			return String.Format("{0}({1})", this.Type.ToString(), this.Instance);
		}
	}
}
