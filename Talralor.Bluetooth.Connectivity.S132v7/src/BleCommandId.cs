/*
 * Gives each command an integer code, laid out as a SOC block followed by a BLE block that splits
 * into general, GAP, GATT client and GATT server groups. Each group's members are written as a
 * *_SVC_BASE member plus a fixed offset. Each base is derived from the one before it, so changing
 * SOC_SVC_BASE shifts every code in the enum by the same amount. Several names share one value, so
 * Enum.ToString or Enum.GetName on such a value may return either name, and a switch can use only
 * one of them as a case label.
 */
namespace Talralor.Bluetooth.Connectivity.S132v7
{
    public enum BleCommandId
    {
        /// <summary>
        /// Root of the chain: 32, which is also the value of SD_PPI_CHANNEL_ENABLE_GET.
        /// </summary>
        SOC_SVC_BASE = 32, // 0x00000020
        /// <summary>
        /// 32 + 12 = 44, the same value as SD_MUTEX_NEW, so the two names compare equal and cannot
        /// be told apart by value.
        /// </summary>
        SOC_SVC_BASE_NOT_AVAILABLE = SOC_SVC_BASE + 12, // 0x0000002C
        /// <summary>
        /// 44 + 52 = 96, which leaves room above SVC_SOC_LAST (77) before the general BLE group
        /// begins; no member has a value from 78 to 95.
        /// </summary>
        BLE_SVC_BASE = SOC_SVC_BASE_NOT_AVAILABLE + 52, // 0x00000060
        /// <summary>
        /// 96 + 12 = 108; the general BLE group ends at 105 (SD_BLE_CFG_SET), so 106 and 107 have
        /// no member.
        /// </summary>
        BLE_GAP_SVC_BASE = BLE_SVC_BASE + 12, // 0x0000006C
        /// <summary>
        /// 108 + 47 = 155; GAP members stop at 146, so 147 to 154 are unused.
        /// </summary>
        BLE_GATTC_SVC_BASE = BLE_GAP_SVC_BASE + 47, // 0x0000009B
        /// <summary>
        /// 155 + 13 = 168; GATT client members stop at 165, which leaves 166 and 167 unused.
        /// </summary>
        BLE_GATTS_SVC_BASE = BLE_GATTC_SVC_BASE + 13, // 0x000000A8
        /// <summary>
        /// Each command below is its group base plus an index, e.g. SD_FLASH_WRITE = 32 + 9 = 41
        /// (0x29); the trailing hex comments repeat the computed values and do not follow a changed
        /// base on their own.
        /// </summary>
        SD_PPI_CHANNEL_ENABLE_GET = SOC_SVC_BASE + 0, // 0x00000020
        SD_PPI_CHANNEL_ENABLE_SET = SOC_SVC_BASE + 1, // 0x00000021
        SD_PPI_CHANNEL_ENABLE_CLR = SOC_SVC_BASE + 2, // 0x00000022
        SD_PPI_CHANNEL_ASSIGN = SOC_SVC_BASE + 3, // 0x00000023
        SD_PPI_GROUP_TASK_ENABLE = SOC_SVC_BASE + 4, // 0x00000024
        SD_PPI_GROUP_TASK_DISABLE = SOC_SVC_BASE + 5, // 0x00000025
        SD_PPI_GROUP_ASSIGN = SOC_SVC_BASE + 6, // 0x00000026
        SD_PPI_GROUP_GET = SOC_SVC_BASE + 7, // 0x00000027
        SD_FLASH_PAGE_ERASE = SOC_SVC_BASE + 8, // 0x00000028
        SD_FLASH_WRITE = SOC_SVC_BASE + 9, // 0x00000029
        SD_FLASH_PROTECT = SOC_SVC_BASE + 10, // 0x0000002A
        SD_PROTECTED_REGISTER_WRITE = SOC_SVC_BASE + 11, // 0x0000002B
        SD_MUTEX_NEW = SOC_SVC_BASE + 12, // 0x0000002C
        SD_MUTEX_ACQUIRE = SOC_SVC_BASE + 13, // 0x0000002D
        SD_MUTEX_RELEASE = SOC_SVC_BASE + 14, // 0x0000002E
        SD_RAND_APPLICATION_POOL_CAPACITY_GET = SOC_SVC_BASE + 15, // 0x0000002F
        SD_RAND_APPLICATION_BYTES_AVAILABLE_GET = SOC_SVC_BASE + 16, // 0x00000030
        SD_RAND_APPLICATION_VECTOR_GET = SOC_SVC_BASE + 17, // 0x00000031
        SD_POWER_MODE_SET = SOC_SVC_BASE + 18, // 0x00000032
        SD_POWER_SYSTEM_OFF = SOC_SVC_BASE + 19, // 0x00000033
        SD_POWER_RESET_REASON_GET = SOC_SVC_BASE + 20, // 0x00000034
        SD_POWER_RESET_REASON_CLR = SOC_SVC_BASE + 21, // 0x00000035
        SD_POWER_POF_ENABLE = SOC_SVC_BASE + 22, // 0x00000036
        SD_POWER_POF_THRESHOLD_SET = SOC_SVC_BASE + 23, // 0x00000037
        /// <summary>
        /// The SOC offsets skip 24 here and 32 before SD_APP_EVT_WAIT, so no command has the value
        /// 56 or 64.
        /// </summary>
        SD_POWER_RAM_POWER_SET = SOC_SVC_BASE + 25, // 0x00000039
        SD_POWER_RAM_POWER_CLR = SOC_SVC_BASE + 26, // 0x0000003A
        SD_POWER_RAM_POWER_GET = SOC_SVC_BASE + 27, // 0x0000003B
        SD_POWER_GPREGRET_SET = SOC_SVC_BASE + 28, // 0x0000003C
        SD_POWER_GPREGRET_CLR = SOC_SVC_BASE + 29, // 0x0000003D
        SD_POWER_GPREGRET_GET = SOC_SVC_BASE + 30, // 0x0000003E
        SD_POWER_DCDC_MODE_SET = SOC_SVC_BASE + 31, // 0x0000003F
        SD_APP_EVT_WAIT = SOC_SVC_BASE + 33, // 0x00000041
        SD_CLOCK_HFCLK_REQUEST = SOC_SVC_BASE + 34, // 0x00000042
        SD_CLOCK_HFCLK_RELEASE = SOC_SVC_BASE + 35, // 0x00000043
        SD_CLOCK_HFCLK_IS_RUNNING = SOC_SVC_BASE + 36, // 0x00000044
        SD_RADIO_NOTIFICATION_CFG_SET = SOC_SVC_BASE + 37, // 0x00000045
        SD_ECB_BLOCK_ENCRYPT = SOC_SVC_BASE + 38, // 0x00000046
        SD_ECB_BLOCKS_ENCRYPT = SOC_SVC_BASE + 39, // 0x00000047
        SD_RADIO_SESSION_OPEN = SOC_SVC_BASE + 40, // 0x00000048
        SD_RADIO_SESSION_CLOSE = SOC_SVC_BASE + 41, // 0x00000049
        SD_RADIO_REQUEST = SOC_SVC_BASE + 42, // 0x0000004A
        SD_EVT_GET = SOC_SVC_BASE + 43, // 0x0000004B
        SD_TEMP_GET = SOC_SVC_BASE + 44, // 0x0000004C
        /// <summary>
        /// Value 77, one above SD_TEMP_GET (76); every SOC command lies between 32 and 76, below
        /// this member.
        /// </summary>
        SVC_SOC_LAST = SOC_SVC_BASE + 45, // 0x0000004D
        /// <summary>
        /// General BLE commands run from 96 (this member, equal to BLE_SVC_BASE) to 105 with no
        /// gaps.
        /// </summary>
        SD_BLE_ENABLE = BLE_SVC_BASE + 0, // 0x00000060
        SD_BLE_EVT_GET = BLE_SVC_BASE + 1, // 0x00000061
        SD_BLE_UUID_VS_ADD = BLE_SVC_BASE + 2, // 0x00000062
        SD_BLE_UUID_DECODE = BLE_SVC_BASE + 3, // 0x00000063
        SD_BLE_UUID_ENCODE = BLE_SVC_BASE + 4, // 0x00000064
        SD_BLE_VERSION_GET = BLE_SVC_BASE + 5, // 0x00000065
        SD_BLE_USER_MEM_REPLY = BLE_SVC_BASE + 6, // 0x00000066
        SD_BLE_OPT_SET = BLE_SVC_BASE + 7, // 0x00000067
        SD_BLE_OPT_GET = BLE_SVC_BASE + 8, // 0x00000068
        SD_BLE_CFG_SET = BLE_SVC_BASE + 9, // 0x00000069
        /// <summary>
        /// GAP commands occupy 108 to 146 with no gaps, e.g. SD_BLE_GAP_CONNECT = 108 + 32 = 140
        /// (0x8C).
        /// </summary>
        SD_BLE_GAP_ADDR_SET = BLE_GAP_SVC_BASE + 0, // 0x0000006C
        SD_BLE_GAP_ADDR_GET = BLE_GAP_SVC_BASE + 1, // 0x0000006D
        SD_BLE_GAP_WHITELIST_SET = BLE_GAP_SVC_BASE + 2, // 0x0000006E
        SD_BLE_GAP_DEVICE_IDENTITIES_SET = BLE_GAP_SVC_BASE + 3, // 0x0000006F
        SD_BLE_GAP_PRIVACY_SET = BLE_GAP_SVC_BASE + 4, // 0x00000070
        SD_BLE_GAP_PRIVACY_GET = BLE_GAP_SVC_BASE + 5, // 0x00000071
        SD_BLE_GAP_ADV_SET_CONFIGURE = BLE_GAP_SVC_BASE + 6, // 0x00000072
        SD_BLE_GAP_ADV_START = BLE_GAP_SVC_BASE + 7, // 0x00000073
        SD_BLE_GAP_ADV_STOP = BLE_GAP_SVC_BASE + 8, // 0x00000074
        SD_BLE_GAP_CONN_PARAM_UPDATE = BLE_GAP_SVC_BASE + 9, // 0x00000075
        SD_BLE_GAP_DISCONNECT = BLE_GAP_SVC_BASE + 10, // 0x00000076
        SD_BLE_GAP_TX_POWER_SET = BLE_GAP_SVC_BASE + 11, // 0x00000077
        SD_BLE_GAP_APPEARANCE_SET = BLE_GAP_SVC_BASE + 12, // 0x00000078
        SD_BLE_GAP_APPEARANCE_GET = BLE_GAP_SVC_BASE + 13, // 0x00000079
        SD_BLE_GAP_PPCP_SET = BLE_GAP_SVC_BASE + 14, // 0x0000007A
        SD_BLE_GAP_PPCP_GET = BLE_GAP_SVC_BASE + 15, // 0x0000007B
        SD_BLE_GAP_DEVICE_NAME_SET = BLE_GAP_SVC_BASE + 16, // 0x0000007C
        SD_BLE_GAP_DEVICE_NAME_GET = BLE_GAP_SVC_BASE + 17, // 0x0000007D
        SD_BLE_GAP_AUTHENTICATE = BLE_GAP_SVC_BASE + 18, // 0x0000007E
        SD_BLE_GAP_SEC_PARAMS_REPLY = BLE_GAP_SVC_BASE + 19, // 0x0000007F
        SD_BLE_GAP_AUTH_KEY_REPLY = BLE_GAP_SVC_BASE + 20, // 0x00000080
        SD_BLE_GAP_LESC_DHKEY_REPLY = BLE_GAP_SVC_BASE + 21, // 0x00000081
        SD_BLE_GAP_KEYPRESS_NOTIFY = BLE_GAP_SVC_BASE + 22, // 0x00000082
        SD_BLE_GAP_LESC_OOB_DATA_GET = BLE_GAP_SVC_BASE + 23, // 0x00000083
        SD_BLE_GAP_LESC_OOB_DATA_SET = BLE_GAP_SVC_BASE + 24, // 0x00000084
        SD_BLE_GAP_ENCRYPT = BLE_GAP_SVC_BASE + 25, // 0x00000085
        SD_BLE_GAP_SEC_INFO_REPLY = BLE_GAP_SVC_BASE + 26, // 0x00000086
        SD_BLE_GAP_CONN_SEC_GET = BLE_GAP_SVC_BASE + 27, // 0x00000087
        SD_BLE_GAP_RSSI_START = BLE_GAP_SVC_BASE + 28, // 0x00000088
        SD_BLE_GAP_RSSI_STOP = BLE_GAP_SVC_BASE + 29, // 0x00000089
        SD_BLE_GAP_SCAN_START = BLE_GAP_SVC_BASE + 30, // 0x0000008A
        SD_BLE_GAP_SCAN_STOP = BLE_GAP_SVC_BASE + 31, // 0x0000008B
        SD_BLE_GAP_CONNECT = BLE_GAP_SVC_BASE + 32, // 0x0000008C
        SD_BLE_GAP_CONNECT_CANCEL = BLE_GAP_SVC_BASE + 33, // 0x0000008D
        SD_BLE_GAP_RSSI_GET = BLE_GAP_SVC_BASE + 34, // 0x0000008E
        SD_BLE_GAP_PHY_UPDATE = BLE_GAP_SVC_BASE + 35, // 0x0000008F
        SD_BLE_GAP_DATA_LENGTH_UPDATE = BLE_GAP_SVC_BASE + 36, // 0x00000090
        SD_BLE_GAP_QOS_CHANNEL_SURVEY_START = BLE_GAP_SVC_BASE + 37, // 0x00000091
        SD_BLE_GAP_QOS_CHANNEL_SURVEY_STOP = BLE_GAP_SVC_BASE + 38, // 0x00000092
        /// <summary>
        /// GATT client commands span 155 to 165, and this first one equals BLE_GATTC_SVC_BASE.
        /// </summary>
        SD_BLE_GATTC_PRIMARY_SERVICES_DISCOVER = BLE_GATTC_SVC_BASE + 0, // 0x0000009B
        SD_BLE_GATTC_RELATIONSHIPS_DISCOVER = BLE_GATTC_SVC_BASE + 1, // 0x0000009C
        SD_BLE_GATTC_CHARACTERISTICS_DISCOVER = BLE_GATTC_SVC_BASE + 2, // 0x0000009D
        SD_BLE_GATTC_DESCRIPTORS_DISCOVER = BLE_GATTC_SVC_BASE + 3, // 0x0000009E
        SD_BLE_GATTC_ATTR_INFO_DISCOVER = BLE_GATTC_SVC_BASE + 4, // 0x0000009F
        SD_BLE_GATTC_CHAR_VALUE_BY_UUID_READ = BLE_GATTC_SVC_BASE + 5, // 0x000000A0
        SD_BLE_GATTC_READ = BLE_GATTC_SVC_BASE + 6, // 0x000000A1
        SD_BLE_GATTC_CHAR_VALUES_READ = BLE_GATTC_SVC_BASE + 7, // 0x000000A2
        SD_BLE_GATTC_WRITE = BLE_GATTC_SVC_BASE + 8, // 0x000000A3
        SD_BLE_GATTC_HV_CONFIRM = BLE_GATTC_SVC_BASE + 9, // 0x000000A4
        SD_BLE_GATTC_EXCHANGE_MTU_REQUEST = BLE_GATTC_SVC_BASE + 10, // 0x000000A5
        /// <summary>
        /// GATT server commands span 168 to 181; SD_BLE_GATTS_EXCHANGE_MTU_REPLY at 168 + 13 = 181
        /// is the highest value in the enum.
        /// </summary>
        SD_BLE_GATTS_SERVICE_ADD = BLE_GATTS_SVC_BASE + 0, // 0x000000A8
        SD_BLE_GATTS_INCLUDE_ADD = BLE_GATTS_SVC_BASE + 1, // 0x000000A9
        SD_BLE_GATTS_CHARACTERISTIC_ADD = BLE_GATTS_SVC_BASE + 2, // 0x000000AA
        SD_BLE_GATTS_DESCRIPTOR_ADD = BLE_GATTS_SVC_BASE + 3, // 0x000000AB
        SD_BLE_GATTS_VALUE_SET = BLE_GATTS_SVC_BASE + 4, // 0x000000AC
        SD_BLE_GATTS_VALUE_GET = BLE_GATTS_SVC_BASE + 5, // 0x000000AD
        SD_BLE_GATTS_HVX = BLE_GATTS_SVC_BASE + 6, // 0x000000AE
        SD_BLE_GATTS_SERVICE_CHANGED = BLE_GATTS_SVC_BASE + 7, // 0x000000AF
        SD_BLE_GATTS_RW_AUTHORIZE_REPLY = BLE_GATTS_SVC_BASE + 8, // 0x000000B0
        SD_BLE_GATTS_SYS_ATTR_SET = BLE_GATTS_SVC_BASE + 9, // 0x000000B1
        SD_BLE_GATTS_SYS_ATTR_GET = BLE_GATTS_SVC_BASE + 10, // 0x000000B2
        SD_BLE_GATTS_INITIAL_USER_HANDLE_GET = BLE_GATTS_SVC_BASE + 11, // 0x000000B3
        SD_BLE_GATTS_ATTR_GET = BLE_GATTS_SVC_BASE + 12, // 0x000000B4
        SD_BLE_GATTS_EXCHANGE_MTU_REPLY = BLE_GATTS_SVC_BASE + 13, // 0x000000B5
    }
}
