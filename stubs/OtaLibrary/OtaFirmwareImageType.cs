// Stand-in for the OTA library's firmware image types (the library is not served).
namespace Weltavia.OTA.Library
{
    public enum OtaFirmwareImageType
    {
        DfuImage
    }
}
