/*
 * Computes 32-bit CRCs the same way as the 16-bit and 8-bit engines here. A table is built once
 * from the polynomial, a Crc32Data register advances one table lookup per byte, and reflection is
 * done by bit-reversing the input bytes and the final register. Calculate runs Initialize, Update
 * and Finalize in order. Calling Update several times before a single Finalize checksums data
 * supplied in pieces.
 */
namespace Talralor.DotNETLibrary.Crc
{
    using System;

    /// <summary>
    /// See <see href="http://www.nongnu.org/avr-libc/user-manual/group__util__crc.html#ga37b2f691ebbd917e36e41e96c0a5ef01"/>
    /// See <see href="http://reveng.sourceforge.net/crc-catalogue/17plus.htm"/>
    /// </summary>
    public class Crc32
    {
        private readonly uint polynomial;
        private readonly uint initialValue;
        private readonly uint finalXorValue;
        private readonly bool inputReflected;
        private readonly bool resultReflected;
        /// <summary>
        /// Entry n holds byte n, placed in the top eight bits, after eight polynomial steps.
        /// </summary>
        private readonly uint[] crcTable;

        public uint Polynomial => this.polynomial;

        public uint InitialValue => this.initialValue;

        public uint FinalXorValue => this.finalXorValue;

        public bool InputReflected => this.inputReflected;

        public bool ResultReflected => this.resultReflected;

        public uint[] CrcTable => this.crcTable;

        public Crc32(Crc32Algorithm algorithm)
        {
            switch (algorithm)
            {
                // Standard, BZip2, Mpeg2, Posix and JamCrc all use polynomial 79764919 and differ
                // only in start value, final XOR and reflection. JamCrc is Standard without the
                // final XOR, so its result is the bitwise NOT of Standard's; BZip2 relates to
                // Mpeg2 the same way.
                case Crc32Algorithm.Standard:
                {
                    this.polynomial = 79764919U;
                    this.initialValue = uint.MaxValue;
                    this.finalXorValue = uint.MaxValue;
                    this.inputReflected = true;
                    this.resultReflected = true;
                    break;
                }
                case Crc32Algorithm.BZip2:
                {
                    this.polynomial = 79764919U;
                    this.initialValue = uint.MaxValue;
                    this.finalXorValue = uint.MaxValue;
                    this.inputReflected = false;
                    this.resultReflected = false;
                    break;
                }
                case Crc32Algorithm.C:
                {
                    this.polynomial = 517762881U;
                    this.initialValue = uint.MaxValue;
                    this.finalXorValue = uint.MaxValue;
                    this.inputReflected = true;
                    this.resultReflected = true;
                    break;
                }
                case Crc32Algorithm.D:
                {
                    this.polynomial = 2821953579U;
                    this.initialValue = uint.MaxValue;
                    this.finalXorValue = uint.MaxValue;
                    this.inputReflected = true;
                    this.resultReflected = true;
                    break;
                }
                case Crc32Algorithm.Mpeg2:
                {
                    this.polynomial = 79764919U;
                    this.initialValue = uint.MaxValue;
                    this.finalXorValue = 0U;
                    this.inputReflected = false;
                    this.resultReflected = false;
                    break;
                }
                case Crc32Algorithm.Posix:
                {
                    this.polynomial = 79764919U;
                    // Posix starts at zero, so leading zero bytes do not change the register; only
                    // the final XOR makes an empty input give uint.MaxValue.
                    this.initialValue = 0U;
                    this.finalXorValue = uint.MaxValue;
                    this.inputReflected = false;
                    this.resultReflected = false;
                    break;
                }
                case Crc32Algorithm.Q:
                {
                    this.polynomial = 2168537515U;
                    this.initialValue = 0U;
                    this.finalXorValue = 0U;
                    this.inputReflected = false;
                    this.resultReflected = false;
                    break;
                }
                case Crc32Algorithm.JamCrc:
                {
                    this.polynomial = 79764919U;
                    this.initialValue = uint.MaxValue;
                    this.finalXorValue = 0U;
                    this.inputReflected = true;
                    this.resultReflected = true;
                    break;
                }
                default:
                    // Unlisted values, such as an integer cast to the enum, throw here before any
                    // table exists.
                    throw new NotSupportedException();
            }

            this.crcTable = CalculateTable(this.Polynomial);
        }

