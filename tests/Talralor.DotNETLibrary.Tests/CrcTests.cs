using System.Text;
using Talralor.DotNETLibrary.Communication.Serial.Protocol;
using Talralor.DotNETLibrary.Crc;
using Xunit;

namespace Talralor.DotNETLibrary.Tests
{
    /// <summary>Check values of the named algorithms: the CRC of the ASCII text "123456789".</summary>
    public class CrcTests
    {
        private static readonly byte[] Check = Encoding.ASCII.GetBytes("123456789");

        [Theory]
        [InlineData(Crc8Algorithm.Standard, 0xF4)]
        [InlineData(Crc8Algorithm.Maxim, 0xA1)]
        public void Crc8_matches_the_check_value(Crc8Algorithm algorithm, int expected)
        {
            Assert.Equal(expected, new Crc.Crc8(algorithm).Calculate(Check));
        }

        [Theory]
        [InlineData(Crc16Algorithm.CcitZero, 0x31C3)]
        [InlineData(Crc16Algorithm.XModem, 0x31C3)]
        [InlineData(Crc16Algorithm.CcittFalse, 0x29B1)]
        [InlineData(Crc16Algorithm.Kermit, 0x2189)]
        [InlineData(Crc16Algorithm.Modbus, 0x4B37)]
        [InlineData(Crc16Algorithm.X25, 0x906E)]
        public void Crc16_matches_the_check_value(Crc16Algorithm algorithm, int expected)
        {
            Assert.Equal(expected, new Crc.Crc16(algorithm).Calculate(Check));
        }

        [Theory]
        [InlineData(Crc32Algorithm.Standard, 0xCBF43926)]
        [InlineData(Crc32Algorithm.BZip2, 0xFC891918)]
        [InlineData(Crc32Algorithm.C, 0xE3069283)]
        [InlineData(Crc32Algorithm.D, 0x87315576)]
        [InlineData(Crc32Algorithm.Mpeg2, 0x0376E6E7)]
        [InlineData(Crc32Algorithm.Posix, 0x765E7680)]
        [InlineData(Crc32Algorithm.Q, 0x3010BF7F)]
        [InlineData(Crc32Algorithm.JamCrc, 0x340BC6D9)]
        public void Crc32_matches_the_check_value(Crc32Algorithm algorithm, uint expected)
        {
            Assert.Equal(expected, new Crc.Crc32(algorithm).Calculate(Check));
        }

        [Fact]
        public void Custom_reflected_crc_applies_the_final_xor_after_the_reflection()
        {
            // CRC-8/ROHC, CRC-16/KERMIT and CRC-32/ISO-HDLC with the low bit of their final XOR value flipped.
            Assert.Equal(0xD1, new Crc.Crc8(0x07, 0xFF, 0x01, true, true).Calculate(Check));
            Assert.Equal(0x2188, new Crc.Crc16(0x1021, 0x0000, 0x0001, true, true).Calculate(Check));
            Assert.Equal(0xCBF43927u, new Crc.Crc32(0x04C11DB7, 0xFFFFFFFF, 0xFFFFFFFE, true, true).Calculate(Check));
        }

        [Fact]
        public void Crc_computed_in_pieces_equals_the_one_shot_value()
        {
            var crc = new Crc.Crc32(Crc32Algorithm.Standard);
            var data = crc.Initialize();
            crc.Update(data, Check, 0, 4);
            crc.Update(data, Check, 4, 5);
            Assert.Equal(0xCBF43926u, crc.Finalize(data));
        }

        [Fact]
        public void Crc_providers_write_the_value_in_the_chosen_byte_order()
        {
            Assert.Equal(new byte[] { 0xC3, 0x31 }, new Crc16Provider(Crc16Algorithm.XModem, ByteOrder.LittleEndian).Calculate(Check));
            Assert.Equal(new byte[] { 0x31, 0xC3 }, new Crc16Provider(Crc16Algorithm.XModem, ByteOrder.BigEndian).Calculate(Check));
            Assert.Equal(new byte[] { 0xCB, 0xF4, 0x39, 0x26 }, new Crc32Provider(Crc32Algorithm.Standard, ByteOrder.BigEndian).Calculate(Check));
            Assert.Equal(new byte[] { 0xA1 }, new Crc8Provider(Crc8Algorithm.Maxim).Calculate(Check));
        }
    }
}
