/// <summary>
/// Holds one symbol's Huffman bit pattern and its length in bits.
/// </summary>
internal struct HuffmanCode
{
    public int Code;
    public int Length;
}
