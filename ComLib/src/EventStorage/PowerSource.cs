/*
 * Power source kinds, coded 0x00 to 0x02: main, battery and turbine.
 */
namespace ComLib.EventStorage
{
    public enum PowerSource
    {
        Main = 0x00,
        Battery = 0x01,
        Turbine = 0x02,
    }
}
