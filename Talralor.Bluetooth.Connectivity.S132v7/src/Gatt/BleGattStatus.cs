namespace Talralor.Bluetooth.Connectivity.S132v7.Gatt
{
    /// <summary>
    /// Codes from 256 (0x100) upward put the attribute error code in the low byte. For example,
    /// INVALID_HANDLE is 257 (0x101) and carries code 0x01.
    /// </summary>
    public enum BleGattStatus
    {
        BLE_GATT_STATUS_SUCCESS,
        BLE_GATT_STATUS_UNKNOWN,
        /// <summary>
        /// Implicit members count up from here, so INSUF_RESOURCES is 273 (0x111) and
        /// RFU_RANGE1_BEGIN is 274 (0x112).
        /// </summary>
        BLE_GATT_STATUS_ATTERR_INVALID = 256,
        BLE_GATT_STATUS_ATTERR_INVALID_HANDLE,
        BLE_GATT_STATUS_ATTERR_READ_NOT_PERMITTED,
        BLE_GATT_STATUS_ATTERR_WRITE_NOT_PERMITTED,
        BLE_GATT_STATUS_ATTERR_INVALID_PDU,
        BLE_GATT_STATUS_ATTERR_INSUF_AUTHENTICATION,
        BLE_GATT_STATUS_ATTERR_REQUEST_NOT_SUPPORTED,
        BLE_GATT_STATUS_ATTERR_INVALID_OFFSET,
        BLE_GATT_STATUS_ATTERR_INSUF_AUTHORIZATION,
        BLE_GATT_STATUS_ATTERR_PREPARE_QUEUE_FULL,
        BLE_GATT_STATUS_ATTERR_ATTRIBUTE_NOT_FOUND,
        BLE_GATT_STATUS_ATTERR_ATTRIBUTE_NOT_LONG,
        BLE_GATT_STATUS_ATTERR_INSUF_ENC_KEY_SIZE,
        BLE_GATT_STATUS_ATTERR_INVALID_ATT_VAL_LENGTH,
        BLE_GATT_STATUS_ATTERR_UNLIKELY_ERROR,
        BLE_GATT_STATUS_ATTERR_INSUF_ENCRYPTION,
        BLE_GATT_STATUS_ATTERR_UNSUPPORTED_GROUP_TYPE,
        BLE_GATT_STATUS_ATTERR_INSUF_RESOURCES,
        BLE_GATT_STATUS_ATTERR_RFU_RANGE1_BEGIN,
        /// <summary>
        /// The ranges that follow are 384 to 415 (0x180 to 0x19F) for application errors, 416 to
        /// 479 and 480 to 508 reserved, then 509 to 511 (0x1FD to 0x1FF) for the last three codes.
        /// </summary>
        BLE_GATT_STATUS_ATTERR_RFU_RANGE1_END = 383,
        BLE_GATT_STATUS_ATTERR_APP_BEGIN,
        BLE_GATT_STATUS_ATTERR_APP_END = 415,
        BLE_GATT_STATUS_ATTERR_RFU_RANGE2_BEGIN,
        BLE_GATT_STATUS_ATTERR_RFU_RANGE2_END = 479,
        BLE_GATT_STATUS_ATTERR_RFU_RANGE3_BEGIN,
        BLE_GATT_STATUS_ATTERR_RFU_RANGE3_END = 508,
        /// <summary>
        /// Implicit value 509 (0x1FD), one above RFU_RANGE3_END; OUT_OF_RANGE reaches 511 (0x1FF).
        /// </summary>
        BLE_GATT_STATUS_ATTERR_CPS_CCCD_CONFIG_ERROR,
        BLE_GATT_STATUS_ATTERR_CPS_PROC_ALR_IN_PROG,
        BLE_GATT_STATUS_ATTERR_CPS_OUT_OF_RANGE,
        Success = BLE_GATT_STATUS_SUCCESS
    }
}
