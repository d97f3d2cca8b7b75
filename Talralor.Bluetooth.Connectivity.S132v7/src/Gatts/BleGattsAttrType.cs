namespace Talralor.Bluetooth.Connectivity.S132v7.Gatts
{
    /// <summary>
    /// Values 0 to 7 in declaration order; INVALID is the default 0.
    /// </summary>
    public enum BleGattsAttrType
    {
        BLE_GATTS_ATTR_TYPE_INVALID,
        BLE_GATTS_ATTR_TYPE_PRIM_SRVC_DECL,
        BLE_GATTS_ATTR_TYPE_SEC_SRVC_DECL,
        BLE_GATTS_ATTR_TYPE_INC_DECL,
        BLE_GATTS_ATTR_TYPE_CHAR_DECL,
        BLE_GATTS_ATTR_TYPE_CHAR_VAL,
        BLE_GATTS_ATTR_TYPE_DESC,
        BLE_GATTS_ATTR_TYPE_OTHER
    }
}
