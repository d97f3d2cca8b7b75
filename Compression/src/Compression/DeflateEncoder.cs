/*
 * Provides the building blocks of a DEFLATE encoder: the fixed Huffman tables, mapping of match
 * lengths and distances to symbols plus extra bits, canonical code assignment, length-limited code
 * lengths, run-length coding of code lengths, and binary trees built from codes. Symbol
 * frequencies go through BuildCodeLengths or BuildLimitedCodeLengths to get per-symbol lengths,
 * then CreateCodes to get canonical codes, and then MakeTrees to get a literal tree and a distance
 * tree. ComputeCost prices frequencies under the fixed codes. All shared state is in static
 * tables, which the static constructor fills once before any method runs.
 */
namespace Compression
{
    using System;
    using System.Linq;

    #region DeflateEncoder
    internal sealed class DeflateEncoder
    {
        #region Internal members
        /// <summary>
        /// 288 entries indexed by literal/length symbol. Every entry is filled by the static
        /// constructor.
        /// </summary>
        internal static o[] FixedLiteralCodes;
        internal static o[] FixedDistanceCodes;
        /// <summary>
        /// Trees built from the two fixed tables. They are built last in the static constructor,
        /// because MakeTrees reads both tables.
        /// </summary>
        internal static q FixedTrees;
        /// <summary>
        /// The order in which DEFLATE lists the code-length alphabet's lengths in a dynamic block
        /// header.
        /// </summary>
        internal static readonly int[] CodeLengthOrder;
        /// <summary>
        /// Indexed by length symbol minus 257, so entry 0 is symbol 257 (length 3) and entry 28 is
        /// symbol 285 (length 258).
        /// </summary>
        internal static readonly int[] LengthBase;
        internal static readonly int[] LengthExtraBits;
        internal static readonly int[] DistanceBase;
        internal static readonly int[] DistanceExtraBits;
        #endregion

        static DeflateEncoder()
        {
            FixedLiteralCodes = new o[288];
            FixedDistanceCodes = new o[32];

            CodeLengthOrder = new int[] { 16, 17, 18, 0, 8, 7, 9, 6, 10, 5, 11, 4, 12, 3, 13, 2, 14, 1, 15 };

            LengthBase = new int[]
            {
                3, 4, 5, 6, 7, 8, 9, 10, 11, 13, 15, 17, 19, 23, 27, 31,
                35, 43, 51, 59, 67, 83, 99, 115, 131, 163, 195, 227, 258
            };

            // Entries 0–7 and entry 28 stay 0. Every fourth index from 8 adds one bit, so indexes
            // 8–11 get 1 and 24–27 get 5.
            LengthExtraBits = new int[29];
            int extraBits = 0;
            for (int i = 8; i < 28; i++)
            {
                if (i % 4 == 0)
                {
                    extraBits++;
                }
                LengthExtraBits[i] = extraBits;
            }

            DistanceBase = new int[]
            {
                1, 2, 3, 4, 5, 7, 9, 13, 17, 25, 33, 49, 65, 97, 129, 193,
                257, 385, 513, 769, 1025, 1537, 2049, 3073, 4097, 6145, 8193, 12289, 16385, 24577
            };

            // Entries 0–3 stay 0, and every second index from 4 adds one bit. For example, index 4
            // (distance 5) gets 1 and index 29 gets 13.
            DistanceExtraBits = new int[30];
            extraBits = 0;
            for (int i = 4; i < 30; i++)
            {
                if (i % 2 == 0)
                {
                    extraBits++;
                }
                DistanceExtraBits[i] = extraBits;
            }

            // Each range stores a starting value plus an offset in a and a fixed width in b. For
            // example, symbol 144 gets 400 with 9 and symbol 256 gets 0 with 7.
            for (int i = 0; i <= 143; i++)
            {
                FixedLiteralCodes[i].a = 48 + i;
                FixedLiteralCodes[i].b = 8;
            }
            for (int i = 144; i <= 255; i++)
            {
                FixedLiteralCodes[i].a = 400 + i - 144;
                FixedLiteralCodes[i].b = 9;
            }
            for (int i = 256; i <= 279; i++)
            {
                FixedLiteralCodes[i].a = 0 + i - 256;
                FixedLiteralCodes[i].b = 7;
            }
            for (int i = 280; i <= 287; i++)
            {
                FixedLiteralCodes[i].a = 192 + i - 280;
                FixedLiteralCodes[i].b = 8;
            }
            for (int i = 0; i <= 31; i++)
            {
                FixedDistanceCodes[i].a = i;
                FixedDistanceCodes[i].b = 5;
            }

            // Must run after every table above is filled.
            FixedTrees = MakeTrees(FixedLiteralCodes, FixedDistanceCodes);
        }

