// Stand-in for the OTA library's firmware file (the library is not served): the image type and the
// image bytes a product update is given.
namespace Weltavia.OTA.Library
{
    public class OtaFile
    {
        public OtaFirmwareImageType ImageType { get; }

        public byte[] Data { get; }

        public OtaFile(OtaFirmwareImageType imageType, byte[] data)
        {
            ImageType = imageType;
            Data = data;
        }
    }
}
