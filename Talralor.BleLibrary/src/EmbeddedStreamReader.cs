/*
 * Decode reads a framed stream in this order: one skipped boolean, the flag stored in compressed,
 * a little-endian 16-bit length, that many header bytes and a 4-byte key. It XORs the header with
 * the key, then moves the rest of the source into a new MemoryStream through lnsz.rjyw or
 * CopyStream and rewinds it.
 */
using System.IO;

internal class EmbeddedStreamReader
{
    public static MemoryStream Decode(Stream source)
    {
        var reader = new BinaryReader(source);
        reader.ReadBoolean();
        var compressed = reader.ReadBoolean();
        int length = reader.ReadUInt16();
        var header = new byte[length];
        reader.Read(header, 0, length);
        var key = new byte[4];
        reader.Read(key, 0, 4);

        for (var index = 0; index < length; index++)
        {
            // The key repeats every four bytes, so header byte 5 is XORed with key[5 % 4] =
            // key[1].
            header[index] = (byte)(header[index] ^ key[index % 4]);
        }

        new BinaryReader(new MemoryStream(header, false)).ReadString();
        var result = new MemoryStream();

        if (compressed)
        {
            lnsz.rjyw(reader.BaseStream, result);
        }
        else
        {
            CopyStream(reader.BaseStream, result);
        }

        result.Position = 0L;
        return result;
    }

    private static void CopyStream(Stream source, Stream destination)
    {
        var buffer = new byte[4096];
        while (true)
        {
            var count = source.Read(buffer, 0, buffer.Length);
            if (count <= 0)
            {
                break;
            }

            destination.Write(buffer, 0, count);
        }
    }
}
