/*
 * Decompresses a Deflate-style stream: Inflate pulls decoded bytes from an InflateStream and
 * writes them out. InflateStream reads one block header at a time through a BitReader, then yields
 * bytes either raw from stored blocks or by Huffman-decoding literals and length/distance pairs.
 * Every produced byte is also appended to a SlidingWindow that matches copy from, so output and
 * window writes must stay in step. A match cut short by the caller's count is kept in
 * matchRemaining and matchDistance and finished on the next Read.
 */
using System;
using System.IO;

internal sealed class Inflater {

	public static void Inflate(Stream input, Stream output) {
		byte[] buffer = new byte[81920];
		InflateStream inflateStream = new InflateStream(input);
		while (true) {
			int read = inflateStream.Read(buffer, 0, buffer.Length);
			if (read <= 0) {
				break;
			}
			output.Write(buffer, 0, read);
		}
	}

	public sealed class InflateStream {
		private BitReader bitReader;
		private TreePair trees;
		private bool isFinalBlock;
		private int storedRemaining;
		private long blockStartBits;
		private long currentBits;
		private bool endOfStream;
		private int matchRemaining;
		private bool blockEnded;
		private SlidingWindow window = new SlidingWindow(32769);
		private int blockType = -1;
		private int matchDistance = -1;

		public InflateStream(Stream input) {
			bitReader = new BitReader(input);
		}

		/// <summary>
		/// Fills up to count bytes, crossing block boundaries. When ReadBlockData returns zero the
		/// block is exhausted, so blockType goes back to -1 and the next pass reads a header. Fewer
		/// than count bytes come back only after the final block is consumed; from then on every
		/// call returns 0.
		/// </summary>
		public int Read(byte[] buffer, int offset, int count) {
			if (count == 0) {
				return 0;
			}
			if (endOfStream) {
				return 0;
			}
			int total = 0;
			while (total < count) {
				while (blockType < 0 && !endOfStream) {
					endOfStream = !ReadBlockHeader();
				}
				if (endOfStream) {
					break;
				}
				int read = ReadBlockData(buffer, offset + total, count - total);
				if (read > 0) {
					total += read;
					continue;
				}
				blockType = -1;
			}
			return total;
		}

		/// <summary>
		/// Returns false once the previous block was flagged final, which Read turns into end of
		/// stream. Otherwise reads a 1-bit final flag and a 4-bit type: 13 is stored, with a
		/// byte-aligned 16-bit length XORed with a fixed constant; 5 uses the fixed tables; 6 reads
		/// dynamic tables.
		/// </summary>
		private bool ReadBlockHeader() {
			if (isFinalBlock) {
				return false;
			}
			blockStartBits = bitReader.totalBits;
			isFinalBlock = bitReader.ReadBits(1) > 0;
			blockType = bitReader.ReadBits(4);
			HuffmanEntry[] literalEntries, distanceEntries;
			if (blockType == 13) {
				bitReader.AlignToByte();
				int length = bitReader.ReadBits(16) ^ 40133;
				storedRemaining = length;
				trees = null;
				blockEnded = true;
			} else if (blockType == 5) {
				literalEntries = DeflateTables.FixedLiteralEntries;
				distanceEntries = DeflateTables.FixedDistanceEntries;
				storedRemaining = 0;
				trees = DeflateTables.FixedTrees;
				blockEnded = false;
			} else if (blockType == 6) {
				ReadDynamicTables(bitReader, out literalEntries, out distanceEntries);
				storedRemaining = 0;
				trees = DeflateTables.CreateTrees(literalEntries, distanceEntries);
				blockEnded = false;
			}
			currentBits = bitReader.totalBits;
			return true;
		}

		/// <summary>
		/// Returns how many bytes it produced; zero means the block is done. Huffman blocks first
		/// finish any pending match, then decode until count is met or symbol 256 sets blockEnded,
		/// so the next call returns 0. Below 256 is a literal byte; 257 to 285 starts a match.
		/// </summary>
		private int ReadBlockData(byte[] buffer, int offset, int count) {
			int start = offset;
			if (blockType == 13) {
				if (storedRemaining > 0) {
					int chunk = Math.Min(count, storedRemaining);
					bitReader.ReadRaw(buffer, offset, chunk);
					window.WriteBytes(buffer, offset, chunk);
					storedRemaining -= chunk;
					count -= chunk;
					offset += chunk;
				}
			} else if (blockEnded == false) {
				if (matchRemaining > 0) {
					CopyMatch(buffer, ref offset, ref count);
				}
				if (count > 0) {
					int symbol;
					do {
						symbol = DecodeSymbol(bitReader, trees.LiteralTree);
						blockEnded = symbol == 256;
						if (blockEnded == true) {
							break;
						}
						if (symbol < 256) {
							buffer[offset++] = (byte)symbol;
							window.WriteByte((byte)symbol);
							count--;
						} else if (symbol <= 285) {
							int length = DecodeLength(bitReader, symbol);
							int distance = DecodeDistance(bitReader, trees.DistanceTree);
							matchRemaining = length;
							matchDistance = distance;
							CopyMatch(buffer, ref offset, ref count);
						}
					} while (count > 0);
				}
			}
			currentBits = bitReader.totalBits;
			return offset - start;
		}

