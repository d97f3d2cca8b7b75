/*
 * Inflates a DEFLATE-style bit stream, with fbjp pulling 81920-byte chunks from an Inflater until
 * Read returns 0. Each block header holds a last-block bit and a 4-bit type. Stored blocks are
 * copied byte-aligned from the input; other blocks decode Huffman symbols into literals and
 * length/distance back-references. BitReader hands out bits least significant first, and
 * OutputWindow keeps the last 32769 output bytes so back-references resolve, even across Read
 * calls.
 */
using System;
using System.IO;

internal sealed class yugu {

	public static void fbjp(Stream input, Stream output) {
		byte[] buffer = new byte[81920];
		Inflater inflater = new Inflater(input);
		while (true) {
			int count = inflater.Read(buffer, 0, buffer.Length);
			if (count <= 0) {
				break;
			}
			output.Write(buffer, 0, count);
		}
	}

	public sealed class Inflater {
		private const int StoredBlock = 6;
		private const int FixedBlock = 14;
		private const int DynamicBlock = 4;
		private const int StoredLengthKey = 13953;
		private const int EndOfBlock = 256;

		private BitReader bitReader;
		private yugt trees;
		private bool lastBlock;
		private int storedRemaining;
		private long blockStartPosition;
		private long blockEndPosition;
		private bool endOfStream;
		/// <summary>
		/// Holds the rest of a back-reference that was cut off when the caller's buffer filled;
		/// ReadBlockData finishes it before decoding new symbols.
		/// </summary>
		private int copyLength;
		private bool blockFinished;
		private OutputWindow window = new OutputWindow(32769);
		/// <summary>
		/// A value of -1 means a header must be read before more data; Read resets it to -1
		/// whenever the current block yields no bytes.
		/// </summary>
		private int blockType = -1;
		private int copyDistance = -1;

		public Inflater(Stream input) {
			bitReader = new BitReader(input);
		}

		public int Read(byte[] buffer, int offset, int count) {
			if (count == 0 || endOfStream) {
				return 0;
			}
			int total = 0;
			while (total < count) {
				// Once the last block has been handled, ReadBlockHeader returns false, endOfStream
				// stays true and later calls return 0 at once.
				while (blockType < 0 && !endOfStream) {
					endOfStream = !ReadBlockHeader();
				}
				if (endOfStream) {
					break;
				}
				int read = ReadBlockData(buffer, offset + total, count - total);
				if (read > 0) {
					total += read;
				} else {
					// Zero bytes means the stored bytes ran out or the end-of-block symbol was
					// seen, so the next header is due.
					blockType = -1;
				}
			}
			return total;
		}

		private bool ReadBlockHeader() {
			if (lastBlock) {
				return false;
			}
			blockStartPosition = bitReader.Position;
			lastBlock = bitReader.ReadBits(1) > 0;
			blockType = bitReader.ReadBits(4);
			if (blockType == StoredBlock) {
				bitReader.AlignToByte();
				// The 16-bit length is XORed with StoredLengthKey. blockFinished is set so that
				// ReadBlockData never takes the Huffman branch for this block.
				storedRemaining = bitReader.ReadBits(16) ^ StoredLengthKey;
				trees = null;
				blockFinished = true;
			} else if (blockType == FixedBlock) {
				storedRemaining = 0;
				trees = yugp.mrlx;
				blockFinished = false;
			} else if (blockType == DynamicBlock) {
				yugr[] literalCodes;
				yugr[] distanceCodes;
				ReadDynamicCodes(bitReader, out literalCodes, out distanceCodes);
				storedRemaining = 0;
				trees = yugp.fbjp(literalCodes, distanceCodes);
				blockFinished = false;
			}
			blockEndPosition = bitReader.Position;
			return true;
		}

		private int ReadBlockData(byte[] buffer, int offset, int count) {
			int start = offset;
			if (blockType == StoredBlock) {
				if (storedRemaining > 0) {
					int length = Math.Min(count, storedRemaining);
					bitReader.ReadBytes(buffer, offset, length);
					window.Write(buffer, offset, length);
					storedRemaining -= length;
					count -= length;
					offset += length;
				}
			} else if (!blockFinished) {
				if (copyLength > 0) {
					CopyFromWindow(buffer, ref offset, ref count);
				}
				while (count > 0) {
					int symbol = DecodeSymbol(bitReader, trees.mrlm);
					blockFinished = symbol == EndOfBlock;
					if (blockFinished) {
						break;
					}
					// Symbols below 256 are literal bytes. Symbols 257 to 285 start a copy: the
					// length's extra bits are read first, then the distance symbol and its extra
					// bits.
					if (symbol < EndOfBlock) {
						buffer[offset++] = (byte)symbol;
						window.WriteByte((byte)symbol);
						count--;
					} else if (symbol <= 285) {
						int length = ReadLength(bitReader, symbol);
						int distance = ReadDistance(bitReader, trees.mrln);
						copyDistance = distance;
						copyLength = length;
						CopyFromWindow(buffer, ref offset, ref count);
					}
				}
			}
			blockEndPosition = bitReader.Position;
			return offset - start;
		}

