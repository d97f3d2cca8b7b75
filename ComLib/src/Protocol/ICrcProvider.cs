/*
 * Computes a CRC of CrcLength bytes over a whole array or over a range of it.
 */
namespace ComLib.Protocol
{
    public interface ICrcProvider
    {
        int CrcLength { get; }

        byte[] Calculate(byte[] data);
        byte[] Calculate(byte[] data, int offset, int count);
    }
}
