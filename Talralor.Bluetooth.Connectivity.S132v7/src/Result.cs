/*
 * Lists the status codes that every ISoftdevice call returns. Values are grouped by their high
 * byte: 0 to 19 are general errors, and 0x10xx, 0x20xx, 0x30xx, 0x32xx, 0x33xx and 0x34xx form the
 * SDM, SOC, common BLE, GAP, GATT client and GATT server groups. For example,
 * BLE_ERROR_GAP_INVALID_BLE_ADDR = 0x3200 + 2 = 12802. Because NRF_SUCCESS is 0, default(Result)
 * and any unassigned Result field read as success.
 */
namespace Talralor.Bluetooth.Connectivity.S132v7
{
    public enum Result
    {
        NRF_SUCCESS = 0,
        NRF_ERROR_SVC_HANDLER_MISSING = 1,
        NRF_ERROR_SOFTDEVICE_NOT_ENABLED = 2,
        NRF_ERROR_INTERNAL = 3,
        NRF_ERROR_NO_MEM = 4,
        NRF_ERROR_NOT_FOUND = 5,
        NRF_ERROR_NOT_SUPPORTED = 6,
        NRF_ERROR_INVALID_PARAM = 7,
        NRF_ERROR_INVALID_STATE = 8,
        NRF_ERROR_INVALID_LENGTH = 9,
        NRF_ERROR_INVALID_FLAGS = 10, // 0x0000000A
        NRF_ERROR_INVALID_DATA = 11, // 0x0000000B
        NRF_ERROR_DATA_SIZE = 12, // 0x0000000C
        NRF_ERROR_TIMEOUT = 13, // 0x0000000D
        NRF_ERROR_NULL = 14, // 0x0000000E
        NRF_ERROR_FORBIDDEN = 15, // 0x0000000F
        NRF_ERROR_INVALID_ADDR = 16, // 0x00000010
        NRF_ERROR_BUSY = 17, // 0x00000011
        NRF_ERROR_CONN_COUNT = 18, // 0x00000012
        NRF_ERROR_RESOURCES = 19, // 0x00000013
        NRF_ERROR_SDM_LFCLK_SOURCE_UNKNOWN = 4096, // 0x00001000
        NRF_ERROR_SDM_INCORRECT_INTERRUPT_CONFIGURATION = 4097, // 0x00001001
        NRF_ERROR_SDM_INCORRECT_CLENR0 = 4098, // 0x00001002
        NRF_ERROR_SOC_MUTEX_ALREADY_TAKEN = 8192, // 0x00002000
        NRF_ERROR_SOC_NVIC_INTERRUPT_NOT_AVAILABLE = 8193, // 0x00002001
        NRF_ERROR_SOC_NVIC_INTERRUPT_PRIORITY_NOT_ALLOWED = 8194, // 0x00002002
        NRF_ERROR_SOC_NVIC_SHOULD_NOT_RETURN = 8195, // 0x00002003
        NRF_ERROR_SOC_POWER_MODE_UNKNOWN = 8196, // 0x00002004
        NRF_ERROR_SOC_POWER_POF_THRESHOLD_UNKNOWN = 8197, // 0x00002005
        NRF_ERROR_SOC_POWER_OFF_SHOULD_NOT_RETURN = 8198, // 0x00002006
        NRF_ERROR_SOC_RAND_NOT_ENOUGH_VALUES = 8199, // 0x00002007
        NRF_ERROR_SOC_PPI_INVALID_CHANNEL = 8200, // 0x00002008
        NRF_ERROR_SOC_PPI_INVALID_GROUP = 8201, // 0x00002009
        /// <summary>
        /// Common BLE errors start at 0x3001, not 0x3000: the SDM, SOC, GAP, GATT client and GATT
        /// server groups begin at offset 0, but this block begins at offset 1.
        /// </summary>
        BLE_ERROR_NOT_ENABLED = 12289, // 0x00003001
        BLE_ERROR_INVALID_CONN_HANDLE = 12290, // 0x00003002
        BLE_ERROR_INVALID_ATTR_HANDLE = 12291, // 0x00003003
        BLE_ERROR_INVALID_ADV_HANDLE = 12292, // 0x00003004
        BLE_ERROR_INVALID_ROLE = 12293, // 0x00003005
        BLE_ERROR_BLOCKED_BY_OTHER_LINKS = 12294, // 0x00003006
        BLE_ERROR_GAP_UUID_LIST_MISMATCH = 12800, // 0x00003200
        BLE_ERROR_GAP_DISCOVERABLE_WITH_WHITELIST = 12801, // 0x00003201
        BLE_ERROR_GAP_INVALID_BLE_ADDR = 12802, // 0x00003202
        BLE_ERROR_GAP_WHITELIST_IN_USE = 12803, // 0x00003203
        BLE_ERROR_GAP_DEVICE_IDENTITIES_IN_USE = 12804, // 0x00003204
        BLE_ERROR_GAP_DEVICE_IDENTITIES_DUPLICATE = 12805, // 0x00003205
        BLE_ERROR_GATTC_PROC_NOT_PERMITTED = 13056, // 0x00003300
        BLE_ERROR_GATTS_INVALID_ATTR_TYPE = 13312, // 0x00003400
        BLE_ERROR_GATTS_SYS_ATTR_MISSING = 13313, // 0x00003401
            /// <summary>
        /// The spellings the adapter uses, equal-valued.
        /// </summary>
        Success = NRF_SUCCESS,
        InvalidState = NRF_ERROR_INVALID_STATE,
        Resources = NRF_ERROR_RESOURCES,
        /// <summary>
        /// Resources and ResourcesExceeded are both 19, so equality tests treat them alike, but a
        /// switch may list only one of them, and a name lookup on 19 may return any of the three
        /// names.
        /// </summary>
        ResourcesExceeded = NRF_ERROR_RESOURCES,
        InvalidConnHandle = BLE_ERROR_INVALID_CONN_HANDLE,
    }
}
