/// <summary>
/// Builds the Huffman tables of the Deflate format and converts lengths and distances to and from
/// Deflate symbols. The static constructor fills the fixed literal/length and distance codes and
/// the base and extra-bit tables. It then builds a pair of decoding trees from the fixed codes. For
/// dynamic codes, symbol frequencies go through a key/value sorter and a package-merge builder to
/// get length-limited code lengths. BuildSymbols turns such lengths into canonical codes, and
/// BuildTree turns codes into a bit-by-bit decoding tree. RunLengthEncodeLengths packs a
/// code-length sequence with the repeat symbols 16, 17 and 18.
/// </summary>
internal sealed class DeflateHuffman {
    /// <summary>
    /// Fixed literal/length codes for symbols 0..287, filled in the static constructor; LengthBase
    /// covers only symbols 257..285 of these.
    /// </summary>
    internal static HuffmanCode[] FixedLiteralCodes;

    internal static HuffmanCode[] FixedDistanceCodes;

    /// <summary>
    /// Decoding trees for the fixed codes, built at the end of the static constructor once both
    /// fixed code arrays are filled.
    /// </summary>
    internal static HuffmanTreePair FixedTrees;

    /// <summary>
    /// Order in which code-length-alphabet lengths are stored; entry 3 keeps its default 0, so the
    /// order reads 16, 17, 18, 0, 8, 7, 9 and so on.
    /// </summary>
    internal static readonly int[] CodeLengthOrder;

    /// <summary>
    /// Smallest match length for each length symbol 257..285, indexed by symbol - 257; it must stay
    /// ascending for the binary search in GetLengthCode.
    /// </summary>
    internal static readonly int[] LengthBase;

    internal static readonly int[] LengthExtraBits;

    /// <summary>
    /// Smallest distance for each distance symbol 0..29, ascending for GetDistanceCode's binary
    /// search; symbol 29 with 13 extra bits reaches 24577 + 8191 = 32768.
    /// </summary>
    internal static readonly int[] DistanceBase;

    internal static readonly int[] DistanceExtraBits;

