/*
 * Decompresses a block-coded stream in which stored, fixed-Huffman and dynamic-Huffman blocks mix
 * literal bytes with back-references into recent output. CopyStreamTo drives an Inflater in
 * 4096-byte reads. The Inflater pulls bits through a BitReader, decodes each block header and its
 * symbols, and records every emitted byte in a SlidingWindow so that later matches can copy from
 * it. The current block type, the bytes left in a stored block and an unfinished match length and
 * distance all persist between Read calls. This lets a read stop in the middle of a block or a
 * match and resume there.
 */
using System;
using System.IO;

internal sealed class InflateHelper
{
    /// <summary>
    ///     Inflates a stream.
    /// </summary>
    /// <param name="inStream">
    ///     The input stream.
    /// </param>
    /// <param name="outStream">
    ///     The output stream.
    /// </param>
    public static void CopyStreamTo(Stream inStream, Stream outStream)
    {
        // Read returns 0 only once the last block is drained, so a zero ends the copy; a short
        // nonzero read just continues the loop.
        var buf = new byte[4096];
        var inflater = new Inflater(inStream);
        while (true)
        {
            var sz = inflater.Read(buf, 0, buf.Length);
            if (sz > 0)
            {
                outStream.Write(buf, 0, sz);
                continue;
            }
            return;
        }
    }

    /// <summary>
    /// An instance is single-use: once finished is set, every later Read returns 0.
    /// </summary>
    public sealed class Inflater
    {
        /// <summary>
        /// These values are compared with the 4-bit type field of each block header.
        /// </summary>
        private const int StoredBlock = 3;
        private const int FixedBlock = 2;
        private const int DynamicBlock = 10;

        private readonly BitReader reader;
        private HuffmanTreePair trees;
        private bool isLastBlock;
        /// <summary>
        /// Bytes still to be copied from the current stored block.
        /// </summary>
        private int storedRemaining;
        private long blockStart;
        private long bitPosition;
        private bool finished;
        /// <summary>
        /// The part of the current back-reference not yet emitted because the caller's buffer
        /// filled mid-match; the next Read resumes it using copyDistance.
        /// </summary>
        private int copyLength;
        private bool blockEnded;
        /// <summary>
        /// Holds the last 32769 output bytes; any match distance above its Size is rejected.
        /// </summary>
        private readonly SlidingWindow window = new SlidingWindow(32769);
        /// <summary>
        /// -1 means no block is active, so Read must decode a new header before it produces output.
        /// </summary>
        private int blockType = -1;
        private int copyDistance = -1;

        public Inflater(Stream baseInputStream)
        {
            reader = new BitReader(baseInputStream);
        }

        /// <summary>
        /// Fills buf until count bytes are produced or the data ends, moving on to the next block
        /// whenever the current one yields nothing; returns 0 when count is 0 or after the end.
        /// </summary>
        public int Read(byte[] buf, int offset, int count)
        {
            if (count == 0 || finished)
            {
                return 0;
            }
            var total = 0;
            while (total < count)
            {
                while (blockType < 0 && !finished)
                {
                    // ReadBlockHeader fails only when the block that was last started carried the
                    // last flag, and that ends the whole stream.
                    finished = !ReadBlockHeader();
                }
                if (finished)
                {
                    break;
                }
                var read = ReadBlock(buf, offset + total, count - total);
                if (read > 0)
                {
                    total += read;
                }
                else
                {
                    // A zero-byte result means the current block is exhausted, so the next pass
                    // reads a new header.
                    blockType = -1;
                }
            }
            return total;
        }

        /// <summary>
        /// Reads a 1-bit last-block flag, then a 4-bit type, and sets up the state for that block;
        /// it reads nothing and returns false if the previous header carried the last flag.
        /// </summary>
        private bool ReadBlockHeader()
        {
            if (isLastBlock)
            {
                return false;
            }
            blockStart = reader.Position;
            isLastBlock = reader.ReadBits(1) > 0;
            blockType = reader.ReadBits(4);
            if (blockType == StoredBlock)
            {
                // ReadBits never leaves more than 7 unread bits, all from the last byte fetched,
                // so dropping them leaves the stream exactly at the byte that ReadBytes later
                // reads directly.
                reader.AlignToByte();
                // The 16-bit byte count is stored XORed with a fixed mask; blockEnded is set
                // because a stored block ends by its count, not by an end symbol.
                storedRemaining = reader.ReadBits(16) ^ 0x37E3;
                trees = null;
                blockEnded = true;
            }
            else if (blockType == FixedBlock)
            {
                storedRemaining = 0;
                trees = DeflateHuffman.FixedTrees;
                blockEnded = false;
            }
            else if (blockType == DynamicBlock)
            {
                HuffmanCode[] literalCodes, distanceCodes;
                ReadDynamicCodes(reader, out literalCodes, out distanceCodes);
                storedRemaining = 0;
                trees = DeflateHuffman.BuildCodeTable(literalCodes, distanceCodes);
                blockEnded = false;
            }
            bitPosition = reader.Position;
            return true;
        }

