/*
 * I/O capability codes valued 0 to 4 in the listed order, so NONE is 3 and KEYBOARD_DISPLAY is 4.
 */
namespace Talralor.Bluetooth.Connectivity.S132v5.Gap
{
    public enum BleGapIoCaps
    {
        BLE_GAP_IO_CAPS_DISPLAY_ONLY,
        BLE_GAP_IO_CAPS_DISPLAY_YESNO,
        BLE_GAP_IO_CAPS_KEYBOARD_ONLY,
        BLE_GAP_IO_CAPS_NONE,
        BLE_GAP_IO_CAPS_KEYBOARD_DISPLAY
    }
}