		/// <summary>
		/// A copy may overlap the bytes it writes, so only min(length, distance) bytes are fetched
		/// and then repeated; each piece also goes to the window. Example: distance 2 and length 5
		/// after 'ab' write 'ab', 'ab', then 'a', giving 'ababa'.
		/// </summary>
		private void CopyFromWindow(byte[] buffer, ref int offset, ref int count) {
			int length = Math.Min(copyLength, count);
			byte[] chunk = window.GetBytes(copyDistance, Math.Min(length, copyDistance));
			count -= length;
			copyLength -= length;
			while (length > chunk.Length) {
				Array.Copy(chunk, 0, buffer, offset, chunk.Length);
				offset += chunk.Length;
				length -= chunk.Length;
				window.Write(chunk, 0, chunk.Length);
			}
			Array.Copy(chunk, 0, buffer, offset, length);
			offset += length;
			window.Write(chunk, 0, length);
		}

		public bool Skip(int count) {
			byte[] buffer = new byte[1024];
			int read;
			while (count > 0 && (read = Read(buffer, 0, Math.Min(1024, count))) > 0) {
				count -= read;
			}
			return count <= 0;
		}

		public void SkipToEnd() {
			byte[] buffer = new byte[1024];
			while (Read(buffer, 0, 1024) > 0) {
			}
		}

		/// <summary>
		/// Follows mrlt on a 1 bit and mrls on a 0 bit until it reaches a node whose mrlm is true;
		/// that node's mrln is the symbol.
		/// </summary>
		private static int DecodeSymbol(BitReader reader, yugs node) {
			while (node != null && !node.mrlm) {
				node = reader.ReadBits(1) > 0 ? node.mrlt : node.mrls;
			}
			return node.mrln;
		}

		private static int ReadLength(BitReader reader, int symbol) {
			int baseLength;
			int extraBits;
			yugp.fbjp(symbol, out baseLength, out extraBits);
			if (extraBits > 0) {
				return baseLength + reader.ReadBits(extraBits);
			}
			return baseLength;
		}

		private static int ReadDistance(BitReader reader, yugs tree) {
			int code = DecodeSymbol(reader, tree);
			int baseDistance = yugp.mrlq[code];
			int extraBits = yugp.mrlr[code];
			if (extraBits <= 0) {
				return baseDistance;
			}
			int extra = reader.ReadBits(extraBits);
			return baseDistance + extra;
		}

		private void ReadDynamicCodes(BitReader reader, out yugr[] literalCodes, out yugr[] distanceCodes) {
			// The offsets give 257 to 288 literal/length lengths, 1 to 32 distance lengths, and 4
			// to 19 code-length-code lengths, which are stored at positions taken from order.
			int literalCount = reader.ReadBits(5) + 257;
			int distanceCount = reader.ReadBits(5) + 1;
			int codeLengthCount = reader.ReadBits(4) + 4;
			int[] order = yugp.mrly;
			int[] codeLengthLengths = new int[19];
			for (int i = 0; i < codeLengthCount; i++) {
				codeLengthLengths[order[i]] = reader.ReadBits(3);
			}
			yugs codeLengthTree = yugp.n(yugp.fbjp(codeLengthLengths));
			int[] lengths = ReadCodeLengths(reader, codeLengthTree, literalCount + distanceCount);
			literalCodes = new yugr[literalCount];
			for (int i = 0; i < literalCount; i++) {
				literalCodes[i].mrln = lengths[i];
			}
			yugp.fbjp(literalCodes);
			distanceCodes = new yugr[distanceCount];
			for (int i = 0; i < distanceCount; i++) {
				distanceCodes[i].mrln = lengths[i + literalCount];
			}
			yugp.fbjp(distanceCodes);
		}

