// Stand-in for the OTA library's failure causes (the library is not served). None marks success.
namespace Weltavia.OTA.Library
{
    public enum OtaFailure
    {
        None,
        FileTransfer,
        Interrupted,
        Cancelled
    }
}
