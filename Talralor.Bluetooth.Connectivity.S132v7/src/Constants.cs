/*
 * Gathers the numeric constants shared by this namespace's enums and calls: special connection and
 * attribute handles, 16-bit UUIDs, default and limit values for configuration, and internal
 * event-range bounds. The declared type fixes each value's width: handles and UUIDs are ushort,
 * most counts are byte, and advertising intervals and attribute table sizes are uint. The internal
 * range ids feed BleEventId, which is how code outside the assembly sees them.
 */
namespace Talralor.Bluetooth.Connectivity.S132v7
{
    public static class Constants
    {
        /// <summary>
        /// The two special connection handles take the top two ushort values, 0xFFFE and 0xFFFF.
        /// </summary>
        public const ushort BLE_CONN_HANDLE_ALL = 65534; // 0xFFFE
        public const ushort BLE_CONN_HANDLE_INVALID = 65535; // 0xFFFF
        public const ushort BLE_UUID_UNKNOWN = 0; // 0x0000
        public const ushort BLE_UUID_SERVICE_PRIMARY = 10240; // 0x2800
        public const ushort BLE_UUID_SERVICE_SECONDARY = 10241; // 0x2801
        public const ushort BLE_UUID_SERVICE_INCLUDE = 10242; // 0x2802
        public const ushort BLE_UUID_CHARACTERISTIC = 10243; // 0x2803
        public const ushort BLE_UUID_DESCRIPTOR_CHAR_EXT_PROP = 10496; // 0x2900
        public const ushort BLE_UUID_DESCRIPTOR_CHAR_USER_DESC = 10497; // 0x2901
        public const ushort BLE_UUID_DESCRIPTOR_CLIENT_CHAR_CONFIG = 10498; // 0x2902
        public const ushort BLE_UUID_DESCRIPTOR_SERVER_CHAR_CONFIG = 10499; // 0x2903
        public const ushort BLE_UUID_DESCRIPTOR_CHAR_PRESENTATION_FORMAT = 10500; // 0x2904
        public const ushort BLE_UUID_DESCRIPTOR_CHAR_AGGREGATE_FORMAT = 10501; // 0x2905
        public const ushort BLE_UUID_GATT = 6145; // 0x1801
        public const ushort BLE_UUID_GATT_CHARACTERISTIC_SERVICE_CHANGED = 10757; // 0x2A05
        public const ushort BLE_UUID_GAP = 6144; // 0x1800
        public const ushort BLE_UUID_GAP_CHARACTERISTIC_DEVICE_NAME = 10752; // 0x2A00
        public const ushort BLE_UUID_GAP_CHARACTERISTIC_APPEARANCE = 10753; // 0x2A01
        public const ushort BLE_UUID_GAP_CHARACTERISTIC_PPF = 10754; // 0x2A02
        public const ushort BLE_UUID_GAP_CHARACTERISTIC_RECONN_ADDR = 10755; // 0x2A03
        public const ushort BLE_UUID_GAP_CHARACTERISTIC_PPCP = 10756; // 0x2A04
        /// <summary>
        /// Attribute handle 0 is the invalid value, whereas for connection handles the invalid
        /// value is 0xFFFF, so each kind of handle must be checked against its own constant.
        /// </summary>
        public const ushort BLE_GATT_HANDLE_INVALID = 0; // 0x0000
        public const ushort BLE_GATT_ATT_MTU_DEFAULT = 23; // 0x0017
        public const byte BLE_CONN_CFG_TAG_DEFAULT = 0; // 0x00
        public const byte BLE_GAP_CONN_COUNT_DEFAULT = 1; // 0x01
        public const byte BLE_GAP_EVENT_LENGTH_MIN = 2; // 0x02
        public const byte BLE_GAP_EVENT_LENGTH_DEFAULT = 3; // 0x03
        public const byte BLE_GAP_ROLE_COUNT_PERIPH_DEFAULT = 1; // 0x01
        public const byte BLE_GAP_ROLE_COUNT_CENTRAL_DEFAULT = 3; // 0x03
        public const byte BLE_GAP_ROLE_COUNT_CENTRAL_SEC_DEFAULT = 1; // 0x01
        /// <summary>
        /// The peripheral and central role defaults above sum to 1 + 3 = 4, below this value of 20.
        /// </summary>
        public const byte BLE_GAP_ROLE_COUNT_COMBINED_MAX = 20; // 0x14
        public const ushort BLE_GAP_DATA_LENGTH_AUTO = 0; // 0x0000
        /// <summary>
        /// 255, the top byte value; BleGapRssiStart takes its threshold as a byte, so this marker
        /// shares that range.
        /// </summary>
        public const byte BLE_GAP_RSSI_THRESHOLD_INVALID = byte.MaxValue; // 0xFF
        public const byte BLE_GAP_POWER_LEVEL_INVALID = 127; // 0x7F
        public const byte BLE_GAP_ADV_SET_HANDLE_NOT_SET = byte.MaxValue; // 0xFF
        public const byte BLE_GAP_ADV_SET_COUNT_DEFAULT = 1; // 0x01
        public const byte BLE_GAP_ADV_SET_COUNT_MAX = 1; // 0x01
        public const byte BLE_GAP_ADV_SET_DATA_SIZE_MAX = 31; // 0x1F
        public const byte BLE_GAP_ADV_REPORT_SET_ID_NOT_AVAILABLE = byte.MaxValue; // 0xFF
        public const uint BLE_GAP_ADV_INTERVAL_MIN = 32; // 0x00000020
        public const uint BLE_GAP_ADV_INTERVAL_MAX = 16384; // 0x00004000
        public const ushort BLE_GAP_SCAN_INTERVAL_MIN = 4; // 0x0004
        /// <summary>
        /// The scan interval and window maxima are ushort.MaxValue, so any ushort from 4 upward
        /// passes an upper-bound check.
        /// </summary>
        public const ushort BLE_GAP_SCAN_INTERVAL_MAX = ushort.MaxValue; // 0xFFFF
        public const ushort BLE_GAP_SCAN_WINDOW_MIN = 4; // 0x0004
        public const ushort BLE_GAP_SCAN_WINDOW_MAX = ushort.MaxValue; // 0xFFFF
        public const ushort BLE_GAP_SCAN_TIMEOUT_MIN = 1; // 0x0001
        /// <summary>
        /// A scan timeout of 0 is the unlimited case, which is why the smallest finite timeout is
        /// 1.
        /// </summary>
        public const ushort BLE_GAP_SCAN_TIMEOUT_UNLIMITED = 0; // 0x0000
        public const ushort BLE_GAP_ADV_TIMEOUT_HIGH_DUTY_MAX = 128; // 0x0080
        public const ushort BLE_GAP_ADV_TIMEOUT_LIMITED_MAX = 18000; // 0x4650
        public const ushort BLE_GAP_ADV_TIMEOUT_GENERAL_UNLIMITED = 0; // 0x0000
        public const byte BLE_UUID_VS_COUNT_DEFAULT = 10; // 0x0A
        public const byte BLE_UUID_VS_COUNT_MAX = 254; // 0xFE
        public const byte BLE_GATTC_WRITE_CMD_TX_QUEUE_SIZE_DEFAULT = 1; // 0x01
        public const byte BLE_GATTS_HVN_TX_QUEUE_SIZE_DEFAULT = 1; // 0x01
        public const uint BLE_GATTS_ATTR_TAB_SIZE_MIN = 248; // 0x000000F8
        public const uint BLE_GATTS_ATTR_TAB_SIZE_DEFAULT = 1408; // 0x00000580
        /// <summary>
        /// Event ids are split into 32-wide ranges: GAP 16–47, GATT client 48–79, GATT server
        /// 80–111, and L2CAP from 112. Each last id plus one equals the next first id, so the
        /// ranges neither overlap nor leave gaps. BleEventId builds its members and range bounds
        /// from these internal values.
        /// </summary>
        internal const int BleEvtFirstId = 1; // 0x00000001
        internal const int BleGapEvtFirstId = 16; // 0x00000010
        internal const int BleGapEvtLastId = 47; // 0x0000002F
        internal const int BleGattcEvtFirstId = 48; // 0x00000030
        internal const int BleGattcEvtLastId = 79; // 0x0000004F
        internal const int BleGattsEvtFirstId = 80; // 0x00000050
        internal const int BleGattsEvtLastId = 111; // 0x0000006F
        internal const int BleL2capEvtFirstId = 112; // 0x00000070
        /// <summary>
        /// Byte tags for UUID kinds: 0 for unknown and 1 for the BLE kind.
        /// </summary>
        internal const byte BleUuidTypeUnknown = 0; // 0x00
        internal const byte BleUuidTypeBle = 1; // 0x01
    }
}
