/*
 * Computes CRC bytes over an array or slice; CrcLength reports their count.
 */
namespace Talralor.DotNETLibrary.Communication.Serial.Protocol
{
    public interface ICrcProvider
    {
        int CrcLength { get; }

        byte[] Calculate(byte[] data);
        byte[] Calculate(byte[] data, int offset, int count);
    }
}
