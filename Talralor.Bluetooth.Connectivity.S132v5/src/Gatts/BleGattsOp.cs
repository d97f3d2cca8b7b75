/*
 * Server-side write operations valued by position; unlike BleGattOp, execute-write is split into
 * CANCEL (5) and NOW (6).
 */
namespace Talralor.Bluetooth.Connectivity.S132v5.Gatts
{
    public enum BleGattsOp
    {
        BLE_GATTS_OP_INVALID,
        BLE_GATTS_OP_WRITE_REQ,
        BLE_GATTS_OP_WRITE_CMD,
        BLE_GATTS_OP_SIGN_WRITE_CMD,
        BLE_GATTS_OP_PREP_WRITE_REQ,
        BLE_GATTS_OP_EXEC_WRITE_REQ_CANCEL,
        BLE_GATTS_OP_EXEC_WRITE_REQ_NOW
    }
}
