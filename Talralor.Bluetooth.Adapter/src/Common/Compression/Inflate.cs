/*
 * Decompresses a block-structured, Huffman-coded stream with back references into an output
 * stream. Decompress pulls output from a Decoder in fixed-size chunks. The Decoder reads each
 * block header through a BitReader, then either copies stored bytes or decodes literal and
 * length/distance symbols with Huffman trees from InflateTables. Every output byte is also
 * appended to an OutputWindow ring buffer, from which back references copy earlier output. The
 * current block type, any pending match and the final-block flag persist between Read calls, so a
 * block or a match can span several reads.
 */
using System;
using System.IO;

namespace Talralor.Bluetooth.Adapter.Common.Compression {
   /// <summary>
   /// Decompresses a deflate-like compressed stream.
   /// </summary>
   internal sealed class Inflate {
      public static void Decompress(Stream inStream, Stream outStream) {
         // Chunk size only bounds each Read call; output is identical for any size.
         var buf = new byte[81920];

         var decoder = new Decoder(inStream);
         while (true) {
            int bytesRead = decoder.Read(buf, 0, buf.Length);
            // Read returns less than the requested length only at the end of the stream, so the
            // first zero return ends the copy.
            if (bytesRead <= 0)
               break;
            outStream.Write(buf, 0, bytesRead);
         }
      }

      /// <summary>
      /// Decodes the blocks of a compressed stream.
      /// </summary>
      public sealed class Decoder {
         private const int StoredBlock = 4;
         private const int FixedBlock = 3;
         private const int DynamicBlock = 9;
         private const int StoredLengthMask = 0x47E1;
         private const int EndOfBlockSymbol = 256;
         private const int MaxLengthSymbol = 285;

         /// <summary>
         /// Position on the bit reader counts bits, not bytes; ReadBytes adds eight per byte.
         /// </summary>
         private BitReader _bitReader;
         private HuffmanTables _tables;
         private bool _finalBlock;
         /// <summary>
         /// Bytes still to copy from the current stored block; Read returns 0 for the block once
         /// this reaches 0, which triggers the next header read.
         /// </summary>
         private int _storedRemaining;
         private long _blockStart;
         private long _position;
         private bool _endOfStream;
         /// <summary>
         /// A match can be longer than the caller's free buffer space, so _matchLength and
         /// _matchDistance keep the unfinished part for the next Read call.
         /// </summary>
         private int _matchLength;
         /// <summary>
         /// For coded blocks this becomes true at the end-of-block symbol; stored blocks set it
         /// true up front so the symbol-decoding branch is never entered for them.
         /// </summary>
         private bool _endOfBlock;
         /// <summary>
         /// Holds the latest 32769 output bytes; ReadBlockData rejects any distance larger than
         /// this size.
         /// </summary>
         private OutputWindow _window = new OutputWindow(32769);
         /// <summary>
         /// -1 means no block is active and the next Read must parse a header first.
         /// </summary>
         private int _blockType = -1;
         private int _matchDistance = -1;

         /// <summary>
         /// Creates a new decoder.
         /// </summary>
         /// <param name="underlyingStream">The compressed stream to decompress.</param>
         public Decoder(Stream underlyingStream) {
            _bitReader = new BitReader(underlyingStream);
         }

         /// <summary>
         /// Reads decompressed data.
         /// </summary>
         /// <returns>The number of bytes read, 0 at the end of the stream.</returns>
         public int Read(byte[] buf, int off, int len) {
            // Once the end of the stream has been reached, every later call returns 0 without
            // touching the bit reader.
            if (len == 0 || _endOfStream)
               return 0;

            int size = 0;
            while (size < len) {
               // A block that yields no more data resets _blockType to -1 below, so this loop
               // reads the next header; after the final block, ReadBlockHeader returns false and
               // decoding stops.
               while (_blockType < 0 && !_endOfStream)
                  _endOfStream = !ReadBlockHeader();
               if (_endOfStream)
                  break;

               int ret = ReadBlockData(buf, off + size, len - size);
               if (ret <= 0)
                  _blockType = -1;
               else
                  size += ret;
            }
            return size;
         }

