/// <summary>
/// Compresses bytes written to a stream into DEFLATE-format blocks: literals and back-references up
/// to 258 bytes long, coded with fixed or per-block Huffman tables, or stored raw.
/// DeflateOutputStream buffers small writes and hands chunks to HuffmanBlockEncoder.CompressBlock.
/// That method gets a symbol list from MatchFinder, which keeps recent input in a SlidingWindow and
/// indexes it with a HashChain. It then counts symbol frequencies and picks whichever of stored,
/// fixed or dynamic coding it estimates smallest. Output goes bit by bit through one BitWriter, so
/// every block's bits must be written in stream order on that writer.
/// </summary>
[System.Obsolete]
internal sealed class DeflateEncoder
{
  /// <summary>
  /// Write-only stream. The matcher's history carries across writes because one encoder serves the
  /// whole stream, so data is compressed only in call order.
  /// </summary>
  public sealed class DeflateOutputStream : System.IO.Stream, System.IDisposable
  {
    private System.IO.Stream baseStream;
    private bool leaveOpen;
    private bool isOpen;
    /// <summary>
    /// Owns the BitWriter and match history for the stream; it is set to null on dispose.
    /// </summary>
    private DeflateEncoder.HuffmanBlockEncoder encoder;
    /// <summary>
    /// Staging buffer for writes smaller than 8192 bytes; bufferCount is how much of it is filled.
    /// </summary>
    private byte[] buffer;
    private int bufferCount;
    public System.IO.Stream BaseStream
    {
      get
      {
        return this.baseStream;
      }
    }
    public DeflateOutputStream(System.IO.Stream stream) : this(stream, false)
    {
    }
    public DeflateOutputStream(System.IO.Stream stream, bool leaveOpen)
    {
      this.baseStream = stream;
      this.leaveOpen = leaveOpen;
      this.isOpen = true;
      this.buffer = new byte[8192];
      this.encoder = new DeflateEncoder.HuffmanBlockEncoder(stream);
    }
    public override bool CanSeek
    {
      get
      {
        return false;
      }
    }
    public override bool CanRead
    {
      get
      {
        return false;
      }
    }
    public override bool CanWrite
    {
      get
      {
        return true;
      }
    }
    public override long Length
    {
      get
      {
        return 0L;
      }
    }
    public override long Position
    {
      get
      {
        return 0L;
      }
      set
      {
      }
    }
    public override long Seek(long offset, System.IO.SeekOrigin origin)
    {
      return 0L;
    }
    public override void SetLength(long value)
    {
    }
    private void EnsureOpen()
    {
      if (!this.isOpen)
      {
        throw new System.InvalidOperationException("Stream is closed.");
      }
    }
    public override int Read(byte[] buffer, int offset, int count)
    {
      return 0;
    }
    /// <summary>
    /// Small writes are staged and compressed 8192 bytes at a time. Large ones skip the buffer,
    /// after any staged bytes have gone out first so the output keeps input order.
    /// </summary>
    public override void Write(byte[] buffer, int offset, int count)
    {
      this.EnsureOpen();
      // Flushing here, before anything is copied, means the Array.Copy below never runs past the
      // 8192-byte buffer.
      if (this.bufferCount + count > 8192)
      {
        this.FlushBuffer();
      }
      if (count >= 8192)
      {
        int i = 0;
        // Cuts large writes into chunks of at most 32768 bytes, the WindowSize. For count 70000
        // the chunks are 32768, 32768 and 4464. The last chunk is always 1 to 32768 bytes.
        while (count - i > 32768)
        {
          this.encoder.CompressBlock(buffer, offset + i, 32768, false);
          i += 32768;
        }
        this.encoder.CompressBlock(buffer, offset + i, count - i, false);
        return;
      }
      // Here count is below 8192, and any earlier overflow was flushed, so the copy fits.
      System.Array.Copy(buffer, offset, this.buffer, this.bufferCount, count);
      this.bufferCount += count;
      // A full buffer is compressed at once, so the next Write starts with an empty buffer.
      if (this.bufferCount == 8192)
      {
        this.FlushBuffer();
      }
    }
    private void FlushBuffer()
    {
      if (this.bufferCount > 0)
      {
        this.encoder.CompressBlock(this.buffer, 0, this.bufferCount, false);
        this.bufferCount = 0;
      }
    }
    /// <summary>
    /// Compresses what is staged, then ends with an empty sync block so everything so far reaches
    /// the base stream on a byte boundary. Each call adds that block even when nothing is pending.
    /// </summary>
    public override void Flush()
    {
      this.EnsureOpen();
      if (this.bufferCount > 0)
      {
        this.FlushBuffer();
      }
      this.encoder.FinishBlock(true, false);
      this.BaseStream.Flush();
    }
    /// <summary>
    /// Whichever branch runs, exactly one block carries the final flag: the last staged data, or a
    /// block holding only the end code.
    /// </summary>
    private void WriteFinalBlock()
    {
      if (this.bufferCount > 0)
      {
        this.encoder.CompressBlock(this.buffer, 0, this.bufferCount, true);
        return;
      }
      this.encoder.FinishBlock(false, true);
    }
    public override void Close()
    {
      ((System.IDisposable)this).Dispose();
    }
    /// <summary>
    /// Guarded by isOpen, so a second Close or Dispose writes nothing more. base.Close still runs
    /// each time.
    /// </summary>
    void System.IDisposable.Dispose()
    {
      if (this.isOpen)
      {
        this.WriteFinalBlock();
        this.buffer = null;
        this.encoder = null;
        // With leaveOpen the base stream stays usable and referenced. The compressed data has
        // already been written into it by WriteFinalBlock.
        if (!this.leaveOpen)
        {
          this.baseStream.Close();
          this.baseStream = null;
        }
        this.isOpen = false;
      }
      base.Close();
    }
  }
  /// <summary>
  /// Writes single DEFLATE blocks onto a base stream through a shared BitWriter. Bits left over
  /// from one block continue straight into the next, so calls on one instance must follow output
  /// order.
  /// </summary>
  public sealed class HuffmanBlockEncoder
  {
    /// <summary>
    /// Largest chunk DeflateOutputStream hands to CompressBlock. It matches the HashChain size used
    /// by MatchFinder.
    /// </summary>
    public const int WindowSize = 32768;
    private System.IO.Stream baseStream;
    private DeflateEncoder.BitWriter bitWriter;
    private DeflateEncoder.MatchFinder matchFinder;
    /// <summary>
    /// Shared by every instance. The static constructor sets each field to -1, and while a field is
    /// -1 its property returns a built-in default.
    /// </summary>
    private static int fixedLiteralCodes;
    private static int fixedDistanceCodes;
    private static int dynamicLiteralCodes;
    private static int staticLiteralCodes;
    private static int staticDistanceCodes;
    public System.IO.Stream BaseStream
    {
      get
      {
        return this.baseStream;
      }
    }
    /// <summary>
    /// Used as bit widths and values for block header fields. Setting a value changes output for
    /// all encoders, and setting -1 brings the default back.
    /// </summary>
    public static int FixedLiteralCodes
    {
      get
      {
        if (DeflateEncoder.HuffmanBlockEncoder.fixedLiteralCodes == -1)
        {
          return 3;
        }
        return DeflateEncoder.HuffmanBlockEncoder.fixedLiteralCodes;
      }
      set
      {
        DeflateEncoder.HuffmanBlockEncoder.fixedLiteralCodes = value;
      }
    }
    public static int FixedDistanceCodes
    {
      get
      {
        if (DeflateEncoder.HuffmanBlockEncoder.fixedDistanceCodes == -1)
        {
          return 57671;
        }
        return DeflateEncoder.HuffmanBlockEncoder.fixedDistanceCodes;
      }
      set
      {
        DeflateEncoder.HuffmanBlockEncoder.fixedDistanceCodes = value;
      }
    }
    public static int DynamicLiteralCodes
    {
      get
      {
        if (DeflateEncoder.HuffmanBlockEncoder.dynamicLiteralCodes == -1)
        {
          return 5;
        }
        return DeflateEncoder.HuffmanBlockEncoder.dynamicLiteralCodes;
      }
      set
      {
        DeflateEncoder.HuffmanBlockEncoder.dynamicLiteralCodes = value;
      }
    }
    public static int StaticLiteralCodes
    {
      get
      {
        if (DeflateEncoder.HuffmanBlockEncoder.staticLiteralCodes == -1)
        {
          return 3;
        }
        return DeflateEncoder.HuffmanBlockEncoder.staticLiteralCodes;
      }
      set
      {
        DeflateEncoder.HuffmanBlockEncoder.staticLiteralCodes = value;
      }
    }
    public static int StaticDistanceCodes
    {
      get
      {
        if (DeflateEncoder.HuffmanBlockEncoder.staticDistanceCodes == -1)
        {
          return 4;
        }
        return DeflateEncoder.HuffmanBlockEncoder.staticDistanceCodes;
      }
      set
      {
        DeflateEncoder.HuffmanBlockEncoder.staticDistanceCodes = value;
      }
    }
    /// <summary>
    /// The BitWriter and the encoder both write to the same stream. Raw stored data is written
    /// straight to the stream, so it must only follow a FlushBits.
    /// </summary>
    public HuffmanBlockEncoder(System.IO.Stream stream)
    {
      this.baseStream = stream;
      this.bitWriter = new DeflateEncoder.BitWriter(stream);
      this.matchFinder = new DeflateEncoder.MatchFinder();
    }
    /// <summary>
    /// Walks the symbol layout made by SymbolBuffer. A literal or the end code (256 or less) takes
    /// one entry. A match takes four: length code, length extra value, distance code, distance
    /// extra value. extraBits holds two widths per match, read with a second index j.
    /// </summary>
    internal void CountSymbolFrequencies(DeflateEncoder.SymbolBuffer symbols, out int[] literalFrequencies, out int[] distanceFrequencies, out int extraBitCount)
    {
      int i = 0;
      int j = 0;
      literalFrequencies = new int[286];
      distanceFrequencies = new int[30];
      extraBitCount = 0;
      while (i < symbols.codes.Count)
      {
        ushort symbol = (ushort)symbols.codes[i];
        // Length codes are always above 256, so this test tells a match apart from a literal or
        // the end code.
        if (symbol > 256)
        {
          literalFrequencies[(int)symbol]++;
          distanceFrequencies[(int)((ushort)symbols.codes[i + 2])]++;
          i += 4;
          // Adds the widths of the length and distance extra fields. These bits are the same
          // whatever tables are chosen, so they are added to every size estimate.
          extraBitCount = extraBitCount + (symbols.extraBits[j] + symbols.extraBits[j + 1]);
          j += 2;
        }
        else
        {
          literalFrequencies[(int)symbol]++;
          i++;
        }
      }
    }
    /// <summary>
    /// With syncFlush, emits an empty stored block: the header bits, padding, then the 16-bit length
    /// field for a zero length. Otherwise it emits a block holding only the end-of-block code from the fixed table.
    /// </summary>
    public void FinishBlock(bool syncFlush, bool isFinal)
    {
      // The final flag always comes first, before the block type bits.
      this.bitWriter.WriteBit(isFinal);
      if (syncFlush)
      {
        this.bitWriter.WriteBits(DynamicLiteralCodes, FixedLiteralCodes);
        this.bitWriter.FlushBits();
        this.bitWriter.WriteBits((ushort)(0 ^ FixedDistanceCodes), 16);
      }
      else
      {
        this.bitWriter.WriteBits(StaticLiteralCodes, FixedLiteralCodes);
        Point endCode = HuffmanCoding.FixedLiteralCodeTable[256];
        this.bitWriter.WriteBitsReversed(endCode.X, endCode.Y);
      }
      // Only the final block pads to a byte. Otherwise trailing bits wait in the BitWriter for the
      // next block.
      if (isFinal)
      {
        this.bitWriter.FlushBits();
      }
    }
    /// <summary>
    /// A stored block from the given bytes: header, byte alignment, a 16-bit field built from
    /// count, then the raw bytes. This path never flushes after the field, so the raw bytes are
    /// written correctly only when the writer is byte-aligned after it.
    /// </summary>
    public void StoreBlock(byte[] data, int offset, int count, bool isFinal)
    {
      this.bitWriter.WriteBit(isFinal);
      this.bitWriter.WriteBits(DynamicLiteralCodes, FixedLiteralCodes);
      this.bitWriter.FlushBits();
      int lengthCheck = count ^ FixedDistanceCodes;
      this.bitWriter.WriteBits((ushort)lengthCheck, 16);
      this.WriteRaw(data, offset, count);
    }
    /// <summary>
    /// Always runs the match finder first, even if the block ends up stored, so the history still
    /// grows by these bytes. It then compares estimated bit sizes of the three encodings and writes
    /// one block.
    /// </summary>
    public void CompressBlock(byte[] data, int offset, int count, bool isFinal)
    {
      DeflateEncoder.SymbolBuffer symbols = this.matchFinder.ProcessInput(data, offset, count);
      // The end code must be counted so it gets a Huffman code of its own; WriteSymbols emits it
      // last.
      symbols.AddEndOfBlock();
      int[] literalFrequencies;
      int[] distanceFrequencies;
      int extraBitCount;
      this.CountSymbolFrequencies(symbols, out literalFrequencies, out distanceFrequencies, out extraBitCount);
      int[] literalLengths = HuffmanCoding.BuildCodeLengths(literalFrequencies);
      int[] distanceLengths = HuffmanCoding.BuildCodeLengths(distanceFrequencies);
      // Bits for a stored block: count bytes of data plus 4 bytes of 16-bit fields. Padding to a
      // byte boundary after the leading bits is added below.
      int storedSize = (4 + count) * 8;
      // FreeBits is the space left in the partial byte. With FreeBits 5 the leading bits fit and 2
      // padding bits are added. With FreeBits 1 they spill into the next byte and 6 are added.
      if (this.bitWriter.FreeBits >= 3)
      {
        storedSize += this.bitWriter.FreeBits - 3;
      }
      else
      {
        storedSize += 5 + this.bitWriter.FreeBits;
      }
      // Sizes without any table header. The dynamic header is costed only if dynamic still looks
      // best.
      int dynamicSize = HuffmanCoding.CalculateBitCount(literalLengths, literalFrequencies) + HuffmanCoding.CalculateBitCount(distanceLengths, distanceFrequencies) + extraBitCount;
      int staticSize = HuffmanCoding.CalculateStaticBitCount(literalFrequencies, distanceFrequencies) + extraBitCount;
      // Dynamic is ruled out early if its data alone is no smaller than static or stored. That
      // avoids costing a header that could not change the choice.
      bool avoidDynamic = staticSize <= dynamicSize || !(storedSize > dynamicSize);
      if (!avoidDynamic)
      {
        int dynamicTotal = dynamicSize + this.EstimateDynamicHeaderSize(literalLengths, distanceLengths);
        avoidDynamic = staticSize <= dynamicTotal || !(storedSize > dynamicTotal);
      }
      // Ties go to fixed Huffman, since stored is picked only when it is strictly smaller.
      bool storedIsSmaller = storedSize < staticSize;
      this.bitWriter.WriteBit(isFinal);
      if (storedIsSmaller && avoidDynamic)
      {
        this.bitWriter.WriteBits(DynamicLiteralCodes, FixedLiteralCodes);
        this.bitWriter.FlushBits();
        int lengthCheck = count ^ FixedDistanceCodes;
        // Here count must be below 65536 so the value fits in 16 bits; WriteBits does not mask it.
        this.bitWriter.WriteBits(lengthCheck, 16);
        this.bitWriter.FlushBits();
        this.WriteRaw(data, offset, count);
      }
      else
      {
        Point[] literalCodes;
        Point[] distanceCodes;
        // Fixed tables need no header. Dynamic blocks write their table description before any
        // symbol.
        if (avoidDynamic)
        {
          this.bitWriter.WriteBits(StaticLiteralCodes, FixedLiteralCodes);
          literalCodes = HuffmanCoding.FixedLiteralCodeTable;
          distanceCodes = HuffmanCoding.FixedDistanceCodeTable;
        }
        else
        {
          this.bitWriter.WriteBits(StaticDistanceCodes, FixedLiteralCodes);
          this.WriteDynamicHeader(literalLengths, distanceLengths);
          literalCodes = HuffmanCoding.BuildCodes(literalLengths);
          distanceCodes = HuffmanCoding.BuildCodes(distanceLengths);
        }
        this.WriteSymbols(symbols, literalCodes, distanceCodes);
      }
      // Padding after the final block makes the last partial byte reach the stream.
      if (isFinal)
      {
        this.bitWriter.FlushBits();
      }
    }
    /// <summary>
    /// Drops all history, so later blocks cannot refer back to bytes compressed before this call.
    /// </summary>
    public void ResetState()
    {
      this.matchFinder = new DeflateEncoder.MatchFinder();
    }
    /// <summary>
    /// Emits the symbols through the chosen tables. Huffman codes are written bit-reversed, and
    /// extra fields are written as plain values. j steps through extraBits once per length and once
    /// per distance.
    /// </summary>
    private void WriteSymbols(DeflateEncoder.SymbolBuffer symbols, Point[] literalCodes, Point[] distanceCodes)
    {
      int i = 0;
      int j = 0;
      while (i < symbols.codes.Count)
      {
        int symbol = (ushort)symbols.codes[i];
        if (symbol <= 256)
        {
          Point literalCode = literalCodes[symbol];
          this.bitWriter.WriteBitsReversed(literalCode.X, literalCode.Y);
          i++;
          continue;
        }
        Point lengthCode = literalCodes[symbol];
        this.bitWriter.WriteBitsReversed(lengthCode.X, lengthCode.Y);
        // A zero width means the code needs no extra field. The value slot in codes is skipped
        // anyway.
        if (symbols.extraBits[j] > 0)
        {
          this.bitWriter.WriteBits((ushort)symbols.codes[i + 1], symbols.extraBits[j]);
        }
        // Moves past the length code and its extra value to the distance code.
        i += 2;
        j++;
        Point distanceCode = distanceCodes[(int)((ushort)symbols.codes[i])];
        this.bitWriter.WriteBitsReversed(distanceCode.X, distanceCode.Y);
        if (symbols.extraBits[j] > 0)
        {
          this.bitWriter.WriteBits((ushort)symbols.codes[i + 1], symbols.extraBits[j]);
        }
        i += 2;
        j++;
      }
    }
    /// <summary>
    /// Bypasses the BitWriter, so any pending bits must be flushed first or they would land after
    /// this data.
    /// </summary>
    private void WriteRaw(byte[] data, int offset, int count)
    {
      this.BaseStream.Write(data, offset, count);
    }
    /// <summary>
    /// Describes the dynamic tables. Trailing zero code lengths are dropped, the literal and
    /// distance lengths are run-length encoded together, and those symbols are Huffman coded with a
    /// third table whose own lengths are sent in 3-bit fields.
    /// </summary>
    private void WriteDynamicHeader(int[] literalLengths, int[] distanceLengths)
    {
      int[] codeLengthFrequencies = new int[19];
      int literalCount = 286;
      // Keeps at least 257 literal lengths and at least 1 distance length, the smallest counts the
      // header fields can express.
      while (literalCount > 257 && literalLengths[literalCount - 1] == 0)
      {
        literalCount--;
      }
      int distanceCount = 30;
      while (distanceCount > 1 && distanceLengths[distanceCount - 1] == 0)
      {
        distanceCount--;
      }
      int[] combinedLengths = new int[literalCount + distanceCount];
      System.Array.Copy(literalLengths, 0, combinedLengths, 0, literalCount);
      System.Array.Copy(distanceLengths, 0, combinedLengths, literalCount, distanceCount);
      // The result holds symbols 0 to 18. Each symbol 16 or above is followed by one entry with
      // its repeat value, which is not a symbol.
      int[] encodedLengths = HuffmanCoding.EncodeCodeLengths(combinedLengths, 0, combinedLengths.Length);
      // Counts only symbols, stepping over the repeat value after each 16 to 18.
      for (int k = 0; k < encodedLengths.Length; k++)
      {
        codeLengthFrequencies[encodedLengths[k]]++;
        if (encodedLengths[k] >= 16)
        {
          k++;
        }
      }
      // Capped at 7 bits so each length fits the 3-bit field written below.
      int[] codeLengthLengths = HuffmanCoding.BuildLimitedCodeLengths(codeLengthFrequencies, 7);
      int[] order = HuffmanCoding.CodeLengthOrder;
      int codeLengthCount = 19;
      // The code-length lengths are sent in CodeLengthOrder. Trailing zeros in that order are
      // trimmed, down to a minimum of 4.
      while (codeLengthCount > 4 && codeLengthLengths[order[codeLengthCount - 1]] == 0)
      {
        codeLengthCount--;
      }
      // Each count is stored minus its minimum (257, 1, 4), so it fits its 5, 5 or 4 bit field.
      // For example, 270 literal lengths are sent as 13.
      int literalHeader = literalCount - 257;
      int distanceHeader = distanceCount - 1;
      int codeLengthHeader = codeLengthCount - 4;
      Point[] codeLengthCodes = HuffmanCoding.BuildCodes(codeLengthLengths);
      this.bitWriter.WriteBits(literalHeader, 5);
      this.bitWriter.WriteBits(distanceHeader, 5);
      this.bitWriter.WriteBits(codeLengthHeader, 4);
      for (int n = 0; n < codeLengthCount; n++)
      {
        this.bitWriter.WriteBits(codeLengthLengths[order[n]], 3);
      }
      // Writes each run-length symbol. After a repeat symbol the next entry is its count, written
      // in as many bits as GetRepeatExtraBits gives for that symbol.
      for (int m = 0; m < encodedLengths.Length; m++)
      {
        int symbol = encodedLengths[m];
        Point code = codeLengthCodes[symbol];
        this.bitWriter.WriteBitsReversed(code.X, code.Y);
        if (symbol >= 16)
        {
          m++;
          this.bitWriter.WriteBits(encodedLengths[m], HuffmanCoding.GetRepeatExtraBits(symbol));
        }
      }
    }
    /// <summary>
    /// Estimates the bits WriteDynamicHeader would write, using the same trimming. Literal and
    /// distance lengths are run-length encoded separately here, but together when written, so a run
    /// that spans both tables may be counted differently.
    /// </summary>
    private int EstimateDynamicHeaderSize(int[] literalLengths, int[] distanceLengths)
    {
      int[] codeLengthFrequencies = new int[19];
      int extraBits = 0;
      int literalCount = 286;
      while (literalCount > 257 && literalLengths[literalCount - 1] == 0)
      {
        literalCount--;
      }
      // Repeat extra bits are added directly, because they cost the same whatever code-length tree
      // is chosen.
      int[] encodedLiterals = HuffmanCoding.EncodeCodeLengths(literalLengths, 0, literalCount);
      for (int k = 0; k < encodedLiterals.Length; k++)
      {
        codeLengthFrequencies[encodedLiterals[k]]++;
        if (encodedLiterals[k] >= 16)
        {
          extraBits += HuffmanCoding.GetRepeatExtraBits(encodedLiterals[k]);
          k++;
        }
      }
      int distanceCount = 30;
      while (distanceCount > 1 && distanceLengths[distanceCount - 1] == 0)
      {
        distanceCount--;
      }
      int[] encodedDistances = HuffmanCoding.EncodeCodeLengths(distanceLengths, 0, distanceCount);
      for (int m = 0; m < encodedDistances.Length; m++)
      {
        codeLengthFrequencies[encodedDistances[m]]++;
        if (encodedDistances[m] >= 16)
        {
          extraBits += HuffmanCoding.GetRepeatExtraBits(encodedDistances[m]);
          m++;
        }
      }
      int[] codeLengthLengths = HuffmanCoding.BuildCodeLengths(codeLengthFrequencies);
      int codeLengthBits = HuffmanCoding.CalculateBitCount(codeLengthFrequencies, codeLengthLengths);
      int[] order = HuffmanCoding.CodeLengthOrder;
      int codeLengthCount = 19;
      while (codeLengthCount > 4 && codeLengthLengths[order[codeLengthCount - 1]] == 0)
      {
        codeLengthCount--;
      }
      int codeLengthHeader = codeLengthCount - 4;
      // 14 bits for the three count fields, 3 bits for each code-length length sent, then the
      // coded lengths and their repeat bits.
      return 14 + (codeLengthHeader + 4) * 3 + codeLengthBits + extraBits;
    }
    static HuffmanBlockEncoder()
    {
      DeflateEncoder.HuffmanBlockEncoder.fixedLiteralCodes = -1;
      DeflateEncoder.HuffmanBlockEncoder.fixedDistanceCodes = -1;
      DeflateEncoder.HuffmanBlockEncoder.dynamicLiteralCodes = -1;
      DeflateEncoder.HuffmanBlockEncoder.staticLiteralCodes = -1;
      DeflateEncoder.HuffmanBlockEncoder.staticDistanceCodes = -1;
    }
  }
  /// <summary>
  /// Tuning for the match search. NiceLength ends a search early, and 0 turns matching off.
  /// GoodLength cuts the chain budget. MaxLazy is the length at or above which a match is taken
  /// without trying the next position. MaxChain caps the candidates examined.
  /// </summary>
  private sealed class CompressionSettings
  {
    public static readonly DeflateEncoder.CompressionSettings Default = new DeflateEncoder.CompressionSettings
    {
      GoodLength = 8,
      MaxLazy = 32,
      NiceLength = 128,
      MaxChain = 256
    };
    public int GoodLength;
    public int MaxLazy;
    public int NiceLength;
    public int MaxChain;
  }
  /// <summary>
  /// Turns input chunks into literal and match symbols against up to 32768 bytes of earlier input.
  /// The window holds twice that, so one new chunk always fits after a shift.
  /// </summary>
  private sealed class MatchFinder
  {
    private DeflateEncoder.SlidingWindow window;
    private DeflateEncoder.HashChain hashChain;
    private DeflateEncoder.CompressionSettings settings;
    /// <summary>
    /// Window index up to which bytes are in the hash chain. The chain's position counter advances
    /// one per window byte, so the chain and the window stay in step.
    /// </summary>
    private int hashedPosition;
    internal DeflateEncoder.CompressionSettings Settings
    {
      get
      {
        return this.settings;
      }
    }
    internal MatchFinder() : this(DeflateEncoder.CompressionSettings.Default)
    {
    }
    internal MatchFinder(DeflateEncoder.CompressionSettings settings)
    {
      this.settings = settings;
      // Capacity 65536 keeps up to 32768 bytes of history plus a new chunk of at most 32768 bytes.
      this.window = new DeflateEncoder.SlidingWindow(65536);
      this.hashChain = new DeflateEncoder.HashChain(32768);
      this.hashedPosition = 0;
    }
    /// <summary>
    /// Adds bytes to the history without producing symbols or hashing them. ProcessInput hashes
    /// them later through hashedPosition.
    /// </summary>
    public void AppendInput(byte[] data, int offset, int count)
    {
      if (this.window.Count + count > this.window.Capacity)
      {
        // Keeps only the newest 32768 bytes. With Count 60000 and count 8192 (68192 > 65536),
        // shift is 27232. With chunks of at most 32768, Count is above 32768 here, so shift is
        // positive.
        int shift = this.window.Count - 32768;
        this.window.Shift(shift);
        // If hashing had passed the cut, the mark moves down with the data. Otherwise the chain
        // position jumps over the discarded, never-hashed bytes to stay in step.
        if (this.hashedPosition >= shift)
        {
          this.hashedPosition -= shift;
        }
        else
        {
          this.hashChain.Skip(shift - this.hashedPosition);
          this.hashedPosition = 0;
        }
      }
      this.window.Append(data, offset, count);
    }
    public DeflateEncoder.SymbolBuffer ProcessInput(byte[] data, int offset, int count)
    {
      if (this.window.Count + count > this.window.Capacity)
      {
        int shift = this.window.Count - 32768;
        this.window.Shift(shift);
        if (this.hashedPosition >= shift)
        {
          this.hashedPosition -= shift;
        }
        else
        {
          this.hashChain.Skip(shift - this.hashedPosition);
          this.hashedPosition = 0;
        }
      }
      // start is where the new chunk begins in the window. Symbols are found only from there,
      // while matches may point back into older bytes.
      int start = this.window.Count;
      this.window.Append(data, offset, count);
      // Fills the hash gap left earlier, such as the last bytes of the previous chunk, which
      // FindMatches leaves unhashed.
      if (this.hashedPosition < start)
      {
        this.hashChain.InsertRange(this.window.Buffer, this.hashedPosition, start - this.hashedPosition);
      }
      DeflateEncoder.SymbolBuffer result;
      if (this.Settings.NiceLength > 0)
      {
        result = this.FindMatches(this.hashChain, this.window.Buffer, start, count, out this.hashedPosition);
      }
      else
      {
        result = this.EmitLiterals(this.window.Buffer, start, count);
      }
      return result;
    }
    private DeflateEncoder.SymbolBuffer EmitLiterals(byte[] buffer, int start, int count)
    {
      DeflateEncoder.SymbolBuffer symbols = new DeflateEncoder.SymbolBuffer();
      for (int i = 0; i < count; i++)
      {
        symbols.AddLiteral(buffer[i]);
      }
      return symbols;
    }
    /// <summary>
    /// Greedy matching with one step of lazy evaluation. At each position the longest match is
    /// found. If a longer one starts at the next byte, this byte becomes a literal and that match
    /// is reused. The last two bytes always become literals because the hash needs three bytes.
    /// </summary>
    private DeflateEncoder.SymbolBuffer FindMatches(DeflateEncoder.HashChain chain, byte[] buffer, int start, int count, out int hashedEnd)
    {
      DeflateEncoder.SymbolBuffer symbols = new DeflateEncoder.SymbolBuffer();
      object pendingMatch = null;
      int i = 0;
      // The loop stops two bytes short of the end because ComputeHash reads three bytes.
      while (i < count - 2)
      {
        DeflateEncoder.HashChain.ChainCursor cursor = chain.Lookup(buffer, start + i);
        if (cursor == null)
        {
          symbols.AddLiteral(buffer[start + i]);
          chain.Insert(buffer, start + i);
          i++;
          continue;
        }
        object found;
        if (pendingMatch != null)
        {
          found = pendingMatch;
          pendingMatch = null;
        }
        else
        {
          // A match shorter than 3 bytes is treated as none.
          found = this.FindLongestMatch(buffer, start, count, i, cursor, 3);
        }
        DeflateEncoder.MatchFinder.Match match = (DeflateEncoder.MatchFinder.Match)found;
        bool useMatch = match.Length2 >= 3;
        // i < count - 3 makes sure position i + 1 still has three bytes to hash. Matches of
        // MaxLazy or more are taken without looking ahead.
        if (useMatch && i < count - 3 && match.Length2 < this.settings.MaxLazy)
        {
          DeflateEncoder.HashChain.ChainCursor nextCursor = chain.Lookup(buffer, start + i + 1);
          if (nextCursor != null)
          {
            DeflateEncoder.MatchFinder.Match nextMatch = this.FindLongestMatch(buffer, start, count, i + 1, nextCursor, match.Length2 + 1);
            if (nextMatch.Length2 > match.Length2)
            {
              // The boxed match is used on the next pass instead of searching again. Its Distance
              // is relative to i + 1, where the next pass will be.
              pendingMatch = nextMatch;
              useMatch = false;
            }
          }
        }
        if (useMatch)
        {
          // Distance is position minus candidate start. At i = 100 with a candidate at 60 the
          // distance is 40, which is the cursor's back offset.
          symbols.AddMatch(i - match.Distance, match.Length2);
          chain.Insert(buffer, start + i);
          i += match.Length2;
          // Only the match's first byte is hashed. Skip still moves the chain position over the
          // rest so it stays in step with the window.
          chain.Skip(match.Length2 - 1);
        }
        else
        {
          symbols.AddLiteral(buffer[start + i]);
          chain.Insert(buffer, start + i);
          i++;
        }
      }
      // Tells ProcessInput where hashing stopped, so the next chunk can hash the bytes that
      // remain.
      hashedEnd = start + i;
      while (i < count)
      {
        symbols.AddLiteral(buffer[start + i]);
        i++;
      }
      return symbols;
    }
    /// <summary>
    /// Follows the hash chain from nearest to farthest candidate and keeps the longest run of equal
    /// bytes, up to 258 and the chunk's end. A tie replaces the earlier result, so equal lengths
    /// keep the farther candidate.
    /// </summary>
    private DeflateEncoder.MatchFinder.Match FindLongestMatch(byte[] buffer, int start, int count, int position, DeflateEncoder.HashChain.ChainCursor cursor, int minLength)
    {
      int maxChain = this.settings.MaxChain;
      int bestLength = 0;
      int bestPosition = -1;
      int chainLength = 0;
      // Checks the byte at the current best length first. A candidate that differs there cannot
      // beat the best, so the full comparison is skipped.
      int checkIndex = minLength - 1;
      int current = start + position;
      while (cursor.MoveNext())
      {
        int length = 0;
        // Candidate start relative to start. It is negative when the match points into earlier
        // chunks still in the window.
        int candidate = position - cursor.Position2;
        // If the deciding byte lies past the chunk's end, no candidate can be longer, so the
        // search stops.
        if (position + checkIndex >= count)
        {
          break;
        }
        int candidateStart = start + candidate;
        if (buffer[candidateStart + checkIndex] == buffer[current + checkIndex])
        {
          while (length < 258 && position + length < count && buffer[candidateStart + length] == buffer[current + length])
          {
            length++;
          }
          if (length >= bestLength)
          {
            bestLength = length;
            checkIndex = length;
            bestPosition = candidate;
            if (bestLength >= this.settings.NiceLength)
            {
              break;
            }
          }
          // Once a good enough match exists, the remaining budget is quartered each time this
          // runs. That trades ratio for speed on input that matches well.
          if (bestLength >= this.settings.GoodLength)
          {
            maxChain >>= 2;
          }
        }
        if ((chainLength = chainLength + 1) >= maxChain)
        {
          break;
        }
      }
      return new DeflateEncoder.MatchFinder.Match
      {
        Length2 = bestLength,
        Distance = bestPosition
      };
    }
    private struct Match
    {
      public int Distance;
      public int Length2;
    }
  }
  /// <summary>
  /// Chains of earlier positions sharing a 3-byte hash. heads has one entry per hash and holds the
  /// newest position, with 65535 meaning empty. previous holds, for each position modulo
  /// windowSize, the distance back to the previous one, with 0 ending the chain.
  /// </summary>
  private sealed class HashChain
  {
    private int windowSize;
    private ushort[] previous;
    private int[] heads;
    /// <summary>
    /// Running count of positions seen, inserted or skipped. Lookup expects it to equal the index
    /// being looked up, in window terms.
    /// </summary>
    private int position;
    internal HashChain(int windowSize)
    {
      this.windowSize = windowSize;
      this.previous = new ushort[this.windowSize];
      this.heads = new int[256];
      for (int i = 0; i < 256; i++)
      {
        this.heads[i] = 65535;
      }
    }
    internal void Reset()
    {
      this.position = 0;
      for (int i = 0; i < 256; i++)
      {
        this.heads[i] = 65535;
      }
    }
    /// <summary>
    /// Must be called before Insert for the same index. The cursor's first offset is the distance
    /// from this position to the newest earlier one with the same hash.
    /// </summary>
    internal DeflateEncoder.HashChain.ChainCursor Lookup(byte[] buffer, int index)
    {
      int hash = DeflateEncoder.HashChain.ComputeHash(buffer, index);
      if (this.heads[hash] == 65535)
      {
        return null;
      }
      // Entries beyond the window are treated as missing, since the bytes they refer to may have
      // been shifted out.
      if (this.position - this.heads[hash] > this.windowSize)
      {
        return null;
      }
      return new DeflateEncoder.HashChain.ChainCursor(this, this.position - this.heads[hash]);
    }
    internal void Insert(byte[] buffer, int index)
    {
      int hash = DeflateEncoder.HashChain.ComputeHash(buffer, index);
      int slot = this.position % this.windowSize;
      // A link at or beyond windowSize is stored as 0. The slot would be reused before the link
      // could be followed, and 0 ends the chain.
      if (this.heads[hash] == 65535 || this.position - this.heads[hash] >= this.windowSize)
      {
        this.previous[slot] = 0;
      }
      else
      {
        this.previous[slot] = (ushort)(this.position - this.heads[hash]);
      }
      this.heads[hash] = this.position;
      this.position = this.position + 1;
      // Rebases the counter before it grows large. The rebase amount is a multiple of windowSize,
      // so position % windowSize and the previous slots stay valid. Heads older than the cut are
      // clamped to 0.
      if (this.position >= 16777216)
      {
        int rebase = this.position - this.windowSize;
        rebase -= rebase % this.windowSize;
        for (int i = 0; i < this.heads.Length; i++)
        {
          if (this.heads[i] >= rebase)
          {
            this.heads[i] -= rebase;
          }
          else
          {
            this.heads[i] = 0;
          }
        }
        this.position -= rebase;
      }
    }
    internal void InsertRange(byte[] buffer, int start, int count)
    {
      for (int i = 0; i < count; i++)
      {
        this.Insert(buffer, start + i);
      }
    }
    /// <summary>
    /// Advances position without linking anything. Those positions can never be found as chain
    /// heads.
    /// </summary>
    internal void Skip(int count)
    {
      this.position += count;
    }
    /// <summary>
    /// Sum of three bytes, truncated to a byte, so there are 256 buckets. Different byte triples
    /// can share a bucket; FindLongestMatch checks the actual bytes.
    /// </summary>
    private static int ComputeHash(byte[] buffer, int index)
    {
      return (int)((byte)((int)buffer[index] + (int)buffer[index + 1] + (int)buffer[index + 2]));
    }
    /// <summary>
    /// Walks one chain. Position2 is the current candidate's distance back from the chain's
    /// position when the cursor was made. It is meant to be used before more Insert or Skip calls.
    /// </summary>
    internal sealed class ChainCursor
    {
      private DeflateEncoder.HashChain chain;
      private int offset;
      private int state;
      internal int Position2
      {
        get
        {
          return this.offset;
        }
      }
      internal ChainCursor(DeflateEncoder.HashChain chain, int offset)
      {
        this.chain = chain;
        this.offset = offset;
      }
      /// <summary>
      /// state 0 yields the head given at construction. state 1 follows previous links. state 2
      /// means the chain is used up.
      /// </summary>
      internal bool MoveNext()
      {
        if (this.state == 0)
        {
          this.state = 1;
          return true;
        }
        if (this.state == 1)
        {
          // The slot of the current candidate is its absolute position modulo windowSize, and it
          // holds the gap to the next older entry.
          ushort delta = this.chain.previous[(this.chain.position - this.offset) % this.chain.windowSize];
          if (delta != 0)
          {
            this.offset += (int)delta;
            // Stops once the total distance is past the window.
            if (this.offset <= this.chain.windowSize)
            {
              return true;
            }
          }
          this.state = 2;
        }
        return false;
      }
    }
  }
  /// <summary>
  /// Fixed-size byte history. Append does not check capacity, so callers must Shift first when the
  /// data would not fit.
  /// </summary>
  private sealed class SlidingWindow
  {
    private int capacity;
    private byte[] buffer;
    private int count;
    public byte[] Buffer
    {
      get
      {
        return this.buffer;
      }
    }
    public int Capacity
    {
      get
      {
        return this.capacity;
      }
    }
    public int Count
    {
      get
      {
        return this.count;
      }
    }
    public SlidingWindow(int capacity)
    {
      this.capacity = capacity;
      this.buffer = new byte[capacity];
      this.count = 0;
    }
    public void Append(byte[] data, int offset, int length)
    {
      System.Array.Copy(data, offset, this.buffer, this.count, length);
      this.count += length;
    }
    /// <summary>
    /// Moves the last Count - amount bytes to the front. Indexes held by callers go down by amount.
    /// </summary>
    public void Shift(int amount)
    {
      System.Array.Copy(this.buffer, amount, this.buffer, 0, this.Count - amount);
      this.count -= amount;
    }
    public void Clear()
    {
      this.count = 0;
    }
  }
  /// <summary>
  /// Encoded symbol stream for one block, in the layout read by CountSymbolFrequencies and
  /// WriteSymbols.
  /// </summary>
  public sealed class SymbolBuffer
  {
    /// <summary>
    /// Input bytes covered. A literal adds 1 and a match adds its length. The end code adds
    /// nothing.
    /// </summary>
    internal int symbolCount;
    internal SymbolList codes = new SymbolList();
    internal SymbolList extraBits = new SymbolList();
    public void AddLiteral(byte value)
    {
      this.codes.Add(value);
      this.symbolCount++;
    }
    /// <summary>
    /// Stores the codes and extra values from HuffmanCoding, with the two widths kept separately in
    /// extraBits. Casting to ushort keeps them in the 16-bit entries.
    /// </summary>
    public void AddMatch(int distance, int length)
    {
      int lengthCode;
      int lengthExtra;
      int lengthExtraBits;
      int distanceCode;
      int distanceExtra;
      int distanceExtraBits;
      HuffmanCoding.GetLengthCode(length, out lengthCode, out lengthExtra, out lengthExtraBits);
      HuffmanCoding.GetDistanceCode(distance, out distanceCode, out distanceExtra, out distanceExtraBits);
      this.codes.Add((ushort)lengthCode);
      this.codes.Add((ushort)lengthExtra);
      this.extraBits.Add((byte)lengthExtraBits);
      this.codes.Add((ushort)distanceCode);
      this.codes.Add((ushort)distanceExtra);
      this.extraBits.Add((byte)distanceExtraBits);
      this.symbolCount += length;
    }
    /// <summary>
    /// Adds nothing to extraBits and keeps symbolCount unchanged. It is added once, after all data
    /// symbols.
    /// </summary>
    internal void AddEndOfBlock()
    {
      this.codes.Add(256);
    }
  }
  /// <summary>
  /// Packs bits least-significant first into bytes and writes each byte to the output once it is
  /// full. At most 7 bits wait between calls.
  /// </summary>
  private sealed class BitWriter
  {
    private uint bitBuffer;
    private int bitCount;
    private System.IO.Stream output;
    internal System.IO.Stream Output
    {
      get
      {
        return this.output;
      }
    }
    /// <summary>
    /// Unused bits in the current partial byte, 0 when aligned. With 5 bits pending, FreeBits is 3.
    /// </summary>
    internal int FreeBits
    {
      get
      {
        return (32 - this.bitCount) % 8;
      }
    }
    internal BitWriter(System.IO.Stream output)
    {
      this.output = output;
    }
    internal void WriteBit(bool value)
    {
      this.WriteBits(value ? 1 : 0, 1);
    }
    /// <summary>
    /// value is not masked, so it must fit in length bits or its high bits would show up in later
    /// output. With at most 7 pending bits, length up to 25 fits the 32-bit buffer.
    /// </summary>
    internal void WriteBits(int value, int length)
    {
      uint bits = this.bitBuffer | checked((uint)value) << this.bitCount;
      int total = this.bitCount + length;
      while (total >= 8)
      {
        this.Output.WriteByte((byte)bits);
        bits >>= 8;
        total -= 8;
      }
      this.bitBuffer = bits;
      this.bitCount = total;
    }
    /// <summary>
    /// Huffman codes are defined from the most significant bit, but this writer emits the least
    /// significant bit first, so codes are reversed here. For example, 110 over 3 bits becomes 011.
    /// </summary>
    internal void WriteBitsReversed(int value, int length)
    {
      int reversed = 0;
      for (int i = length - 1; i >= 0; i--)
      {
        reversed <<= 1;
        reversed |= (value & 1);
        value >>= 1;
      }
      this.WriteBits(reversed, length);
    }
    /// <summary>
    /// Pads the partial byte with zero bits so later output, such as raw stored data, starts on a
    /// byte boundary.
    /// </summary>
    internal void FlushBits()
    {
      if (this.bitCount > 0)
      {
        this.Output.WriteByte((byte)this.bitBuffer);
        this.bitBuffer = 0u;
        this.bitCount = 0;
      }
    }
  }
}