		/// <summary>
		/// Emits min(matchRemaining, count) bytes, fetching only min(length, distance) from the
		/// window and repeating that chunk when distance is shorter: distance 2, length 5 over "ab"
		/// emits ab, ab, a, giving "ababa". Each chunk also goes into the window.
		/// </summary>
		private void CopyMatch(byte[] buffer, ref int offset, ref int count) {
			int length = Math.Min(matchRemaining, count);
			count = count - length;
			byte[] recent = window.CopyRecent(matchDistance, Math.Min(length, matchDistance));
			matchRemaining -= length;
			while (length > recent.Length) {
				System.Array.Copy(recent, 0, buffer, offset, recent.Length);
				length -= recent.Length;
				offset = offset + recent.Length;
				window.WriteBytes(recent, 0, recent.Length);
			}
			System.Array.Copy(recent, 0, buffer, offset, length);
			offset = offset + length;
			window.WriteBytes(recent, 0, length);
		}

		public bool Skip(int count) {
			byte[] buffer = new byte[1024];
			int read;
			while (count > 0 && (read = Read(buffer, 0, Math.Min(1024, count))) > 0) {
				count -= read;
			}
			return count <= 0;
		}

		public void Drain() {
			byte[] buffer = new byte[1024];
			while (Read(buffer, 0, 1024) > 0)
				;
		}

		private static int DecodeSymbol(BitReader reader, HuffmanTree tree) {
			while (tree != null && !tree.IsLeaf) {
				tree = reader.ReadBits(1) > 0 ? tree.One : tree.Zero;
			}
			return tree.Value;
		}

		private static int DecodeLength(BitReader reader, int symbol) {
			int lengthBase, extraBits;
			DeflateTables.GetLengthBase(symbol, out lengthBase, out extraBits);
			if (extraBits > 0) {
				return lengthBase + reader.ReadBits(extraBits);
			}
			return lengthBase;
		}

		private static int DecodeDistance(BitReader reader, HuffmanTree tree) {
			int code = DecodeSymbol(reader, tree);
			int distance = DeflateTables.DistanceBase[code];
			int extraBits = DeflateTables.DistanceExtraBits[code];
			if (extraBits > 0) {
				distance += reader.ReadBits(extraBits);
			}
			return distance;
		}

		/// <summary>
		/// Header bits give literal/length count 257 to 288, distance count 1 to 32 and 4 to 19
		/// code-length lengths of 3 bits each, placed in CodeLengthOrder's order; unsent ones stay
		/// 0. One combined length run is then split: the first literalCount go to literal entries,
		/// the rest to distance entries.
		/// </summary>
		private void ReadDynamicTables(BitReader reader, out HuffmanEntry[] literalEntries, out HuffmanEntry[] distanceEntries) {
			int literalCount = reader.ReadBits(5) + 257;
			int distanceCount = reader.ReadBits(5) + 1;
			int codeLengthCount = reader.ReadBits(4) + 4;
			int[] codeLengths = new int[19];
			int[] order = DeflateTables.CodeLengthOrder;
			for (int i = 0; i < codeLengthCount; i++) {
				codeLengths[order[i]] = reader.ReadBits(3);
			}
			HuffmanTree codeLengthTree = DeflateTables.BuildTree(DeflateTables.CreateEntries(codeLengths));
			int[] lengths = ReadCodeLengths(reader, codeLengthTree, literalCount + distanceCount);
			literalEntries = new HuffmanEntry[literalCount];
			for (int i = 0; i < literalCount; i++) {
				literalEntries[i].CodeLength = lengths[i];
			}
			DeflateTables.AssignCodes(literalEntries);
			distanceEntries = new HuffmanEntry[distanceCount];
			for (int i = 0; i < distanceCount; i++) {
				distanceEntries[i].CodeLength = lengths[i + literalCount];
			}
			DeflateTables.AssignCodes(distanceEntries);
		}

