/*
 * Authorization request kind with explicit values: 0 is invalid, 1 is read and 2 is write.
 */
namespace Talralor.Bluetooth.Connectivity.S132v5.Gatts
{
    public enum BleGattsAuthorizeType
    {
        BLE_GATTS_AUTHORIZE_TYPE_INVALID = 0x00,
        BLE_GATTS_AUTHORIZE_TYPE_READ = 0x01,
        BLE_GATTS_AUTHORIZE_TYPE_WRITE = 0x02
    }
}
