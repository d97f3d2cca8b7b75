// Stand-in for the OTA library's update states (the library is not served).
namespace Weltavia.OTA.Library
{
    public enum OtaStatus
    {
        Uploading
    }
}