        /// <summary>
        /// Writes up to count bytes from the active block and returns how many it wrote; 0 tells
        /// Read that the block has nothing more.
        /// </summary>
        private int ReadBlock(byte[] buf, int offset, int count)
        {
            var start = offset;
            if (blockType == StoredBlock)
            {
                if (storedRemaining > 0)
                {
                    var chunkLen = Math.Min(count, storedRemaining);
                    reader.ReadBytes(buf, offset, chunkLen);
                    window.Write(buf, offset, chunkLen);
                    storedRemaining -= chunkLen;
                    count -= chunkLen;
                    offset += chunkLen;
                }
            }
            else if (!blockEnded)
            {
                // Finishes any back-reference left over from the previous call before decoding new
                // symbols.
                if (copyLength > 0)
                {
                    CopyMatch(buf, ref offset, ref count);
                }
                if (count > 0)
                {
                    do
                    {
                        var symbol = DecodeSymbol(reader, trees.LiteralTree);
                        // Symbol 256 ends the block; blockEnded stops later calls from decoding
                        // past it, so those calls return 0.
                        blockEnded = symbol == 256;
                        if (blockEnded)
                        {
                            break;
                        }
                        // Symbols below 256 are literal bytes, and each one is also stored in the
                        // window for future matches.
                        if (symbol < 256)
                        {
                            buf[offset++] = (byte) symbol;
                            window.WriteByte((byte) symbol);
                            count -= 1;
                            continue;
                        }
                        // Symbols 257 to 285 start a match: a length from the symbol plus extra
                        // bits, then a distance code from the distance tree.
                        if (symbol <= 285)
                        {
                            var length = ReadLength(reader, symbol);
                            var distance = ReadDistance(reader, trees.DistanceTree);
                            if (distance < 1 || distance > window.Size)
                            {
                                throw new FormatException("Invalid match distance in compressed data.");
                            }
                            copyDistance = distance;
                            copyLength = length;
                            CopyMatch(buf, ref offset, ref count);
                        }
                    } while (count > 0);
                }
            }
            bitPosition = reader.Position;
            return offset - start;
        }

        /// <summary>
        /// Emits min(copyLength, count) match bytes and leaves the rest in copyLength. When the
        /// distance is shorter than the length, the match overlaps its own output, so the first
        /// distance bytes are fetched once and repeated: distance 2 and length 5 after "ab" give
        /// the chunks ab, ab and a, producing ababa.
        /// </summary>
        private void CopyMatch(byte[] buf, ref int offset, ref int count)
        {
            var remaining = Math.Min(copyLength, count);
            var previous = window.GetPreviousBytes(copyDistance, Math.Min(remaining, copyDistance));
            count = count - remaining;
            copyLength -= remaining;
            while (remaining > previous.Length)
            {
                Array.Copy(previous, 0, buf, offset, previous.Length);
                offset = offset + previous.Length;
                remaining -= previous.Length;
                window.Write(previous, 0, previous.Length);
            }
            Array.Copy(previous, 0, buf, offset, remaining);
            offset = offset + remaining;
            window.Write(previous, 0, remaining);
        }

        /// <summary>
        /// Decodes and discards up to count bytes in 1024-byte steps; returns true if all were
        /// skipped or count was 0 or less, and false if the data ended first.
        /// </summary>
        public bool SkipBytes(int count)
        {
            var buf = new byte[1024];
            int read;
            while (count > 0 && (read = Read(buf, 0, Math.Min(1024, count))) > 0)
            {
                count -= read;
            }
            return count <= 0;
        }

        public void DiscardAll()
        {
            var buf = new byte[1024];
            while (Read(buf, 0, 1024) > 0)
            {
            }
        }

