using System;

// The enums of the dongle's firmware interface (the Ceva RW BLE host on the RSL10 and its app task).
// Their values are the wire values. The files give these: GATTC_EVENT_CFM = 3086 (0x0C0E),
// GAPC_GET_INFO_CMD = 3589 (0x0E05), GAPC_PARAM_UPDATE_CMD = 3598 (0x0E0E),
// GAPC_SET_LE_PKT_SIZE_CMD = 3627 (0x0E2B) and GAPC_SET_PHY_CMD = 3631 (0x0E2F), so a message id is
// (task type << 8) | index, with GATTC = 12 and GAPC = 14. Every other value below is chosen in the
// same scheme and is not confirmed by a firmware of the dongle.
namespace Talralor.BleLibrary.BriraVo.Driver
{
	/// <summary>
	/// Task types of the firmware; each message goes from one task to another.
	/// </summary>
	public enum TaskType : byte
	{
		TASK_ID_GATTC = 12,
		TASK_ID_GAPM = 13,
		TASK_ID_GAPC = 14,
		TASK_ID_APP = 15,
	}

	/// <summary>
	/// Message ids: the task type in the high byte, the message's index in the low byte.
	/// </summary>
	public enum MessageId : ushort
	{
		// GATTC
		GATTC_CMP_EVT = 0x0C00,
		GATTC_EXC_MTU_CMD = 0x0C01,
		GATTC_MTU_CHANGED_IND = 0x0C02,
		GATTC_DISC_CMD = 0x0C03,
		GATTC_DISC_SVC_IND = 0x0C04,
		GATTC_DISC_SVC_INCL_IND = 0x0C05,
		GATTC_DISC_CHAR_IND = 0x0C06,
		GATTC_DISC_CHAR_DESC_IND = 0x0C07,
		GATTC_READ_CMD = 0x0C08,
		GATTC_READ_IND = 0x0C09,
		GATTC_WRITE_CMD = 0x0C0A,
		GATTC_EVENT_IND = 0x0C0C,
		GATTC_EVENT_REQ_IND = 0x0C0D,
		GATTC_EVENT_CFM = 0x0C0E,
		GATTC_SVC_CHANGED_CFG_IND = 0x0C12,
		GATTC_READ_REQ_IND = 0x0C13,
		GATTC_WRITE_REQ_IND = 0x0C15,
		GATTC_ATT_INFO_REQ_IND = 0x0C17,
		GATTC_SDP_SVC_IND = 0x0C1A,
		// GAPM
		GAPM_CMP_EVT = 0x0D00,
		GAPM_DEVICE_READY_IND = 0x0D01,
		GAPM_RESET_CMD = 0x0D02,
		GAPM_CANCEL_CMD = 0x0D03,
		/// <summary>Set device configuration command.</summary>
		GAPM_CMD = 0x0D04,
		GAPM_GET_DEV_INFO_REQ = 0x0D06,
		GAPM_DEV_VERSION_IND = 0x0D07,
		GAPM_DEV_BDADDR_IND = 0x0D08,
		GAPM_DEV_ADV_TX_POWER_IND = 0x0D09,
		GAPM_WHITE_LIST_SIZE_IND = 0x0D0B,
		GAPM_START_SCAN_CMD = 0x0D0E,
		GAPM_ADV_REPORT_IND = 0x0D0F,
		GAPM_START_CONNECTION_CMD = 0x0D10,
		GAPM_PEER_NAME_IND = 0x0D11,
		GAPM_ADDR_SOLVED_IND = 0x0D14,
		GAPM_USE_ENC_BLOCK_IND = 0x0D17,
		GAPM_GEN_RAND_NB_IND = 0x0D19,
		GAPM_PROFILE_ADDED_IND = 0x0D1B,
		GAPM_SUGG_DFLT_DATA_LEN_IND = 0x0D1D,
		GAPM_RAL_SIZE_IND = 0x0D22,
		GAPM_RAL_ADDR_IND = 0x0D23,
		// GAPC
		GAPC_CMP_EVT = 0x0E00,
		GAPC_CONNECTION_REQ_IND = 0x0E01,
		GAPC_CONNECTION_CFM = 0x0E02,
		GAPC_DISCONNECT_IND = 0x0E03,
		GAPC_DISCONNECT_CMD = 0x0E04,
		GAPC_GET_INFO_CMD = 0x0E05,
		GAPC_PEER_ATT_INFO_IND = 0x0E06,
		GAPC_PEER_VERSION_IND = 0x0E07,
		GAPC_PEER_FEATURES_IND = 0x0E08,
		GAPC_CON_RSSI_IND = 0x0E09,
		GAPC_GET_DEV_INFO_REQ_IND = 0x0E0A,
		GAPC_SET_DEV_INFO_REQ_IND = 0x0E0C,
		GAPC_PARAM_UPDATE_CMD = 0x0E0E,
		GAPC_PARAM_UPDATE_REQ_IND = 0x0E0F,
		GAPC_PARAM_UPDATE_CFM = 0x0E10,
		GAPC_PARAM_UPDATED_IND = 0x0E11,
		GAPC_BOND_CMD = 0x0E12,
		GAPC_BOND_REQ_IND = 0x0E13,
		GAPC_BOND_CFM = 0x0E14,
		GAPC_BOND_IND = 0x0E15,
		GAPC_ENCRYPT_CMD = 0x0E16,
		GAPC_ENCRYPT_REQ_IND = 0x0E17,
		GAPC_ENCRYPT_IND = 0x0E19,
		GAPC_SECURITY_IND = 0x0E1B,
		GAPC_SIGN_COUNTER_IND = 0x0E1C,
		GAPC_CON_CHANNEL_MAP_IND = 0x0E1D,
		GAPC_LE_PING_TO_VAL_IND = 0x0E28,
		GAPC_SET_LE_PKT_SIZE_CMD = 0x0E2B,
		GAPC_LE_PKT_SIZE_IND = 0x0E2C,
		GAPC_KEY_PRESS_NOTIFICATION_IND = 0x0E2E,
		GAPC_SET_PHY_CMD = 0x0E2F,
		GAPC_LE_PHY_IND = 0x0E30,
		// APP
		APP_VERSION_REQ = 0x0F00,
		APP_VERSION_RESP = 0x0F01,
		APP_LED_RESP = 0x0F03,
		APP_SET_MIXER_REQ = 0x0F04,
		APP_TX_PWR_RESP = 0x0F05,
		APP_PING_REQ = 0x0F06,
		APP_PING_RESP = 0x0F07,
	}
}

