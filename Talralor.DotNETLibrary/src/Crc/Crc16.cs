/*
 * Computes 16-bit CRCs from a 256-entry table that the constructor builds from the polynomial.
 * Calculate runs Initialize, Update and Finalize on one Crc16Data. A caller can instead call
 * Update several times on the same Crc16Data for data arriving in pieces, then call Finalize once.
 * Reflected variants reuse the most-significant-bit-first table by bit-reversing each input byte,
 * and then the final register, rather than building a reflected table.
 */
namespace Talralor.DotNETLibrary.Crc
{
    using System;

    /// <summary>
    /// See <see href="http://www.nongnu.org/avr-libc/user-manual/group__util__crc.html#details"/>
    /// </summary>
    public class Crc16
    {
        private readonly ushort polynomial;
        private readonly ushort initialValue;
        private readonly ushort finalXorValue;
        private readonly bool inputReflected;
        private readonly bool resultReflected;
        /// <summary>
        /// Entry n is byte n pushed through eight polynomial steps, which lets Update advance the
        /// register a whole byte at a time.
        /// </summary>
        private readonly ushort[] crcTable;

        public ushort Polynomial => this.polynomial;

        public ushort InitialValue => this.initialValue;

        public ushort FinalXorValue => this.finalXorValue;

        public bool InputReflected => this.inputReflected;

        public bool ResultReflected => this.resultReflected;

        /// <summary>
        /// Returns the live array, not a copy, so writing into it changes every later result of
        /// this instance.
        /// </summary>
        public ushort[] CrcTable => this.crcTable;

        public Crc16(Crc16Algorithm algorithm)
        {
            switch (algorithm)
            {
                // Both labels share one parameter set, so they give identical results.
                case Crc16Algorithm.CcitZero:
                case Crc16Algorithm.XModem:
                {
                    this.polynomial = 4129;
                    this.initialValue = 0;
                    this.finalXorValue = 0;
                    this.inputReflected = false;
                    this.resultReflected = false;
                    break;
                }
                case Crc16Algorithm.CcittFalse:
                {
                    this.polynomial = 4129;
                    // 65535 sets all sixteen bits. With a zero start, leading zero bytes leave the
                    // register at zero; with this start they change it.
                    this.initialValue = 65535;
                    this.finalXorValue = 0;
                    this.inputReflected = false;
                    this.resultReflected = false;
                    break;
                }
                case Crc16Algorithm.Kermit:
                {
                    this.polynomial = 4129;
                    this.initialValue = 0;
                    this.finalXorValue = 0;
                    this.inputReflected = true;
                    this.resultReflected = true;
                    break;
                }
                case Crc16Algorithm.Modbus:
                {
                    this.polynomial = 32773;
                    this.initialValue = 65535;
                    this.finalXorValue = 0;
                    this.inputReflected = true;
                    this.resultReflected = true;
                    break;
                }
                case Crc16Algorithm.X25:
                {
                    this.polynomial = 4129;
                    this.initialValue = 65535;
                    this.finalXorValue = 65535;
                    this.inputReflected = true;
                    this.resultReflected = true;
                    break;
                }
                default:
                    // Any other value, such as an integer cast to the enum, throws before a table
                    // is built.
                    throw new NotSupportedException();
            }

            this.crcTable = CalculateTable(this.Polynomial);
        }

        /// <summary>
        /// Any values are accepted. Give the polynomial in most-significant-bit-first form even
        /// when reflection is requested, because the table is always built that way and reflection
        /// is applied to the data instead.
        /// </summary>
        public Crc16(ushort polynomial, ushort initialValue, ushort finalXorValue, bool inputReflected, bool resultReflected)
        {
            this.polynomial = polynomial;
            this.initialValue = initialValue;
            this.finalXorValue = finalXorValue;
            this.inputReflected = inputReflected;
            this.resultReflected = resultReflected;

            this.crcTable = CalculateTable(this.Polynomial);
        }

        /// <summary>
        /// A null array throws on data.Length. An empty array yields InitialValue after the
        /// reflection and final XOR.
        /// </summary>
        public ushort Calculate(byte[] data) => this.Calculate(data, 0, data.Length);

        /// <summary>
        /// offset and count are not checked. A range past the array throws inside Update, and a
        /// count of zero or less returns the finalized initial value.
        /// </summary>
        public ushort Calculate(byte[] data, int offset, int count)
        {
            Crc16Data crcData = this.Initialize();
            this.Update(crcData, data, offset, count);
            return this.Finalize(crcData);
        }

        public Crc16Data Initialize() => new Crc16Data(this.InitialValue);

        public void Update(Crc16Data crcData, byte[] data) => this.Update(crcData, data, 0, data.Length);

        /// <summary>
        /// The register carries over between calls, so Update over a and then over b gives the same
        /// state as one Update over a followed by b.
        /// </summary>
        public void Update(Crc16Data crcData, byte[] data, int offset, int count)
        {
            for (int i = 0; i < count; i++)
            {
                byte value = data[offset + i];
                if (this.InputReflected)
                {
                    value = ReflectByte(value);
                }
                // The top register byte XORed with the input byte selects the entry. For example,
                // register 0xFFFF and byte 0x31 give index 0xFF ^ 0x31 = 0xCE.
                byte index = (byte)((crcData.Value >> 8) ^ value);
                // The ushort cast drops the old top byte that was shifted past bit 15; the table
                // entry already carries its effect.
                crcData.Value = (ushort)((crcData.Value << 8) ^ this.CrcTable[index]);
            }
        }

        /// <summary>
        /// Mutates crcData, so calling Finalize twice on the same state reflects and XORs again and
        /// gives a different result.
        /// </summary>
        public ushort Finalize(Crc16Data crcData)
        {
            // Reflection comes before the final XOR, so FinalXorValue acts on the reflected
            // register.
            if (this.ResultReflected)
            {
                crcData.Value = ReflectUInt16(crcData.Value);
            }
            crcData.Value ^= this.FinalXorValue;
            return crcData.Value;
        }

        /// <summary>
        /// Each i starts in the top byte and is shifted eight times. For i = 1, seven shifts carry
        /// 0x0100 up to 0x8000, and the eighth shifts that bit out and XORs in the polynomial, so
        /// table[1] equals the polynomial and table[0] stays 0.
        /// </summary>
        public static ushort[] CalculateTable(ushort polynomial)
        {
            ushort[] table = new ushort[256];
            for (int i = 0; i < 256; i++)
            {
                ushort entry = (ushort)(i << 8);
                for (byte bit = 0; bit < 8; bit++)
                {
                    // 32768 is bit 15, the bit the coming shift drops; XORing in the polynomial
                    // accounts for that dropped top term.
                    if ((entry & 32768) != 0)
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

        private static ushort ReflectUInt16(ushort value)
        {
            ushort result = 0;
            for (int bit = 0; bit < 16; bit++)
            {
                if ((value & 1 << bit) != 0)
                {
                    result |= (ushort)(1 << (15 - bit));
                }
            }
            return result;
        }

        /// <summary>
        /// Bit i moves to bit 7 - i, so 0x31 (00110001) becomes 0x8C (10001100).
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
