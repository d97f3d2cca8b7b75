/*
 * Characteristic presentation format codes numbered 0 to 27 purely by position, from RFU to
 * STRUCT.
 */
namespace Talralor.Bluetooth.Connectivity.S132v5.Gatt
{
    public enum BleGattCpfFormat
    {
        BLE_GATT_CPF_FORMAT_RFU,
        BLE_GATT_CPF_FORMAT_BOOLEAN,
        BLE_GATT_CPF_FORMAT_2BIT,
        BLE_GATT_CPF_FORMAT_NIBBLE,
        /// <summary>
        /// Widths rise within each signedness. UINT8 is 4, and SINT8 is 12, eight places later,
        /// after the eight unsigned widths.
        /// </summary>
        BLE_GATT_CPF_FORMAT_UINT8,
        BLE_GATT_CPF_FORMAT_UINT12,
        BLE_GATT_CPF_FORMAT_UINT16,
        BLE_GATT_CPF_FORMAT_UINT24,
        BLE_GATT_CPF_FORMAT_UINT32,
        BLE_GATT_CPF_FORMAT_UINT48,
        BLE_GATT_CPF_FORMAT_UINT64,
        BLE_GATT_CPF_FORMAT_UINT128,
        BLE_GATT_CPF_FORMAT_SINT8,
        BLE_GATT_CPF_FORMAT_SINT12,
        BLE_GATT_CPF_FORMAT_SINT16,
        BLE_GATT_CPF_FORMAT_SINT24,
        BLE_GATT_CPF_FORMAT_SINT32,
        BLE_GATT_CPF_FORMAT_SINT48,
        BLE_GATT_CPF_FORMAT_SINT64,
        BLE_GATT_CPF_FORMAT_SINT128,
        /// <summary>
        /// No member has an explicit value, so adding or reordering one renumbers every later code;
        /// for example, UTF8S is 25 only while 25 members come before it.
        /// </summary>
        BLE_GATT_CPF_FORMAT_FLOAT32,
        BLE_GATT_CPF_FORMAT_FLOAT64,
        BLE_GATT_CPF_FORMAT_SFLOAT,
        BLE_GATT_CPF_FORMAT_FLOAT,
        BLE_GATT_CPF_FORMAT_DUINT16,
        BLE_GATT_CPF_FORMAT_UTF8S,
        BLE_GATT_CPF_FORMAT_UTF16S,
        BLE_GATT_CPF_FORMAT_STRUCT
    }
}
