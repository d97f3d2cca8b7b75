/*
 * Computes 8-bit CRCs from a 256-entry table that the constructor builds from the polynomial.
 * Because the register is a single byte, each Update step replaces it entirely with one table
 * entry. Initialize, Update and Finalize work on a Crc8Data and can be called separately to
 * checksum data in pieces; Calculate runs them in order.
 */
namespace Talralor.DotNETLibrary.Crc
{
    using System;

    /// <summary>
    /// See <see href="http://www.nongnu.org/avr-libc/user-manual/group__util__crc.html#gab27eaaef6d7fd096bd7d57bf3f9ba083"/>
    /// See <see href="http://reveng.sourceforge.net/crc-catalogue/1-15.htm#crc.cat-bits.8"/>
    /// </summary>
    public class Crc8
    {
        private readonly byte polynomial;
        private readonly byte initialValue;
        private readonly byte finalXorValue;
        private readonly bool inputReflected;
        private readonly bool resultReflected;
        /// <summary>
        /// Entry n is byte n after eight polynomial steps, which is exactly the register after
        /// processing input n from a zero register.
        /// </summary>
        private readonly byte[] crcTable;

        /// <summary>
        /// Gets the polynomial of the algorithm.
        /// </summary>
        public byte Polynomial => this.polynomial;

        /// <summary>
        /// Gets the initial value of the algorithm.
        /// </summary>
        public byte InitialValue => this.initialValue;

        public byte FinalXorValue => this.finalXorValue;

        public bool InputReflected => this.inputReflected;

        public bool ResultReflected => this.resultReflected;

        public byte[] CrcTable => this.crcTable;

        public Crc8(Crc8Algorithm algorithm)
        {
            switch (algorithm)
            {
                // Zero start and final XOR, unreflected: an empty input gives 0 and leading zero
                // bytes are ignored.
                case Crc8Algorithm.Standard:
                {
                    this.polynomial = 7;
                    this.initialValue = 0;
                    this.finalXorValue = 0;
                    this.inputReflected = false;
                    this.resultReflected = false;
                    break;
                }
                case Crc8Algorithm.Maxim:
                {
                    // 49 is given in most-significant-bit-first form; reflection of the input and
                    // the result is applied in Update and Finalize instead.
                    this.polynomial = 49;
                    this.initialValue = 0;
                    this.finalXorValue = 0;
                    this.inputReflected = true;
                    this.resultReflected = true;
                    break;
                }
                default:
                    // Any other value, such as a cast integer, throws before the table is built.
                    throw new NotSupportedException();
            }

            this.crcTable = CalculateTable(this.Polynomial);
        }

        /// <summary>
        /// Any values are accepted. The polynomial must be in most-significant-bit-first form even
        /// when reflection is requested.
        /// </summary>
        public Crc8(byte polynomial, byte initialValue, byte finalXorValue, bool inputReflected, bool resultReflected)
        {
            this.polynomial = polynomial;
            this.initialValue = initialValue;
            this.finalXorValue = finalXorValue;
            this.inputReflected = inputReflected;
            this.resultReflected = resultReflected;

            this.crcTable = CalculateTable(this.Polynomial);
        }

        /// <summary>
        /// A null array throws; an empty array returns InitialValue after the reflection and final
        /// XOR.
        /// </summary>
        public byte Calculate(byte[] data) => this.Calculate(data, 0, data.Length);

        /// <summary>
        /// offset and count are not checked. A range past the array throws inside Update, and a
        /// count of zero or less returns the finalized initial value.
        /// </summary>
        public byte Calculate(byte[] data, int offset, int count)
        {
            Crc8Data crcData = this.Initialize();
            this.Update(crcData, data, offset, count);
            return this.Finalize(crcData);
        }

        public Crc8Data Initialize() => new Crc8Data(this.InitialValue);

        public void Update(Crc8Data crcData, byte[] data) => this.Update(crcData, data, 0, data.Length);

        public void Update(Crc8Data crcData, byte[] data, int offset, int count)
        {
            for (int i = 0; i < count; i++)
            {
                byte value = data[offset + i];
                if (this.InputReflected)
                {
                    value = ReflectByte(value);
                }
                // The register is only eight bits, so XORing it with the input byte forms the
                // whole index and nothing is left over to shift. For example, register 0x12 and
                // byte 0x34 give index 0x26.
                byte index = (byte)(value ^ crcData.Value);
                crcData.Value = this.CrcTable[index];
            }
        }

        public byte Finalize(Crc8Data crcData)
        {
            if (this.ResultReflected)
            {
                // A one-byte register reuses ReflectByte, and the final XOR follows the
                // reflection.
                crcData.Value = ReflectByte(crcData.Value);
            }
            crcData.Value ^= this.FinalXorValue;
            return crcData.Value;
        }

        /// <summary>
        /// Unlike the wider tables, i starts in the low bits because the byte fills the whole
        /// register. For table[1], seven shifts move 1 up to 128, and the eighth shifts it out and
        /// XORs in the polynomial, so table[1] equals the polynomial.
        /// </summary>
        public static byte[] CalculateTable(byte polynomial)
        {
            byte[] table = new byte[256];
            for (int i = 0; i < 256; i++)
            {
                byte entry = (byte)i;
                for (byte bit = 0; bit < 8; bit++)
                {
                    if ((entry & 128) != 0)
                    {
                        entry <<= 1;
                        entry ^= polynomial;
                    }
                    else
                    {
                        entry <<= 1;
                    }
                }
                table[i] = entry;
            }
            return table;
        }

        /// <summary>
        /// Bit i moves to bit 7 - i, so 0x01 becomes 0x80.
        /// </summary>
        private static byte ReflectByte(byte value)
        {
            byte result = 0;
            for (int bit = 0; bit < 8; bit++)
            {
                if ((value & 1 << bit) != 0)
                {
                    result |= (byte)(1 << (7 - bit));
                }
            }
            return result;
        }
    }
}
