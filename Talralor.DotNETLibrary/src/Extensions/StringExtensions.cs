/*
 * Parses numbers and byte data from text. Each Try method trims the input and strips a leading
 * "0x" before handing the rest to a parser. The number parsers read hexadecimal after the prefix
 * and decimal without it. Each Parse method turns a false result into an ArgumentException.
 */
namespace Talralor.DotNETLibrary.Extensions
{
    using System;
    using System.Globalization;
    using Utility;

    public static class StringExtensions
    {
        /// <summary>
        /// " 0x1F " trims to "0x1F", and 1F parses as hexadecimal 31; "31" parses as decimal; a
        /// value above uint.MaxValue returns false. A null input throws from Trim.
        /// </summary>
        public static bool TryParseUInt32(this string input, out uint output)
        {
            output = 0;

            input = input.Trim();

            // The check is case-sensitive, so "0X1F" goes to the decimal branch and fails. "0x"
            // alone leaves an empty string, which also fails.
            if (input.StartsWith("0x"))
            {
                return uint.TryParse(input.Substring(2), NumberStyles.HexNumber,
                                     CultureInfo.DefaultThreadCurrentCulture, out output);
            }
            return uint.TryParse(input, out output);
        }

        public static bool TryParseUInt16(this string input, out ushort output)
        {
            output = 0;

            input = input.Trim();

            if (input.StartsWith("0x"))
            {
                return ushort.TryParse(input.Substring(2), NumberStyles.HexNumber,
                                       CultureInfo.DefaultThreadCurrentCulture, out output);
            }
            return ushort.TryParse(input, out output);
        }

        /// <summary>
        /// "0xFF" gives 255, while "0x100" and "256" return false rather than wrapping.
        /// </summary>
        public static bool TryParseByte(this string input, out byte output)
        {
            output = 0;

            input = input.Trim();

            if (input.StartsWith("0x"))
            {
                return byte.TryParse(input.Substring(2), NumberStyles.HexNumber,
                                     CultureInfo.DefaultThreadCurrentCulture, out output);
            }
            return byte.TryParse(input, out output);
        }

        /// <summary>
        /// The prefix is stripped either way, so "0x0102" and "0102" reach TryGetBytes as the same
        /// text. output starts null and then holds whatever TryGetBytes sets.
        /// </summary>
        public static bool TryParseData(this string input, out byte[] output)
        {
            output = null;

            input = input.Trim();

            if (input.StartsWith("0x"))
            {
                return BinaryString.TryGetBytes(input.Substring(2), out output);
            }
            return BinaryString.TryGetBytes(input, out output);
        }

        /// <summary>
        /// A failed parse throws ArgumentException with no message; a null input throws from Trim
        /// instead.
        /// </summary>
        public static uint ParseUInt32(this string input)
        {
            uint result;
            if (!input.TryParseUInt32(out result))
            {
                throw new ArgumentException();
            }

            return result;
        }

        public static ushort ParseUInt16(this string input)
        {
            ushort result;
            if (!input.TryParseUInt16(out result))
            {
                throw new ArgumentException();
            }

            return result;
        }

        public static byte ParseByte(this string input)
        {
            byte result;
            if (!input.TryParseByte(out result))
            {
                throw new ArgumentException();
            }

            return result;
        }

        public static byte[] ParseData(this string input)
        {
            byte[] result;
            if (!input.TryParseData(out result))
            {
                throw new ArgumentException();
            }

            return result;
        }
    }
}
