/*
 * Converts byte arrays to and from COBS form, where zeros are removed and each block starts with a
 * code byte giving the distance to the next zero. The range overloads append chunks to a caller's
 * list: code bytes and copied runs when encoding, copied runs and single zero bytes when decoding.
 * The array overloads then flatten those chunks into one array. Both range methods check their
 * bounds first and throw a plain Exception on bad input.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Talralor.DotNETLibrary.Communication.SerialConnection.Protocol.CFC
{
    public static class Cobs
    {
        public static byte[] Encode(byte[] src)
        {
            var dest = new List<byte[]>(MaxEncodedSize(src.Length));
            Encode(src, 0, src.Length, dest);
            dest.TrimExcess();
            return dest.SelectMany(a => a).ToArray();
        }
        public static void Encode(byte[] src, int from, int to, List<byte[]> dest)
        {
            CheckIndexValues(from, to, src);
            // partialCodeLimit is the code for the open block, which is 1 plus its nonzero byte
            // count. LastZeroIndex holds the start index of the open run, or -1 while that run is
            // empty.
            var partialCodeLimit = 1;
            var LastZeroIndex = -1;
            while (from < to)
            {
                var currentByte = src[from];
                // Example: for input 11 00 22, the zero emits 02 11 and the end emits 02 22,
                // giving 02 11 02 22.
                if (currentByte == 0)
                {
                    Write(partialCodeLimit, src, LastZeroIndex, dest, from - LastZeroIndex);
                    partialCodeLimit = 1;
                    LastZeroIndex = -1;
                }
                else
                {
                    if (LastZeroIndex < 0)
                    {
                        LastZeroIndex = from;
                    }

                    partialCodeLimit += 1;
                    // A run of 254 nonzero bytes fills a block, so it is written with code 255 and
                    // no implied zero.
                    if (partialCodeLimit == 255)
                    {
                        Write(partialCodeLimit, src, LastZeroIndex, dest, from - LastZeroIndex + 1);
                        partialCodeLimit = 1;
                        LastZeroIndex = -1;
                    }
                }

                from++;
            }

            // The open block is always flushed here, so an empty range yields the single byte 01,
            // and input ending in a full 254-byte run gets a trailing 01.
            Write(partialCodeLimit, src, LastZeroIndex, dest, from - LastZeroIndex);
        }

        /// <summary>
        /// When offset is negative the run is empty, so only the code byte is added and count is
        /// ignored.
        /// </summary>
        static void Write(int x, byte[] src, int offset, List<byte[]> dest, int count)
        {
            byte[] part = null;
            var reserved = new byte[1];
            part = reserved;
            part[0] = (byte)x;
            dest.Add(part);
            if (offset < 0)
            {
                return;
            }
            var part2 = new byte[count];
            part = part2;

            for (var i = 0; i < count; i++)
            {
                part[i] = src[offset + i];
            }
            dest.Add(part);
        }

        public static int MaxEncodedSize(int size)
        {
            // Adds one code byte per started 254-byte block, so 300 bytes give at most 302.
            return size + 1 + size / 254;
        }
        public static byte[] Decode(byte[] src)
        {
            var dest = new List<byte[]>(src.Length);
            Decode(src, 0, src.Length, dest);
            dest.TrimExcess();
            return dest.SelectMany(a => a).ToArray();
        }
        public static void Decode(byte[] src, int from, int to, List<byte[]> dest)
        {
            CheckIndexValues(from, to, src);
            while (from < to)
            {
                var code = src[from++] & 0xFF;
                if (code == 0)
                {
                    throw new Exception("Data may not contain zeros.");
                }
                var partLength = code - 1;
                var partLimit = from + partLength;
                // A block that claims more bytes than remain before to is rejected in the same
                // way.
                if (partLimit > to)
                {
                    throw new Exception("Data may not contain zeros.");
                }
                var part = new byte[partLength];
                for (var i = 0; i < partLength; i++)
                {
                    part[i] = src[from + i];
                }
                dest.Add(part);
                from += partLength;
                // Codes below 255 stand for a following zero, except in the last block, so 02 11
                // 02 22 decodes to 11 00 22.
                if (code < 255 && from < to)
                {
                    var reserved = new byte[1];
                    part = reserved;
                    part[0] = 0;
                    dest.Add(part);
                }
            }
        }
        static void CheckIndexValues(int from, int to, byte[] src)
        {
            // Requires 0 <= from <= to <= src.Length, and from equal to to is a valid empty range.
            if (from < 0 || from > to || to > src.Length)
            {
                throw new Exception($"Invalid range: {nameof(from)} {from}, {nameof(to)} {to}, length {src.Length}");
            }
        }
    }
}
