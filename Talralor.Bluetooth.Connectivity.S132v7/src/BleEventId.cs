/*
 * Numbers the events that can be reported, in blocks whose starts come from the internal range
 * constants in Constants: GAP from 16, GATT client from 48, GATT server from 80 and L2CAP from
 * 112. Two user-memory events sit at 1 and 2, below these blocks. Within a block, each member is
 * the block's first event plus an offset, so the whole block moves with its constant. The tail
 * adds range-bound members and alternate names that reuse existing values. This lets outside code
 * read the internal bounds, but ToString on those values may yield any of the equal names.
 */
namespace Talralor.Bluetooth.Connectivity.S132v7
{
    public enum BleEventId
    {
        /// <summary>
        /// Written as literals rather than taken from Constants.BleEvtFirstId, although that
        /// constant is also 1.
        /// </summary>
        BLE_EVT_USER_MEM_REQUEST = 1, // 0x00000001
        BLE_EVT_USER_MEM_RELEASE = 2, // 0x00000002
        /// <summary>
        /// 16 from Constants.BleGapEvtFirstId; GAP members reach 16 + 22 = 38, well inside the
        /// range that ends at BleGapEvtLastId (47).
        /// </summary>
        BLE_GAP_EVT_CONNECTED = Constants.BleGapEvtFirstId, // 0x00000010
        BLE_GAP_EVT_DISCONNECTED = BLE_GAP_EVT_CONNECTED + 1, // 0x00000011
        BLE_GAP_EVT_CONN_PARAM_UPDATE = BLE_GAP_EVT_CONNECTED + 2, // 0x00000012
        BLE_GAP_EVT_SEC_PARAMS_REQUEST = BLE_GAP_EVT_CONNECTED + 3, // 0x00000013
        BLE_GAP_EVT_SEC_INFO_REQUEST = BLE_GAP_EVT_CONNECTED + 4, // 0x00000014
        BLE_GAP_EVT_PASSKEY_DISPLAY = BLE_GAP_EVT_CONNECTED + 5, // 0x00000015
        BLE_GAP_EVT_KEY_PRESSED = BLE_GAP_EVT_CONNECTED + 6, // 0x00000016
        BLE_GAP_EVT_AUTH_KEY_REQUEST = BLE_GAP_EVT_CONNECTED + 7, // 0x00000017
        BLE_GAP_EVT_LESC_DHKEY_REQUEST = BLE_GAP_EVT_CONNECTED + 8, // 0x00000018
        BLE_GAP_EVT_AUTH_STATUS = BLE_GAP_EVT_CONNECTED + 9, // 0x00000019
        BLE_GAP_EVT_CONN_SEC_UPDATE = BLE_GAP_EVT_CONNECTED + 10, // 0x0000001A
        BLE_GAP_EVT_TIMEOUT = BLE_GAP_EVT_CONNECTED + 11, // 0x0000001B
        BLE_GAP_EVT_RSSI_CHANGED = BLE_GAP_EVT_CONNECTED + 12, // 0x0000001C
        BLE_GAP_EVT_ADV_REPORT = BLE_GAP_EVT_CONNECTED + 13, // 0x0000001D
        BLE_GAP_EVT_SEC_REQUEST = BLE_GAP_EVT_CONNECTED + 14, // 0x0000001E
        BLE_GAP_EVT_CONN_PARAM_UPDATE_REQUEST = BLE_GAP_EVT_CONNECTED + 15, // 0x0000001F
        BLE_GAP_EVT_SCAN_REQ_REPORT = BLE_GAP_EVT_CONNECTED + 16, // 0x00000020
        BLE_GAP_EVT_PHY_UPDATE_REQUEST = BLE_GAP_EVT_CONNECTED + 17, // 0x00000021
        BLE_GAP_EVT_PHY_UPDATE = BLE_GAP_EVT_CONNECTED + 18, // 0x00000022
        BLE_GAP_EVT_DATA_LENGTH_UPDATE_REQUEST = BLE_GAP_EVT_CONNECTED + 19, // 0x00000023
        BLE_GAP_EVT_DATA_LENGTH_UPDATE = BLE_GAP_EVT_CONNECTED + 20, // 0x00000024
        BLE_GAP_EVT_QOS_CHANNEL_SURVEY_REPORT = BLE_GAP_EVT_CONNECTED + 21, // 0x00000025
        BLE_GAP_EVT_ADV_SET_TERMINATED = BLE_GAP_EVT_CONNECTED + 22, // 0x00000026
        /// <summary>
        /// 48; the thirteen client events cover 48 to 60, e.g. BLE_GATTC_EVT_HVX = 48 + 9 = 57.
        /// </summary>
        BLE_GATTC_EVT_PRIM_SRVC_DISC_RSP = Constants.BleGattcEvtFirstId, // 0x00000030
        BLE_GATTC_EVT_REL_DISC_RSP = BLE_GATTC_EVT_PRIM_SRVC_DISC_RSP + 1, // 0x00000031
        BLE_GATTC_EVT_CHAR_DISC_RSP = BLE_GATTC_EVT_PRIM_SRVC_DISC_RSP + 2, // 0x00000032
        BLE_GATTC_EVT_DESC_DISC_RSP = BLE_GATTC_EVT_PRIM_SRVC_DISC_RSP + 3, // 0x00000033
        BLE_GATTC_EVT_ATTR_INFO_DISC_RSP = BLE_GATTC_EVT_PRIM_SRVC_DISC_RSP + 4, // 0x00000034
        BLE_GATTC_EVT_CHAR_VAL_BY_UUID_READ_RSP = BLE_GATTC_EVT_PRIM_SRVC_DISC_RSP + 5, // 0x00000035
        BLE_GATTC_EVT_READ_RSP = BLE_GATTC_EVT_PRIM_SRVC_DISC_RSP + 6, // 0x00000036
        BLE_GATTC_EVT_CHAR_VALS_READ_RSP = BLE_GATTC_EVT_PRIM_SRVC_DISC_RSP + 7, // 0x00000037
        BLE_GATTC_EVT_WRITE_RSP = BLE_GATTC_EVT_PRIM_SRVC_DISC_RSP + 8, // 0x00000038
        BLE_GATTC_EVT_HVX = BLE_GATTC_EVT_PRIM_SRVC_DISC_RSP + 9, // 0x00000039
        BLE_GATTC_EVT_EXCHANGE_MTU_RSP = BLE_GATTC_EVT_PRIM_SRVC_DISC_RSP + 10, // 0x0000003A
        BLE_GATTC_EVT_TIMEOUT = BLE_GATTC_EVT_PRIM_SRVC_DISC_RSP + 11, // 0x0000003B
        BLE_GATTC_EVT_WRITE_CMD_TX_COMPLETE = BLE_GATTC_EVT_PRIM_SRVC_DISC_RSP + 12, // 0x0000003C
        /// <summary>
        /// 80; the server events cover 80 to 87.
        /// </summary>
        BLE_GATTS_EVT_WRITE = Constants.BleGattsEvtFirstId, // 0x00000050
        BLE_GATTS_EVT_RW_AUTHORIZE_REQUEST = BLE_GATTS_EVT_WRITE + 1, // 0x00000051
        BLE_GATTS_EVT_SYS_ATTR_MISSING = BLE_GATTS_EVT_WRITE + 2, // 0x00000052
        BLE_GATTS_EVT_HVC = BLE_GATTS_EVT_WRITE + 3, // 0x00000053
        BLE_GATTS_EVT_SC_CONFIRM = BLE_GATTS_EVT_WRITE + 4, // 0x00000054
        BLE_GATTS_EVT_EXCHANGE_MTU_REQUEST = BLE_GATTS_EVT_WRITE + 5, // 0x00000055
        BLE_GATTS_EVT_TIMEOUT = BLE_GATTS_EVT_WRITE + 6, // 0x00000056
        BLE_GATTS_EVT_HVN_TX_COMPLETE = BLE_GATTS_EVT_WRITE + 7, // 0x00000057
        /// <summary>
        /// 112; L2CAP events cover 112 to 119 and are the highest values in the enum.
        /// </summary>
        BLE_L2CAP_EVT_CH_SETUP_REQUEST = Constants.BleL2capEvtFirstId, // 0x00000070
        BLE_L2CAP_EVT_CH_SETUP_REFUSED = BLE_L2CAP_EVT_CH_SETUP_REQUEST + 1, // 0x00000071
        BLE_L2CAP_EVT_CH_SETUP = BLE_L2CAP_EVT_CH_SETUP_REQUEST + 2, // 0x00000072
        BLE_L2CAP_EVT_CH_RELEASED = BLE_L2CAP_EVT_CH_SETUP_REQUEST + 3, // 0x00000073
        BLE_L2CAP_EVT_CH_SDU_BUF_RELEASED = BLE_L2CAP_EVT_CH_SETUP_REQUEST + 4, // 0x00000074
        BLE_L2CAP_EVT_CH_CREDIT = BLE_L2CAP_EVT_CH_SETUP_REQUEST + 5, // 0x00000075
        BLE_L2CAP_EVT_CH_RX = BLE_L2CAP_EVT_CH_SETUP_REQUEST + 6, // 0x00000076
        BLE_L2CAP_EVT_CH_TX = BLE_L2CAP_EVT_CH_SETUP_REQUEST + 7, // 0x00000077
        /// <summary>
        /// Bounds of the GATT client and server ranges (Utility.IsGattcEvent, IsGattsEvent).
        /// </summary>
        GattcEvtBase = Constants.BleGattcEvtFirstId,
        /// <summary>
        /// Each bound is also a member value. GattcEvtBase equals BLE_GATTC_EVT_PRIM_SRVC_DISC_RSP
        /// (48) and GattsEvtBase equals BLE_GATTS_EVT_WRITE (80), while the Last members (79 and
        /// 111) match no named event. Because the ranges are contiguous, GattcEvtLast + 1 equals
        /// GattsEvtBase.
        /// </summary>
        GattcEvtLast = Constants.BleGattcEvtLastId,
        GattsEvtBase = Constants.BleGattsEvtFirstId,
        GattsEvtLast = Constants.BleGattsEvtLastId,
            /// <summary>
        /// The spellings the adapter uses, equal-valued.
        /// </summary>
        GapDisconnected = BLE_GAP_EVT_DISCONNECTED,
        /// <summary>
        /// GapDisconnected and GapEvtDisconnected are both 17, and equal values cannot appear twice
        /// as case labels, so a switch may name only one of BLE_GAP_EVT_DISCONNECTED and its two
        /// aliases.
        /// </summary>
        GapEvtDisconnected = BLE_GAP_EVT_DISCONNECTED,
        GattcEvtPrimServDiscRsp = BLE_GATTC_EVT_PRIM_SRVC_DISC_RSP,
        GattcEvtCharDiscRsp = BLE_GATTC_EVT_CHAR_DISC_RSP,
        GattcEvtDescDiscRsp = BLE_GATTC_EVT_DESC_DISC_RSP,
        GattcEvtReadRsp = BLE_GATTC_EVT_READ_RSP,
        GattcEvtWriteRsp = BLE_GATTC_EVT_WRITE_RSP,
        EvtGattcHvx = BLE_GATTC_EVT_HVX,
        GattcEvtWriteCmdTxComplete = BLE_GATTC_EVT_WRITE_CMD_TX_COMPLETE,
        /// <summary>
        /// GattsRw, GattsHvc and GattsHvnTxComplete take the values 80, 83 and 87 from the server
        /// block.
        /// </summary>
        GattsRw = BLE_GATTS_EVT_WRITE,
        GattsHvc = BLE_GATTS_EVT_HVC,
        GattsHvnTxComplete = BLE_GATTS_EVT_HVN_TX_COMPLETE,
    }
}
