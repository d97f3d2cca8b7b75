/*
 * Device series with explicit, non-contiguous integer values, so casting a raw number selects a
 * fixed member.
 */
namespace Home.Core.Models
{
    public enum WeltaviaDeviceSeries
    {
        GAM = 252, 
        Mera_Classic = 10, 
        Mera_Comfort = 11, 
        Tuma_Classic = 12, 
        Tuma_Comfort = 13, 
        Sela_Classic = 20, 
        Sela_Comfort = 21,
        NURS = 40,
        App = 999,
        Unknown = 1000
    }
}
