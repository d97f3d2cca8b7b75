/*
 * Pairs the literal/length and distance decoding trees that CreateTrees builds.
 */
namespace App.EmbeddedResources {
	internal sealed class HuffmanTrees {
		internal HuffmanNode Literal;
		internal HuffmanNode Distance;
	}
}
