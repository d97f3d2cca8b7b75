using System;
using System.Buffers.Binary;

namespace Talralor.DotNETLibrary.Utility
{
    /// <summary>
    /// Reads and writes integers at an offset of a byte buffer in little or big endian order.
    /// </summary>
    public static class BufferAccess
    {
        public static ushort ReadUInt16LittleEndian(byte[] buffer, int offset) => BinaryPrimitives.ReadUInt16LittleEndian(buffer.AsSpan(offset));
        public static ushort ReadUInt16BigEndian(byte[] buffer, int offset) => BinaryPrimitives.ReadUInt16BigEndian(buffer.AsSpan(offset));
        public static short ReadInt16LittleEndian(byte[] buffer, int offset) => BinaryPrimitives.ReadInt16LittleEndian(buffer.AsSpan(offset));
        public static uint ReadUInt32LittleEndian(byte[] buffer, int offset) => BinaryPrimitives.ReadUInt32LittleEndian(buffer.AsSpan(offset));
        public static uint ReadUInt32BigEndian(byte[] buffer, int offset) => BinaryPrimitives.ReadUInt32BigEndian(buffer.AsSpan(offset));
        public static int ReadInt32LittleEndian(byte[] buffer, int offset) => BinaryPrimitives.ReadInt32LittleEndian(buffer.AsSpan(offset));

        public static void WriteUInt16LittleEndian(ushort value, byte[] buffer, int offset) => BinaryPrimitives.WriteUInt16LittleEndian(buffer.AsSpan(offset), value);
        public static void WriteUInt16BigEndian(ushort value, byte[] buffer, int offset) => BinaryPrimitives.WriteUInt16BigEndian(buffer.AsSpan(offset), value);
        public static void WriteInt16LittleEndian(short value, byte[] buffer, int offset) => BinaryPrimitives.WriteInt16LittleEndian(buffer.AsSpan(offset), value);
        public static void WriteUInt32LittleEndian(uint value, byte[] buffer, int offset) => BinaryPrimitives.WriteUInt32LittleEndian(buffer.AsSpan(offset), value);
        public static void WriteUInt32BigEndian(uint value, byte[] buffer, int offset) => BinaryPrimitives.WriteUInt32BigEndian(buffer.AsSpan(offset), value);
        public static void WriteInt32LittleEndian(int value, byte[] buffer, int offset) => BinaryPrimitives.WriteInt32LittleEndian(buffer.AsSpan(offset), value);
        public static void WriteUInt64BigEndian(ulong value, byte[] buffer, int offset) => BinaryPrimitives.WriteUInt64BigEndian(buffer.AsSpan(offset), value);
    }
}
