/*
 * Adapts a 16-bit CRC calculator to the CRC provider interface and returns each checksum as a
 * two-byte array in the configured byte order. It can be built from a named algorithm or from
 * explicit polynomial, initial value, final XOR and reflection settings. CrcLength is two either
 * way.
 */
using Talralor.DotNETLibrary.Utility;

namespace ComLib.Protocol
{
    public class Crc16Provider : ICrcProvider
    {
        public ByteOrder ByteOrder { get; }
        public int CrcLength { get; }

        private Crc16 crc;
        
        public Crc16Provider(Crc16Algorithm algorithm, ByteOrder byteOrder)
        {
            CrcLength = 2;
            ByteOrder = byteOrder;

            crc = new Crc16(algorithm);
        }

        public Crc16Provider(ushort polynomial, ushort initialValue, ushort finalXorValue, bool inputReflected, bool resultReflected, ByteOrder byteOrder)
        {
            CrcLength = 2;
            ByteOrder = byteOrder;

            crc = new Crc16(polynomial, initialValue, finalXorValue, inputReflected, resultReflected);
        }

        public byte[] Calculate(byte[] data)
        {
            return Calculate(data, 0, data.Length);
        }

        public byte[] Calculate(byte[] data, int offset, int count)
        {
            var buffer = new byte[CrcLength];
            var result = crc.Calculate(data, offset, count);

            // For example, a CRC of 0x1234 becomes { 0x34, 0x12 } in little-endian order and {
            // 0x12, 0x34 } in big-endian order.
            if (ByteOrder == ByteOrder.LittleEndian)
            {
                BufferAccess.WriteUInt16LittleEndian(result, buffer, 0);
            }
            else
            {
                BufferAccess.WriteUInt16BigEndian(result, buffer, 0);
            }

            return buffer;
        }
    }
}
