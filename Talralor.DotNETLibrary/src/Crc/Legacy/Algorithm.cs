/*
 * Older CRC variant names, grouped into one enum per checksum width.
 */
namespace Talralor.DotNETLibrary.Crc.Legacy
{
    public enum Crc16
    {
        Kermit,
        XModem
    }
    public enum Crc32
    {
        Koopman
    }
    public enum Crc8
    {
        DallasMaxim
    }
}
