/*
 * L2CAP channel status codes with explicit hex values.
 */
namespace Talralor.Bluetooth.Connectivity.S132v5.L2cap
{
    public enum BleL2capChStatusCodes
    {
        BLE_L2CAP_CH_STATUS_CODE_SUCCESS = 0x0000,
        /// <summary>
        /// No member has 0x0001 or 0x0003, so casting those numbers to this enum gives unnamed
        /// values.
        /// </summary>
        BLE_L2CAP_CH_STATUS_CODE_LE_PSM_NOT_SUPPORTED = 0x0002,
        BLE_L2CAP_CH_STATUS_CODE_NO_RESOURCES = 0x0004,
        BLE_L2CAP_CH_STATUS_CODE_INSUFF_AUTHENTICATION = 0x0005,
        BLE_L2CAP_CH_STATUS_CODE_INSUFF_AUTHORIZATION = 0x0006,
        BLE_L2CAP_CH_STATUS_CODE_INSUFF_ENC_KEY_SIZE = 0x0007,
        BLE_L2CAP_CH_STATUS_CODE_INSUFF_ENC = 0x0008,
        BLE_L2CAP_CH_STATUS_CODE_INVALID_SCID = 0x0009,
        BLE_L2CAP_CH_STATUS_CODE_SCID_ALLOCATED = 0x000A,
        BLE_L2CAP_CH_STATUS_CODE_UNACCEPTABLE_PARAMS = 0x000B,
        /// <summary>
        /// 0x8000 and 0xC000 stand apart from the low run and still fit the enum's int storage.
        /// </summary>
        BLE_L2CAP_CH_STATUS_CODE_NOT_UNDERSTOOD = 0x8000,
        BLE_L2CAP_CH_STATUS_CODE_TIMEOUT = 0xC000
    }
}
