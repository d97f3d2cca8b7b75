/*
 * Inflates a compressed bit stream into a destination stream. The static bect pumps output from an
 * xwtb instance in fixed-size chunks. xwtb pulls bits through BitReader, reads a header for each
 * block, and handles three block kinds: stored bytes, blocks decoded with the tree set from
 * gadg.ak, and blocks whose trees are read from the stream. It keeps recent output in
 * SlidingWindow so that length/distance symbols can copy earlier bytes. All decoding state,
 * including the current block and any half-finished copy, lives in fields between calls, so
 * callers may read in any chunk size.
 */
namespace a
{
    using System;
    using System.IO;

    internal sealed class gadl
    {
        /// <summary>
        /// Reads the compressed source stream and writes the inflated data to the destination stream.
        /// </summary>
        /// <param name="source">The compressed source stream.</param>
        /// <param name="destination">The destination stream for the inflated data.</param>
        public static void bect(Stream source, Stream destination)
        {
            byte[] buffer = new byte[81920];
            xwtb inflater = new xwtb(source);

            // The loop ends only when the inflater returns 0, which happens once the final block
            // is finished or a read can go no further.
            while (true)
            {
                int read = inflater.bect(buffer, 0, buffer.Length);
                if (read > 0)
                {
                    destination.Write(buffer, 0, read);
                }
                else
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Represents a Inflaterate stream from input
        /// </summary>
        public sealed class xwtb
        {
            /// <summary>
            /// These codes are matched against the 4-bit type field read in ReadBlockHeader; symbol
            /// 256 ends a tree-coded block.
            /// </summary>
            private const int StoredBlock = 10;
            private const int FixedBlock = 3;
            private const int DynamicBlock = 7;
            private const int EndOfBlock = 256;

            private BitReader input;
            private gadk trees;
            private bool isFinalBlock;
            private int storedRemaining;
            private long blockStart;
            private long position;
            private bool isEnd;
            /// <summary>
            /// Bytes of a back-reference still owed because the caller's buffer filled first; the
            /// next ReadBlockData call resumes them before decoding new symbols.
            /// </summary>
            private int copyLength;
            private bool isBlockEnd;

            /// <summary>
            /// Back-reference distances from 1 up to this window size are accepted.
            /// </summary>
            private SlidingWindow window = new SlidingWindow(32769);
            /// <summary>
            /// -1 means the next read must start by parsing a block header.
            /// </summary>
            private int blockType = -1;
            private int copyDistance = -1;

            /// <summary>
            /// Initializes a new instance of the Inflaterate class with the specified input.
            /// </summary>
            /// <param name="source">The input stream.</param>
            public xwtb(Stream source)
            {
                input = new BitReader(source);
            }

            /// <summary>
            /// Reads a byte array data from deflate stream.
            /// </summary>
            /// <param name="buffer">The read data buffer.</param>
            /// <param name="offset">The index at which to begin reading</param>
            /// <param name="count">The number of bytes to be read.</param>
            public int bect(byte[] buffer, int offset, int count)
            {
                // A zero count or a finished stream returns 0 without touching the input.
                if (count == 0 || isEnd)
                {
                    return 0;
                }
                int total = 0;
                while (total < count)
                {
                    // ReadBlockHeader returns false only after the final block, which marks the
                    // whole stream as ended.
                    while (blockType < 0 && !isEnd)
                    {
                        isEnd = !ReadBlockHeader();
                    }
                    if (isEnd)
                    {
                        break;
                    }
                    int read = ReadBlockData(buffer, offset + total, count - total);
                    if (read > 0)
                    {
                        total += read;
                    }
                    else
                    {
                        // A block that yields nothing is exhausted; resetting blockType makes the
                        // next pass read the following header.
                        blockType = -1;
                    }
                }
                return total;
            }

            private bool ReadBlockHeader()
            {
                if (isFinalBlock)
                {
                    return false;
                }
                blockStart = input.BitsRead;
                // One final-block bit comes first, then the 4-bit block type; once the final block
                // has been read, the next header request returns false.
                isFinalBlock = input.ReadBits(1) > 0;
                blockType = input.ReadBits(4);

                if (blockType == StoredBlock)
                {
                    // A stored block drops the rest of the partial byte, then takes its length
                    // from the next 16 bits combined with a fixed constant by XOR. Setting
                    // isBlockEnd keeps ReadBlockData out of the symbol-decoding branch.
                    input.AlignToByte();
                    storedRemaining = input.ReadBits(16) ^ 60169;
                    trees = null;
                    isBlockEnd = true;
                }
                else if (blockType == FixedBlock)
                {
                    storedRemaining = 0;
                    trees = gadg.ak;
                    isBlockEnd = false;
                }
                else if (blockType == DynamicBlock)
                {
                    gadi[] literalCodes, distanceCodes;
                    // Tree-coded blocks leave storedRemaining at 0, so only the symbol branch
                    // produces their output.
                    ReadDynamicTrees(input, out literalCodes, out distanceCodes);
                    storedRemaining = 0;
                    trees = gadg.becx(literalCodes, distanceCodes);
                    isBlockEnd = false;
                }
                position = input.BitsRead;
                return true;
            }

            private int ReadBlockData(byte[] buffer, int offset, int count)
            {
                int start = offset;
                if (blockType == StoredBlock)
                {
                    // Stored bytes also go into the window, so back-references in later blocks can
                    // reach them; with nothing left, the method returns 0 and the block ends.
                    if (storedRemaining > 0)
                    {
                        int length = Math.Min(count, storedRemaining);
                        input.ReadBytes(buffer, offset, length);
                        window.Write(buffer, offset, length);
                        storedRemaining -= length;
                        count -= length;
                        offset += length;
                    }
                }
                else if (!isBlockEnd)
                {
                    // Finishing a pending copy first keeps output in stream order across calls.
                    if (copyLength > 0)
                    {
                        CopyMatch(buffer, ref offset, ref count);
                    }
                    if (count > 0)
                    {
                        do
                        {
                            int symbol = DecodeSymbol(input, trees.bect);
                            isBlockEnd = symbol == EndOfBlock;
                            if (isBlockEnd)
                            {
                                break;
                            }
                            // Symbols below 256 are literal bytes. Symbols 257 to 285 are lengths,
                            // each followed by a distance code read from the second tree.
                            if (symbol < 256)
                            {
                                buffer[offset++] = (byte)symbol;
                                window.WriteByte((byte)symbol);
                                count -= 1;
                                continue;
                            }
                            if (symbol <= 285)
                            {
                                int length = DecodeLength(input, symbol);
                                int distance = DecodeDistance(input, trees.becu);
                                if (distance < 1 || distance > window.Size)
                                {
                                    throw new InvalidDataException("Invalid back-reference distance.");
                                }
                                copyDistance = distance;
                                copyLength = length;
                                // The copy may stop early when count runs out; the remainder stays
                                // in copyLength for the next call.
                                CopyMatch(buffer, ref offset, ref count);
                            }
                        }
                        while (count > 0);
                    }
                }
                position = input.BitsRead;
                // The result counts only bytes written in this call; 0 tells bect to move to the
                // next block.
                return offset - start;
            }

            /// <summary>
            /// Copies min(copyLength, count) bytes that start copyDistance back. When the distance
            /// is shorter than the length, the fetched chunk is repeated. For example, with window
            /// "...ab", distance 2 and length 5, the chunk is "ab" and it is written as ab, ab, a,
            /// giving "ababa". The window is updated after each piece.
            /// </summary>
            private void CopyMatch(byte[] buffer, ref int offset, ref int count)
            {
                int length = Math.Min(copyLength, count);
                byte[] chunk = window.Copy(copyDistance, Math.Min(length, copyDistance));
                count = count - length;
                copyLength -= length;
                while (length > chunk.Length)
                {
                    Array.Copy(chunk, 0, buffer, offset, chunk.Length);
                    offset = offset + chunk.Length;
                    length -= chunk.Length;
                    window.Write(chunk, 0, chunk.Length);
                }
                Array.Copy(chunk, 0, buffer, offset, length);
                offset = offset + length;
                window.Write(chunk, 0, length);
            }

            /// <summary>
            /// Skips count output bytes in 1024-byte steps; returns false if the stream ends before
            /// all of them are consumed.
            /// </summary>
            public bool becx(int count)
            {
                byte[] buffer = new byte[1024];
                int read;
                while (count > 0 && (read = bect(buffer, 0, Math.Min(1024, count))) > 0)
                {
                    count -= read;
                }
                return count <= 0;
            }

            /// <summary>
            /// Decodes and discards everything up to the end of the stream.
            /// </summary>
            public void becy()
            {
                byte[] buffer = new byte[1024];
                while (bect(buffer, 0, 1024) > 0)
                {
                }
            }

            /// <summary>
            /// Walks the tree one bit per level: a 1 bit goes to becw, a 0 bit to becv, until a
            /// node whose bect flag is set. A missing child means the bits match no code and
            /// throws.
            /// </summary>
            private static int DecodeSymbol(BitReader reader, gadj node)
            {
                while (node != null && !node.bect)
                {
                    node = reader.ReadBits(1) > 0 ? node.becw : node.becv;
                }
                if (node == null)
                {
                    throw new InvalidDataException("Invalid code in compressed stream.");
                }
                return node.becu;
            }

            /// <summary>
            /// The base length and extra-bit count come from gadg.bedf; the extra bits are read as
            /// an unsigned value and added to the base.
            /// </summary>
            private static int DecodeLength(BitReader reader, int symbol)
            {
                int baseLength, extraBits;
                gadg.bedf(symbol, out baseLength, out extraBits);
                if (extraBits > 0)
                {
                    return baseLength + reader.ReadBits(extraBits);
                }
                return baseLength;
            }

            /// <summary>
            /// The distance is ao[code] plus ap[code] extra bits read after the code.
            /// </summary>
            private static int DecodeDistance(BitReader reader, gadj tree)
            {
                int code = DecodeSymbol(reader, tree);
                int baseDistance = gadg.ao[code];
                int extraBits = gadg.ap[code];
                if (extraBits <= 0)
                {
                    return baseDistance;
                }
                return baseDistance + reader.ReadBits(extraBits);
            }

            /// <summary>
            /// The header gives 257 to 288 literal/length codes (5 bits + 257), 1 to 32 distance
            /// codes (5 bits + 1) and 4 to 19 code-length codes (4 bits + 4). Each code-length code
            /// length is 3 bits, stored at the index given by the order table. Both later sets of
            /// lengths are decoded as one run and then split, so a repeat may cross from literals
            /// into distances.
            /// </summary>
            private void ReadDynamicTrees(BitReader reader, out gadi[] literalCodes, out gadi[] distanceCodes)
            {
                int literalCount = reader.ReadBits(5) + 257;
                int distanceCount = reader.ReadBits(5) + 1;
                int codeLengthCount = reader.ReadBits(4) + 4;
                int[] order = gadg.al;
                int[] codeLengthLengths = new int[19];

                for (int i = 0; i < codeLengthCount; i++)
                {
                    // Entries not listed stay 0 because a new int array starts zeroed.
                    codeLengthLengths[order[i]] = reader.ReadBits(3);
                }

                gadj codeLengthTree = gadg.becy(gadg.becv(codeLengthLengths));
                int[] lengths = ReadCodeLengths(reader, codeLengthTree, literalCount + distanceCount);

                literalCodes = new gadi[literalCount];
                for (int i = 0; i < literalCount; i++)
                {
                    literalCodes[i].becu = lengths[i];
                }
                gadg.becw(literalCodes);

                distanceCodes = new gadi[distanceCount];
                for (int i = 0; i < distanceCount; i++)
                {
                    distanceCodes[i].becu = lengths[i + literalCount];
                }
                gadg.becw(distanceCodes);
            }

            private static int[] ReadCodeLengths(BitReader reader, gadj tree, int count)
            {
                int[] lengths = new int[count];
                for (int i = 0; i < count; i++)
                {
                    // Symbols 0 to 15 are lengths. 16 repeats the previous length 3 to 6 times. 17
                    // skips 3 to 10 entries, and 18 skips 11 to 138 (for example, 18 with extra
                    // bits 5 skips 16). Skipped entries stay 0 from the array's initialisation.
                    int symbol = DecodeSymbol(reader, tree);
                    if (symbol < 16)
                    {
                        lengths[i] = symbol;
                    }
                    else if (symbol == 16)
                    {
                        int repeat = reader.ReadBits(2) + 3;
                        // A repeat needs a previous entry, and it must not run past count.
                        if (i == 0 || i + repeat > count)
                        {
                            throw new InvalidDataException("Invalid code length repeat.");
                        }
                        for (int j = 0; j < repeat; j++)
                        {
                            lengths[i + j] = lengths[i - 1];
                        }
                        // Adding repeat - 1 plus the loop's own increment advances by exactly
                        // repeat.
                        i += repeat - 1;
                    }
                    else if (symbol == 17)
                    {
                        int repeat = reader.ReadBits(3) + 3;
                        i += repeat - 1;
                    }
                    else if (symbol == 18)
                    {
                        int repeat = reader.ReadBits(7) + 11;
                        i += repeat - 1;
                    }
                }
                return lengths;
            }
        }

        /// <summary>
        /// Bits are taken least-significant first. Each new byte is ORed in above the bits already
        /// buffered, and bitPosition marks how many of them are consumed.
        /// </summary>
        private sealed class BitReader
        {
            private uint bitBuffer;
            private int bitPosition;
            private int bitCount;
            private Stream stream;
            internal long BitsRead;

            internal BitReader(Stream source)
            {
                stream = source;
            }

            /// <summary>
            /// For example, reading 3 bits from an empty buffer loads one byte and returns its low
            /// 3 bits, leaving 5 pending. A following read of 16 bits loads two more bytes, returns
            /// bits 3 to 18 and then shifts so that 5 bits remain. At end of stream ReadByte
            /// returns -1, and the checked cast to uint throws OverflowException.
            /// </summary>
            internal int ReadBits(int count)
            {
                BitsRead += count;
                for (int missing = count - (bitCount - bitPosition); missing > 0; missing -= 8)
                {
                    bitBuffer |= checked((uint)stream.ReadByte()) << bitCount;
                    bitCount += 8;
                }
                // The mask (1 << count) - 1 keeps just the requested bits; with at most 7 leftover
                // bits plus 16 requested, the 32-bit buffer does not overflow.
                int value = (int)(bitBuffer >> bitPosition) & ((1 << count) - 1);
                bitPosition += count;
                if (bitCount == bitPosition)
                {
                    bitCount = bitPosition = 0;
                    bitBuffer = 0u;
                    return value;
                }
                // Shifting out consumed bits keeps bitPosition at 0 and the pending bits at the
                // bottom of the buffer.
                if (bitPosition >= 8)
                {
                    bitBuffer >>= bitPosition;
                    bitCount -= bitPosition;
                    bitPosition = 0;
                }
                return value;
            }

            /// <summary>
            /// Only fewer than 8 bits can be pending here. They are discarded but still counted in
            /// BitsRead, so the offset stays byte-aligned.
            /// </summary>
            internal void AlignToByte()
            {
                if (bitCount != bitPosition)
                {
                    BitsRead += bitCount - bitPosition;
                }
                bitCount = bitPosition = 0;
                bitBuffer = 0u;
            }

            /// <summary>
            /// Reads straight from the stream and bypasses the bit buffer, so it belongs after
            /// AlignToByte has emptied the buffer. BitsRead grows by 8 for each byte actually
            /// returned.
            /// </summary>
            internal void ReadBytes(byte[] buffer, int offset, int count)
            {
                int read = stream.Read(buffer, offset, count);
                BitsRead += read << 3;
            }
        }

        /// <summary>
        /// Holds the most recent output in a circular buffer for back-references.
        /// </summary>
        private sealed class SlidingWindow
        {
            private byte[] buffer;
            /// <summary>
            /// Index of the next write; bytes just before it are the most recent output.
            /// </summary>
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

            /// <summary>
            /// A write of at least Size bytes keeps only its last Size bytes. A write that passes
            /// the end is split: with Size 32769, position 32760 and count 20, 9 bytes go at the
            /// end, 11 at the start, and position becomes 11.
            /// </summary>
            internal void Write(byte[] source, int offset, int count)
            {
                TotalWritten += count;
                if (count >= Size)
                {
                    Array.Copy(source, offset + count - Size, buffer, 0, Size);
                    position = 0;
                    return;
                }
                if (position + count > Size)
                {
                    int first = Size - position;
                    int rest = position + count - Size;
                    Array.Copy(source, offset, buffer, position, first);
                    Array.Copy(source, offset + first, buffer, 0, rest);
                    position = rest;
                    return;
                }
                Array.Copy(source, offset, buffer, position, count);
                position += count;
                if (position == Size)
                {
                    position = 0;
                }
            }

            /// <summary>
            /// Returns length bytes starting distance back from position; callers keep length ≤
            /// distance ≤ Size. If position is 5, distance 8 and length 4, then wrapped is 3, so
            /// three bytes come from the buffer's end and one from index 0.
            /// </summary>
            internal byte[] Copy(int distance, int length)
            {
                byte[] result = new byte[length];
                if (position >= distance)
                {
                    Array.Copy(buffer, position - distance, result, 0, length);
                }
                else
                {
                    int wrapped = distance - position;
                    if (wrapped < length)
                    {
                        Array.Copy(buffer, Size - wrapped, result, 0, wrapped);
                        Array.Copy(buffer, 0, result, wrapped, length - wrapped);
                    }
                    else
                    {
                        Array.Copy(buffer, Size - wrapped, result, 0, length);
                    }
                }
                return result;
            }
        }
    }
}
