/*
 * Converts between hexadecimal text and byte arrays. Parsing skips every non-hex character and
 * pairs the remaining digits in order. Formatting writes each byte as two uppercase digits, with
 * an optional separator between bytes. GetBytes and the two-argument TryGetBytes are thin wrappers
 * over the three-argument TryGetBytes.
 */
using System;
using System.Linq;
using System.Text;

namespace Talralor.DotNETLibrary.Utility
{
    public static class BinaryString
    {
        /// <summary>
        /// Determines the number of bytes that can be obtained from <paramref name="hexString"/>
        /// </summary>
        /// <param name="hexString">the string</param>
        /// <returns>the number of bytes</returns>
        /// <remarks>
        /// Returns only the numebr of full bytes. If the string contains an uneven number
        /// of hexadecimal digits, the result is the number of full bytes. E.g. 01F would 
        /// evaluate to 1. Non-hexadecimal characters are discarded.
        /// </remarks>
        public static int GetByteCount(string hexString)
        {
            int discarded = 0;
            // Only hex digits are counted, so "0x1F" counts 0, 1 and F, giving 3.
            for (int i = 0; i < hexString.Length; ++i)
            {
                if (IsHexDigit(hexString[i]))
                {
                    discarded++;
                }
            }
            // An odd leftover digit cannot form a byte, so 3 digits drop to 2 and the result is 1.
            if (discarded % 2 != 0)
            {
                --discarded;
            }
            return discarded / 2;
        }

        public static byte[] GetBytes(string hexString)
        {
            int discarded;
            return GetBytes(hexString, out discarded);
        }

        public static byte[] GetBytes(string hexString, out int discarded)
        {
            byte[] bytes;

            // TryGetBytes returns false only when a digit pair fails to parse, so non-hex
            // characters alone never lead to this exception.
            if (!TryGetBytes(hexString, out discarded, out bytes))
            {
                throw new FormatException("hex must be 1 or 2 characters in length");
            }
            return bytes;
        }

        public static bool TryGetBytes(string hexString, out byte[] bytes)
        {
            int discarded;
            return TryGetBytes(hexString, out discarded, out bytes);
        }

        public static bool TryGetBytes(string hexString, out int discarded, out byte[] bytes)
        {
            discarded = 0;
            // Each byte needs two characters, so half the input length is an upper bound on the
            // byte count; the array is trimmed at the end.
            bytes = new byte[hexString.Length / 2];
            char[] hex = new char[2];

            // b is true while a first digit waits in hex[0] for its partner; j is the next free
            // index in bytes.
            bool b = false;
            int j = 0;
            foreach (char c in hexString)
            {
                // Non-hex characters are counted and skipped without breaking a pending pair, so
                // "A B C" yields 0xAB with 3 discarded: two spaces and the unpaired C.
                if (!IsHexDigit(c))
                {
                    discarded++;
                }
                else
                {
                    if (!b)
                    {
                        hex[0] = c;
                        b = true;
                    }
                    else
                    {
                        hex[1] = c;
                        b = false;
                        // On failure the method returns at once, leaving bytes at its full
                        // allocated length with only the first j entries set.
                        if (!byte.TryParse(new string(hex), System.Globalization.NumberStyles.HexNumber, null, out bytes[j]))
                        {
                            return false;
                        }
                        j++;
                    }
                }
            }
            // A digit left without a partner counts as discarded.
            if (b)
            {
                discarded++;
            }
            if (j != bytes.Length)
            {
                // In the "A B C" example, 2 bytes are allocated but only 1 is filled, so the array
                // shrinks to 1.
                Array.Resize(ref bytes, j);
            }
            return true;
        }

        public static string ToString(byte[] buffer)
        {
            return ToString(buffer, 0, buffer.Length, String.Empty);
        }

        public static string ToString(byte[] buffer, int offset, int count)
        {
            return ToString(buffer, offset, count, String.Empty);
        }

        public static string ToString(byte[] buffer, int offset, int count, string separator)
        {
            // buffer.Length is only a capacity hint; offset plus count must stay within the
            // buffer, or the indexing below throws.
            var sb = new StringBuilder(buffer.Length);
            for (int i = 0; i < count; i++)
            {
                // The separator goes only between bytes, so {0x0A, 0xFF} with "-" gives "0A-FF".
                if (sb.Length > 0)
                {
                    sb.Append(separator);
                }
                sb.Append(buffer[offset + i].ToString("X2"));
            }
            return sb.ToString();
        }

        public static bool InHexFormat(string hexString)
        {
            // An empty string returns true, as there is no character to reject.
            bool hexFormat = true;

            foreach (char digit in hexString)
            {
                if (!IsHexDigit(digit))
                {
                    hexFormat = false;
                    break;
                }
            }
            return hexFormat;
        }

        public static bool IsHexDigit(char c)
        {
            // Upper-casing first lets lowercase a to f pass as well.
            c = Char.ToUpper(c);
            return (c >= 'A' && c <= 'F') || (c >= '0' && c <= '9');
        }
    }
}
