/*
 * Advertising packet types valued 0 to 3 by position, each with a shorter alias of equal value.
 */
namespace Talralor.Bluetooth.Connectivity.S132v5.Gap
{
    public enum BleGapAdvType
    {
        /// <summary>
        /// These values come only from the listed order, so moving a member changes the number that
        /// is stored or sent for it and for its alias.
        /// </summary>
        BLE_GAP_ADV_TYPE_ADV_IND,
        BLE_GAP_ADV_TYPE_ADV_DIRECT_IND,
        BLE_GAP_ADV_TYPE_ADV_SCAN_IND,
        BLE_GAP_ADV_TYPE_ADV_NONCONN_IND,

        // The spellings the adapter uses, equal-valued.
        ADV_IND = BLE_GAP_ADV_TYPE_ADV_IND,
        ADV_DIRECT_IND = BLE_GAP_ADV_TYPE_ADV_DIRECT_IND,
        ADV_SCAN_IND = BLE_GAP_ADV_TYPE_ADV_SCAN_IND,
        ADV_NONCONN_IND = BLE_GAP_ADV_TYPE_ADV_NONCONN_IND
    }
}
