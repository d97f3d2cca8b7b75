namespace Talralor.Bluetooth.Connectivity.S132v5
{
    /// <summary>
    /// Firmware result codes grouped by base: general errors from 0x0000, SoftDevice manager from
    /// 0x1000, SoC from 0x2000, BLE from 0x3000 with GAP at +0x200, GATTC at +0x300 and GATTS at
    /// +0x400.
    /// </summary>
    public enum Result
    {
        /**
        * @brief Successful command
        */
        /// <summary>
        /// Successful command.
        /// </summary>
        NRF_SUCCESS = (0x0000 + 0),
        /**
         * @brief SVC handler is missing
         */
        /// <summary>
        /// SVC handler is missing.
        /// </summary>
        NRF_ERROR_SVC_HANDLER_MISSING = 0x0000 + 1,
        /**
         * @brief SoftDevice has not been enabled
         */
        /// <summary>
        /// SoftDevice has not been enabled.
        /// </summary>
        NRF_ERROR_SOFTDEVICE_NOT_ENABLED = 0x0000 + 2,
        /**
         * @brief Internal Error
         */
        /// <summary>
        /// Internal Error.
        /// </summary>
        NRF_ERROR_INTERNAL = 0x0000 + 3,
        /**
         * @brief No Memory for operation
         */
        /// <summary>
        /// No Memory for operation.
        /// </summary>
        NRF_ERROR_NO_MEM = 0x0000 + 4,
        /**
         * @brief Not found
         */
        /// <summary>
        /// Not found.
        /// </summary>
        NRF_ERROR_NOT_FOUND = 0x0000 + 5,
        /**
    * @brief Not supported
    */
        /// <summary>
        /// Not supported.
        /// </summary>
        NRF_ERROR_NOT_SUPPORTED = 0x0000 + 6,
        /**
         * @brief Invalid Parameter
         */
        /// <summary>
        /// Invalid Parameter.
        /// </summary>
        NRF_ERROR_INVALID_PARAM = 0x0000 + 7,
        /**
         * @brief Invalid state, operation disallowed in this state
         */
        /// <summary>
        /// Invalid state, operation disallowed in this state.
        /// </summary>
        NRF_ERROR_INVALID_STATE = 0x0000 + 8,
        /**
         * @brief Invalid Length
         */
        /// <summary>
        /// Invalid Length.
        /// </summary>
        NRF_ERROR_INVALID_LENGTH = 0x0000 + 9,
        /**
         * @brief Invalid Flags
         */
        /// <summary>
        /// Invalid Flags.
        /// </summary>
        NRF_ERROR_INVALID_FLAGS = 0x0000 + 10,
        /**
         * @brief Invalid Data
         */
        /// <summary>
        /// Invalid Data.
        /// </summary>
        NRF_ERROR_INVALID_DATA = 0x0000 + 11,
        /**
         * @brief Data size exceeds limit
         */
        /// <summary>
        /// Data size exceeds limit.
        /// </summary>
        NRF_ERROR_DATA_SIZE = 0x0000 + 12,
        /**
         * @brief Operation timed out
         */
        /// <summary>
        /// Operation timed out.
        /// </summary>
        NRF_ERROR_TIMEOUT = 0x0000 + 13,
        /**
         * @brief Null Pointer
         */
        /// <summary>
        /// Null Pointer.
        /// </summary>
        NRF_ERROR_NULL = 0x0000 + 14,
        /**
         * @brief Forbidden Operation
         */
        /// <summary>
        /// Forbidden Operation.
        /// </summary>
        NRF_ERROR_FORBIDDEN = 0x0000 + 15,
        /**
         * @brief Bad Memory Address
         */
        /// <summary>
        /// Bad Memory Address.
        /// </summary>
        NRF_ERROR_INVALID_ADDR = 0x0000 + 16,
        /**
         * @brief Busy
         */
        /// <summary>
        /// Busy.
        /// </summary>
        NRF_ERROR_BUSY = 0x0000 + 17,
        /**
         * @brief Maximum connection count exceeded.
         */
        /// <summary>
        /// Maximum connection count exceeded.
        /// </summary>
        NRF_ERROR_CONN_COUNT = 0x0000 + 18,
        /**
         * @brief Not enough resources for operation
         */
        /// <summary>
        /// Not enough resources for operation.
        /// </summary>
        NRF_ERROR_RESOURCES = 0x0000 + 19,

        /* From sdm.h*/
        /** SoftDevice Manager Error Base number */
        /** Unknown LFCLK source configured */
        NRF_ERROR_SDM_LFCLK_SOURCE_UNKNOWN = (0x1000 + 0),
        /** One (or more) of RTC0, TIMER0 or SWI0 has been incorrectly configured by application */
        NRF_ERROR_SDM_INCORRECT_INTERRUPT_CONFIGURATION = (0x1000 + 1),
        /** CLENR0 has been incorrectly configured by application */
        NRF_ERROR_SDM_INCORRECT_CLENR0 = (0x1000 + 2),

        /* From nrf_soc.h */
        /** SoC Error Base number */
        NRF_ERROR_SOC_MUTEX_ALREADY_TAKEN = (0x2000 + 0),
        /** The interrupt is not available as SWI because it is not part of the API. */
        NRF_ERROR_SOC_NVIC_INTERRUPT_NOT_AVAILABLE = (0x2000 + 1),
        /** At least one of the provided priorities is not allowed as it is reserved for the stack.*/
        NRF_ERROR_SOC_NVIC_INTERRUPT_PRIORITY_NOT_ALLOWED = (0x2000 + 2),
        /** sd_app_evt_wait returned without any pending event, as it should.*/
        NRF_ERROR_SOC_NVIC_SHOULD_NOT_RETURN = (0x2000 + 3),
        /// <summary>
        /// Power mode given to SD_POWER_MODE_SET was not recognized.
        /// </summary>
        NRF_ERROR_SOC_POWER_MODE_UNKNOWN = (0x2000 + 4),
        /// <summary>
        /// Power-failure threshold given to SD_POWER_POF_THRESHOLD_SET was not recognized.
        /// </summary>
        NRF_ERROR_SOC_POWER_POF_THRESHOLD_UNKNOWN = (0x2000 + 5),
        /** sd_power_system_off returned which it should not. */
        NRF_ERROR_SOC_POWER_OFF_SHOULD_NOT_RETURN = (0x2000 + 6),
        /// <summary>
        /// The random pool holds fewer bytes than were requested.
        /// </summary>
        NRF_ERROR_SOC_RAND_NOT_ENOUGH_VALUES = (0x2000 + 7),
        /// <summary>
        /// PPI channel number outside the allowed set.
        /// </summary>
        NRF_ERROR_SOC_PPI_INVALID_CHANNEL = (0x2000 + 8),
        /// <summary>
        /// PPI group number outside the allowed set.
        /// </summary>
        NRF_ERROR_SOC_PPI_INVALID_GROUP = (0x2000 + 9),

        /* From ble.h*/
        BLE_ERROR_NOT_ENABLED = (0x3000 + 1),
        /// <summary>
        /// Connection handle unknown, BLE_CONN_HANDLE_INVALID included.
        /// </summary>
        BLE_ERROR_INVALID_CONN_HANDLE = (0x3000 + 2),
        /// <summary>
        /// Attribute handle unknown, BLE_GATT_HANDLE_INVALID included.
        /// </summary>
        BLE_ERROR_INVALID_ATTR_HANDLE = (0x3000 + 3),
        /// <summary>
        /// The operation is not allowed in the current GAP role.
        /// </summary>
        BLE_ERROR_INVALID_ROLE = (0x3000 + 4),

        /** @defgroup BLE_ERRORS SoftDevice BLE specific error codes
        * @{
        */

        /**@defgroup BLE_ERROR_GAP SoftDevice BLE GAP specific error codes
        * @{
        */
        /** @brief UUID list mismatch.*/
        BLE_ERROR_GAP_UUID_LIST_MISMATCH = (0x3000 + 0x200),
        BLE_ERROR_GAP_DISCOVERABLE_WITH_WHITELIST = (0x3000 + 0x201), /**< Cannot start advertising in discoverable mode with whitelist.*/
        BLE_ERROR_GAP_INVALID_BLE_ADDR = (0x3000 + 0x202), /**< Invalid BLE address.*/
        BLE_ERROR_GAP_WHITELIST_IN_USE = (0x3000 + 0x203), /**< Whitelist in use.*/
        BLE_ERROR_GAP_DEVICE_IDENTITIES_IN_USE = (0x3000 + 0x204), /**< Device identities list is already in use.*/
        BLE_ERROR_GAP_DEVICE_IDENTITIES_DUPLICATE = (0x3000 + 0x205), /**< Duplicate identity in device identities list.*/
                                                                      /**@} */


        /**@defgroup BLE_ERROR_GATTC SoftDevice BLE GATTC specific error codes
        * @{
        */
        /** @brief Procedure not permitted.*/
        BLE_ERROR_GATTC_PROC_NOT_PERMITTED = (0x3000 + 0x300),
        /**@defgroup BLE_ERROR_GATTS SoftDevice BLE GATTS specific error codes
        * @{
        */
        BLE_ERROR_GATTS_INVALID_ATTR_TYPE = (0x3000 + 0x400), /**< Invalid attribute type for access operation.*/
        BLE_ERROR_GATTS_SYS_ATTR_MISSING = (0x3000 + 0x401), /**< System Attributes missing, use sd_ble_gatts_sys_attr_set to set or set flags to 0.*/

        /** @} */
    }
}
