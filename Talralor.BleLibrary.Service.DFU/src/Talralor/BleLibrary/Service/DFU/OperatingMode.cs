/*
 * Distinguishes application mode, bootloader mode, or no mode.
 */
namespace Talralor.BleLibrary.Service.DFU
{
    public enum OperatingMode
    {
        None,
        Application,
        Bootloader
    }
}