		/// <summary>
		/// Codes 0 to 15 are lengths; 16 repeats the previous length 3 to 6 times; 17 and 18 leave
		/// 3 to 10 or 11 to 138 entries at zero. The loop's own increment supplies one step, hence
		/// the -1: code 18 with extra bits 5 covers 16 entries.
		/// </summary>
		private static int[] ReadCodeLengths(BitReader reader, HuffmanTree tree, int count) {
			int[] lengths = new int[count];
			for (int i = 0; i < count; i++) {
				int code = DecodeSymbol(reader, tree);
				if (code < 16) {
					lengths[i] = code;
				} else if (code == 16) {
					int repeat = reader.ReadBits(2) + 3;
					for (int j = 0; j < repeat; j++) {
						lengths[i + j] = lengths[i - 1];
					}
					i += repeat - 1;
				} else {
					if (code == 17) {
						i += reader.ReadBits(3) + 3 - 1;
					} else if (code == 18) {
						int zeros = reader.ReadBits(7) + 11;
						i += zeros - 1;
					}
				}
			}
			return lengths;
		}
	}

	private sealed class BitReader {
		private uint bitBuffer;
		private int bitPosition;
		private int bitCount;
		private Stream stream;
		internal long totalBits;

		internal BitReader(Stream stream) {
			this.stream = stream;
		}

		/// <summary>
		/// Bits are taken least significant first, loading whole bytes only until count bits are
		/// available, so at most 7 unused bits stay buffered. Example: ReadBits(3) on an empty
		/// buffer loads one byte; a following ReadBits(6) loads a second, takes bits 3 to 8, then
		/// shifts out those 9, leaving 7. At end of input the checked cast of ReadByte's -1 throws
		/// OverflowException.
		/// </summary>
		internal int ReadBits(int count) {
			totalBits += count;
			for (int missing = count - (bitCount - bitPosition); missing > 0; missing -= 8) {
				bitBuffer |= checked((uint)stream.ReadByte()) << bitCount;
				bitCount += 8;
			}
			int value = (int)(bitBuffer >> bitPosition) & ((1 << count) - 1);
			bitPosition += count;
			if (bitCount == bitPosition) {
				bitCount = bitPosition = 0;
				bitBuffer = 0;
				return value;
			}
			if (bitPosition >= 8) {
				bitBuffer >>= bitPosition;
				bitCount -= bitPosition;
				bitPosition = 0;
			}
			return value;
		}

		/// <summary>
		/// Drops the unused bits of the current byte and counts them in totalBits, so the next read
		/// starts on a byte boundary.
		/// </summary>
		internal void AlignToByte() {
			if (bitCount != bitPosition) {
				totalBits += (bitCount - bitPosition);
			}
			bitCount = bitPosition = 0;
			bitBuffer = 0;
		}

		/// <summary>
		/// Reads straight from the stream, bypassing the bit buffer, so AlignToByte must run first;
		/// if input ends early the rest of buffer is left unfilled.
		/// </summary>
		internal void ReadRaw(byte[] buffer, int offset, int count) {
			int read;
			while (count > 0 && (read = stream.Read(buffer, offset, count)) > 0) {
				totalBits += (read << 3);
				offset += read;
				count -= read;
			}
		}
	}

	private sealed class SlidingWindow {
		private byte[] buffer;
		private int position;
		internal int size;
		internal long totalWritten;

		internal SlidingWindow(int size) {
			this.size = size;
			buffer = new byte[size];
		}

		internal void WriteByte(byte value) {
			buffer[position++] = value;
			if (position >= size) {
				position = 0;
			}
			++totalWritten;
		}

		internal void WriteBytes(byte[] data, int offset, int count) {
			totalWritten += count;
			if (count >= size) {
				System.Array.Copy(data, offset + count - size, buffer, 0, size);
				position = 0;
				return;
			}
			if (position + count > size) {
				int head = size - position;
				System.Array.Copy(data, offset, buffer, position, head);
				int rest = position + count - size;
				System.Array.Copy(data, offset + head, buffer, 0, rest);
				position = rest;
				return;
			}
			System.Array.Copy(data, offset, buffer, position, count);
			position += count;
			if (position == size) {
				position = 0;
			}
		}

		/// <summary>
		/// Returns length bytes starting distance bytes before position; length must not exceed
		/// distance, as CopyMatch ensures. A start before index 0 wraps: size 32769, position 5,
		/// distance 10, length 8 gives tail 5, so indices 32764 to 32768 then 0 to 2.
		/// </summary>
		internal byte[] CopyRecent(int distance, int length) {
			byte[] result = new byte[length];
			if (position >= distance) {
				System.Array.Copy(buffer, position - distance, result, 0, length);
				return result;
			}
			int tail = distance - position;
			if (tail >= length) {
				System.Array.Copy(buffer, size - tail, result, 0, length);
				return result;
			}
			System.Array.Copy(buffer, size - tail, result, 0, tail);
			System.Array.Copy(buffer, 0, result, tail, length - tail);
			return result;
		}
	}
}