         private bool ReadBlockHeader() {
            // The final-block bit was set by the previous header, so no further header follows it.
            if (_finalBlock)
               return false;

            _blockStart = _bitReader.Position;
            // One flag bit, then a 4-bit block type, read least significant bit first.
            _finalBlock = _bitReader.ReadBits(1) > 0;
            _blockType = _bitReader.ReadBits(4);
            if (_blockType == StoredBlock) {
               // Stored data starts on a byte boundary, so the partial byte is dropped before the
               // 16-bit length is read.
               _bitReader.AlignToByte();
               int length = _bitReader.ReadBits(16) ^ StoredLengthMask;
               _storedRemaining = length;
               _tables = null;
               _endOfBlock = true;
            }
            else if (_blockType == FixedBlock) {
               _storedRemaining = 0;
               _tables = InflateTables.FixedTables;
               _endOfBlock = false;
            }
            else if (_blockType == DynamicBlock) {
               HuffmanCode[] literalCodes, distanceCodes;
               ReadDynamicCodes(_bitReader, out literalCodes, out distanceCodes);
               _storedRemaining = 0;
               _tables = InflateTables.BuildTables(literalCodes, distanceCodes);
               _endOfBlock = false;
            }
            _position = _bitReader.Position;
            return true;
         }

         private int ReadBlockData(byte[] buf, int off, int len) {
            int start = off;
            if (_blockType == StoredBlock) {
               if (_storedRemaining > 0) {
                  int length = Math.Min(len, _storedRemaining);
                  _bitReader.ReadBytes(buf, off, length);
                  _window.Add(buf, off, length);
                  _storedRemaining -= length;
                  len -= length;
                  off += length;
               }
            }
            else if (!_endOfBlock) {
               // Finishes a match left over from the previous call before decoding any new symbol.
               if (_matchLength > 0)
                  CopyMatch(buf, ref off, ref len);
               if (len > 0) {
                  do {
                     int symbol = DecodeSymbol(_bitReader, _tables.Literals);
                     _endOfBlock = symbol == EndOfBlockSymbol;
                     if (_endOfBlock)
                        break;

                     // Symbols below the end-of-block value are literal bytes; symbols above it up
                     // to MaxLengthSymbol start a length/distance pair.
                     if (symbol < EndOfBlockSymbol) {
                        buf[off++] = (byte)symbol;
                        _window.Add((byte)symbol);
                        len -= 1;
                        continue;
                     }
                     if (symbol <= MaxLengthSymbol) {
                        int length = ReadLength(_bitReader, symbol);
                        int distance = ReadDistance(_bitReader, _tables.Distances);
                        // Distance counts bytes back from the newest output byte, so 0 or anything
                        // beyond the window has no source.
                        if (distance < 1 || distance > _window.Size)
                           throw new InvalidDataException("Invalid match distance.");
                        _matchDistance = distance;
                        _matchLength = length;
                        CopyMatch(buf, ref off, ref len);
                     }
                  } while (len > 0);
               }
            }
            _position = _bitReader.Position;
            return off - start;
         }

         private void CopyMatch(byte[] buf, ref int off, ref int len) {
            // Copies only what fits in the caller's buffer; the rest stays in _matchLength.
            int length = Math.Min(_matchLength, len);
            // When the distance is shorter than the length, the source overlaps the bytes being
            // written, so only distance bytes are fetched and repeated. Example: distance 2,
            // length 5 over window ending "ab" fetches "ab" and writes "ababa".
            byte[] data = _window.GetBytes(_matchDistance, Math.Min(length, _matchDistance));
            len = len - length;
            _matchLength -= length;
            // The fetched chunk is re-copied as a whole until less than one chunk remains; adding
            // each copy to the window keeps it in step for a match resumed in a later call.
            while (length > data.Length) {
               Array.Copy(data, 0, buf, off, data.Length);
               off = off + data.Length;
               length -= data.Length;
               _window.Add(data, 0, data.Length);
            }
            Array.Copy(data, 0, buf, off, length);
            off = off + length;
            _window.Add(data, 0, length);
         }

         /// <summary>
         /// Skips the given number of decompressed bytes.
         /// </summary>
         /// <returns><c>true</c> if all bytes were skipped.</returns>
         public bool Skip(int count) {
            byte[] buf = new byte[1024];
            int bytesRead;
            // Stops early if Read returns 0, leaving count positive.
            while (count > 0 && (bytesRead = Read(buf, 0, Math.Min(1024, count))) > 0) {
               count -= bytesRead;
            }
            // False means the stream ended before count bytes were skipped.
            return count <= 0;
         }

         /// <summary>
         /// Skips all remaining decompressed bytes.
         /// </summary>
         public void SkipToEnd() {
            byte[] buf = new byte[1024];
            do {
            } while (Read(buf, 0, 1024) > 0);
         }

