namespace Talralor.Bluetooth.Connectivity.S132v5
{
    /// <summary>
    /// Opcodes sent to the firmware. Unassigned members count up by one from the last explicit
    /// value, so inserting or reordering a member shifts every code after it.
    /// </summary>
    public enum BleCommandId
    {
        /** Adding base value for PPI APIs */
        SD_PPI_CHANNEL_ENABLE_GET = 0x20,
        /// <summary>
        /// Counts from 0x20: ENABLE_SET is 0x21, CLR 0x22, up to GROUP_GET at 0x27.
        /// </summary>
        SD_PPI_CHANNEL_ENABLE_SET,
        SD_PPI_CHANNEL_ENABLE_CLR,
        SD_PPI_CHANNEL_ASSIGN,
        SD_PPI_GROUP_TASK_ENABLE,
        SD_PPI_GROUP_TASK_DISABLE,
        SD_PPI_GROUP_ASSIGN,
        SD_PPI_GROUP_GET,

        /** Adding base value for SOC_FLASH APIs */
        SD_FLASH_PAGE_ERASE = 0x28,
        /// <summary>
        /// 0x29.
        /// </summary>
        SD_FLASH_WRITE,
        SD_FLASH_PROTECT,

        /** Adding base value for SOC_MUTEX APIs */
        SD_MUTEX_NEW = 0x2B,
        /// <summary>
        /// 0x2C; RELEASE is 0x2D.
        /// </summary>
        SD_MUTEX_ACQUIRE,
        SD_MUTEX_RELEASE,

        /** Adding base value for SOC_RAND APIs */
        SD_RAND_APPLICATION_POOL_CAPACITY_GET = 0x2E,
        /// <summary>
        /// 0x2F; VECTOR_GET is 0x30.
        /// </summary>
        SD_RAND_APPLICATION_BYTES_AVAILABLE_GET,
        SD_RAND_APPLICATION_VECTOR_GET,

        /** Adding base value for SOC_POWER APIs */
        SD_POWER_MODE_SET = 0x31,
        /// <summary>
        /// 0x32; the group runs on to DCDC_MODE_SET at 0x3D.
        /// </summary>
        SD_POWER_SYSTEM_OFF,
        SD_POWER_RESET_REASON_GET,
        SD_POWER_RESET_REASON_CLR,
        SD_POWER_POF_ENABLE,
        SD_POWER_POF_THRESHOLD_SET,
        SD_POWER_RAM_POWER_SET,
        SD_POWER_RAM_POWER_CLR,
        SD_POWER_RAM_POWER_GET,
        SD_POWER_GPREGRET_SET,
        SD_POWER_GPREGRET_CLR,
        SD_POWER_GPREGRET_GET,
        SD_POWER_DCDC_MODE_SET,

        /** Adding base value for SOC_NVIC APIs */
        SD_APP_EVT_WAIT = 0x3E,

        /** Adding base value for SOC_CLOCK APIs */
        SD_CLOCK_HFCLK_REQUEST,
        /// <summary>
        /// HFCLK_REQUEST follows SD_APP_EVT_WAIT, so it is 0x3F and RELEASE is 0x40.
        /// </summary>
        SD_CLOCK_HFCLK_RELEASE,
        SD_CLOCK_HFCLK_IS_RUNNING,

        /** Adding base value for SOC_RADIO_NOTIFICATION APIs */
        SD_RADIO_NOTIFICATION_CFG_SET,

        /** Adding base value for SOC_ECB APIs */
        SD_ECB_BLOCK_ENCRYPT,
        /// <summary>
        /// BLOCK_ENCRYPT is 0x43 and BLOCKS_ENCRYPT 0x44.
        /// </summary>
        SD_ECB_BLOCKS_ENCRYPT,

        /** Adding base value for SOC_RADIO_TIMESLOT APIs */
        SD_RADIO_SESSION_OPEN,
        SD_RADIO_SESSION_CLOSE,
        SD_RADIO_REQUEST,

        /// <summary>
        /// SD_EVT_GET falls at 0x48, just below SD_TEMP_GET, which is set explicitly to 0x49.
        /// </summary>
        SD_EVT_GET,

        /** Temperature sensor commands */
        SD_TEMP_GET = 0x49,

        /** base value for Bluetooth Service APIs */
        SD_BLE_ENABLE = 0x60,
        /// <summary>
        /// 0x61; the group runs to USER_MEM_REPLY at 0x66.
        /// </summary>
        SD_BLE_EVT_GET,
        SD_BLE_UUID_VS_ADD,
        SD_BLE_UUID_DECODE,
        SD_BLE_UUID_ENCODE,
        SD_BLE_VERSION_GET,
        SD_BLE_USER_MEM_REPLY,

        /// <summary>
        /// Explicit so it stays fixed: OPT_SET 0x67, OPT_GET 0x68.
        /// </summary>
        SD_BLE_OPT_SET = 0x67,
        SD_BLE_OPT_GET,

