namespace ComLib.Protocol
{
    /// <summary>
    /// Little or big endian choice, with the same two cases as ByteOrder.
    /// </summary>
    public enum Endianess
    {
        Little,
        Big,
    }
}
