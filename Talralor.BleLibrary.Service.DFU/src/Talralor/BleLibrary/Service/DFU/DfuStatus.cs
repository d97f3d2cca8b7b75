/*
 * The stages of a firmware update. Each stage has an explicit number, so its value stays fixed
 * even if members are reordered.
 */
namespace Talralor.BleLibrary.Service.DFU
{
    public enum DfuStatus
    {
        Idle = 0,
        ConnectingDevice = 1,
        ConnectDelay = 2,
        DiscoverServices = 3,
        PrepareService = 4,
        StartUpdate = 5,
        ReadDfuRevision = 6,
        InitializeUpdateParameters = 7,
        TransmitSoftdevice = 8,
        TransmitBootloader = 9,
        TransmitApplication = 10,
        ValidateFirmware = 11,
        ActivateImageAndReset = 12,
        TransmitInitialization = 13,
        TransmitBootloaderAndSoftdevice = 14
    }
}