        #region Publics
        /// <summary>
        /// Loops over a.Length, so b must be at least as long as a.
        /// </summary>
        internal static int DotProduct(int[] a, int[] b)
        {
            int sum = 0;
            for (int i = 0; i < a.Length; i++)
            {
                sum = sum + a[i] * b[i];
            }
            return sum;
        }

        /// <summary>
        /// Computes the number of bits needed to code the given frequencies with the fixed codes.
        /// </summary>
        internal static int ComputeCost(int[] literalFrequencies, int[] distanceFrequencies)
        {
            // The result is the sum of each frequency times the b width of the same symbol. The
            // arrays can be at most 288 and 32 long, the sizes of the fixed tables.
            int cost = 0;
            for (int i = 0; i < literalFrequencies.Length; i++)
            {
                cost += literalFrequencies[i] * FixedLiteralCodes[i].b;
            }
            for (int i = 0; i < distanceFrequencies.Length; i++)
            {
                cost += distanceFrequencies[i] * FixedDistanceCodes[i].b;
            }
            return cost;
        }

        internal static o[] CreateCodes(int[] codeLengths)
        {
            // Only b is copied from codeLengths. AssignCanonicalCodes then fills a from those
            // lengths.
            o[] codes = new o[codeLengths.Length];
            for (int i = 0; i < codeLengths.Length; i++)
            {
                codes[i].b = codeLengths[i];
            }
            AssignCanonicalCodes(codes);
            return codes;
        }

        /// <summary>
        /// Assigns the canonical huffman codes from the code lengths.
        /// </summary>
        internal static void AssignCanonicalCodes(o[] codes)
        {
            // Starts from element 0, so the array must not be empty.
            int maxLength = codes[0].b;
            for (int i = 1; i < codes.Length; i++)
            {
                if (maxLength < codes[i].b)
                {
                    maxLength = codes[i].b;
                }
            }

            int[] lengthCount = new int[maxLength + 1];
            for (int i = 0; i < codes.Length; i++)
            {
                lengthCount[codes[i].b]++;
            }

            int[] nextCode = new int[maxLength + 1];
            int code = 0;
            // Symbols with length 0 get no code, so their count is cleared before it can shift the
            // first codes.
            lengthCount[0] = 0;
            for (int bits = 1; bits <= maxLength; bits++)
            {
                // The first code of each length is (first code of the previous length + count of
                // that length) shifted left once. For lengths {2,1,3,3}, this gives nextCode[1]=0,
                // nextCode[2]=2 and nextCode[3]=6.
                code = (code + lengthCount[bits - 1]) << 1;
                nextCode[bits] = code;
            }

            // Symbols of equal length take consecutive codes in index order. With the lengths
            // above, symbol 1 gets 0, symbol 0 gets 2 (10), and symbols 2 and 3 get 6 and 7 (110,
            // 111).
            for (int i = 0; i < codes.Length; i++)
            {
                int length = codes[i].b;
                if (length != 0)
                {
                    codes[i].a = nextCode[length];
                    nextCode[length]++;
                }
            }
        }

        internal static q MakeTrees(o[] literalCodes, o[] distanceCodes)
        {
            return new q() { a = BuildTree(literalCodes), b = BuildTree(distanceCodes) };
        }