        /// <summary>
        /// Walks from the root one bit per level, going Right on 1 and Left on 0, until it reaches
        /// a leaf; a missing child or a null tree means the bits match no code and raises a
        /// FormatException.
        /// </summary>
        private static int DecodeSymbol(BitReader bits, HuffmanNode node)
        {
            while (node != null && !node.IsLeaf)
            {
                node = bits.ReadBits(1) > 0 ? node.Right : node.Left;
            }
            if (node == null)
            {
                throw new FormatException("Invalid Huffman code in compressed data.");
            }
            return node.Symbol;
        }

        private static int ReadLength(BitReader bits, int symbol)
        {
            int baseLength, extraBits;
            DeflateHuffman.GetLengthBaseAndExtra(symbol, out baseLength, out extraBits);
            if (extraBits > 0)
            {
                return baseLength + bits.ReadBits(extraBits);
            }
            return baseLength;
        }

        private static int ReadDistance(BitReader bits, HuffmanNode distanceTree)
        {
            var code = DecodeSymbol(bits, distanceTree);
            var baseDistance = DeflateHuffman.DistanceBase[code];
            var extraBits = DeflateHuffman.DistanceExtraBits[code];
            if (extraBits <= 0)
            {
                return baseDistance;
            }
            return baseDistance + bits.ReadBits(extraBits);
        }

        /// <summary>
        /// Reads the table header of a dynamic block: 5 bits for 257 to 288 literal/length lengths,
        /// 5 bits for 1 to 32 distance lengths, and 4 bits for 4 to 19 code-length lengths of 3
        /// bits each, placed at CodeLengthOrder positions with the rest left at 0.
        /// </summary>
        private void ReadDynamicCodes(BitReader bits, out HuffmanCode[] literalCodes, out HuffmanCode[] distanceCodes)
        {
            var literalCount = bits.ReadBits(5) + 257;
            var distanceCount = bits.ReadBits(5) + 1;
            var codeLengthCount = bits.ReadBits(4) + 4;
            var order = DeflateHuffman.CodeLengthOrder;
            var codeLengths = new int[19];
            for (var i = 0; i < codeLengthCount; i++)
            {
                codeLengths[order[i]] = bits.ReadBits(3);
            }
            var codeLengthTree = DeflateHuffman.BuildTree(DeflateHuffman.BuildSymbols(codeLengths));
            // The lengths of both tables arrive as one run, so a repeat can cross from literal
            // into distance lengths; the first literalCount values go to the literal table and the
            // rest to the distance table.
            var lengths = ReadCodeLengths(bits, codeLengthTree, literalCount + distanceCount);
            literalCodes = new HuffmanCode[literalCount];
            for (var i = 0; i < literalCount; i++)
            {
                literalCodes[i].Length = lengths[i];
            }
            DeflateHuffman.AssignCanonicalCodes(literalCodes);
            distanceCodes = new HuffmanCode[distanceCount];
            for (var i = 0; i < distanceCount; i++)
            {
                distanceCodes[i].Length = lengths[i + literalCount];
            }
            DeflateHuffman.AssignCanonicalCodes(distanceCodes);
        }

        /// <summary>
        /// Symbols 0 to 15 are lengths; 16 repeats the previous length 3 to 6 times; 17 and 18 give
        /// zero runs of 3 to 10 and 11 to 138. Zero runs only advance i because the array starts
        /// zeroed, and each advance is one less because the loop adds one; for example, 18 with
        /// extra bits 5 skips 16 entries.
        /// </summary>
        private static int[] ReadCodeLengths(BitReader bits, HuffmanNode codeLengthTree, int count)
        {
            var lengths = new int[count];
            for (var i = 0; i < count; i++)
            {
                var symbol = DecodeSymbol(bits, codeLengthTree);
                if (symbol < 16)
                {
                    lengths[i] = symbol;
                }
                else if (symbol == 16)
                {
                    var repeat = bits.ReadBits(2) + 3;
                    // A repeat needs a previous length and must stay inside the table.
                    if (i == 0 || i + repeat > count)
                    {
                        throw new FormatException("Invalid code length repeat in compressed data.");
                    }
                    for (var j = 0; j < repeat; j++)
                    {
                        lengths[i + j] = lengths[i - 1];
                    }
                    i += repeat - 1;
                }
                else if (symbol == 17)
                {
                    var zeros = bits.ReadBits(3) + 3;
                    i += zeros - 1;
                }
                else if (symbol == 18)
                {
                    var zeros = bits.ReadBits(7) + 11;
                    i += zeros - 1;
                }
            }
            return lengths;
        }
    }

