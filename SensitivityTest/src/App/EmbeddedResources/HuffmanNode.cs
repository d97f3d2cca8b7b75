/*
 * Decoding-tree node: a leaf holds its symbol in Value; otherwise Zero and One follow the next
 * bit.
 */
namespace App.EmbeddedResources {
	internal sealed class HuffmanNode {
		internal bool IsLeaf;
		internal ushort Value;
		internal HuffmanNode Zero;
		internal HuffmanNode One;
	}
}
