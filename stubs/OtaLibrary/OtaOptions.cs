// Stand-in for the OTA library's update options (the library is not served): its callers set none.
namespace Weltavia.OTA.Library
{
    public class OtaOptions
    {
    }
}