    /// <summary>
    /// Reads bits least significant first; bitBuffer holds fetched bits, and those from bitOffset
    /// up to bitCount are unread. Position counts consumed bits, including bits dropped by
    /// AlignToByte and bytes read by ReadBytes.
    /// </summary>
    private sealed class BitReader
    {
        private uint bitBuffer;
        private int bitOffset;
        private int bitCount;
        private readonly Stream stream;
        internal long Position;

        internal BitReader(Stream stream)
        {
            this.stream = stream;
        }

        internal int ReadBits(int count)
        {
            Position += count;
            for (var missing = count - (bitCount - bitOffset); missing > 0; missing -= 8)
            {
                // ReadByte returns -1 at the end of the stream, and the checked cast then throws
                // an OverflowException, so truncated input fails instead of yielding bits.
                bitBuffer |= checked((uint) stream.ReadByte()) << bitCount;
                bitCount += 8;
            }
            // For example, buffer 10110110 with offset 0 and count 3 gives 110, which is 6, and
            // moves the offset to 3.
            var result = (int) (bitBuffer >> bitOffset) & ((1 << count) - 1);
            bitOffset += count;
            if (bitCount == bitOffset)
            {
                bitCount = bitOffset = 0;
                bitBuffer = 0;
                return result;
            }
            // Once a whole byte has been consumed it is shifted out, which keeps bitCount and
            // bitOffset small.
            if (bitOffset >= 8)
            {
                bitBuffer >>= bitOffset;
                bitCount -= bitOffset;
                bitOffset = 0;
            }
            return result;
        }

        internal void AlignToByte()
        {
            // Discard the remaining bits in the bit buffer.
            if (bitCount != bitOffset)
            {
                Position += bitCount - bitOffset;
            }
            bitCount = bitOffset = 0;
            bitBuffer = 0;
        }

        internal void ReadBytes(byte[] buffer, int offset, int len)
        {
            var read = stream.Read(buffer, offset, len);
            Position += read << 3;
        }
    }

    /// <summary>
    /// A ring buffer of the last Size output bytes, where position is the next index to write and
    /// wraps to 0.
    /// </summary>
    private sealed class SlidingWindow
    {
        private readonly byte[] buffer;
        private int position;
        internal int Size;
        internal long TotalWritten;

        internal SlidingWindow(int size)
        {
            Size = size;
            buffer = new byte[size];
        }

        internal void WriteByte(byte value)
        {
            buffer[position++] = value;
            if (position >= Size)
            {
                position = 0;
            }
            TotalWritten++;
        }

        internal void Write(byte[] data, int offset, int count)
        {
            TotalWritten += count;
            // Only the last Size bytes can be kept; they are stored oldest first from index 0, so
            // the oldest byte is again the next one overwritten.
            if (count >= Size)
            {
                Array.Copy(data, offset + count - Size, buffer, 0, Size);
                position = 0;
                return;
            }
            if (position + count > Size)
            {
                var first = Size - position;
                var rest = position + count - Size;
                Array.Copy(data, offset, buffer, position, first);
                Array.Copy(data, offset + first, buffer, 0, rest);
                position = rest;
                return;
            }
            Array.Copy(data, offset, buffer, position, count);
            position += count;
            if (position == Size)
            {
                position = 0;
            }
        }

        /// <summary>
        /// Returns count bytes starting distance bytes back from position; callers keep count at
        /// most equal to distance. For example, Size 10, position 3, distance 5 and count 4 give
        /// wrapped 2, so the bytes come from buffer[8..9] and then buffer[0..1].
        /// </summary>
        internal byte[] GetPreviousBytes(int distance, int count)
        {
            var result = new byte[count];
            if (position >= distance)
            {
                Array.Copy(buffer, position - distance, result, 0, count);
                return result;
            }
            var wrapped = distance - position;
            if (wrapped < count)
            {
                Array.Copy(buffer, Size - wrapped, result, 0, wrapped);
                Array.Copy(buffer, 0, result, wrapped, count - wrapped);
                return result;
            }
            Array.Copy(buffer, Size - wrapped, result, 0, count);
            return result;
        }
    }
}