    static DeflateHuffman() {
        FixedLiteralCodes = new HuffmanCode[288];
        FixedDistanceCodes = new HuffmanCode[32];
        CodeLengthOrder = new int[19];
        CodeLengthOrder[0] = 16;
        CodeLengthOrder[1] = 17;
        CodeLengthOrder[2] = 18;
        CodeLengthOrder[4] = 8;
        CodeLengthOrder[5] = 7;
        CodeLengthOrder[6] = 9;
        CodeLengthOrder[7] = 6;
        CodeLengthOrder[8] = 10;
        CodeLengthOrder[9] = 5;
        CodeLengthOrder[10] = 11;
        CodeLengthOrder[11] = 4;
        CodeLengthOrder[12] = 12;
        CodeLengthOrder[13] = 3;
        CodeLengthOrder[14] = 13;
        CodeLengthOrder[15] = 2;
        CodeLengthOrder[16] = 14;
        CodeLengthOrder[17] = 1;
        CodeLengthOrder[18] = 15;
        LengthBase = new int[29];
        LengthBase[0] = 3;
        LengthBase[1] = 4;
        LengthBase[2] = 5;
        LengthBase[3] = 6;
        LengthBase[4] = 7;
        LengthBase[5] = 8;
        LengthBase[6] = 9;
        LengthBase[7] = 10;
        LengthBase[8] = 11;
        LengthBase[9] = 13;
        LengthBase[10] = 15;
        LengthBase[11] = 17;
        LengthBase[12] = 19;
        LengthBase[13] = 23;
        LengthBase[14] = 27;
        LengthBase[15] = 31;
        LengthBase[16] = 35;
        LengthBase[17] = 43;
        LengthBase[18] = 51;
        LengthBase[19] = 59;
        LengthBase[20] = 67;
        LengthBase[21] = 83;
        LengthBase[22] = 99;
        LengthBase[23] = 115;
        LengthBase[24] = 131;
        LengthBase[25] = 163;
        LengthBase[26] = 195;
        LengthBase[27] = 227;
        LengthBase[28] = 258;
        LengthExtraBits = new int[29];
        int lengthIndex = 8;
        int lengthExtra = 0;
        // Indices 0..7 and 28 keep 0 extra bits; the count steps up at 8, 12, 16, 20 and 24, so
        // 8..11 get 1 bit and 24..27 get 5.
        for (; lengthIndex < 28; lengthIndex++) {
            if (lengthIndex % 4 == 0) {
                lengthExtra++;
            }
            LengthExtraBits[lengthIndex] = lengthExtra;
        }
        DistanceBase = new int[30];
        DistanceBase[0] = 1;
        DistanceBase[1] = 2;
        DistanceBase[2] = 3;
        DistanceBase[3] = 4;
        DistanceBase[4] = 5;
        DistanceBase[5] = 7;
        DistanceBase[6] = 9;
        DistanceBase[7] = 13;
        DistanceBase[8] = 17;
        DistanceBase[9] = 25;
        DistanceBase[10] = 33;
        DistanceBase[11] = 49;
        DistanceBase[12] = 65;
        DistanceBase[13] = 97;
        DistanceBase[14] = 129;
        DistanceBase[15] = 193;
        DistanceBase[16] = 257;
        DistanceBase[17] = 385;
        DistanceBase[18] = 513;
        DistanceBase[19] = 769;
        DistanceBase[20] = 1025;
        DistanceBase[21] = 1537;
        DistanceBase[22] = 2049;
        DistanceBase[23] = 3073;
        DistanceBase[24] = 4097;
        DistanceBase[25] = 6145;
        DistanceBase[26] = 8193;
        DistanceBase[27] = 12289;
        DistanceBase[28] = 16385;
        DistanceBase[29] = 24577;
        DistanceExtraBits = new int[30];
        int distanceIndex = 4;
        int distanceExtra = 0;
        // Indices 0..3 keep 0 extra bits; the count steps up at each even index, so 4 and 5 get 1
        // bit and 28 and 29 get 13.
        for (; distanceIndex < 30; distanceIndex++) {
            if (distanceIndex % 2 == 0) {
                distanceExtra++;
            }
            DistanceExtraBits[distanceIndex] = distanceExtra;
        }
        // Codes are stored as bit patterns of the given length, read from their top bit: 0..143
        // are 8-bit codes from 48, 144..255 are 9-bit codes from 400, 256..279 are 7-bit codes
        // from 0, and 280..287 are 8-bit codes from 192.
        for (int symbol = 0; symbol <= 143; symbol++) {
            FixedLiteralCodes[symbol].Code = 48 + symbol;
            FixedLiteralCodes[symbol].Length = 8;
        }
        for (int symbol = 144; symbol <= 255; symbol++) {
            FixedLiteralCodes[symbol].Code = 400 + symbol - 144;
            FixedLiteralCodes[symbol].Length = 9;
        }
        for (int symbol = 256; symbol <= 279; symbol++) {
            FixedLiteralCodes[symbol].Code = symbol - 256;
            FixedLiteralCodes[symbol].Length = 7;
        }
        for (int symbol = 280; symbol <= 287; symbol++) {
            FixedLiteralCodes[symbol].Code = 192 + symbol - 280;
            FixedLiteralCodes[symbol].Length = 8;
        }
        // All 32 distance codes are the plain 5-bit symbol number, including 30 and 31, which
        // DistanceBase does not cover.
        for (int symbol = 0; symbol <= 31; symbol++) {
            FixedDistanceCodes[symbol].Code = symbol;
            FixedDistanceCodes[symbol].Length = 5;
        }
        // Has to come after both loops above, since BuildTree reads the lengths and codes they
        // set.
        FixedTrees = BuildCodeTable(FixedLiteralCodes, FixedDistanceCodes);
    }

    /// <summary>
    /// Sums left[i] * right[i] over left's length, so right must be at least as long as left.
    /// </summary>
    internal static int DotProduct(int[] left, int[] right) {
        int sum = 0;
        for (int i = 0; i < left.Length; i++) {
            sum += left[i] * right[i];
        }
        return sum;
    }

