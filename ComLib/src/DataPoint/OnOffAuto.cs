/*
 * Three-state switch value, adding Auto (0x02) to the Off and On codes.
 */
namespace ComLib.DataPoint
{
    public enum OnOffAuto
    {
        Off = 0x00,
        On = 0x01,
        Auto = 0x02,
    }
}
