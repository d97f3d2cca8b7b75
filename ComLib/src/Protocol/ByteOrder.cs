/*
 * Byte order choice between little endian and big endian.
 */
namespace ComLib.Protocol
{
    public enum ByteOrder
    {
        LittleEndian,
        BigEndian
    }
}