    /// <summary>
    /// Counts the bits of the Huffman codes alone when the frequencies are coded with the fixed
    /// tables, leaving out extra bits. The arrays may hold at most 288 and 32 entries.
    /// </summary>
    internal static int ComputeEncodedBits(int[] literalFrequencies, int[] distanceFrequencies) {
        int bits = 0;
        for (int i = 0; i < literalFrequencies.Length; i++) {
            bits += literalFrequencies[i] * FixedLiteralCodes[i].Length;
        }
        for (int i = 0; i < distanceFrequencies.Length; i++) {
            bits += distanceFrequencies[i] * FixedDistanceCodes[i].Length;
        }
        return bits;
    }

    /// <summary>
    /// A length of 0 marks an unused symbol, whose Code stays 0.
    /// </summary>
    internal static HuffmanCode[] BuildSymbols(int[] lengths) {
        HuffmanCode[] codes = new HuffmanCode[lengths.Length];
        for (int i = 0; i < lengths.Length; i++) {
            codes[i].Length = lengths[i];
        }
        AssignCanonicalCodes(codes);
        return codes;
    }

    /// <summary>
    /// Assigns canonical codes from lengths already set: shorter codes get smaller values, and
    /// within one length, lower symbols get consecutive codes. The array must not be empty, because
    /// codes[0] seeds the maximum.
    /// </summary>
    internal static void AssignCanonicalCodes(HuffmanCode[] codes) {
        int maxLength = codes[0].Length;
        for (int i = 1; i < codes.Length; i++) {
            if (maxLength < codes[i].Length) {
                maxLength = codes[i].Length;
            }
        }
        int[] lengthCounts = new int[maxLength + 1];
        for (int i = 0; i < codes.Length; i++) {
            lengthCounts[codes[i].Length]++;
        }
        int[] nextCode = new int[maxLength + 1];
        int code = 0;
        // Unused symbols are counted in slot 0; clearing it keeps them from shifting the first
        // 1-bit code.
        lengthCounts[0] = 0;
        // Example: lengths {2,1,3,3} give nextCode[1]=0, nextCode[2]=(0+1)<<1=2 and
        // nextCode[3]=(2+1)<<1=6, so symbol 1 gets 0, symbol 0 gets 10, and symbols 2 and 3 get
        // 110 and 111.
        for (int bits = 1; bits <= maxLength; bits++) {
            code = (code + lengthCounts[bits - 1]) << 1;
            nextCode[bits] = code;
        }
        for (int i = 0; i < codes.Length; i++) {
            int length = codes[i].Length;
            if (length != 0) {
                codes[i].Code = nextCode[length];
                nextCode[length]++;
            }
        }
    }

    internal static HuffmanTreePair BuildCodeTable(HuffmanCode[] literalCodes, HuffmanCode[] distanceCodes) {
        return new HuffmanTreePair(){
            LiteralTree = BuildTree(literalCodes), 
                        DistanceTree = BuildTree(distanceCodes)
        };
    }

    /// <summary>
    /// Gathers only symbols with a nonzero length, keeping each index as its Symbol, and builds the
    /// tree from the root with an empty prefix at depth 0.
    /// </summary>
    internal static HuffmanNode BuildTree(HuffmanCode[] codes) {
        SymbolEntry[] entries = new SymbolEntry[codes.Length];
        int count = 0;
        for (int i = 0; i < codes.Length; i++) {
            if (codes[i].Length > 0) {
                SymbolEntry entry = default(SymbolEntry);
                entry.Code = codes[i];
                entry.Symbol = (ushort) i;
                entries[count++] = entry;
            }
        }
        return BuildTree(entries, count, 0, 0);
    }

