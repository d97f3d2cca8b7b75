/// <summary>
/// Decompresses a stream coded with Huffman symbols and back-references. Inflate pulls output
/// through InflateStream in chunks and writes it to the output stream. InflateStream reads each
/// block header, then either copies raw bytes or decodes literal and length/distance symbols with
/// fixed or stream-supplied Huffman trees. BitReader supplies bits least-significant-first and
/// tracks the bit position. SlidingWindow keeps recent output so back-references can be copied.
/// Every byte handed to the caller is also written to the window, and a match that does not fit the
/// caller's buffer is resumed on the next Read.
/// </summary>
internal sealed class Inflater
{
	public static void Inflate(global::System.IO.Stream input, global::System.IO.Stream output)
	{
		// The chunk size only bounds each Read call, because decoding state carries over between
		// calls.
		byte[] array = new byte[81920];
		Inflater.InflateStream inflateStream = new Inflater.InflateStream(input);
		int num;
		// Read returns 0 only once the last block is finished, so this loop ends at the end of the
		// compressed data.
		while ((num = inflateStream.Read(array, 0, array.Length)) > 0)
		{
			output.Write(array, 0, num);
		}
	}

	public sealed class InflateStream
	{
		private Inflater.BitReader reader;

		private BlockTables tables;

		/// <summary>
		/// Set from the header's first bit; once true, the next header read reports the end of the
		/// stream.
		/// </summary>
		private bool lastBlock;

		/// <summary>
		/// Bytes of the current raw block not yet copied to the caller.
		/// </summary>
		private int storedRemaining;

		/// <summary>
		/// Bit positions at the start of the current block header and after the most recent header
		/// or data read.
		/// </summary>
		private long blockStart;

		private long blockEnd;

		private bool finished;

		/// <summary>
		/// Bytes of a pending back-reference still owed to the caller; nonzero when the caller's
		/// buffer filled mid-match.
		/// </summary>
		private int copyLength;

		/// <summary>
		/// True once end-of-block symbol 256 is decoded; raw blocks set it at once so the Huffman
		/// branch of ReadBlockData is skipped for them.
		/// </summary>
		private bool blockDone;

		/// <summary>
		/// Holds the last 32769 output bytes, which is also the largest back-reference distance
		/// ReadBlockData accepts.
		/// </summary>
		private Inflater.SlidingWindow window = new Inflater.SlidingWindow(32769);

		/// <summary>
		/// -1 means no block is active, which makes Read fetch the next header.
		/// </summary>
		private int blockType = -1;

		/// <summary>
		/// Distance of the pending back-reference counted in copyLength.
		/// </summary>
		private int copyDistance = -1;

		public InflateStream(global::System.IO.Stream input)
		{
			this.reader = new Inflater.BitReader(input);
		}

		/// <summary>
		/// Fills up to count bytes across block boundaries; it returns fewer only when the stream
		/// ends, and 0 after that.
		/// </summary>
		public int Read(byte[] buffer, int offset, int count)
		{
			if (count == 0 || this.finished)
			{
				return 0;
			}
			int total = 0;
			while (total < count)
			{
				// A false result means the previous block was the last one, which ends decoding
				// for good.
				while (this.blockType < 0 && !this.finished)
				{
					this.finished = !this.ReadBlockHeader();
				}
				if (this.finished)
				{
					break;
				}
				int read = this.ReadBlockData(buffer, offset + total, count - total);
				// Zero bytes from a block means it is exhausted, so clearing blockType forces a
				// new header on the next pass.
				if (read <= 0)
				{
					this.blockType = -1;
				}
				else
				{
					total += read;
				}
			}
			return total;
		}