		/// <summary>
		/// Symbols 0 to 15 are lengths themselves. 16 repeats the previous length 3 to 6 times, 17
		/// skips 3 to 10 entries, and 18 skips 11 to 138; skipped entries stay 0. Literal and
		/// distance lengths share one run, so a repeat may cross between them.
		/// </summary>
		private static int[] ReadCodeLengths(BitReader reader, yugs tree, int count) {
			int[] lengths = new int[count];
			for (int i = 0; i < count; i++) {
				int symbol = DecodeSymbol(reader, tree);
				if (symbol < 16) {
					lengths[i] = symbol;
				} else if (symbol == 16) {
					int repeat = reader.ReadBits(2) + 3;
					for (int j = 0; j < repeat; j++) {
						lengths[i + j] = lengths[i - 1];
					}
					i += repeat - 1;
				} else if (symbol == 17) {
					int zeros = reader.ReadBits(3) + 3;
					i += zeros - 1;
				} else if (symbol == 18) {
					int zeros = reader.ReadBits(7) + 11;
					i += zeros - 1;
				}
			}
			return lengths;
		}
	}

	private sealed class BitReader {
		private uint bits;
		private int bitOffset;
		private int bitCount;
		private Stream stream;
		internal long Position;

		internal BitReader(Stream input) {
			stream = input;
		}

		internal int ReadBits(int count) {
			Position += count;
			// Whole bytes are loaded only as needed; at end of input ReadByte gives -1 and the
			// checked cast throws OverflowException. Example from empty: ReadBits(5) loads one
			// byte, leaving bitOffset 5 of bitCount 8. ReadBits(4) then loads a second byte
			// (bitCount 16), reaches bitOffset 9, and shifts down to bitCount 7, bitOffset 0.
			for (int needed = count - (bitCount - bitOffset); needed > 0; needed -= 8) {
				bits |= checked((uint)stream.ReadByte()) << bitCount;
				bitCount += 8;
			}
			int value = (int)(bits >> bitOffset) & ((1 << count) - 1);
			bitOffset += count;
			if (bitCount == bitOffset) {
				bitCount = bitOffset = 0;
				bits = 0u;
				return value;
			}
			if (bitOffset >= 8) {
				bits >>= bitOffset;
				bitCount -= bitOffset;
				bitOffset = 0;
			}
			return value;
		}

		/// <summary>
		/// Discards the unread rest of the current byte, which is fewer than 8 bits, so ReadBytes
		/// then reads straight from the stream on a byte boundary.
		/// </summary>
		internal void AlignToByte() {
			if (bitCount != bitOffset) {
				Position += bitCount - bitOffset;
			}
			bitCount = bitOffset = 0;
			bits = 0u;
		}

		internal void ReadBytes(byte[] buffer, int offset, int count) {
			int read = stream.Read(buffer, offset, count);
			Position += read << 3;
		}
	}

	private sealed class OutputWindow {
		private byte[] data;
		private int writePosition;
		internal int Size;
		internal long Total;

		internal OutputWindow(int size) {
			Size = size;
			data = new byte[size];
		}

		internal void WriteByte(byte value) {
			data[writePosition++] = value;
			if (writePosition >= Size) {
				writePosition = 0;
			}
			Total++;
		}

		internal void Write(byte[] buffer, int offset, int count) {
			Total += count;
			if (count >= Size) {
				Array.Copy(buffer, offset, data, 0, Size);
				writePosition = 0;
				return;
			}
			// Example: with Size 32769, writePosition 32760 and count 20, 9 bytes go at the end,
			// 11 go at the start, and writePosition becomes 11.
			if (writePosition + count > Size) {
				int first = Size - writePosition;
				int second = writePosition + count - Size;
				Array.Copy(buffer, offset, data, writePosition, first);
				Array.Copy(buffer, offset + first, data, 0, second);
				writePosition = second;
				return;
			}
			Array.Copy(buffer, offset, data, writePosition, count);
			writePosition += count;
			if (writePosition == Size) {
				writePosition = 0;
			}
		}

		/// <summary>
		/// Reads count bytes starting distance bytes behind writePosition, wrapping round if
		/// needed. Example: writePosition 10, distance 20 and count 15 give tail 10, so 10 bytes
		/// come from the end and 5 from the start.
		/// </summary>
		internal byte[] GetBytes(int distance, int count) {
			byte[] result = new byte[count];
			if (writePosition >= distance) {
				Array.Copy(data, writePosition - distance, result, 0, count);
				return result;
			}
			int tail = distance - writePosition;
			if (tail < count) {
				Array.Copy(data, Size - tail, result, 0, tail);
				Array.Copy(data, 0, result, tail, count - tail);
			} else {
				Array.Copy(data, Size - tail, result, 0, count);
			}
			return result;
		}
	}
}
