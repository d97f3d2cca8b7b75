/*
 * Reads a framed payload: a flag byte, a compression flag, a little-endian 16-bit length, that
 * many masked header bytes and a 4-byte mask. The header is unmasked by XOR with the mask and read
 * as a length-prefixed string. The rest of the stream is then either inflated or copied unchanged
 * into a MemoryStream that is rewound to 0.
 */
using System.IO;

internal class PayloadReader
{
    public static MemoryStream ReadPayload(Stream stream)
    {
        var reader = new BinaryReader(stream);

        reader.ReadBoolean();
        var compressed = reader.ReadBoolean();
        var len = reader.ReadUInt16();
        var data = new byte[len];
        reader.Read(data, 0, len);
        var initVector = new byte[4];
        reader.Read(initVector, 0, 4);
        for (var i = 0; i < len; i++)
        {
            // The mask repeats every four bytes, so byte 5 uses mask byte 1.
            data[i] = (byte) (data[i] ^ initVector[i%4]);
        }
        new BinaryReader(new MemoryStream(data, false)).ReadString();
        var ms = new MemoryStream();
        if (compressed)
        {
            InflateHelper.CopyStreamTo(reader.BaseStream, ms);
        }
        else
        {
            CopyStream(reader.BaseStream, ms);
        }
        ms.Position = 0;
        return ms;
    }

    private static void CopyStream(Stream inStream, Stream outStream)
    {
        var buf = new byte[4096];
        while (true)
        {
            var sz = inStream.Read(buf, 0, buf.Length);
            if (sz <= 0)
            {
                return;
            }
            outStream.Write(buf, 0, sz);
        }
    }
}
