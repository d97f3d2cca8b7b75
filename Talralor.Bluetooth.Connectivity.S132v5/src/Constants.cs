namespace Talralor.Bluetooth.Connectivity.S132v5
{
    /// <summary>
    /// Values must match the firmware's own definitions, because they go over the wire as they are.
    /// </summary>
    public static class Constants
    {
        /** @addtogroup BLE_GAP_DEFINES
         * @{ */
        /** @brief Special value matching all current connection handles.
         * In this version of the SoftDevice, this means all peripheral connections. */

        /// <summary>
        /// Special value matching all current connection handles, to indicate all connections.
        /// </summary>
        public const ushort BLE_CONN_HANDLE_ALL = 0xFFFE;
        /** @brief Invalid Connection Handle.
         * The correct ::BLE_CONN_HANDLE_INVALID definition corresponds to this */
        public const ushort BLE_CONN_HANDLE_INVALID = 0xFFFF;
        /** @} */

        /** @addtogroup BLE_COMMON_DEFINES
         * @{ */

        /** 16-bit service UUIDs */

        /* Do not use any of the UUIDs defined in this section to identify custom services or characteristics.
         * This section contains reserved UUIDs that you cannot use as described in the Bluetooth Specification. */

        /// <summary> 
        /// Reserved UUID. 
        /// </summary>
        public const ushort BLE_UUID_UNKNOWN = 0x0000;

        /// <summary> 
        /// Service Primary. 
        /// </summary>
        public const ushort BLE_UUID_SERVICE_PRIMARY = 0x2800;

        /// <summary> 
        /// Service Secondary. 
        /// </summary>
        public const ushort BLE_UUID_SERVICE_SECONDARY = 0x2801;

        /// <summary> 
        /// Service Include Descriptor. 
        /// </summary>
        public const ushort BLE_UUID_SERVICE_INCLUDE = 0x2802;

        /// <summary> 
        /// Characteristic. 
        /// </summary>
        public const ushort BLE_UUID_CHARACTERISTIC = 0x2803;

        /// <summary>
        /// Characteristic Extended Properties Descriptor.
        /// </summary>
        public const ushort BLE_UUID_DESCRIPTOR_CHAR_EXT_PROP = 0x2900;

        /// <summary>
        /// Characteristic User Description Descriptor.
        /// </summary>
        public const ushort BLE_UUID_DESCRIPTOR_CHAR_USER_DESC = 0x2901;

        /// <summary> 
        /// Client Characteristic Configuration Descriptor. 
        /// </summary>
        public const ushort BLE_UUID_DESCRIPTOR_CLIENT_CHAR_CONFIG = 0x2902;

        /// <summary> 
        /// Server Characteristic Configuration Descriptor. 
        /// </summary>
        public const ushort BLE_UUID_DESCRIPTOR_SERVER_CHAR_CONFIG = 0x2903;

        /// <summary>
        /// Characteristic Presentation Format Descriptor.
        /// </summary>
        public const ushort BLE_UUID_DESCRIPTOR_CHAR_PRESENTATION_FORMAT = 0x2904;

        /// <summary> 
        /// Characteristic Aggregate Presentation Format Descriptor. 
        /// </summary>
        public const ushort BLE_UUID_DESCRIPTOR_CHAR_AGGREGATE_FORMAT = 0x2905;

        /// <summary> 
        /// Generic Attribute. 
        /// </summary>
        public const ushort BLE_UUID_GATT = 0x1801;

        /// <summary> 
        /// Service Changed Characteristic. 
        /// </summary>
        public const ushort BLE_UUID_GATT_CHARACTERISTIC_SERVICE_CHANGED = 0x2A05;


        /// <summary> 
        /// Generic Access Service.
        /// </summary>
        public const ushort BLE_UUID_GAP = 0x1800;

        /// <summary> 
        /// Device Name Characteristic. 
        /// </summary>
        public const ushort BLE_UUID_GAP_CHARACTERISTIC_DEVICE_NAME = 0x2A00;

        /// <summary> 
        /// Appearance Characteristic. 
        /// </summary>
        public const ushort BLE_UUID_GAP_CHARACTERISTIC_APPEARANCE = 0x2A01;

        /// <summary> 
        /// Peripheral Privacy Flag Characteristic. 
        /// </summary>
        public const ushort BLE_UUID_GAP_CHARACTERISTIC_PPF = 0x2A02;

        /// <summary>
        /// Reconnection Address Characteristic.
        /// </summary>
        public const ushort BLE_UUID_GAP_CHARACTERISTIC_RECONN_ADDR = 0x2A03;

        /// <summary> 
        /// Peripheral Preferred Connection Parameters Characteristic. 
        /// </summary>
        public const ushort BLE_UUID_GAP_CHARACTERISTIC_PPCP = 0x2A04;

        /** @} */

        /** @addtogroup BLE_GATT_DEFINES
         * @{ */
        /** @brief Invalid attribute handle. */
        public const ushort BLE_GATT_HANDLE_INVALID = 0x0000;

        /** @brief Default ATT MTU in bytes. */
        public const ushort BLE_GATT_ATT_MTU_DEFAULT = 23;
        /** @} */

        /** @addtogroup BLE_CONN_CFG_DEFINES
         * @{ */
        /** @brief Default connection configuration tag. */
        public const byte BLE_CONN_CFG_TAG_DEFAULT = 0;
        /** @} */

        /** @addtogroup BLE_GAP_DEFINES
         * @{ */
        /** @brief Default number of connections. This is the minimum required number of connections to support concurrent Central and Peripheral roles. */
        public const byte BLE_GAP_CONN_COUNT_DEFAULT = 1;

        /** @brief Minimum acceptable connection event length. */
        public const byte BLE_GAP_EVENT_LENGTH_MIN = 2;

        /** @brief Default connection event length for a single connection. */
        public const byte BLE_GAP_EVENT_LENGTH_DEFAULT = 3;

        /** @brief Packet length equal to the Data_Length. */
        public const ushort BLE_GAP_DATA_LENGTH_AUTO = 0;

        /** @brief Indicates no threshold configuration is done. **/
        public const byte BLE_GAP_RSSI_THRESHOLD_INVALID = 0xFF;
        /** @} */

        /** @addtogroup BLE_CONN_CFG
         * @{ */

        /** @brief Valid values for peripheral links. */
        public const byte BLE_GAP_ROLE_COUNT_PERIPH_DEFAULT = 1;

        /** @brief Valid values for central links. */
        public const byte BLE_GAP_ROLE_COUNT_CENTRAL_DEFAULT = 3;

        /** @brief Valid values for secure central links. */
        public const byte BLE_GAP_ROLE_COUNT_CENTRAL_SEC_DEFAULT = 1;

        /** @brief Maximum total combined number of peripheral and central links. */
        public const byte BLE_GAP_ROLE_COUNT_COMBINED_MAX = 20;

        /** @brief Used to set the maximum number of private 128-bit UUIDs using the configuration parameter ::BleCfgId::BLE_COMMON_CFG_VS_UUID. */
        public const byte BLE_UUID_VS_COUNT_DEFAULT = 10;
        /** @brief Maximum value of private 128-bit UUIDs when configuring the number of @ref BLE_UUID_VS_COUNT_DEFAULT. */
        public const byte BLE_UUID_VS_COUNT_MAX = 254;
        /** @} */

        /** @addtogroup BLE_GATTC_DEFINES
         * @{ */
        /** @brief Used to configure the default GATT Client queue size for Write Without Response operations. */
        public const byte BLE_GATTC_WRITE_CMD_TX_QUEUE_SIZE_DEFAULT = 1;
        /** @} */

        /** @addtogroup BLE_GATTS_DEFINES
         * @{ */
        /** @brief Used to configure the default GATT Server queue size for Handle Value Notifications. */
        public const byte BLE_GATTS_HVN_TX_QUEUE_SIZE_DEFAULT = 1;

        /** @brief Minimum size required for the attribute table (in bytes). */
        public const uint BLE_GATTS_ATTR_TAB_SIZE_MIN = 248;

        /** @brief Largest attribute table size needed (in bytes). Equals the absolute maximum. */
        public const uint BLE_GATTS_ATTR_TAB_SIZE_DEFAULT = 1408;
        /** @} */

        /** @addtogroup BLE_L2CAP_DEFINES
         * @{ */
        /** @brief Maximum number of L2CAP CoC channels. */
        public const ushort BLE_L2CAP_CH_COUNT_MAX = 64;

        /** @brief Minimum allowed L2CAP MTU in bytes. */
        public const ushort BLE_L2CAP_MTU_MIN = 23;

        /** @brief Minimum allowed L2CAP MPS in bytes. */
        public const ushort BLE_L2CAP_MPS_MIN = 23;

        /** @brief Use this value to initialize or to indicate an invalid CID. */
        public const ushort BLE_L2CAP_CID_INVALID = 0;

        /**
         * @brief Default credits for a new L2CAP CoC channel.
         * Use this value unless you have a very good reason to do otherwise.
         * @ref sd_ble_l2cap_ch_setup.
         */
        public const ushort BLE_L2CAP_CREDITS_DEFAULT = 1;
        /** @} */

        /// <summary>
        /// Base value for common events.
        /// </summary>
        internal const int BLE_EVT_BASE = 1;

        /// <summary>
        /// Base value for GAP events.
        /// </summary>
        internal const int BLE_GAP_EVT_BASE = 0x10;

        /// <summary>
        /// Last value for GAP events.
        /// </summary>
        internal const int BLE_GAP_EVT_LAST = 0x2F;

        /// <summary>
        /// Base value for GATT client events.
        /// </summary>
        internal const int BLE_GATTC_EVT_BASE = 0x30;

        /// <summary>
        /// Last value for GATT client events.
        /// </summary>
        internal const int BLE_GATTC_EVT_LAST = 0x4F;

        /// <summary>
        /// Base value for GATT server events.
        /// </summary>
        internal const int BLE_GATTS_EVT_BASE = 0x50;

        /// <summary>
        /// Last value for GATT server events.
        /// </summary>
        internal const int BLE_GATTS_EVT_LAST = 0x6F;

        /// <summary>
        /// Base value for L2CAP events.
        /// </summary>
        internal const int BLE_L2CAP_EVT_BASE = 0x70;

        /// <summary>
        /// UUID type meaning the type could not be determined.
        /// </summary>
        internal const byte BLE_UUID_TYPE_UNKNOWN = 0x00;

        /// <summary>
        /// UUID type for 16-bit UUIDs from the Bluetooth SIG; vendor types from BleUuidVsAdd are
        /// numbered after this one.
        /// </summary>
        internal const byte BLE_UUID_TYPE_BLE = 0x01;
    }
}
