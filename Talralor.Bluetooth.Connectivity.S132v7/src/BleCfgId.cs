namespace Talralor.Bluetooth.Connectivity.S132v7
{
    /// <summary>
    /// @defgroup BLE_SUB SoftDevice Configuration
    /// @{ @ingroup BLE_COMMON
    /// @brief Defines configurations for the SoftDevice that can be requested using @ref
    /// sd_ble_cfg_set.
    /// </summary>
    public enum BleCfgId
    {
        /// <summary>Common Config ID for defining additional vendor specific UUIDs.</summary>
        BLE_COMMON_CFG_VS_UUID = 1,
        /// <summary>Connection Event length configuration.</summary>
        BLE_CONN_CFG_GAP = 0x20,
        /// <summary>GATTC config.</summary>
        BLE_CONN_CFG_GATTC = 0x21,
        /// <summary>GATTS config.</summary>
        BLE_CONN_CFG_GATTS = 0x22,
        /// <summary>GATT config.</summary>
        BLE_CONN_CFG_GATT = 0x23,
        /// <summary>L2CAP config.</summary>
        BLE_CONN_CFG_L2CAP = 0x24,
        /// <summary>GAP configuration for maximum number of peripheral and central links.</summary>
        BLE_GAP_CFG_ROLE_COUNT = 0x40,
        /// <summary>GAP configuration for device name.</summary>
        BLE_GAP_CFG_DEVICE_NAME = 0x41,
        /// <summary>GATTS configuration for Service Changed.</summary>
        BLE_GATTS_CFG_SERVICE_CHANGED = 0xA0,
        /// <summary>GATTS configuration for attribute Table Size.</summary>
        BLE_GATTS_CFG_ATTR_TAB_SIZE = 0xA1,
        /// <summary>Invalid configuration ID.</summary>
        BLE_CFG_INVALID = 0x00,
        /// <summary>First configuration ID.</summary>
        BLE_CFG_BASE = 0x01,
        /// <summary>Last configuration ID.</summary>
        BLE_CFG_LAST = 0x1F,
        /////////////////////////////////////////////////////////////////////////////////////////////////////////
        // @defgroup BLE_CONN_CONFIGS Connection Configurations
        // @brief Configurations for connections

        /// <summary>First Connection Configuration ID.</summary>
        BLE_CONN_CFG_BASE = 0x20,
        /// <summary>Last Connection Configuration ID.</summary>
        BLE_CONN_CFG_LAST = 0x3F,
        /////////////////////////////////////////////////////////////////////////////////////////////////////////
        // @defgroup BLE_GAP_CONFIGS GAP Configurations
        // @brief Configurations for GAP Module

        /// <summary>First GAP Configuration ID.</summary>
        BLE_GAP_CFG_BASE = 0x40,
        /// <summary>Last GAP Configuration ID.</summary>
        BLE_GAP_CFG_LAST = 0x5F,
        /////////////////////////////////////////////////////////////////////////////////////////////////////////
        // @defgroup GATT Generic ATTribute Configurations
        // @brief Configurations for GATT Module

        /// <summary>First GATT Configuration ID.</summary>
        BLE_GATT_CFG_BASE = 0x60,
        /// <summary>Last GATT Configuration ID.</summary>
        BLE_GATT_CFG_LAST = 0x7F,
        /////////////////////////////////////////////////////////////////////////////////////////////////////
        // @defgroup BLE_CONFIGS_GATTC GATT client configurations
        // @brief Configurations for GATT client module.

        /// <summary>First GATTC Configuration ID.</summary>
        BLE_GATTC_CFG_BASE = 0x80,
        /// <summary>Last GATTC Configuration ID.</summary>
        BLE_GATTC_CFG_LAST = 0x9F,
        /////////////////////////////////////////////////////////////////////////////////////////////////////
        // @defgroup BLE_CONFIGS_GATTS GATT server configurations
        // @brief Configuration for attribute table and service changed.

        /// <summary>First GATTS Configuration ID.</summary>
        BLE_GATTS_CFG_BASE = 0xA0,
        /// <summary>Last GATTS Configuration ID.</summary>
        BLE_GATTS_CFG_LAST = 0xBF,
        /////////////////////////////////////////////////////////////////////////////////////////////////////////
        // @defgroup L2CAP Configurations
        // @brief Configurations for L2CAP Module

        /// <summary>First L2CAP Configuration ID.</summary>
        BLE_L2CAP_CFG_BASE = 0xC0,
        /// <summary>Last L2CAP Configuration ID.</summary>
        BLE_L2CAP_CFG_LAST = 0xDF,
    }
}