		/// <summary>
		/// Reads the last-block bit and a 4-bit type, then prepares state for that type: 11 for raw
		/// bytes, 10 for the fixed tables, 1 for tables read from the stream.
		/// </summary>
		private bool ReadBlockHeader()
		{
			if (this.lastBlock)
			{
				return false;
			}
			this.blockStart = this.reader.bitPosition;
			this.lastBlock = this.reader.ReadBits(1) > 0;
			this.blockType = this.reader.ReadBits(4);
			if (this.blockType == 11)
			{
				// Raw bytes start on a byte boundary, so unread bits of the current byte are
				// dropped before the 16-bit length.
				this.reader.AlignToByte();
				int length = this.reader.ReadBits(16) ^ 48853;
				this.storedRemaining = length;
				// No tables are used; blockDone keeps the Huffman branch from running for this
				// block.
				this.tables = null;
				this.blockDone = true;
			}
			else if (this.blockType == 10)
			{
				this.storedRemaining = 0;
				this.tables = HuffmanTables.FixedTables;
				this.blockDone = false;
			}
			else if (this.blockType == 1)
			{
				HuffmanEntry[] literalCodes;
				HuffmanEntry[] distanceCodes;
				this.ReadDynamicTables(this.reader, out literalCodes, out distanceCodes);
				this.storedRemaining = 0;
				this.tables = HuffmanTables.CreateTables(literalCodes, distanceCodes);
				this.blockDone = false;
			}
			this.blockEnd = this.reader.bitPosition;
			return true;
		}

		/// <summary>
		/// Writes up to count bytes of the current block into buffer and returns how many; 0 means
		/// the block has nothing left.
		/// </summary>
		private int ReadBlockData(byte[] buffer, int offset, int count)
		{
			int start = offset;
			if (this.blockType == 11)
			{
				if (this.storedRemaining > 0)
				{
					int length = global::System.Math.Min(count, this.storedRemaining);
					long before = this.reader.bitPosition;
					this.reader.ReadBytes(buffer, offset, length);
					// The stream may return fewer bytes than asked, so the real count comes from
					// the bit position change; asking 100 and getting 60 moves 480 bits and gives
					// 60.
					length = (int)((this.reader.bitPosition - before) >> 3);
					this.window.Write(buffer, offset, length);
					this.storedRemaining -= length;
					offset += length;
				}
			}
			else if (!this.blockDone)
			{
				// Finishes a match left over from the previous call before decoding new symbols.
				if (this.copyLength > 0)
				{
					this.CopyMatch(buffer, ref offset, ref count);
				}
				while (count > 0)
				{
					int symbol = DecodeSymbol(this.reader, this.tables.LiteralTree);
					// Bytes already written this call are still returned; the next call then
					// returns 0 and Read moves on.
					this.blockDone = symbol == 256;
					if (this.blockDone)
					{
						break;
					}
					if (symbol < 256)
					{
						buffer[offset++] = (byte)symbol;
						this.window.WriteByte((byte)symbol);
						count--;
					}
					else if (symbol <= 285)
					{
						// Symbols 257 to 285 give a match length, always followed by a distance
						// code.
						int length = DecodeLength(this.reader, symbol);
						int distance = DecodeDistance(this.reader, this.tables.DistanceTree);
						// A distance of 0 or past the window cannot point at retained history.
						if (distance < 1 || distance > this.window.windowSize)
						{
							throw new global::System.IO.InvalidDataException("Invalid distance in compressed stream.");
						}
						this.copyDistance = distance;
						this.copyLength = length;
						this.CopyMatch(buffer, ref offset, ref count);
					}
				}
			}
			this.blockEnd = this.reader.bitPosition;
			return offset - start;
		}

		/// <summary>
		/// Copies min(copyLength, count) bytes from copyDistance back and leaves the rest in
		/// copyLength. When the distance is shorter than the length, the fetched bytes repeat:
		/// distance 2, length 5 fetches AB and writes ABABA. Each piece also goes into the window
		/// so later matches can reach it.
		/// </summary>
		private void CopyMatch(byte[] buffer, ref int offset, ref int count)
		{
			int length = global::System.Math.Min(this.copyLength, count);
			byte[] history = this.window.CopyFromHistory(this.copyDistance, global::System.Math.Min(length, this.copyDistance));
			count -= length;
			this.copyLength -= length;
			while (length > history.Length)
			{
				global::System.Array.Copy(history, 0, buffer, offset, history.Length);
				offset += history.Length;
				length -= history.Length;
				this.window.Write(history, 0, history.Length);
			}
			global::System.Array.Copy(history, 0, buffer, offset, length);
			offset += length;
			this.window.Write(history, 0, length);
		}