        internal static p BuildTree(o[] codes)
        {
            // Only symbols with a nonzero b take part. count ends as the number of such symbols,
            // and the tree is built starting from the root, at depth 0 with code 0.
            TreeNode[] nodes = new TreeNode[codes.Length];
            int count = 0;
            for (int i = 0; i < codes.Length; i++)
            {
                if (codes[i].b > 0)
                {
                    TreeNode node = default(TreeNode);
                    node.Code = codes[i];
                    node.Value = (ushort)i;
                    nodes[count++] = node;
                }
            }
            return BuildSubtree(nodes, count, 0, 0);
        }

        /// <summary>
        /// symbol must be a length symbol from 257 to 285.
        /// </summary>
        internal static void GetLengthInfo(int symbol, out int baseLength, out int extraBits)
        {
            baseLength = LengthBase[symbol - 257];
            extraBits = LengthExtraBits[symbol - 257];
        }

        internal static void GetLengthSymbol(int length, out int symbol, out int extraValue, out int extraBits)
        {
            // On a miss, BinarySearch returns the complement of the insertion point, and one less
            // than that is the largest base that does not exceed length. For length 12, the
            // insertion point is 10, so index is 9 (base 11): symbol 266, extraValue 1, extraBits
            // 1. length is expected to be in 3–258.
            int index = Array.BinarySearch<int>(LengthBase, length);
            if (index < 0)
            {
                index = ~index - 1;
            }
            symbol = index + 257;
            extraValue = length - LengthBase[index];
            extraBits = LengthExtraBits[index];
        }

        internal static void GetDistanceSymbol(int distance, out int symbol, out int extraValue, out int extraBits)
        {
            // Uses the same lookup as for lengths, but distance symbols start at 0. For distance
            // 6, the insertion point is 5, so index is 4 (base 5): symbol 4, extraValue 1,
            // extraBits 1.
            int index = Array.BinarySearch<int>(DistanceBase, distance);
            if (index < 0)
            {
                index = ~index - 1;
            }
            symbol = index;
            extraValue = distance - DistanceBase[index];
            extraBits = DistanceExtraBits[index];
        }

        internal static int[] BuildCodeLengths(int[] frequencies, int maxLength)
        {
            return HuffmanLengthBuilder.ComputeLengths(frequencies, maxLength);
        }

        internal static int[] BuildLimitedCodeLengths(int[] frequencies)
        {
            // Caps lengths at 15 bits.
            return HuffmanLengthBuilder.ComputeLengths(frequencies, 15);
        }