        /// <summary>
        /// 0x6A and 0x6B are not assigned here.
        /// </summary>
        SD_BLE_CFG_SET = 0x69,

        /** base value for Bluetooth GAP APIs */
        SD_BLE_GAP_ADDR_SET = 0x6C,
        /// <summary>
        /// Counts from 0x6C, so DATA_LENGTH_UPDATE ends at 0x8F.
        /// </summary>
        SD_BLE_GAP_ADDR_GET,
        SD_BLE_GAP_WHITELIST_SET,
        SD_BLE_GAP_DEVICE_IDENTITIES_SET,
        SD_BLE_GAP_PRIVACY_SET,
        SD_BLE_GAP_PRIVACY_GET,
        SD_BLE_GAP_ADV_DATA_SET,
        SD_BLE_GAP_ADV_START,
        SD_BLE_GAP_ADV_STOP,
        SD_BLE_GAP_CONN_PARAM_UPDATE,
        SD_BLE_GAP_DISCONNECT,
        SD_BLE_GAP_TX_POWER_SET,
        SD_BLE_GAP_APPEARANCE_SET,
        SD_BLE_GAP_APPEARANCE_GET,
        SD_BLE_GAP_PPCP_SET,
        SD_BLE_GAP_PPCP_GET,
        SD_BLE_GAP_DEVICE_NAME_SET,
        SD_BLE_GAP_DEVICE_NAME_GET,
        SD_BLE_GAP_AUTHENTICATE,
        SD_BLE_GAP_SEC_PARAMS_REPLY,
        SD_BLE_GAP_AUTH_KEY_REPLY,
        SD_BLE_GAP_LESC_DHKEY_REPLY,
        SD_BLE_GAP_KEYPRESS_NOTIFY,
        SD_BLE_GAP_LESC_OOB_DATA_GET,
        SD_BLE_GAP_LESC_OOB_DATA_SET,
        SD_BLE_GAP_ENCRYPT,
        SD_BLE_GAP_SEC_INFO_REPLY,
        SD_BLE_GAP_CONN_SEC_GET,
        SD_BLE_GAP_RSSI_START,
        SD_BLE_GAP_RSSI_STOP,
        SD_BLE_GAP_SCAN_START,
        SD_BLE_GAP_SCAN_STOP,
        SD_BLE_GAP_CONNECT,
        SD_BLE_GAP_CONNECT_CANCEL,
        SD_BLE_GAP_RSSI_GET,
        SD_BLE_GAP_PHY_UPDATE,
        SD_BLE_GAP_DATA_LENGTH_UPDATE,

        /** base value for Bluetooth GATT Client APIs */
        SD_BLE_GATTC_PRIMARY_SERVICES_DISCOVER = 0x94,
        SD_BLE_GATTC_RELATIONSHIPS_DISCOVER,
        SD_BLE_GATTC_CHARACTERISTICS_DISCOVER,
        SD_BLE_GATTC_DESCRIPTORS_DISCOVER,
        SD_BLE_GATTC_ATTR_INFO_DISCOVER,

        /// <summary>
        /// Counts on from ATTR_INFO_DISCOVER (0x98), so this is 0x99.
        /// </summary>
        SD_BLE_GATTC_CHAR_VALUE_BY_UUID_READ,
        SD_BLE_GATTC_READ,
        SD_BLE_GATTC_CHAR_VALUES_READ,
        SD_BLE_GATTC_WRITE,

        SD_BLE_GATTC_HV_CONFIRM,

        /// <summary>
        /// 0x9E.
        /// </summary>
        SD_BLE_GATTC_EXCHANGE_MTU_REQUEST,

        /** base value for GATT Server APIs */
        SD_BLE_GATTS_SERVICE_ADD = 0xA0,
        SD_BLE_GATTS_INCLUDE_ADD,
        SD_BLE_GATTS_CHARACTERISTIC_ADD,
        SD_BLE_GATTS_DESCRIPTOR_ADD,
        SD_BLE_GATTS_VALUE_SET,
        SD_BLE_GATTS_VALUE_GET,
        SD_BLE_GATTS_HVX,
        SD_BLE_GATTS_SERVICE_CHANGED,
        SD_BLE_GATTS_RW_AUTHORIZE_REPLY,
        SD_BLE_GATTS_SYS_ATTR_SET,
        SD_BLE_GATTS_SYS_ATTR_GET,
        SD_BLE_GATTS_INITIAL_USER_HANDLE_GET,
        SD_BLE_GATTS_ATTR_GET,

        /// <summary>
        /// 0xAD.
        /// </summary>
        SD_BLE_GATTS_EXCHANGE_MTU_REPLY,

        /** base value for L2CAP APIs */
        SD_BLE_L2CAP_CH_SETUP = 0xB0,
        SD_BLE_L2CAP_CH_RELEASE,
        SD_BLE_L2CAP_CH_RX,
        SD_BLE_L2CAP_CH_TX,

        /// <summary>
        /// 0xB4.
        /// </summary>
        SD_BLE_L2CAP_CH_FLOW_CONTROL
    }
}