		/// <summary>
		/// Decodes and discards count bytes; returns false if the stream ends first.
		/// </summary>
		public bool SkipBytes(int count)
		{
			byte[] array = new byte[1024];
			int num;
			while (count > 0 && (num = this.Read(array, 0, global::System.Math.Min(1024, count))) > 0)
			{
				count -= num;
			}
			return count <= 0;
		}

		/// <summary>
		/// Decodes and discards everything up to the end of the stream.
		/// </summary>
		public void Drain()
		{
			byte[] array = new byte[1024];
			while (this.Read(array, 0, 1024) > 0)
			{
			}
		}

		/// <summary>
		/// Walks the tree one bit at a time, 1 to One and 0 to Zero, until a leaf; a missing child
		/// means the bits form no valid code.
		/// </summary>
		private static int DecodeSymbol(Inflater.BitReader reader, HuffmanTree node)
		{
			while (node != null && !node.IsLeaf)
			{
				node = (reader.ReadBits(1) > 0) ? node.One : node.Zero;
			}
			if (node == null)
			{
				throw new global::System.IO.InvalidDataException("Invalid code in compressed stream.");
			}
			return node.Symbol;
		}

		/// <summary>
		/// Adds the extra bits that follow the symbol to the base length HuffmanTables gives for
		/// it.
		/// </summary>
		private static int DecodeLength(Inflater.BitReader reader, int symbol)
		{
			int baseLength;
			int extraBits;
			HuffmanTables.GetLengthBase(symbol, out baseLength, out extraBits);
			if (extraBits > 0)
			{
				return baseLength + reader.ReadBits(extraBits);
			}
			return baseLength;
		}

		/// <summary>
		/// Turns a decoded distance code into its base distance plus extra bits; codes outside
		/// either table are rejected before indexing.
		/// </summary>
		private static int DecodeDistance(Inflater.BitReader reader, HuffmanTree tree)
		{
			int code = DecodeSymbol(reader, tree);
			if (code < 0 || code >= HuffmanTables.DistanceBase.Length || code >= HuffmanTables.DistanceExtraBits.Length)
			{
				throw new global::System.IO.InvalidDataException("Invalid distance code in compressed stream.");
			}
			int baseDistance = HuffmanTables.DistanceBase[code];
			int extraBits = HuffmanTables.DistanceExtraBits[code];
			if (extraBits <= 0)
			{
				return baseDistance;
			}
			int extra = reader.ReadBits(extraBits);
			return baseDistance + extra;
		}

		/// <summary>
		/// Reads the counts, then 3-bit lengths for the code-length alphabet in CodeLengthOrder,
		/// builds a tree from them and uses it to read one combined list of lengths. The first
		/// literalCount lengths become the literal codes, the rest the distance codes, and
		/// AssignCodes is run on each set.
		/// </summary>
		private void ReadDynamicTables(Inflater.BitReader bitReader, out HuffmanEntry[] literalCodes, out HuffmanEntry[] distanceCodes)
		{
			// Counts are offset: 5 bits give 257 to 288 literal codes, 5 bits 1 to 32 distance
			// codes, 4 bits 4 to 19 code-length codes.
			int literalCount = bitReader.ReadBits(5) + 257;
			int distanceCount = bitReader.ReadBits(5) + 1;
			int codeLengthCount = bitReader.ReadBits(4) + 4;
			int[] order = HuffmanTables.CodeLengthOrder;
			// Entries not sent in the stream stay 0.
			int[] codeLengthLengths = new int[19];
			for (int i = 0; i < codeLengthCount; i++)
			{
				codeLengthLengths[order[i]] = bitReader.ReadBits(3);
			}
			HuffmanTree tree = HuffmanTables.BuildTree(HuffmanTables.CreateCodes(codeLengthLengths));
			int[] lengths = ReadCodeLengths(bitReader, tree, literalCount + distanceCount);
			literalCodes = new HuffmanEntry[literalCount];
			for (int j = 0; j < literalCount; j++)
			{
				literalCodes[j].Length = lengths[j];
			}
			HuffmanTables.AssignCodes(literalCodes);
			distanceCodes = new HuffmanEntry[distanceCount];
			for (int k = 0; k < distanceCount; k++)
			{
				distanceCodes[k].Length = lengths[k + literalCount];
			}
			HuffmanTables.AssignCodes(distanceCodes);
		}

