/*
 * Holds one temperature measurement record and converts it to and from a padded byte layout. The
 * layout is a 32-bit Temp on a 4-byte boundary, then a PrfDateTime on that type's own boundary,
 * then the Flags and Type bytes. The byte-array constructor walks a shared offset forward through
 * this layout. Encode builds the same order into a DataBlock and finally pads it to the record's
 * Alignment.
 */
using System;
namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    public class HtpTempMeas : IEncodable
    {
        private uint temp;
        private PrfDateTime timeStamp;
        private byte flags;
        private byte type;
        public static int Alignment
        {
            // The record's boundary is the largest of its members' boundaries, so it is at least 4
            // and grows only if PrfDateTime.Alignment is larger.
            get { return Math.Max(Math.Max(Math.Max(Math.Max(1, 4), PrfDateTime.Alignment), 1), 1); }
        }
        public uint Temp
        {
            get { return temp; }
            private set { temp = value; }
        }
        public PrfDateTime TimeStamp
        {
            get { return timeStamp; }
            private set { timeStamp = value; }
        }
        public byte Flags
        {
            get { return flags; }
            private set { flags = value; }
        }
        public byte Type
        {
            get { return type; }
            private set { type = value; }
        }
        public HtpTempMeas(uint temp, PrfDateTime timeStamp, byte flags, byte type)
        {
            Temp = temp;
            TimeStamp = timeStamp;
            Flags = flags;
            Type = type;
        }
        public HtpTempMeas(byte[] data, ref int offset)
        {
            // Rounds the offset up to a multiple of 4 before reading Temp, e.g. 5 becomes 8 while
            // 8 stays 8.
            offset = (offset + 3) / 4 * 4;
            Temp = Utility.ReadUInt32LittleEndian(data, offset);
            offset = offset + 4;
            // The same rounding with PrfDateTime's boundary; the PrfDateTime constructor then
            // moves the offset past the bytes it reads.
            offset = (offset + PrfDateTime.Alignment - 1) / PrfDateTime.Alignment * PrfDateTime.Alignment;
            TimeStamp = new PrfDateTime(data, ref offset);
            Flags = Utility.ReadUInt8(data, offset++);
            Type = Utility.ReadUInt8(data, offset++);
        }
        public DataBlock Encode()
        {
            DataBlock b = new DataBlock();
            while (b.Count % 4 != 0) { b.Add((byte)0); }
            b.Add(Temp);
            while (b.Count % PrfDateTime.Alignment != 0) { b.Add((byte)0); }
            b.Add(TimeStamp.Encode());
            while (b.Count % 1 != 0) { b.Add((byte)0); }
            b.Add(Flags);
            while (b.Count % 1 != 0) { b.Add((byte)0); }
            b.Add(Type);
            // Trailing zero bytes make the encoded length a multiple of Alignment, e.g. a 13-byte
            // body with Alignment 4 gets 3 more bytes to reach 16.
            while (b.Count % Alignment != 0) { b.Add((byte)0); }
            return b;
        }
    }
}