    /// <summary>
    /// Builds the node reached by the bits in prefix after depth steps. An entry whose whole code
    /// equals prefix makes this node a leaf. The other entries are split by their bit at this
    /// depth, with 0 going Left and 1 going Right, and a side with no entries stays null.
    /// </summary>
    private static HuffmanNode BuildTree(SymbolEntry[] entries, int count, int prefix, int depth) {
        SymbolEntry[] zeroEntries = new SymbolEntry[count];
        SymbolEntry[] oneEntries = new SymbolEntry[count];
        HuffmanNode node = new HuffmanNode();
        node.IsLeaf = false;
        int oneCount, zeroCount;
        oneCount = zeroCount = 0;
        for (int i = 0; i < count; i++) {
            SymbolEntry entry = entries[i];
            if (entry.Code.Length == depth && entry.Code.Code == prefix) {
                node.IsLeaf = true;
                node.Symbol = entry.Symbol;
                continue;
            }
            // Shifting by Length - depth - 1 takes the code's next bit from the top: for a 7-bit
            // code at depth 2, this is bit 4.
            if ((entry.Code.Code >> entry.Code.Length - depth - 1 & 1) != 0) {
                oneEntries[oneCount++] = entry;
            }
            else {
                zeroEntries[zeroCount++] = entry;
            }
        }
        if (!node.IsLeaf) {
            if (zeroCount > 0) {
                node.Left = BuildTree(zeroEntries, zeroCount, prefix << 1, depth + 1);
            }
            if (oneCount > 0) {
                node.Right = BuildTree(oneEntries, oneCount, prefix << 1 | 1, depth + 1);
            }
        }
        return node;
    }

    /// <summary>
    /// Takes a length symbol in 257..285; for example, 266 gives base 13 with 1 extra bit.
    /// </summary>
    internal static void GetLengthBaseAndExtra(int symbol, out int baseLength, out int extraBits) {
        baseLength = LengthBase[symbol - 257];
        extraBits = LengthExtraBits[symbol - 257];
    }

    /// <summary>
    /// Finds the length symbol whose range holds length, which must lie in 3..258.
    /// </summary>
    internal static void GetLengthCode(int length, out int symbol, out int extraValue, out int extraBits) {
        int index = System.Array.BinarySearch<int>(LengthBase, length);
        // A miss returns the complement of the first larger entry's index, so subtracting one
        // picks the entry below. Length 14 falls between 13 and 15, giving index 9, symbol 266 and
        // extra value 1 in 1 bit. Length 258 matches index 28 exactly, giving symbol 285 with no
        // extra bits.
        if (index < 0) {
            index = ~index - 1;
        }
        symbol = index + 257;
        extraValue = length - LengthBase[index];
        extraBits = LengthExtraBits[index];
    }

    /// <summary>
    /// Uses the same search over DistanceBase for distances 1..32768: 100 falls under base 97 at
    /// index 13, giving symbol 13 and extra value 3 in 5 bits.
    /// </summary>
    internal static void GetDistanceCode(int distance, out int symbol, out int extraValue, out int extraBits) {
        int index = System.Array.BinarySearch<int>(DistanceBase, distance);
        if (index < 0) {
            index = ~index - 1;
        }
        symbol = index;
        extraValue = distance - DistanceBase[index];
        extraBits = DistanceExtraBits[index];
    }

    /// <summary>
    /// Returns one length per symbol, none above maxBits, with 0 for symbols of zero frequency.
    /// </summary>
    internal static int[] ComputeCodeLengthsLimited(int[] frequencies, int maxBits) {
        return HuffmanLengthBuilder.PackageMergeLengths(frequencies, maxBits);
    }

    internal static int[] ComputeDefaultCodeLengths(int[] frequencies) {
        // 15 is the longest code length Deflate allows for literal/length and distance codes.
        return HuffmanLengthBuilder.PackageMergeLengths(frequencies, 15);
    }

    /// <summary>
    /// Symbol 16 repeats the previous length 3..6 times, 17 writes 3..10 zeros and 18 writes
    /// 11..138 zeros; the other symbols are plain lengths.
    /// </summary>
    internal static int GetCodeLengthExtraBits(int symbol) {
        switch (symbol) {
            case 16:
            return 2;
            case 17:
            return 3;
            case 18:
            return 7;
            default:
            return 0;
        }
    }

