/*
 * Signed image kinds; Bootloader is 2 here, not 1 as in Basic.
 */
namespace Talralor.BleLibrary.Service.DFU.Signed
{
    public enum DfuFirmwareImageType
    {
        Softdevice = 0x00,
        SoftdeviceAndBootloader = 0x01,
        Bootloader = 0x02,
        Application = 0x03
    }
}