namespace Talralor.BleLibrary.BriraVo.Driver.App
{
	/// <summary>
	/// What a LED command does with one LED (AppLedCmd maps it to its on and off masks).
	/// </summary>
	public enum LedOperation
	{
		Off,
		On,
		Toggle,
	}
}

namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
	/// <summary>Operation codes of the GAP manager (GAPM) commands and their completion events.</summary>
	public enum GapmOperationFlags : byte
	{
		GAPM_NO_OP = 0x00,
		GAPM_RESET = 0x01,
		GAPM_CANCEL = 0x02,
		GAPM_SET_DEV_CONFIG = 0x03,
		GAPM_GET_DEV_BDADDR = 0x06,
		GAPM_SCAN_ACTIVE = 0x11,
		GAPM_SCAN_PASSIVE = 0x12,
		GAPM_CONNECTION_AUTO = 0x14,
	}

	/// <summary>Operation codes of the GAP controller (GAPC) commands, one controller per link.</summary>
	public enum GapcOperation : byte
	{
		GAPC_NO_OP = 0x00,
		GAPC_DISCONNECT = 0x01,
		GAPC_GET_CON_RSSI = 0x07,
		GAPC_UPDATE_PARAMS = 0x09,
		GAPC_BOND = 0x0A,
		GAPC_ENCRYPT = 0x0B,
		GAPC_SET_LE_PKT_SIZE = 0x17,
		GAPC_SET_PHY = 0x1C,
	}

	/// <summary>Operation codes of the GATT client (GATTC) commands.</summary>
	public enum GattcOperation : byte
	{
		GATTC_NO_OP = 0x00,
		GATTC_MTU_EXCH = 0x01,
		GATTC_DISC_ALL_SVC = 0x02,
		GATTC_DISC_ALL_CHAR = 0x05,
		GATTC_DISC_DESC_CHAR = 0x07,
		GATTC_READ = 0x08,
		GATTC_WRITE = 0x0C,
		GATTC_WRITE_NO_RESPONSE = 0x0D,
		GATTC_NOTIFY = 0x12,
		GATTC_INDICATE = 0x13,
	}

	/// <summary>Operation codes of the L2CAP controller (L2CC) commands.</summary>
	public enum L2ccOperation : byte
	{
	}

	/// <summary>
	/// Status of the host stack: 0 success, the ATT error codes (as the Bluetooth specification numbers
	/// them), the GAP errors from 0x40, pairing failures reported by the peer (0x60 | SMP reason) or found
	/// locally (0xD0 | SMP reason) and link layer errors (0x80 | HCI error code).
	/// </summary>
	public enum HostStackErrorCode : byte
	{
		GAP_ERR_NO_ERROR = 0x00,
		ATT_ERR_INVALID_HANDLE = 0x01,
		ATT_ERR_READ_NOT_PERMITTED = 0x02,
		ATT_ERR_WRITE_NOT_PERMITTED = 0x03,
		ATT_ERR_INVALID_PDU = 0x04,
		ATT_ERR_INSUFF_AUTHEN = 0x05,
		ATT_ERR_REQUEST_NOT_SUPPORTED = 0x06,
		ATT_ERR_INVALID_OFFSET = 0x07,
		ATT_ERR_INSUFF_AUTHOR = 0x08,
		ATT_ERR_PREPARE_QUEUE_FULL = 0x09,
		ATT_ERR_ATTRIBUTE_NOT_FOUND = 0x0A,
		ATT_ERR_ATTRIBUTE_NOT_LONG = 0x0B,
		ATT_ERR_INSUFF_ENC_KEY_SIZE = 0x0C,
		ATT_ERR_INVALID_ATTRIBUTE_VAL_LEN = 0x0D,
		ATT_ERR_UNLIKELY_ERR = 0x0E,
		ATT_ERR_INSUFF_ENC = 0x0F,
		ATT_UNSUPP_GRP_TYPE = 0x10,
		ATT_INSUFF_RESOURCE = 0x11,
		GAP_ERR_INVALID_PARAM = 0x40,
		GAP_ERR_NOT_SUPPORTED = 0x42,
		GAP_ERR_COMMAND_DISALLOWED = 0x43,
		GAP_ERR_CANCELED = 0x44,
		GAP_ERR_TIMEOUT = 0x45,
		GAP_ERR_DISCONNECTED = 0x46,
		GAP_ERR_UNEXPECTED = 0x4C,
		SMP_ERROR_REM_CONF_VAL_FAILED = 0x64,
		LL_ERR_PIN_MISSING = 0x86,
		SMP_ERROR_LOC_PASSKEY_ENTRY_FAILED = 0xD1,
		SMP_ERROR_LOC_UNSPECIFIED_REASON = 0xD8,
	}

	/// <summary>Authentication requirements (bond, MITM, secure connections bits).</summary>
	[Flags]
	public enum GapAuth : byte
	{
		GAP_AUTH_NONE = 0x00,
		GAP_AUTH_REQ_NO_MITM_NO_BOND = 0x00,
		GAP_AUTH_BOND = 0x01,
		GAP_AUTH_MITM = 0x04,
		GAP_AUTH_SEC_CON = 0x08,
	}

	/// <summary>PHY rates (bit mask; 0 means any).</summary>
	[Flags]
	public enum GapRate : byte
	{
		GAP_RATE_ANY = 0x00,
		GAP_RATE_LE_1MBPS = 0x01,
		GAP_RATE_LE_2MBPS = 0x02,
	}

	/// <summary>Kinds of bonding request and bonding information.</summary>
	public enum GapcBond : byte
	{
		GAPC_PAIRING_REQ = 0x00,
		GAPC_PAIRING_RSP = 0x01,
		GAPC_PAIRING_SUCCEED = 0x02,
		GAPC_PAIRING_FAILED = 0x03,
		GAPC_TK_EXCH = 0x04,
		GAPC_IRK_EXCH = 0x05,
		GAPC_CSRK_EXCH = 0x06,
		GAPC_LTK_EXCH = 0x07,
		GAPC_REPEATED_ATTEMPT = 0x08,
		GAPC_OOB_EXCH = 0x09,
		GAPC_NC_EXCH = 0x0A,
	}

	/// <summary>Keys distributed during pairing (bit mask).</summary>
	[Flags]
	public enum GapKdist : byte
	{
		GAP_KDIST_NONE = 0x00,
		GAP_KDIST_ENCKEY = 0x01,
		GAP_KDIST_IDKEY = 0x02,
		GAP_KDIST_SIGNKEY = 0x04,
		GAP_KDIST_LINKKEY = 0x08,
	}

	/// <summary>How the temporary key is exchanged.</summary>
	public enum GapTkType : byte
	{
		GAP_TK_OOB = 0x00,
		GAP_TK_DISPLAY = 0x01,
		GAP_TK_KEY_ENTRY = 0x02,
	}

	/// <summary>Input/output capabilities for pairing.</summary>
	public enum GapIoCap : byte
	{
		GAP_IO_CAP_DISPLAY_ONLY = 0x00,
		GAP_IO_CAP_DISPLAY_YES_NO = 0x01,
		GAP_IO_CAP_KB_ONLY = 0x02,
		GAP_IO_CAP_NO_INPUT_NO_OUTPUT = 0x03,
		GAP_IO_CAP_KB_DISPLAY = 0x04,
	}

	/// <summary>Out-of-band data present or not.</summary>
	public enum GapOob : byte
	{
		GAP_OOB_AUTH_DATA_NOT_PRESENT = 0x00,
		GAP_OOB_AUTH_DATA_PRESENT = 0x01,
	}

	/// <summary>Security level requested.</summary>
	public enum GapSecReq : byte
	{
		GAP_NO_SEC = 0x00,
	}

	/// <summary>Event type of an advertising report (the HCI advertising report event types).</summary>
	public enum AdvType : byte
	{
		ADV_CONN_UNDIR = 0x00,
		ADV_CONN_DIR = 0x01,
		ADV_DISC_UNDIR = 0x02,
		ADV_NONCONN_UNDIR = 0x03,
		ADV_SCAN_RESPONSE = 0x04,
	}

	/// <summary>Address type of a GapBdaddr (read and compared as a byte).</summary>
	public static class GapAddrType
	{
		public const byte ADDR_PUBLIC = 0x00;
		public const byte ADDR_RAND = 0x01;
	}

	/// <summary>Address type of an advertising report (read and compared as a byte).</summary>
	public static class PublicOrPrivateAddress
	{
		public const byte PUBLIC_ADDRESS = 0x00;
		public const byte PRIVATE_ADDRESS = 0x01;
	}

	/// <summary>Reason of a disconnection (the HCI error codes).</summary>
	public enum DisconnectionReason : byte
	{
		CO_ERROR_REMOTE_USER_TERM_CON = 0x13,
		CO_ERROR_CON_TERM_BY_LOCAL_HOST = 0x16,
	}

	/// <summary>Device roles (bit mask).</summary>
	[Flags]
	public enum GapRole : byte
	{
		GAP_ROLE_NONE = 0x00,
		GAP_ROLE_OBSERVER = 0x01,
		GAP_ROLE_BROADCASTER = 0x02,
		GAP_ROLE_CENTRAL = 0x05,
		GAP_ROLE_PERIPHERAL = 0x0A,
	}

	/// <summary>Scan modes.</summary>
	public enum GapScanMode : byte
	{
		GAP_GEN_DISCOVERY = 0x00,
		GAP_LIM_DISCOVERY = 0x01,
		GAP_OBSERVER_MODE = 0x02,
	}

	/// <summary>Advertising modes.</summary>
	public enum GapAdvMode : byte
	{
	}

	/// <summary>Kinds of random address to generate.</summary>
	public enum GapRndAddrType : byte
	{
	}

	/// <summary>Local address type of the device configuration.</summary>
	public enum GapmAddrType : byte
	{
		GAPM_CFG_ADDR_PUBLIC = 0x00,
	}

	/// <summary>Source of the own address of an air operation.</summary>
	public enum GapmOwnAddrSrc : byte
	{
		GAPM_STATIC_ADDR = 0x00,
	}

	/// <summary>Pairing modes supported (bit mask).</summary>
	[Flags]
	public enum GapmPairingMode : byte
	{
		GAPM_PAIRING_DISABLE = 0x00,
		GAPM_PAIRING_LEGACY = 0x01,
		GAPM_PAIRING_SEC_CON = 0x02,
	}

	/// <summary>Write permission of the device name and appearance (3 bits in GapmAttCfgFlag).</summary>
	public enum GapmWriteAttPerm : byte
	{
		GAPM_WRITE_DISABLE = 0x00,
	}

	/// <summary>Scan filter policy.</summary>
	public enum ScanFilterPolicy : byte
	{
		SCAN_ALLOW_ADV_ALL = 0x00,
	}

	/// <summary>Duplicate filter of a scan.</summary>
	public enum ScanDupFilterPolicy : byte
	{
		SCAN_FILT_DUPLIC_DIS = 0x00,
		SCAN_FILT_DUPLIC_EN = 0x01,
	}

	/// <summary>Advertising filter policy.</summary>
	public enum AdvFilterPolicy : byte
	{
	}

	/// <summary>Advertising channel map (bit mask).</summary>
	[Flags]
	public enum AdvChannelMap : byte
	{
	}

	/// <summary>Attribute types of the SDP discovery indication.</summary>
	public enum GattcSdpAttType : byte
	{
	}
}
