/*
 * Value location codes with explicit values: 0 is invalid, 1 is STACK and 2 is USER.
 */
namespace Talralor.Bluetooth.Connectivity.S132v5.Gatts
{
    public enum BleGattsVloc
    {
        BLE_GATTS_VLOC_INVALID = 0x00,
        BLE_GATTS_VLOC_STACK = 0x01,
        BLE_GATTS_VLOC_USER = 0x02
    }
}
