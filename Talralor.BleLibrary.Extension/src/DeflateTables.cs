/*
 * Builds the DEFLATE tables: fixed literal/length and distance codes as (code, bit length) pairs,
 * length and distance bases with their extra-bit counts, the storage order of code-length code
 * lengths, and decoding trees for the fixed codes. AssignCanonicalCodes turns bit lengths into
 * canonical codes, and BuildTree turns those codes into a tree read one bit at a time.
 * ComputeCodeLengths derives length-limited bit lengths from symbol frequencies by package-merge,
 * and RunLengthEncode packs code lengths with the repeat symbols 16, 17 and 18.
 */
using System;

internal sealed class DeflateTables {
    /// <summary>
    /// FirstValue holds a fixed code read most significant bit first and SecondValue its bit
    /// length; the distance codes are all 5 bits long, each equal to its symbol.
    /// </summary>
    internal static IntPair[] FixedLiteralCodes;
    internal static IntPair[] FixedDistanceCodes;
    internal static HuffmanTreePair FixedCodeTree;
    /// <summary>
    /// Entry 3 keeps its default of 0, which is the symbol stored in that position.
    /// </summary>
    internal static readonly int[] CodeLengthOrder;
    internal static readonly int[] LengthBase;
    internal static readonly int[] LengthExtraBits;
    /// <summary>
    /// Symbol i covers DistanceBase[i] up to DistanceBase[i] plus 2^DistanceExtraBits[i] minus 1;
    /// LengthBase works the same way for length symbols 257 and up, indexed from 0.
    /// </summary>
    internal static readonly int[] DistanceBase;
    internal static readonly int[] DistanceExtraBits;
    static DeflateTables() {
        FixedLiteralCodes = new IntPair[288];
        FixedDistanceCodes = new IntPair[32];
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
        int lengthBits = 0;
        // Indices 0 to 7 and 28 keep 0 bits; from index 8 the count rises every four entries, so
        // index 8 (base 11) has 1 bit, covering 11 and 12.
        for (int i = 8; i < 28; i++) {
            if (i % 4 == 0) {
                lengthBits++;
            }
            LengthExtraBits[i] = lengthBits;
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
        int distanceBits = 0;
        // From index 4 the count rises every two entries, so index 13 (base 97) gets 5 bits,
        // covering 97 to 128.
        for (int i = 4; i < 30; i++) {
            if (i % 2 == 0) {
                distanceBits++;
            }
            DistanceExtraBits[i] = distanceBits;
        }
        // Literals 0 to 143 start at 48 (binary 00110000) and end at 10111111; symbols 280 to 287
        // then continue at 192, so the set stays prefix-free.
        for (int symbol = 0; symbol <= 143; symbol++) {
            FixedLiteralCodes[symbol].FirstValue = 48 + symbol;
            FixedLiteralCodes[symbol].SecondValue = 8;
        }
        for (int symbol = 144; symbol <= 255; symbol++) {
            FixedLiteralCodes[symbol].FirstValue = 400 + symbol - 144;
            FixedLiteralCodes[symbol].SecondValue = 9;
        }
        for (int symbol = 256; symbol <= 279; symbol++) {
            FixedLiteralCodes[symbol].FirstValue = symbol - 256;
            FixedLiteralCodes[symbol].SecondValue = 7;
        }
        for (int symbol = 280; symbol <= 287; symbol++) {
            FixedLiteralCodes[symbol].FirstValue = 192 + symbol - 280;
            FixedLiteralCodes[symbol].SecondValue = 8;
        }
        for (int symbol = 0; symbol <= 31; symbol++) {
            FixedDistanceCodes[symbol].FirstValue = symbol;
            FixedDistanceCodes[symbol].SecondValue = 5;
        }
        FixedCodeTree = CreateTreePair(FixedLiteralCodes, FixedDistanceCodes);
    }
    /// <summary>
    /// Sums products over first's length, so second must be at least as long.
    /// </summary>
    internal static int DotProduct(int[] first, int[] second) {
        int sum = 0;
        for (int i = 0; i < first.Length; i++) {
            sum += first[i] * second[i];
        }
        return sum;
    }
    /// <summary>
    /// Bits the counts would take under the fixed codes, extra bits not included.
    /// </summary>
    internal static int CalculateEncodedLength(int[] literalCounts, int[] distanceCounts) {
        int length = 0;
        for (int i = 0; i < literalCounts.Length; i++) {
            length += literalCounts[i] * FixedLiteralCodes[i].SecondValue;
        }
        for (int i = 0; i < distanceCounts.Length; i++) {
            length += distanceCounts[i] * FixedDistanceCodes[i].SecondValue;
        }
        return length;
    }
    internal static IntPair[] CreateNodesFromLengths(int[] lengths) {
        IntPair[] nodes = new IntPair[lengths.Length];
        for (int i = 0; i < lengths.Length; i++) {
            nodes[i].SecondValue = lengths[i];
        }
        AssignCanonicalCodes(nodes);
        return nodes;
    }
    /// <summary>
    /// Assigns canonical codes in place: shorter codes come first and, within one length, codes
    /// follow symbol order. Example: lengths {2, 1, 3, 3} count 1, 1 and 2 per length, so the first
    /// codes are 0, 2 and 6, and the symbols get 10, 0, 110 and 111. Needs at least one node.
    /// </summary>
    internal static void AssignCanonicalCodes(IntPair[] nodes) {
        int maxLength = nodes[0].SecondValue;
        for (int i = 1; i < nodes.Length; i++) {
            if (maxLength < nodes[i].SecondValue) {
                maxLength = nodes[i].SecondValue;
            }
        }
        int[] lengthCounts = new int[maxLength + 1];
        for (int i = 0; i < nodes.Length; i++) {
            lengthCounts[nodes[i].SecondValue]++;
        }
        int[] nextCode = new int[maxLength + 1];
        int code = 0;
        // Clears the count of unused symbols so they do not shift the first code of length 1 away
        // from 0.
        lengthCounts[0] = 0;
        for (int bits = 1; bits <= maxLength; bits++) {
            // Each length starts at the previous start plus its count, shifted one bit left.
            code = (code + lengthCounts[bits - 1]) << 1;
            nextCode[bits] = code;
        }
        for (int i = 0; i < nodes.Length; i++) {
            int length = nodes[i].SecondValue;
            if (length != 0) {
                nodes[i].FirstValue = nextCode[length];
                nextCode[length]++;
            }
        }
    }
    internal static HuffmanTreePair CreateTreePair(IntPair[] literalCodes, IntPair[] distanceCodes) {
        HuffmanTreePair pair = new HuffmanTreePair();
        pair.LiteralTree = BuildTree(literalCodes);
        pair.DistanceTree = BuildTree(distanceCodes);
        return pair;
    }
    /// <summary>
    /// Only symbols with a nonzero length enter the tree.
    /// </summary>
    internal static HuffmanTree BuildTree(IntPair[] codes) {
        TreeEntry[] entries = new TreeEntry[codes.Length];
        int count = 0;
        for (int symbol = 0; symbol < codes.Length; symbol++) {
            if (codes[symbol].SecondValue > 0) {
                TreeEntry entry = default(TreeEntry);
                entry.Node = codes[symbol];
                entry.Symbol = (ushort)symbol;
                entries[count++] = entry;
            }
        }
        return BuildSubtree(entries, count, 0, 0);
    }
    /// <summary>
    /// Builds the node reached after reading depth bits equal to prefix. An entry whose whole code
    /// matches becomes this node's symbol and stops further splitting; the rest go to the zero or
    /// one branch by their next bit. Branches with no entries stay unset.
    /// </summary>
    private static HuffmanTree BuildSubtree(TreeEntry[] entries, int count, int prefix, int depth) {
        TreeEntry[] zeroEntries = new TreeEntry[count];
        TreeEntry[] oneEntries = new TreeEntry[count];
        HuffmanTree node = new HuffmanTree();
        node.IsLeaf = false;
        int oneCount = 0;
        int zeroCount = 0;
        for (int i = 0; i < count; i++) {
            TreeEntry entry = entries[i];
            if (entry.Node.SecondValue == depth && entry.Node.FirstValue == prefix) {
                node.IsLeaf = true;
                node.Symbol = entry.Symbol;
                continue;
            }
            // Shift binds looser than subtraction and tighter than &, so this reads bit (length -
            // depth - 1), the bit after those already consumed.
            if ((entry.Node.FirstValue >> entry.Node.SecondValue - depth - 1 & 1) != 0) {
                oneEntries[oneCount++] = entry;
            } else {
                zeroEntries[zeroCount++] = entry;
            }
        }
        if (!node.IsLeaf) {
            if (zeroCount > 0) {
                node.ZeroBranch = BuildSubtree(zeroEntries, zeroCount, prefix << 1, depth + 1);
            }
            if (oneCount > 0) {
                node.OneBranch = BuildSubtree(oneEntries, oneCount, prefix << 1 | 1, depth + 1);
            }
        }
        return node;
    }
    internal static void GetLengthInfo(int code, out int baseLength, out int extraBits) {
        baseLength = LengthBase[code - 257];
        extraBits = LengthExtraBits[code - 257];
    }
    /// <summary>
    /// Expects 3 to 258. Without an exact hit, BinarySearch returns the complement of the insertion
    /// point, and one less than that is the last base not above the length. Example: length 20 lies
    /// between 19 (index 12) and 23, giving symbol 269 with extra value 1 in 2 bits.
    /// </summary>
    internal static void GetLengthCode(int length, out int code, out int extraValue, out int extraBits) {
        int index = Array.BinarySearch(LengthBase, length);
        if (index < 0) {
            index = ~index - 1;
        }
        code = index + 257;
        extraValue = length - LengthBase[index];
        extraBits = LengthExtraBits[index];
    }
    /// <summary>
    /// Distance 100 lies between 97 (index 13) and 129, giving symbol 13 with extra value 3 in 5
    /// bits.
    /// </summary>
    internal static void GetDistanceCode(int distance, out int code, out int extraValue, out int extraBits) {
        int index = Array.BinarySearch(DistanceBase, distance);
        if (index < 0) {
            index = ~index - 1;
        }
        code = index;
        extraValue = distance - DistanceBase[index];
        extraBits = DistanceExtraBits[index];
    }
    internal static int[] BuildCodeLengthsLimited(int[] frequencies, int maxLength) {
        return CodeLengthBuilder.ComputeCodeLengths(frequencies, maxLength);
    }
    /// <summary>
    /// 15 is the longest code DEFLATE allows for literal/length and distance codes.
    /// </summary>
    internal static int[] BuildCodeLengths(int[] frequencies) {
        return CodeLengthBuilder.ComputeCodeLengths(frequencies, 15);
    }
    internal static int GetRepeatCodeBits(int code) {
        switch (code) {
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
    /// Each repeat symbol is followed by its extra value in the same output, so GetRepeatCodeBits
    /// is needed to tell the two apart. Example: 5,5,5,5,5 gives 5, 16, 1, and twenty zeros give
    /// 18, 9.
    /// </summary>
    internal static int[] RunLengthEncode(int[] lengths, int offset, int count) {
        IntBuffer buffer = new IntBuffer();
        int position = 0;
        while (position < count) {
            if (lengths[offset + position] != 0) {
                int value = lengths[offset + position++];
                buffer.Add(value);
                int repeat = 0;
                // Counts up to 6 copies; fewer than 3 are left for the outer loop to write one by
                // one.
                while (position + repeat < count && repeat < 6 && lengths[offset + position + repeat] == value) {
                    repeat++;
                }
                if (repeat >= 3) {
                    buffer.Add(16);
                    buffer.Add(repeat - 3);
                    position += repeat;
                }
            } else {
                int zeros;
                // The run is capped at 138, the most that symbol 18 can express.
                for (zeros = 1; zeros < 138 && position + zeros < count && lengths[offset + position + zeros] == 0; zeros++) {
                }
                if (zeros < 3) {
                    if (zeros >= 1) {
                        buffer.Add(0);
                    }
                    if (zeros >= 2) {
                        buffer.Add(0);
                    }
                } else if (zeros < 11) {
                    // Symbol 17 carries 0 to 7 in 3 bits; symbol 18 below carries 0 to 127 in 7
                    // bits.
                    buffer.Add(17);
                    buffer.Add(zeros - 3);
                } else {
                    buffer.Add(18);
                    buffer.Add(zeros - 11);
                }
                position += zeros;
            }
        }
        return buffer.ToArray();
    }
    /// <summary>
    /// Sorts keys ascending and moves the optional items array along with them.
    /// </summary>
    private struct KeyItemSorter {
        private int[] keys;
        private int[] items;
        internal KeyItemSorter(int[] keys, int[] items) {
            this.keys = keys;
            this.items = items;
        }
        /// <summary>
        /// Swaps only when the pair is out of order, which sorts the three samples in QuickSort.
        /// </summary>
        internal void Swap(int first, int second) {
            if (first != second && keys[first].CompareTo(keys[second]) > 0) {
                int key = keys[first];
                keys[first] = keys[second];
                keys[second] = key;
                if (items != null) {
                    int item = items[first];
                    items[first] = items[second];
                    items[second] = item;
                }
            }
        }
        /// <summary>
        /// Uses a median-of-three partition; recursing into the smaller side and looping on the
        /// larger keeps stack depth logarithmic. Equal keys may be reordered.
        /// </summary>
        internal void QuickSort(int left, int right) {
            do {
                int i = left;
                int j = right;
                int middle = i + (j - i >> 1);
                Swap(i, middle);
                Swap(i, j);
                Swap(middle, j);
                int pivot = keys[middle];
                do {
                    while (keys[i].CompareTo(pivot) < 0) {
                        i++;
                    }
                    while (pivot.CompareTo(keys[j]) < 0) {
                        j--;
                    }
                    if (i > j) {
                        break;
                    }
                    if (i < j) {
                        int key = keys[i];
                        keys[i] = keys[j];
                        keys[j] = key;
                        if (items != null) {
                            int item = items[i];
                            items[i] = items[j];
                            items[j] = item;
                        }
                    }
                    i++;
                    j--;
                } while (i <= j);
                if (j - left <= right - i) {
                    if (left < j) {
                        QuickSort(left, j);
                    }
                    left = i;
                } else {
                    if (i < right) {
                        QuickSort(i, right);
                    }
                    right = j;
                }
            } while (left < right);
        }
    }
    private sealed class CodeLengthBuilder {
        /// <summary>
        /// Sorts a copy together with symbol indices, drops zero frequencies from the front,
        /// computes lengths for the rest and writes each back at its original index. Unused symbols
        /// get 0 and a lone symbol gets 1.
        /// </summary>
        internal static int[] ComputeCodeLengths(int[] frequencies, int maxLength) {
            int[] indices = new int[frequencies.Length];
            int[] sorted = new int[frequencies.Length];
            for (int i = 0; i < indices.Length; i++) {
                indices[i] = i;
            }
            Array.Copy(frequencies, sorted, frequencies.Length);
            KeyItemSorter sorter = new KeyItemSorter(sorted, indices);
            sorter.QuickSort(0, sorted.Length - 1);
            int first = 0;
            while (first < sorted.Length && sorted[first] == 0) {
                first++;
            }
            int[] nonZero = new int[sorted.Length - first];
            Array.Copy(sorted, first, nonZero, 0, nonZero.Length);
            int[] lengths;
            if (nonZero.Length == 0) {
                lengths = new int[0];
            } else if (nonZero.Length == 1) {
                lengths = new int[] { 1 };
            } else {
                lengths = PackageMerge(nonZero, maxLength);
            }
            int[] result = new int[frequencies.Length];
            for (int i = 0; i < lengths.Length; i++) {
                result[indices[i + first]] = lengths[i];
            }
            return result;
        }
        /// <summary>
        /// Each level merges the pairs of the level below with the original frequencies. From the
        /// top level, 2(n-1) items are taken; each symbol taken gains one bit and each package asks
        /// for two items one level down. Example, frequencies 1, 1, 2 with limit 2: level 1 is 1,
        /// 1, 2, 2, giving every symbol a bit plus one package, which takes both 1s at level 0, so
        /// the lengths are 2, 2, 1.
        /// </summary>
        private static int[] PackageMerge(int[] frequencies, int maxLength) {
            int symbolCount = frequencies.Length;
            int[][] levels = new int[maxLength][];
            levels[0] = frequencies;
            int[] packages = new int[frequencies.Length / 2];
            for (int i = 0; i < packages.Length; i++) {
                packages[i] = frequencies[i * 2] + frequencies[i * 2 + 1];
            }
            for (int level = 1; level < maxLength; level++) {
                int[] merged = Merge(packages, frequencies);
                levels[level] = merged;
                packages = new int[merged.Length / 2];
                for (int i = 0; i < packages.Length; i++) {
                    packages[i] = merged[i * 2] + merged[i * 2 + 1];
                }
            }
            int[] lengths = new int[symbolCount];
            int take = symbolCount - 1;
            for (int level = maxLength - 1; level >= 0; level--) {
                int[] items = levels[level];
                int packageCount = 0;
                int symbol = 0;
                for (int i = 0; i < take * 2; i++) {
                    // Symbols are matched by value in sorted order; Merge places a symbol ahead of
                    // a package of equal weight, so the symbol is claimed first.
                    if (symbol < frequencies.Length && frequencies[symbol] == items[i]) {
                        lengths[symbol]++;
                        symbol++;
                    } else {
                        packageCount++;
                    }
                }
                take = packageCount;
            }
            return lengths;
        }
        /// <summary>
        /// On equal values the element from second goes first.
        /// </summary>
        private static int[] Merge(int[] first, int[] second) {
            int[] result = new int[first.Length + second.Length];
            int i = 0;
            int j = 0;
            int k = 0;
            while (i < first.Length && j < second.Length) {
                if (first[i] < second[j]) {
                    result[k++] = first[i++];
                } else {
                    result[k++] = second[j++];
                }
            }
            while (i < first.Length) {
                result[k++] = first[i++];
            }
            while (j < second.Length) {
                result[k++] = second[j++];
            }
            return result;
        }
    }
    /// <summary>
    /// Pairs a code and its length with the symbol it decodes to.
    /// </summary>
    private struct TreeEntry {
        internal IntPair Node;
        internal ushort Symbol;
    }
}
