/*
 * Holds the deflate constant tables and the fixed literal/length and distance codes, all built
 * once in the static constructor. AssignCodes turns code lengths into canonical codes, and
 * BuildTree turns those codes into a bit-by-bit HuffmanNode decoding tree. Lengths and distances
 * are mapped to a code plus extra bits by binary search over the base tables. LengthLimiter
 * derives capped code lengths from frequencies, and RunLengthEncode packs a length list using the
 * repeat symbols.
 */
using System;
namespace App.EmbeddedResources {
	internal sealed class DeflateTables {
		/// <summary>
		/// Index is the literal/length symbol 0 to 287; guux holds its fixed code and guuy that
		/// code's bit length.
		/// </summary>
		internal static idbd[] FixedLiteralNodes;
		internal static idbd[] FixedDistanceNodes;
		internal static HuffmanTrees FixedTrees;
		internal static readonly int[] CodeLengthOrder;
		/// <summary>
		/// Smallest match length for each length code, indexed by code minus 257; LengthExtraBits
		/// gives how many extra bits add to it.
		/// </summary>
		internal static readonly int[] LengthBase;
		internal static readonly int[] LengthExtraBits;
		/// <summary>
		/// Smallest distance for each distance code 0 to 29; DistanceExtraBits holds each code's
		/// extra bits.
		/// </summary>
		internal static readonly int[] DistanceBase;
		internal static readonly int[] DistanceExtraBits;
		static DeflateTables() {
			DeflateTables.FixedLiteralNodes = new idbd[288];
			DeflateTables.FixedDistanceNodes = new idbd[32];
			DeflateTables.CodeLengthOrder = new int[] {
				16, 17, 18, 0, 8, 7, 9, 6, 10, 5, 11, 4, 12, 3, 13, 2, 14, 1, 15
			};
			DeflateTables.LengthBase = new int[] {
				3, 4, 5, 6, 7, 8, 9, 10, 11, 13, 15, 17, 19, 23, 27, 31,
				35, 43, 51, 59, 67, 83, 99, 115, 131, 163, 195, 227, 258
			};
			// Index 28 (length 258) stays at zero; indices 8-11 get 1 bit, 12-15 get 2, and so on
			// up to 5 bits at 24-27.
			DeflateTables.LengthExtraBits = new int[29];
			int extra = 0;
			for (int n = 8; n < 28; n++) {
				if (n % 4 == 0) {
					extra++;
				}
				DeflateTables.LengthExtraBits[n] = extra;
			}
			DeflateTables.DistanceBase = new int[] {
				1, 2, 3, 4, 5, 7, 9, 13, 17, 25, 33, 49, 65, 97, 129, 193,
				257, 385, 513, 769, 1025, 1537, 2049, 3073, 4097, 6145, 8193, 12289, 16385, 24577
			};
			// Indices 0-3 stay zero; each later pair gains a bit, reaching 13 at indices 28 and
			// 29.
			DeflateTables.DistanceExtraBits = new int[30];
			extra = 0;
			for (int n = 4; n < 30; n++) {
				if (n % 2 == 0) {
					extra++;
				}
				DeflateTables.DistanceExtraBits[n] = extra;
			}
			// Fixed literal/length code: symbols 0-143 get 8-bit codes from 48, 144-255 get 9-bit
			// codes from 400, 256-279 get 7-bit codes from 0, and 280-287 get 8-bit codes from
			// 192.
			for (int i = 0; i <= 143; i++) {
				DeflateTables.FixedLiteralNodes[i].guux = 48 + i;
				DeflateTables.FixedLiteralNodes[i].guuy = 8;
			}
			for (int j = 144; j <= 255; j++) {
				DeflateTables.FixedLiteralNodes[j].guux = 400 + j - 144;
				DeflateTables.FixedLiteralNodes[j].guuy = 9;
			}
			for (int k = 256; k <= 279; k++) {
				DeflateTables.FixedLiteralNodes[k].guux = k - 256;
				DeflateTables.FixedLiteralNodes[k].guuy = 7;
			}
			for (int l = 280; l <= 287; l++) {
				DeflateTables.FixedLiteralNodes[l].guux = 192 + l - 280;
				DeflateTables.FixedLiteralNodes[l].guuy = 8;
			}
			for (int m = 0; m <= 31; m++) {
				DeflateTables.FixedDistanceNodes[m].guux = m;
				DeflateTables.FixedDistanceNodes[m].guuy = 5;
			}
			DeflateTables.FixedTrees = DeflateTables.CreateTrees(DeflateTables.FixedLiteralNodes, DeflateTables.FixedDistanceNodes);
		}
		internal static int DotProduct(int[] left, int[] right) {
			int result = 0;
			for (int i = 0; i < left.Length; i++) {
				result += left[i] * right[i];
			}
			return result;
		}
		/// <summary>
		/// Bits needed to send the given symbol counts with the fixed codes, with extra bits not
		/// counted.
		/// </summary>
		internal static int BitCost(int[] literalFrequencies, int[] distanceFrequencies) {
			int result = 0;
			for (int i = 0; i < literalFrequencies.Length; i++) {
				result += literalFrequencies[i] * DeflateTables.FixedLiteralNodes[i].guuy;
			}
			for (int j = 0; j < distanceFrequencies.Length; j++) {
				result += distanceFrequencies[j] * DeflateTables.FixedDistanceNodes[j].guuy;
			}
			return result;
		}
		internal static idbd[] BuildNodes(int[] lengths) {
			idbd[] array = new idbd[lengths.Length];
			for (int i = 0; i < lengths.Length; i++) {
				array[i].guuy = lengths[i];
			}
			DeflateTables.AssignCodes(array);
			return array;
		}
		/// <summary>
		/// Assigns canonical codes: shorter lengths get smaller codes, and equal lengths count up
		/// in symbol order. For lengths {2,1,3,3}, nextCode becomes 0, 2 and 6 for lengths 1 to 3,
		/// so the symbols get 10, 0, 110 and 111. nodes must not be empty.
		/// </summary>
		internal static void AssignCodes(idbd[] nodes) {
			int maxLength = nodes[0].guuy;
			for (int i = 1; i < nodes.Length; i++) {
				if (maxLength < nodes[i].guuy) {
					maxLength = nodes[i].guuy;
				}
			}
			int[] lengthCounts = new int[maxLength + 1];
			for (int i = 0; i < nodes.Length; i++) {
				lengthCounts[nodes[i].guuy]++;
			}
			int[] nextCode = new int[maxLength + 1];
			int code = 0;
			// Unused symbols (length 0) must not take room in the code space.
			lengthCounts[0] = 0;
			for (int bits = 1; bits <= maxLength; bits++) {
				code = (code + lengthCounts[bits - 1]) << 1;
				nextCode[bits] = code;
			}
			for (int n = 0; n < nodes.Length; n++) {
				int length = nodes[n].guuy;
				if (length != 0) {
					nodes[n].guux = nextCode[length];
					nextCode[length]++;
				}
			}
		}
		internal static HuffmanTrees CreateTrees(idbd[] literalNodes, idbd[] distanceNodes) {
			return new HuffmanTrees {
				Literal = DeflateTables.BuildTree(literalNodes),
				Distance = DeflateTables.BuildTree(distanceNodes)
			};
		}
		internal static HuffmanNode BuildTree(idbd[] nodes) {
			DeflateTables.NodeEntry[] array = new DeflateTables.NodeEntry[nodes.Length];
			int count = 0;
			for (int j = 0; j < nodes.Length; j++) {
				if (nodes[j].guuy > 0) {
					DeflateTables.NodeEntry entry = default(DeflateTables.NodeEntry);
					entry.Node = nodes[j];
					entry.Symbol = (ushort)j;
					array[count++] = entry;
				}
			}
			return DeflateTables.BuildSubtree(array, count, 0, 0);
		}
		/// <summary>
		/// Splits the entries that share prefix by their next bit, read from the code's most
		/// significant end; an entry whose length equals depth ends here as a leaf. Code 6 of
		/// length 3 goes One, One, Zero and becomes a leaf at depth 3 with prefix 6.
		/// </summary>
		private static HuffmanNode BuildSubtree(DeflateTables.NodeEntry[] entries, int count, int prefix, int depth) {
			DeflateTables.NodeEntry[] zeros = new DeflateTables.NodeEntry[count];
			DeflateTables.NodeEntry[] ones = new DeflateTables.NodeEntry[count];
			HuffmanNode node = new HuffmanNode();
			node.IsLeaf = false;
			int oneCount = 0;
			int zeroCount = 0;
			for (int i = 0; i < count; i++) {
				DeflateTables.NodeEntry entry = entries[i];
				if (entry.Node.guuy == depth && entry.Node.guux == prefix) {
					node.IsLeaf = true;
					node.Value = entry.Symbol;
				} else if ((entry.Node.guux >> entry.Node.guuy - depth - 1 & 1) != 0) {
					ones[oneCount++] = entry;
				} else {
					zeros[zeroCount++] = entry;
				}
			}
			// A side with no entries stays null, so an incomplete code leaves missing branches.
			if (!node.IsLeaf) {
				if (zeroCount > 0) {
					node.Zero = DeflateTables.BuildSubtree(zeros, zeroCount, prefix << 1, depth + 1);
				}
				if (oneCount > 0) {
					node.One = DeflateTables.BuildSubtree(ones, oneCount, prefix << 1 | 1, depth + 1);
				}
			}
			return node;
		}
		internal static void GetLengthCode(int code, out int baseLength, out int extraBits) {
			baseLength = DeflateTables.LengthBase[code - 257];
			extraBits = DeflateTables.LengthExtraBits[code - 257];
		}
		/// <summary>
		/// Picks the last base not above length: an exact hit uses its own index, otherwise the
		/// insertion point minus one is used. Length 12 lies between bases 11 and 13, giving code
		/// 265 with extra value 1 in 1 bit. Only lengths from 3 up have a base.
		/// </summary>
		internal static void GetLengthCodeInfo(int length, out int code, out int extraValue, out int extraBits) {
			int num = Array.BinarySearch<int>(DeflateTables.LengthBase, length);
			if (num < 0) {
				num = ~num - 1;
			}
			code = num + 257;
			extraValue = length - DeflateTables.LengthBase[num];
			extraBits = DeflateTables.LengthExtraBits[num];
		}
		/// <summary>
		/// Same lookup over DistanceBase: distance 100 lies between 97 and 129, giving code 13 with
		/// extra value 3 sent in 5 bits.
		/// </summary>
		internal static void GetDistanceCodeInfo(int distance, out int code, out int extraValue, out int extraBits) {
			int num = Array.BinarySearch<int>(DeflateTables.DistanceBase, distance);
			if (num < 0) {
				num = ~num - 1;
			}
			code = num;
			extraValue = distance - DeflateTables.DistanceBase[num];
			extraBits = DeflateTables.DistanceExtraBits[num];
		}
		internal static int[] LimitLengths(int[] frequencies, int maxBits) {
			return DeflateTables.LengthLimiter.ComputeLengthLimited(frequencies, maxBits);
		}
		internal static int[] LimitLengthsTo15(int[] frequencies) {
			return DeflateTables.LengthLimiter.ComputeLengthLimited(frequencies, 15);
		}
		internal static int GetCodeLengthExtraBits(int symbol) {
			int result;
			switch (symbol) {
			case 16:
				result = 2;
				break;
			case 17:
				result = 3;
				break;
			case 18:
				result = 7;
				break;
			default:
				result = 0;
				break;
			}
			return result;
		}
		/// <summary>
		/// Output interleaves each 16, 17 or 18 with its extra value. For 5,5,5,5,5,0,0,0,0 the
		/// output is 5, 16, 1, 17, 1.
		/// </summary>
		internal static int[] RunLengthEncode(int[] lengths, int start, int count) {
			SymbolBuffer buffer = new SymbolBuffer();
			int pos = 0;
			while (pos < count) {
				if (lengths[start + pos] == 0) {
					int run = 0;
					do {
						run++;
					} while (pos + run < count && run < 138 && lengths[start + pos + run] == 0);
					// Zero runs of one or two are sent as plain zeros; runs of 3 to 10 use 17, and
					// 11 to 138 use 18.
					if (run < 3) {
						if (run >= 1) {
							buffer.Add(0);
						}
						if (run >= 2) {
							buffer.Add(0);
						}
					} else if (run < 11) {
						buffer.Add(17);
						buffer.Add(run - 3);
					} else {
						buffer.Add(18);
						buffer.Add(run - 11);
					}
					pos += run;
				} else {
					int value = lengths[start + pos++];
					buffer.Add(value);
					int repeat = 0;
					while (pos + repeat < count && repeat < 6 && lengths[start + pos + repeat] == value) {
						repeat++;
					}
					// Fewer than three repeats are left for later passes, which send them as plain
					// values.
					if (repeat >= 3) {
						buffer.Add(16);
						buffer.Add(repeat - 3);
						pos += repeat;
					}
				}
			}
			return buffer.ToArray();
		}
		private sealed class LengthLimiter {
			/// <summary>
			/// Sorts frequencies ascending while carrying their original indices, drops the zeros,
			/// and maps the lengths back by index. A single used symbol gets length 1 so it still
			/// has a code.
			/// </summary>
			internal static int[] ComputeLengthLimited(int[] frequencies, int maxBits) {
				int[] indices = new int[frequencies.Length];
				int[] sorted = new int[frequencies.Length];
				for (int i = 0; i < indices.Length; i++) {
					indices[i] = i;
				}
				Array.Copy(frequencies, sorted, frequencies.Length);
				Array.Sort<int, int>(sorted, indices);
				int skip = 0;
				while (skip < sorted.Length && sorted[skip] == 0) {
					skip++;
				}
				int[] nonZero = new int[sorted.Length - skip];
				Array.Copy(sorted, skip, nonZero, 0, nonZero.Length);
				int[] lengths;
				if (nonZero.Length == 0) {
					lengths = new int[0];
				} else if (nonZero.Length == 1) {
					lengths = new int[] { 1 };
				} else {
					lengths = LengthLimiter.PackageMerge(nonZero, maxBits);
				}
				int[] result = new int[frequencies.Length];
				for (int i = 0; i < lengths.Length; i++) {
					result[indices[i + skip]] = lengths[i];
				}
				return result;
			}
			/// <summary>
			/// Package-merge: each level merges the symbols with pairs from the level below. Then
			/// 2n-2 items are taken from the top level, walking down through the packages they use,
			/// and each chosen symbol gains one bit. With 1, 2, 3 and maxBits 2, level 1 is 1, 2,
			/// 3, 3, and the lengths come out 2, 2, 1.
			/// </summary>
			private static int[] PackageMerge(int[] frequencies, int maxBits) {
				int symbolCount = frequencies.Length;
				int[][] levels = new int[maxBits][];
				levels[0] = frequencies;
				int[] packages = new int[frequencies.Length / 2];
				for (int i = 0; i < packages.Length; i++) {
					packages[i] = frequencies[i * 2] + frequencies[i * 2 + 1];
				}
				for (int level = 1; level < maxBits; level++) {
					int[] merged = LengthLimiter.MergeSorted(packages, frequencies);
					levels[level] = merged;
					packages = new int[merged.Length / 2];
					for (int i = 0; i < packages.Length; i++) {
						packages[i] = merged[i * 2] + merged[i * 2 + 1];
					}
				}
				int[] lengths = new int[symbolCount];
				int needed = symbolCount - 1;
				for (int level = maxBits - 1; level >= 0; level--) {
					int[] items = levels[level];
					int packagesUsed = 0;
					int symbol = 0;
					for (int i = 0; i < needed * 2; i++) {
						// Symbols and packages are told apart by value; this works because
						// MergeSorted puts a symbol before an equal package.
						if (symbol < frequencies.Length && frequencies[symbol] == items[i]) {
							lengths[symbol]++;
							symbol++;
						} else {
							packagesUsed++;
						}
					}
					needed = packagesUsed;
				}
				return lengths;
			}
			/// <summary>
			/// Merges two ascending arrays; on a tie the item from second goes first.
			/// </summary>
			private static int[] MergeSorted(int[] first, int[] second) {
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
		private struct NodeEntry {
			internal idbd Node;
			internal ushort Symbol;
		}
	}
}
