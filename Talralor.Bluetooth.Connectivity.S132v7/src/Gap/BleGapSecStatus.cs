namespace Talralor.Bluetooth.Connectivity.S132v7.Gap
{
    /// <summary>
    /// Two separate numeric blocks: 0 to 2, then 129 (0x81) upward.
    /// </summary>
    public enum BleGapSecStatus
    {
        BLE_GAP_SEC_STATUS_SUCCESS,
        BLE_GAP_SEC_STATUS_TIMEOUT = 1,
        BLE_GAP_SEC_STATUS_PDU_INVALID,
        /// <summary>
        /// The following members count up from 129, so X_TRANS_KEY_DISALLOWED is 142 (0x8E).
        /// Inserting a member here shifts every later code.
        /// </summary>
        BLE_GAP_SEC_STATUS_PASSKEY_ENTRY_FAILED = 129,
        BLE_GAP_SEC_STATUS_OOB_NOT_AVAILABLE,
        BLE_GAP_SEC_STATUS_AUTH_REQ,
        BLE_GAP_SEC_STATUS_CONFIRM_VALUE,
        BLE_GAP_SEC_STATUS_PAIRING_NOT_SUPP,
        BLE_GAP_SEC_STATUS_ENC_KEY_SIZE,
        BLE_GAP_SEC_STATUS_SMP_CMD_UNSUPPORTED,
        BLE_GAP_SEC_STATUS_UNSPECIFIED,
        BLE_GAP_SEC_STATUS_REPEATED_ATTEMPTS,
        BLE_GAP_SEC_STATUS_INVALID_PARAMS,
        BLE_GAP_SEC_STATUS_DHKEY_FAILURE,
        BLE_GAP_SEC_STATUS_NUM_COMP_FAILURE,
        BLE_GAP_SEC_STATUS_BR_EDR_IN_PROG,
        BLE_GAP_SEC_STATUS_X_TRANS_KEY_DISALLOWED
    }
}
