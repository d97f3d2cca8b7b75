/*
 * GATT write operations valued by position, from INVALID at 0 to EXEC_WRITE_REQ at 5.
 */
namespace Talralor.Bluetooth.Connectivity.S132v5.Gatt
{
    public enum BleGattOp
    {
        BLE_GATT_OP_INVALID,
        BLE_GATT_OP_WRITE_REQ,
        BLE_GATT_OP_WRITE_CMD,
        BLE_GATT_OP_SIGN_WRITE_CMD,
        BLE_GATT_OP_PREP_WRITE_REQ,
        BLE_GATT_OP_EXEC_WRITE_REQ
    }
}
