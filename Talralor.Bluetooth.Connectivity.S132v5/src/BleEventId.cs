/*
 * Numbers the BLE events by group: the two user-memory events are fixed at 1 and 2, and each later
 * group starts at its base in Constants and counts up by one per member.
 */
namespace Talralor.Bluetooth.Connectivity.S132v5
{
    public enum BleEventId
    {
        BLE_EVT_USER_MEM_REQUEST = 0x01,
        BLE_EVT_USER_MEM_RELEASE = 0x02,

        /// <summary>
        /// GAP events run from 0x10, so DATA_LENGTH_UPDATE lands at 0x10 + 20 = 0x24, below
        /// BLE_GAP_EVT_LAST (0x2F); inserting a member here shifts every later value in the block.
        /// </summary>
        BLE_GAP_EVT_CONNECTED = Constants.BLE_GAP_EVT_BASE,
        BLE_GAP_EVT_DISCONNECTED,
        BLE_GAP_EVT_CONN_PARAM_UPDATE,
        BLE_GAP_EVT_SEC_PARAMS_REQUEST,
        BLE_GAP_EVT_SEC_INFO_REQUEST,
        BLE_GAP_EVT_PASSKEY_DISPLAY,
        BLE_GAP_EVT_KEY_PRESSED,
        BLE_GAP_EVT_AUTH_KEY_REQUEST,
        BLE_GAP_EVT_LESC_DHKEY_REQUEST,
        BLE_GAP_EVT_AUTH_STATUS,
        BLE_GAP_EVT_CONN_SEC_UPDATE,
        BLE_GAP_EVT_TIMEOUT,
        BLE_GAP_EVT_RSSI_CHANGED,
        BLE_GAP_EVT_ADV_REPORT,
        BLE_GAP_EVT_SEC_REQUEST,
        BLE_GAP_EVT_CONN_PARAM_UPDATE_REQUEST,
        BLE_GAP_EVT_SCAN_REQ_REPORT,
        BLE_GAP_EVT_PHY_UPDATE_REQUEST,
        BLE_GAP_EVT_PHY_UPDATE,
        BLE_GAP_EVT_DATA_LENGTH_UPDATE_REQUEST,
        BLE_GAP_EVT_DATA_LENGTH_UPDATE,

        /// <summary>
        /// GATT client events start at 0x30; WRITE_CMD_TX_COMPLETE ends up at 0x3C, within
        /// BLE_GATTC_EVT_LAST (0x4F).
        /// </summary>
        BLE_GATTC_EVT_PRIM_SRVC_DISC_RSP = Constants.BLE_GATTC_EVT_BASE,
        BLE_GATTC_EVT_REL_DISC_RSP,
        BLE_GATTC_EVT_CHAR_DISC_RSP,
        BLE_GATTC_EVT_DESC_DISC_RSP,
        BLE_GATTC_EVT_ATTR_INFO_DISC_RSP,
        BLE_GATTC_EVT_CHAR_VAL_BY_UUID_READ_RSP,
        BLE_GATTC_EVT_READ_RSP,
        BLE_GATTC_EVT_CHAR_VALS_READ_RSP,
        BLE_GATTC_EVT_WRITE_RSP,
        BLE_GATTC_EVT_HVX,
        BLE_GATTC_EVT_EXCHANGE_MTU_RSP,
        BLE_GATTC_EVT_TIMEOUT,
        BLE_GATTC_EVT_WRITE_CMD_TX_COMPLETE,

        /// <summary>
        /// GATT server events occupy 0x50 to 0x57, inside the block ending at BLE_GATTS_EVT_LAST
        /// (0x6F).
        /// </summary>
        BLE_GATTS_EVT_WRITE = Constants.BLE_GATTS_EVT_BASE,
        BLE_GATTS_EVT_RW_AUTHORIZE_REQUEST,
        BLE_GATTS_EVT_SYS_ATTR_MISSING,
        BLE_GATTS_EVT_HVC,
        BLE_GATTS_EVT_SC_CONFIRM,
        BLE_GATTS_EVT_EXCHANGE_MTU_REQUEST,
        BLE_GATTS_EVT_TIMEOUT,
        BLE_GATTS_EVT_HVN_TX_COMPLETE,

        /// <summary>
        /// L2CAP events run from 0x70 to 0x77; Constants defines no last value for this block.
        /// </summary>
        BLE_L2CAP_EVT_CH_SETUP_REQUEST = Constants.BLE_L2CAP_EVT_BASE,
        BLE_L2CAP_EVT_CH_SETUP_REFUSED,
        BLE_L2CAP_EVT_CH_SETUP,
        BLE_L2CAP_EVT_CH_RELEASED,
        BLE_L2CAP_EVT_CH_SDU_BUF_RELEASED,
        BLE_L2CAP_EVT_CH_CREDIT,
        BLE_L2CAP_EVT_CH_RX,
        BLE_L2CAP_EVT_CH_TX
    }
}
