/*
 * Byte-order choice; LittleEndian comes first, so it is the default value.
 */
namespace Talralor.DotNETLibrary.Communication.Serial.Protocol
{
    public enum ByteOrder
    {
        LittleEndian,
        BigEndian
    }
}
