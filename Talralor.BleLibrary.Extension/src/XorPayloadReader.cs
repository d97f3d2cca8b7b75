/*
 * Reads a framed stream with two flag bytes and a length-prefixed header masked by a repeating
 * four-byte XOR key, followed by a body. The header is unmasked and one string is read from it and
 * discarded. The remaining bytes are copied into a new MemoryStream that is rewound to the start.
 */
using System.IO;

internal class XorPayloadReader
{
    public static MemoryStream ReadXorPayload(Stream stream)
    {
        var reader = new BinaryReader(stream);
        reader.ReadBoolean();
        // The second flag chooses StreamCopier over the local buffered copy.
        var useStreamCopier = reader.ReadBoolean();
        int length = reader.ReadUInt16();
        var header = new byte[length];
        reader.Read(header, 0, length);
        var key = new byte[4];
        reader.Read(key, 0, 4);

        // The key repeats every four bytes, so header byte 5 is XORed with key byte 1.
        for (int index = 0; index < length; index++)
        {
            header[index] = (byte)(header[index] ^ key[index % 4]);
        }

        // Reads from a separate stream over the header, so the main reader stays just past the
        // key, where the body starts.
        new BinaryReader(new MemoryStream(header, false)).ReadString();

        var result = new MemoryStream();
        if (useStreamCopier)
        {
            StreamCopier.Copy(reader.BaseStream, result);
        }
        else
        {
            CopyStream(reader.BaseStream, result);
        }

        // Rewinding lets the caller read the body from its first byte.
        result.Position = 0;
        return result;
    }

    private static void CopyStream(Stream source, Stream destination)
    {
        var buffer = new byte[4096];
        // Copies in chunks of up to 4096 bytes until Read returns zero, which marks the end of the
        // source.
        while (true)
        {
            int count = source.Read(buffer, 0, buffer.Length);
            if (count <= 0)
            {
                return;
            }
            destination.Write(buffer, 0, count);
        }
    }
}
