/// <summary>
/// Holds the literal/length and distance decoding trees built by BuildCodeTable.
/// </summary>
internal sealed class HuffmanTreePair {
    internal HuffmanNode LiteralTree;

    internal HuffmanNode DistanceTree;
}
