/// <summary>
/// Holds one Huffman code: its bit pattern and its length in bits.
/// </summary>
internal struct HuffmanEntry
{
	public int Code;

	public int Length;
}