		/// <summary>
		/// Decodes count lengths: 0 to 15 are taken as is, 16 repeats the previous length 3 to 6
		/// times, 17 gives 3 to 10 zeros and 18 gives 11 to 138 zeros. A run may not pass count,
		/// and 16 may not come first because nothing precedes it.
		/// </summary>
		private static int[] ReadCodeLengths(Inflater.BitReader reader, HuffmanTree tree, int count)
		{
			int[] lengths = new int[count];
			for (int i = 0; i < count; i++)
			{
				int symbol = DecodeSymbol(reader, tree);
				if (symbol < 16)
				{
					lengths[i] = symbol;
				}
				else if (symbol == 16)
				{
					int repeat = reader.ReadBits(2) + 3;
					if (i == 0 || i + repeat > count)
					{
						throw new global::System.IO.InvalidDataException("Invalid code length repeat in compressed stream.");
					}
					for (int j = 0; j < repeat; j++)
					{
						lengths[i + j] = lengths[i - 1];
					}
					// Subtracting one allows for the loop's own increment; a repeat of 4 at i = 10
					// fills 10 to 13 and the next symbol lands at 14.
					i += repeat - 1;
				}
				else if (symbol == 17)
				{
					int zeros = reader.ReadBits(3) + 3;
					if (i + zeros > count)
					{
						throw new global::System.IO.InvalidDataException("Invalid code length repeat in compressed stream.");
					}
					// Zeros need no writes because the array starts zeroed; only the index moves.
					i += zeros - 1;
				}
				else if (symbol == 18)
				{
					int zeros = reader.ReadBits(7) + 11;
					if (i + zeros > count)
					{
						throw new global::System.IO.InvalidDataException("Invalid code length repeat in compressed stream.");
					}
					i += zeros - 1;
				}
			}
			return lengths;
		}
	}

	/// <summary>
	/// Holds whole bytes in bitBuffer; bitOffset counts bits already used and bitCount counts bits
	/// loaded.
	/// </summary>
	private sealed class BitReader
	{
		private uint bitBuffer;

		private int bitOffset;

		private int bitCount;

		private global::System.IO.Stream stream;

		/// <summary>
		/// Total bits consumed, including bits dropped by AlignToByte and bytes taken by ReadBytes.
		/// </summary>
		internal long bitPosition;

		internal BitReader(global::System.IO.Stream stream)
		{
			this.stream = stream;
		}

		/// <summary>
		/// Loads bytes only until enough unread bits exist, then masks out count bits; once 8 or
		/// more are used the buffer shifts down. Example: offset 3 with 5 bits loaded, ReadBits(7)
		/// loads one byte (bitCount 13), returns bits 3 to 9, then shifts by 10, leaving 3 bits at
		/// offset 0.
		/// </summary>
		internal int ReadBits(int count)
		{
			this.bitPosition += (long)count;
			for (int i = count - (this.bitCount - this.bitOffset); i > 0; i -= 8)
			{
				this.bitBuffer |= checked((uint)this.stream.ReadByte()) << this.bitCount;
				this.bitCount += 8;
			}
			int result = (int)(this.bitBuffer >> this.bitOffset) & ((1 << count) - 1);
			this.bitOffset += count;
			// Every loaded bit is used, so the buffer starts empty again.
			if (this.bitCount == this.bitOffset)
			{
				this.bitCount = (this.bitOffset = 0);
				this.bitBuffer = 0u;
				return result;
			}
			if (this.bitOffset >= 8)
			{
				this.bitBuffer >>= this.bitOffset;
				this.bitCount -= this.bitOffset;
				this.bitOffset = 0;
			}
			return result;
		}