        /// <summary>
        /// Any values are accepted. Give the polynomial in most-significant-bit-first form, because
        /// reflection is applied to the data and not to the table.
        /// </summary>
        public Crc32(uint polynomial, uint initialValue, uint finalXorValue, bool inputReflected, bool resultReflected)
        {
            this.polynomial = polynomial;
            this.initialValue = initialValue;
            this.finalXorValue = finalXorValue;
            this.inputReflected = inputReflected;
            this.resultReflected = resultReflected;

            this.crcTable = CalculateTable(this.Polynomial);
        }

        /// <summary>
        /// A null array throws on data.Length; an empty array returns the initial value after any
        /// reflection and the final XOR.
        /// </summary>
        public uint Calculate(byte[] data) => this.Calculate(data, 0, data.Length);

        /// <summary>
        /// An out-of-range offset or count throws inside Update. A count of zero or less returns
        /// the finalized initial value.
        /// </summary>
        public uint Calculate(byte[] data, int offset, int count)
        {
            Crc32Data crcData = this.Initialize();
            this.Update(crcData, data, offset, count);
            return this.Finalize(crcData);
        }

        public Crc32Data Initialize() => new Crc32Data(this.InitialValue);

        public void Update(Crc32Data crcData, byte[] data) => this.Update(crcData, data, 0, data.Length);

        /// <summary>
        /// The register persists between calls, so feeding the same bytes in order, split at any
        /// points, gives the same result.
        /// </summary>
        public void Update(Crc32Data crcData, byte[] data, int offset, int count)
        {
            for (int i = 0; i < count; i++)
            {
                byte value = data[offset + i];
                if (this.InputReflected)
                {
                    value = ReflectByte(value);
                }
                // value << 24 is computed as int and is negative for bytes of 128 or more, but the
                // uint cast keeps the bit pattern. The >> 24 then leaves the top register byte XOR
                // the input byte as the index.
                byte index = (byte)((crcData.Value ^ (uint)(value << 24)) >> 24);
                // uint << 8 discards the old top byte without a cast; the table entry accounts for
                // it.
                crcData.Value = (crcData.Value << 8) ^ this.CrcTable[index];
            }
        }

        public uint Finalize(Crc32Data crcData)
        {
            // Reflection happens before the XOR, so FinalXorValue applies to the reflected
            // register.
            if (this.ResultReflected)
            {
                crcData.Value = ReflectUInt32(crcData.Value);
            }
            crcData.Value ^= this.FinalXorValue;
            return crcData.Value;
        }

        public static uint[] CalculateTable(uint polynomial)
        {
            uint[] table = new uint[256];
            for (int i = 0; i < 256; i++)
            {
                // i << 24 overflows int for i of 128 or more, yet the cast to uint yields the
                // intended bits.
                uint entry = (uint)(i << 24);
                for (byte bit = 0; bit < 8; bit++)
                {
                    // 2147483648U is bit 31, the bit the next shift drops.
                    if ((entry & 2147483648U) != 0U)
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

        private static uint ReflectUInt32(uint value)
        {
            uint result = 0U;
            for (int bit = 0; bit < 32; bit++)
            {
                // << binds tighter than &, and uint & int is evaluated as long. At bit 31 the mask
                // 1 << 31 is negative and sign-extends, but value's upper 32 bits are zero, so
                // only bit 31 is tested.
                if ((value & 1 << bit) != 0)
                {
                    result |= 1U << (31 - bit);
                }
            }
            return result;
        }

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