         private static int DecodeSymbol(BitReader reader, HuffmanNode node) {
            // Walks the tree one bit per level: a 1 bit takes One, a 0 bit takes Zero, until a
            // leaf is reached.
            while (node != null && !node.IsLeaf)
               node = reader.ReadBits(1) > 0 ? node.One : node.Zero;
            return node.Value;
         }

         private static int ReadLength(BitReader reader, int symbol) {
            int baseLength, extraBits;
            // The length symbol gives a base length and a number of extra bits; those bits are
            // added to the base.
            InflateTables.GetLength(symbol, out baseLength, out extraBits);
            if (extraBits > 0)
               return baseLength + reader.ReadBits(extraBits);
            return baseLength;
         }

         private static int ReadDistance(BitReader reader, HuffmanNode tree) {
            int symbol = DecodeSymbol(reader, tree);
            int baseDistance = InflateTables.DistanceBase[symbol];
            int extraBits = InflateTables.DistanceExtraBits[symbol];
            if (extraBits <= 0)
               return baseDistance;
            int extra = reader.ReadBits(extraBits);
            return baseDistance + extra;
         }

         private void ReadDynamicCodes(BitReader reader, out HuffmanCode[] literalCodes, out HuffmanCode[] distanceCodes) {
            // Header counts: 5 bits plus 257 literal/length codes, 5 bits plus 1 distance code, 4
            // bits plus 4 code-length codes, so 257–288, 1–32 and 4–19.
            int literalCount = reader.ReadBits(5) + 257;
            int distanceCount = reader.ReadBits(5) + 1;
            int codeLengthCount = reader.ReadBits(4) + 4;
            int[] order = InflateTables.CodeLengthOrder;
            int[] codeLengthLengths = new int[19];
            // Code-length code lengths arrive in the permuted CodeLengthOrder; entries not sent
            // stay 0.
            for (int i = 0; i < codeLengthCount; i++)
               codeLengthLengths[order[i]] = reader.ReadBits(3);

            HuffmanNode codeLengthTree = InflateTables.BuildTree(InflateTables.CreateCodes(codeLengthLengths));
            // Literal and distance lengths are read as one run and split afterwards, so a repeat
            // can cross from the literal part into the distance part.
            int[] lengths = ReadCodeLengths(reader, codeLengthTree, literalCount + distanceCount);

            literalCodes = new HuffmanCode[literalCount];
            for (int i = 0; i < literalCount; i++)
               literalCodes[i].Length = lengths[i];
            InflateTables.AssignCodes(literalCodes);

            distanceCodes = new HuffmanCode[distanceCount];
            for (int i = 0; i < distanceCount; i++)
               distanceCodes[i].Length = lengths[i + literalCount];
            InflateTables.AssignCodes(distanceCodes);
         }

         private static int[] ReadCodeLengths(BitReader reader, HuffmanNode tree, int count) {
            int[] lengths = new int[count];
            for (int i = 0; i < count; i++) {
               int symbol = DecodeSymbol(reader, tree);
               // Symbols 0–15 are lengths themselves; 16 repeats the previous length 3–6 times; 17
               // and 18 leave 3–10 or 11–138 zeros. Example: symbol 18 with extra value 0 covers
               // 11 entries.
               if (symbol < 16) {
                  lengths[i] = symbol;
               }
               else if (symbol == 16) {
                  int repeat = reader.ReadBits(2) + 3;
                  if (i == 0 || i + repeat > count)
                     throw new InvalidDataException("Invalid code length repeat.");
                  for (int j = 0; j < repeat; j++)
                     lengths[i + j] = lengths[i - 1];
                  i += repeat - 1;
               }
               else if (symbol == 17) {
                  int repeat = reader.ReadBits(3) + 3;
                  if (i + repeat > count)
                     throw new InvalidDataException("Invalid code length repeat.");
                  // The array starts at zero, so skipping ahead is enough to leave zeros;
                  // subtracting 1 offsets the loop's own increment.
                  i += repeat - 1;
               }
               else if (symbol == 18) {
                  int repeat = reader.ReadBits(7) + 11;
                  if (i + repeat > count)
                     throw new InvalidDataException("Invalid code length repeat.");
                  i += repeat - 1;
               }
            }
            return lengths;
         }
      }

      /// <summary>
      /// Reads single bits from a stream.
      /// </summary>
      private sealed class BitReader {
         /// <summary>
         /// Bits are kept least significant first: the next unread bit is at _bitPosition, and
         /// bytes are added above the _bitsAvailable bits already held.
         /// </summary>
         private uint _buffer;
         private int _bitPosition;
         private int _bitsAvailable;
         private Stream _stream;
         internal long Position;