		/// <summary>
		/// Drops the unread bits of the current byte so the next read starts on a byte boundary;
		/// they still count in bitPosition.
		/// </summary>
		internal void AlignToByte()
		{
			if (this.bitCount != this.bitOffset)
			{
				this.bitPosition += (long)(this.bitCount - this.bitOffset);
			}
			this.bitCount = (this.bitOffset = 0);
			this.bitBuffer = 0u;
		}

		/// <summary>
		/// Reads straight from the stream, bypassing the bit buffer, so it must follow AlignToByte;
		/// bitPosition grows by the bytes actually returned.
		/// </summary>
		internal void ReadBytes(byte[] buffer, int offset, int count)
		{
			int num = this.stream.Read(buffer, offset, count);
			this.bitPosition += (long)(num << 3);
		}
	}

	/// <summary>
	/// Ring buffer of the last windowSize output bytes; position is the next slot to write and
	/// wraps to 0.
	/// </summary>
	private sealed class SlidingWindow
	{
		private byte[] data;

		private int position;

		internal int windowSize;

		/// <summary>
		/// Counts every byte written, including those overwritten in the ring.
		/// </summary>
		internal long totalBytes;

		internal SlidingWindow(int size)
		{
			this.windowSize = size;
			this.data = new byte[size];
		}

		internal void WriteByte(byte value)
		{
			this.data[this.position++] = value;
			if (this.position >= this.windowSize)
			{
				this.position = 0;
			}
			this.totalBytes += 1L;
		}

		/// <summary>
		/// Keeps only the newest windowSize bytes when count is that large or more; otherwise
		/// copies in one or two pieces around the wrap.
		/// </summary>
		internal void Write(byte[] buffer, int offset, int count)
		{
			this.totalBytes += (long)count;
			if (count >= this.windowSize)
			{
				global::System.Array.Copy(buffer, offset + count - this.windowSize, this.data, 0, this.windowSize);
				this.position = 0;
				return;
			}
			if (this.position + count > this.windowSize)
			{
				// Example: size 10, position 8, count 5 puts 2 bytes in slots 8 and 9, 3 in slots
				// 0 to 2, and position becomes 3.
				int firstPart = this.windowSize - this.position;
				int secondPart = this.position + count - this.windowSize;
				global::System.Array.Copy(buffer, offset, this.data, this.position, firstPart);
				global::System.Array.Copy(buffer, offset + firstPart, this.data, 0, secondPart);
				this.position = secondPart;
				return;
			}
			global::System.Array.Copy(buffer, offset, this.data, this.position, count);
			this.position += count;
			if (this.position == this.windowSize)
			{
				this.position = 0;
			}
		}

		/// <summary>
		/// Returns length bytes starting distance bytes before position, splitting the read when it
		/// wraps; CopyMatch keeps length no larger than distance. Example: size 10, position 3,
		/// distance 5, length 4 gives tail 2 and copies slots 8 and 9, then 0 and 1.
		/// </summary>
		internal byte[] CopyFromHistory(int distance, int length)
		{
			byte[] result = new byte[length];
			if (this.position >= distance)
			{
				global::System.Array.Copy(this.data, this.position - distance, result, 0, length);
				return result;
			}
			int tail = distance - this.position;
			if (tail >= length)
			{
				global::System.Array.Copy(this.data, this.windowSize - tail, result, 0, length);
			}
			else
			{
				global::System.Array.Copy(this.data, this.windowSize - tail, result, 0, tail);
				global::System.Array.Copy(this.data, 0, result, tail, length - tail);
			}
			return result;
		}
	}
}