    /// <summary>
    /// Encodes lengths[offset..offset+count) as code-length symbols. Each plain length takes one
    /// item, and each 16, 17 or 18 is followed by an item holding its extra value. For example,
    /// {5,5,5,5,5,0,0} gives {5,16,1,0,0}.
    /// </summary>
    internal static int[] RunLengthEncodeLengths(int[] lengths, int offset, int count) {
        IntList result = new IntList();
        int position = 0;
        while (position < count) {
            if (lengths[offset + position] == 0) {
                int run = 0;
                do {
                    run++;
                } while (position + run < count && run < 138 && lengths[offset + position + run] == 0);
                // One or two zeros are written as plain 0 symbols. Runs of 3..10 use 17 and runs
                // of 11..138 use 18, each storing the run less its minimum.
                if (run < 3) {
                    if (run >= 1) {
                        result.Add(0);
                    }
                    if (run >= 2) {
                        result.Add(0);
                    }
                }
                else if (run < 11) {
                    result.Add(17);
                    result.Add(run - 3);
                }
                else {
                    result.Add(18);
                    result.Add(run - 11);
                }
                position += run;
            }
            else {
                // The first length of a run is always written plainly, since 16 repeats a length
                // that has already been written.
                int value = lengths[offset + position++];
                result.Add(value);
                int repeat = 0;
                while (position + repeat < count && repeat < 6 && lengths[offset + position + repeat] == value) {
                    repeat++;
                }
                // Up to six repeats can fold into one 16. With fewer than three, position does not
                // advance, and those lengths are written on later passes.
                if (repeat >= 3) {
                    result.Add(16);
                    result.Add(repeat - 3);
                    position += repeat;
                }
            }
        }
        return result.ToArray();
    }

    /// <summary>
    /// Sorts keys ascending with quicksort and makes every swap in values too, so each value stays
    /// with its key. Values may be null, and equal keys may end up in any order.
    /// </summary>
    private struct KeyValueSorter {
        private int[] keys;

        private int[] values;

        internal KeyValueSorter(int[] keys, int[] values) {
            this.keys = keys;
            this.values = values;
        }

        /// <summary>
        /// Swaps the two entries only when they are out of order; this is what makes the three
        /// calls in SortRange order the low, middle and high entries.
        /// </summary>
        internal void SwapEntries(int first, int second) {
            if (first != second) {
                if (keys[first].CompareTo(keys[second]) > 0) {
                    int key = keys[first];
                    keys[first] = keys[second];
                    keys[second] = key;
                    if (values != null) {
                        int value = values[first];
                        values[first] = values[second];
                        values[second] = value;
                    }
                }
            }
        }

        /// <summary>
        /// Sorts keys[left..right] inclusive. After each partition it recurses into the smaller
        /// side and loops on the larger, which keeps the recursion depth logarithmic.
        /// </summary>
        internal void SortRange(int left, int right) {
            do {
                int low = left;
                int high = right;
                int middle = low + (high - low >> 1);
                // After these three conditional swaps, keys[low] <= keys[middle] <= keys[high], so
                // the pivot is the median of the three.
                SwapEntries(low, middle);
                SwapEntries(low, high);
                SwapEntries(middle, high);
                int pivot = keys[middle];
                do {
                    while (keys[low].CompareTo(pivot) < 0) {
                        low++;
                    }
                    while (pivot.CompareTo(keys[high]) < 0) {
                        high--;
                    }
                    if (low > high) {
                        break;
                    }
                    if (low < high) {
                        int key = keys[low];
                        keys[low] = keys[high];
                        keys[high] = key;
                        if (values != null) {
                            int value = values[low];
                            values[low] = values[high];
                            values[high] = value;
                        }
                    }
                    low++;
                    high--;
                } while (low <= high);
                if (high - left <= right - low) {
                    if (left < high) {
                        SortRange(left, high);
                    }
                    left = low;
                }
                else {
                    if (low < right) {
                        SortRange(low, right);
                    }
                    right = high;
                }
            } while (left < right);
        }
    }

