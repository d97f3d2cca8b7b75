/*
 * Two-state switch value, with Off as 0x00 and On as 0x01.
 */
namespace ComLib.DataPoint
{
    public enum OnOff
    {
        Off = 0x00,
        On = 0x01,
    }
}
