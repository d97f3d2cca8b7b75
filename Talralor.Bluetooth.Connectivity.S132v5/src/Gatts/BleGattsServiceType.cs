/*
 * Service kind with explicit values: 0 is invalid, 1 is primary and 2 is secondary.
 */
namespace Talralor.Bluetooth.Connectivity.S132v5.Gatts
{
    public enum BleGattsServiceType
    {
        BLE_GATTS_SRVC_TYPE_INVALID = 0x00,
        BLE_GATTS_SRVC_TYPE_PRIMARY = 0x01,
        BLE_GATTS_SRVC_TYPE_SECONDARY = 0x02
    }
}