        /// <summary>
        /// Gives the width of the repeat count that follows each repeat code. Any other code has no
        /// extra field.
        /// </summary>
        internal static int GetRepeatCodeBits(int code)
        {
            switch (code)
            {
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
        /// Encode length values codes.
        /// 
        /// Values lower than 16 are directly used as code length.
        /// The code 16 represents a repetition of the previous code length value 3 to 6 times. 
        /// In the case of code 16, the number of times the code length is repeated is given by the next 2 bits.
        /// Code 17 represents a repetition of the code length zero for 3 to 10 times. (3 bits of length)
        /// Code 18 represents zero length for 11 to 138 times. (7 bits of length)
        /// </summary>
        /// <param name="codeLengths">The code lengths.</param>
        /// <param name="offset">The index of the first code length to encode.</param>
        /// <param name="count">The number of code lengths to encode.</param>
        /// <returns>The encoded codes, each repeat code followed by its repeat count.</returns>
        internal static int[] EncodeCodeLengths(int[] codeLengths, int offset, int count)
        {
            // The repeat count occupies the next entry after each repeat code.
            n output = new n();
            int index = 0;
            while (index < count)
            {
                if (codeLengths[offset + index] == 0)
                {
                    int zeros = 1;
                    // Counts at most 138 zeros, the most a single code 18 can hold. The run also
                    // stops at offset + count.
                    while (index + zeros < count && zeros < 138 && codeLengths[offset + index + zeros] == 0)
                    {
                        zeros++;
                    }

                    // Runs of one or two zeros cost less as plain 0 entries than as a repeat code.
                    // For example, 8 zeros become 17 then 5, and 20 zeros become 18 then 9.
                    if (zeros < 3)
                    {
                        if (zeros >= 1)
                        {
                            output.a(0);
                        }
                        if (zeros >= 2)
                        {
                            output.a(0);
                        }
                    }
                    else if (zeros < 11)
                    {
                        output.a(17);
                        output.a(zeros - 3);
                    }
                    else
                    {
                        output.a(18);
                        output.a(zeros - 11);
                    }
                    index += zeros;
                }
                else
                {
                    // A nonzero length is always written once on its own, because code 16 repeats
                    // only the previous value.
                    int value = codeLengths[offset + index++];
                    output.a(value);

                    int repeats = 0;
                    // Looks at no more than 6 following copies, the most a single code 16 covers.
                    while (index + repeats < count && repeats < 6 && codeLengths[offset + index + repeats] == value)
                    {
                        repeats++;
                    }

                    // With fewer than 3 copies, index is not advanced, so the next loop pass
                    // writes those copies one at a time. For example, five 5s become 5, 16, 1.
                    if (repeats >= 3)
                    {
                        output.a(16);
                        output.a(repeats - 3);
                        index += repeats;
                    }
                }
            }
            return output.b();
        }
        #endregion

        #region Private members
        /// <summary>
        /// Splits nodes by the code bit at this depth, reading the code from its most significant
        /// bit. count is the number of used entries in nodes.
        /// </summary>
        private static p BuildSubtree(TreeNode[] nodes, int count, int code, int depth)
        {
            TreeNode[] zeroNodes = new TreeNode[count];
            TreeNode[] oneNodes = new TreeNode[count];
            p tree = new p();
            tree.a = false;
            int zeroCount = 0;
            int oneCount = 0;

            for (int i = 0; i < count; i++)
            {
                TreeNode node = nodes[i];
                // A node whose length equals the depth and whose code matches the path so far ends
                // the branch. b is set to its symbol, and the node returns with no children.
                if (node.Code.b == depth && node.Code.a == code)
                {
                    tree.a = true;
                    tree.b = node.Value;
                }
                else if (((node.Code.a >> (node.Code.b - depth - 1)) & 1) != 0)
                {
                    oneNodes[oneCount++] = node;
                }
                else
                {
                    zeroNodes[zeroCount++] = node;
                }
            }

            if (tree.a)
            {
                return tree;
            }
            if (zeroCount > 0)
            {
                // c holds the subtree for bit 0 and d the subtree for bit 1. A child is built only
                // when some node falls on that side.
                tree.c = BuildSubtree(zeroNodes, zeroCount, code << 1, depth + 1);
            }
            if (oneCount > 0)
            {
                tree.d = BuildSubtree(oneNodes, oneCount, code << 1 | 1, depth + 1);
            }
            return tree;
        }
        #endregion

        #region HuffmanLengthBuilder
        private sealed class HuffmanLengthBuilder
        {
            #region Publics
            /// <summary>
            /// Computes length limited huffman code lengths for the given frequencies.
            /// </summary>
            /// <param name="frequencies">The symbol frequencies.</param>
            /// <param name="maxLength">The maximum code length.</param>
            /// <returns>The code length of each symbol.</returns>
            internal static int[] ComputeLengths(int[] frequencies, int maxLength)
            {
                // Sorting the frequencies together with their original indexes lets the lengths be
                // written back to the right symbols at the end.
                int[] RLTreeIndex = new int[frequencies.Length];
                int[] RLTreeValues = new int[frequencies.Length];

                for (int x = 0; x < RLTreeIndex.Length; ++x)
                {
                    RLTreeIndex[x] = x;
                }

                Array.Copy(frequencies, RLTreeValues, frequencies.Length);
                Array.Sort<int, int>(RLTreeValues, RLTreeIndex);

                int cnt = 0;
                // After sorting, the zero frequencies sit at the front. They are skipped and keep
                // length 0 in the result.
                while (cnt < RLTreeValues.Length && RLTreeValues[cnt] == 0)
                {
                    cnt++;
                }

                int[] newRLTree = new int[RLTreeValues.Length - cnt];
                Array.Copy(RLTreeValues, cnt, newRLTree, 0, newRLTree.Length);

                int[] codeLengths;
                if (newRLTree.Length == 0)
                {
                    codeLengths = new int[0];
                }
                else if (newRLTree.Length == 1)
                {
                    // A single used symbol still needs one bit, so it gets length 1.
                    codeLengths = new[] { 1 };
                }
                else
                {
                    codeLengths = BuildPackageMergeLengths(newRLTree, maxLength);
                }

                int[] result = new int[frequencies.Length];
                for (int i = 0; i < codeLengths.Length; i++)
                {
                    // Offsetting by cnt maps each length computed on the nonzero tail back through
                    // the sorted index array.
                    result[RLTreeIndex[i + cnt]] = codeLengths[i];
                }
                return result;
            }
            #endregion

            #region Private members
            /// <summary>
            /// frequencies must be sorted in ascending order with no zeros and at least two
            /// entries. levels[0] holds the leaves, and each higher level merges the pairwise sums
            /// of the level below with the leaves.
            /// </summary>
            private static int[] BuildPackageMergeLengths(int[] frequencies, int maxLength)
            {
                int count = frequencies.Length;
                int[][] levels = new int[maxLength][];
                levels[0] = frequencies;

                int[] packages = new int[frequencies.Length / 2];
                for (int i = 0; i < packages.Length; i++)
                {
                    packages[i] = frequencies[i * 2] + frequencies[i * 2 + 1];
                }

                for (int level = 1; level < maxLength; level++)
                {
                    int[] merged = MergeSorted(packages, frequencies);
                    levels[level] = merged;
                    packages = new int[merged.Length / 2];
                    for (int i = 0; i < packages.Length; i++)
                    {
                        packages[i] = merged[i * 2] + merged[i * 2 + 1];
                    }
                }

                // Works from the top level down. At each level, the first 2·active items are
                // taken, and each leaf among them gains one bit of length. The number of packages
                // taken becomes active for the level below. For {1,1,2} with maxLength 2, level 1
                // is {1,1,2,2} and yields {1,1,1} with one package. Level 0 then takes two items,
                // so the lengths end as {2,2,1}.
                int[] lengths = new int[count];
                int active = count - 1;
                for (int level = maxLength - 1; level >= 0; level--)
                {
                    int[] items = levels[level];
                    int packageCount = 0;
                    int leaf = 0;
                    for (int i = 0; i < active * 2; i++)
                    {
                        // Leaves appear in the merged list in their sorted order, so a value equal
                        // to the next unused leaf is counted as that leaf.
                        if (leaf < frequencies.Length && frequencies[leaf] == items[i])
                        {
                            lengths[leaf]++;
                            leaf++;
                        }
                        else
                        {
                            packageCount++;
                        }
                    }
                    active = packageCount;
                }
                return lengths;
            }

            private static int[] MergeSorted(int[] a, int[] b)
            {
                int[] result = new int[a.Length + b.Length];
                int i = 0, j = 0, k = 0;

                while (i < a.Length && j < b.Length)
                {
                    // On a tie, the item from b is taken first. Because of this, a leaf comes
                    // before a package of equal weight, which is what the value match in the
                    // backward pass relies on.
                    if (a[i] >= b[j])
                    {
                        result[k++] = b[j++];
                    }
                    else
                    {
                        result[k++] = a[i++];
                    }
                }
                while (i < a.Length)
                {
                    result[k++] = a[i++];
                }
                while (j < b.Length)
                {
                    result[k++] = b[j++];
                }
                return result;
            }
            #endregion
        }
        #endregion

        #region struct TreeNode
        /// <summary>
        /// Pairs a symbol's entry from the code table with the symbol's index, so the index
        /// survives filtering and the recursive split.
        /// </summary>
        private struct TreeNode
        {
            #region Internal Members
            internal o Code;
            internal ushort Value;
            #endregion
        }
        #endregion
    }
    #endregion
}
