/*
 * Choice among six CRC-16 variants, each a named parameter set.
 */
namespace ComLib.Protocol
{
    public enum Crc16Algorithm
    {
        CcitZero,
        CcittFalse,
        Kermit,
        Modbus,
        X25,
        XModem
    }
}
