/*
 * Firmware image kinds for the basic variant, coded 0 to 2.
 */
namespace Talralor.BleLibrary.Service.DFU.Basic
{
    public enum DfuFirmwareImageType
    {
        Softdevice = 0x00,
        Bootloader = 0x01,
        Application = 0x02
    }
}