    private sealed class HuffmanLengthBuilder {
        /// <summary>
        /// Sorts the frequencies ascending together with their indices, drops the zeros, and
        /// computes lengths for the rest in sorted order. Each length is then written back to the
        /// symbol's original index. With no used symbol every length is 0, and a single used symbol
        /// gets length 1 so that its code has a bit.
        /// </summary>
        internal static int[] PackageMergeLengths(int[] frequencies, int maxBits) {
            int[] indices = new int[frequencies.Length];
            int[] sorted = new int[frequencies.Length];
            for (int i = 0; i < indices.Length; i++) {
                indices[i] = i;
            }
            System.Array.Copy(frequencies, sorted, frequencies.Length);
            KeyValueSorter sorter = new KeyValueSorter(sorted, indices);
            sorter.SortRange(0, sorted.Length - 1);
            int firstNonZero = 0;
            while (firstNonZero < sorted.Length && sorted[firstNonZero] == 0) {
                firstNonZero++;
            }
            int[] nonZero = new int[sorted.Length - firstNonZero];
            System.Array.Copy(sorted, firstNonZero, nonZero, 0, nonZero.Length);
            int[] lengths;
            if (nonZero.Length == 0) {
                lengths = new int[0];
            }
            else if (nonZero.Length == 1) {
                lengths = new int[]{
                    1
                };
            }
            else {
                lengths = ComputeLengths(nonZero, maxBits);
            }
            int[] result = new int[frequencies.Length];
            for (int i = 0; i < lengths.Length; i++) {
                result[indices[i + firstNonZero]] = lengths[i];
            }
            return result;
        }

        /// <summary>
        /// Runs package-merge over ascending nonzero frequencies. levels[0] holds the leaves, and
        /// each later level merges the leaves with packages, which are sums of adjacent pairs from
        /// the level before. Walking back from the top level, the first 2(n-1) items are chosen.
        /// Each chosen leaf adds one to its length, and the number of chosen packages sets how many
        /// pairs are taken one level down.
        /// </summary>
        private static int[] ComputeLengths(int[] frequencies, int maxBits) {
            int count = frequencies.Length;
            int[][] levels = new int[maxBits][];
            levels[0] = frequencies;
            int[] packages = new int[frequencies.Length / 2];
            for (int i = 0; i < packages.Length; i++) {
                packages[i] = frequencies[i * 2] + frequencies[i * 2 + 1];
            }
            for (int level = 1; level < maxBits; level++) {
                int[] merged = MergeSorted(packages, frequencies);
                levels[level] = merged;
                packages = new int[merged.Length / 2];
                for (int i = 0; i < packages.Length; i++) {
                    packages[i] = merged[i * 2] + merged[i * 2 + 1];
                }
            }
            int[] lengths = new int[count];
            // Example: {1,1,2,4} with maxBits 3 gives levels {1,1,2,4}, {1,1,2,2,4,6} and
            // {1,1,2,2,4,4,10}. Taking 6, then 4, then 2 items yields lengths {3,3,2,1}.
            int take = count - 1;
            for (int level = maxBits - 1; level >= 0; level--) {
                int[] items = levels[level];
                int packagesUsed = 0;
                int leafIndex = 0;
                for (int i = 0; i < take * 2; i++) {
                    // Leaves are told from packages by value, in sorted order. MergeSorted places
                    // a leaf before an equal package, so the leaf is met first.
                    if (leafIndex < frequencies.Length && frequencies[leafIndex] == items[i]) {
                        lengths[leafIndex]++;
                        leafIndex++;
                    }
                    else {
                        packagesUsed++;
                    }
                }
                take = packagesUsed;
            }
            return lengths;
        }

        /// <summary>
        /// Merges two ascending arrays into one ascending array; the strict comparison puts the
        /// leaf first when the values are equal.
        /// </summary>
        private static int[] MergeSorted(int[] packages, int[] leaves) {
            int[] result = new int[packages.Length + leaves.Length];
            int packageIndex = 0;
            int leafIndex = 0;
            int resultIndex = 0;
            while (packageIndex < packages.Length && leafIndex < leaves.Length) {
                if (packages[packageIndex] < leaves[leafIndex]) {
                    result[resultIndex++] = packages[packageIndex++];
                }
                else {
                    result[resultIndex++] = leaves[leafIndex++];
                }
            }
            while (packageIndex < packages.Length) {
                result[resultIndex++] = packages[packageIndex++];
            }
            while (leafIndex < leaves.Length) {
                result[resultIndex++] = leaves[leafIndex++];
            }
            return result;
        }
    }

    /// <summary>
    /// A used symbol paired with its code, gathered by BuildTree before it splits the entries by
    /// bits.
    /// </summary>
    private struct SymbolEntry {
        internal HuffmanCode Code;

        internal ushort Symbol;
    }
}