         internal BitReader(Stream stream) {
            _stream = stream;
         }

         internal int ReadBits(int count) {
            Position += count;
            // Reads whole bytes until the buffer holds count unread bits, so fewer than 8 unread
            // bits remain afterwards. At the end of the stream ReadByte returns -1 and the checked
            // cast throws OverflowException.
            for (int missing = count - (_bitsAvailable - _bitPosition); missing > 0; missing -= 8) {
               _buffer |= checked((uint)_stream.ReadByte()) << _bitsAvailable;
               _bitsAvailable += 8;
            }
            int result = (int)(_buffer >> _bitPosition) & ((1 << count) - 1);
            _bitPosition += count;
            // When every buffered bit is used the buffer is cleared; otherwise, once a full byte
            // is consumed, the buffer is shifted down so _bitPosition stays below 8.
            if (_bitsAvailable == _bitPosition) {
               _bitsAvailable = _bitPosition = 0;
               _buffer = 0u;
               return result;
            }
            if (_bitPosition >= 8) {
               _buffer >>= _bitPosition;
               _bitsAvailable -= _bitPosition;
               _bitPosition = 0;
            }
            return result;
         }

         internal void AlignToByte() {
            // The discarded bits are fewer than 8, so only the rest of the current byte is skipped
            // and ReadBytes continues at the next stream byte.
            if (_bitsAvailable != _bitPosition)
               Position += _bitsAvailable - _bitPosition;
            _bitsAvailable = _bitPosition = 0;
            _buffer = 0u;
         }

         internal void ReadBytes(byte[] buf, int off, int len) {
            while (len > 0) {
               int bytesRead = _stream.Read(buf, off, len);
               // Stored data must be complete; a short stream throws rather than returning fewer
               // bytes.
               if (bytesRead <= 0)
                  throw new EndOfStreamException();
               Position += bytesRead << 3;
               off += bytesRead;
               len -= bytesRead;
            }
         }
      }

      /// <summary>
      /// Holds the most recently decompressed bytes for back references.
      /// </summary>
      private sealed class OutputWindow {
         private byte[] _buffer;
         /// <summary>
         /// Index where the next byte is written; the newest byte is just before it, wrapping
         /// around the ring.
         /// </summary>
         private int _position;
         internal int Size;
         /// <summary>
         /// Counts every byte ever added, including ones already overwritten.
         /// </summary>
         internal long Total;

         internal OutputWindow(int size) {
            Size = size;
            _buffer = new byte[size];
         }

         internal void Add(byte value) {
            _buffer[_position++] = value;
            if (_position >= Size)
               _position = 0;
            Total++;
         }

         internal void Add(byte[] buf, int off, int len) {
            Total += len;
            // Input at least as large as the window replaces it entirely with its last Size bytes,
            // which makes index 0 the next write position.
            if (len >= Size) {
               Array.Copy(buf, off + len - Size, _buffer, 0, Size);
               _position = 0;
               return;
            }
            // Splits a write that runs past the end of the ring. Example: Size 10, position 8, len
            // 5 writes 2 bytes at 8–9 and 3 at 0–2, leaving position 3.
            if (_position + len > Size) {
               int first = Size - _position;
               int second = _position + len - Size;
               Array.Copy(buf, off, _buffer, _position, first);
               Array.Copy(buf, off + first, _buffer, 0, second);
               _position = second;
               return;
            }
            Array.Copy(buf, off, _buffer, _position, len);
            _position += len;
            if (_position == Size)
               _position = 0;
         }

         /// <summary>
         /// Returns length bytes starting distance bytes before the write position; callers keep
         /// length at most distance so the range never reaches unwritten bytes.
         /// </summary>
         internal byte[] GetBytes(int distance, int length) {
            byte[] result = new byte[length];
            if (_position >= distance) {
               Array.Copy(_buffer, _position - distance, result, 0, length);
               return result;
            }
            // The start lies before index 0, so it wraps to the ring's end. Example: Size 10,
            // position 3, distance 5, length 4 gives tail 2: bytes 8–9, then 0–1.
            int tail = distance - _position;
            if (tail >= length) {
               Array.Copy(_buffer, Size - tail, result, 0, length);
               return result;
            }
            Array.Copy(_buffer, Size - tail, result, 0, tail);
            Array.Copy(_buffer, 0, result, tail, length - tail);
            return result;
         }
      }
   }
}
