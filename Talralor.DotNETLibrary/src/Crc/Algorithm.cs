namespace Talralor.DotNETLibrary.Crc
{
    /// <summary>
    /// Named 16-bit CRC parameter sets to choose between.
    /// </summary>
    public enum Crc16Algorithm
    {
        CcitZero,
        /// <summary>
        /// IBM 3740 aka (0xFFFF CCITT)
        /// </summary>
        CcittFalse,
        Kermit,
        Modbus,
        X25,
        XModem
    }

    /// <summary>
    /// Named 32-bit CRC parameter sets.
    /// </summary>
    public enum Crc32Algorithm
    {
        /// <summary>
        /// IEEE 802.3 (Ethernet FCS and others) Algorithm (Can be checked with https://crccalc.com)
        /// </summary>
        Standard,
        BZip2,
        C,
        D,
        Mpeg2,
        Posix,
        Q,
        JamCrc
    }

    /// <summary>
    /// Named 8-bit CRC parameter sets.
    /// </summary>
    public enum Crc8Algorithm
    {
        Standard,
        Maxim
    }
}
