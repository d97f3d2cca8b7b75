/*
 * Defines fixed-layout records that are encoded to and parsed from byte buffers, with each field
 * placed at an offset that is a multiple of its size or of its type's Alignment. Parsing
 * constructors take the buffer and a ref offset, round the offset up before each aligned field,
 * read it, and leave the offset just past what they consumed, so parsers can be chained across one
 * buffer. Encode builds a DataBlock field by field, adding zero bytes until the block's count
 * reaches the next field's alignment. Because padding is measured from the start of each new
 * DataBlock, encoded alignment is relative to the start of that record, not to any enclosing
 * buffer. The two array classes parse by building elements in a loop until one throws, and keep
 * every element read before that.
 */
using System;
using System.Collections.Generic;

namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    /// <summary>
    /// Device record made of an address type byte, a BdAddr and two 16-byte GapSecKey values; its
    /// layout depends on BdAddr.Alignment, which sets where every field after AddrType begins.
    /// </summary>
    public class GapRalDevInfo : IEncodable
    {
        /// <summary>
        /// Largest alignment among the fields: the two 1s stand for byte-sized members and
        /// GapSecKey.Alignment is 1, so the result is the larger of 1 and BdAddr.Alignment. Encode
        /// pads the record's tail to this value.
        /// </summary>
        public static int Alignment 
        {
            get 
            {
                int result = 1;
                result = Math.Max(result, 1);
                result = Math.Max(result, 1);
                result = Math.Max(result, BdAddr.Alignment);
                result = Math.Max(result, GapSecKey.Alignment);
                result = Math.Max(result, GapSecKey.Alignment);
                return result;
            }
        }
        public byte AddrType { get; private set; }
        public BdAddr BdAddr { get; private set; }
        public GapSecKey PeerIrk { get; private set; }
        public GapSecKey LocalIrk { get; private set; }

        public GapRalDevInfo(byte addrType, BdAddr bdAddr, GapSecKey peerIrk, GapSecKey localIrk)
        { 
            this.AddrType = addrType;
            this.BdAddr = bdAddr;
            this.PeerIrk = peerIrk;
            this.LocalIrk = localIrk;
        }

        /// <summary>
        /// Reads AddrType at the current offset without rounding, then rounds up to each member's
        /// alignment before parsing it. Example with BdAddr.Alignment 2 and offset 0: AddrType at
        /// 0, offset 1 rounds to 2, and BdAddr parses from 2. Any exception from a member parser
        /// passes to the caller, with offset already moved past the members read so far.
        /// </summary>
        public GapRalDevInfo(byte[] data, ref int offset)
        {
            this.AddrType = Utility.ReadUInt8(data, offset);
            offset += 1;
            // Round-up formula used throughout: (offset + a - 1) / a * a. With a = 2, an offset of
            // 3 becomes 4 and an offset of 4 stays 4.
            offset = ((offset) + BdAddr.Alignment - 1) / BdAddr.Alignment * BdAddr.Alignment;
            this.BdAddr = new BdAddr(data, ref offset);
            offset = ((offset) + GapSecKey.Alignment - 1) / GapSecKey.Alignment * GapSecKey.Alignment;
            this.PeerIrk = new GapSecKey(data, ref offset);
            offset = ((offset) + GapSecKey.Alignment - 1) / GapSecKey.Alignment * GapSecKey.Alignment;
            this.LocalIrk = new GapSecKey(data, ref offset);
        }

        public DataBlock Encode()
        {
            DataBlock result = new DataBlock();
            // With a modulus of 1 the remainder is always 0, so this loop never adds a byte;
            // AddrType always sits at index 0.
            while (result.Count % 1 != 0)
            {
                result.Add((byte)0);
            }
            result.Add(this.AddrType);
            // Pads after the one-byte AddrType until the BdAddr starts on a multiple of its
            // alignment; when BdAddr.Alignment is 1 nothing is added.
            while (result.Count % BdAddr.Alignment != 0)
            {
                result.Add((byte)0);
            }
            result.Add(this.BdAddr.Encode());
            while (result.Count % GapSecKey.Alignment != 0)
            {
                result.Add((byte)0);
            }
            result.Add(this.PeerIrk.Encode());
            while (result.Count % GapSecKey.Alignment != 0)
            {
                result.Add((byte)0);
            }
            result.Add(this.LocalIrk.Encode());
            // Trailing padding makes the encoded length a multiple of the record's Alignment, so
            // records written back to back by GapRalDevInfoArray each start at that alignment
            // relative to the first.
            while (result.Count % Alignment != 0)
            {
                result.Add((byte)0);
            }
            return result;
        }
    }
    /// <summary>
    /// Variable-length sequence of GapRalDevInfo records whose count is not stored in the data;
    /// parsing reads records until one fails.
    /// </summary>
    public class GapRalDevInfoArray : IEncodable
    {
        /// <summary>
        /// Never assigned, so it holds the default 0.
        /// </summary>
        public static readonly int ArrayLength;
        public static int Alignment 
        {
            get 
            {
                return GapRalDevInfo.Alignment;
            }
        }
        public GapRalDevInfo[] ArrayInst { get; private set; }

        public GapRalDevInfoArray(GapRalDevInfo[] data)
        {
            this.ArrayInst = data;
        }

        /// <summary>
        /// Aligns once to the record alignment, then parses records until any exception ends the
        /// loop. That exception is swallowed, so a short buffer yields the records read so far. The
        /// ref offset keeps whatever value the failing record left it with. If no record parses,
        /// ArrayInst is left unassigned.
        /// </summary>
        public GapRalDevInfoArray(byte[] data, ref int offset)
        {
            offset = ((offset) + GapRalDevInfo.Alignment - 1) / GapRalDevInfo.Alignment * GapRalDevInfo.Alignment;
            List<GapRalDevInfo> list = new List<GapRalDevInfo>();
            try
            {
                while (true)
                {
                    // Each call moves offset forward; the loop has no other way out than an
                    // exception thrown by the record constructor or by the readers it calls.
                    list.Add(new GapRalDevInfo(data, ref offset));
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                if (list.Count != 0)
                {
                    // Copies the list into an exactly sized array, so ArrayInst.Length equals the
                    // number of records parsed.
                    this.ArrayInst = new GapRalDevInfo[list.Count];
                    for (int i = 0; i < list.Count; i++)
                    {
                        this.ArrayInst[i] = list[i];
                    }
                }
            }
        }

        /// <summary>
        /// Concatenates each record's own encoding. Every record already pads its tail to
        /// GapRalDevInfo.Alignment, so no padding is added between elements here.
        /// </summary>
        public DataBlock Encode()
        {
            DataBlock result = new DataBlock();
            GapRalDevInfo[] arrayInst = this.ArrayInst;
            for (int i = 0; i < arrayInst.Length; i++)
            {
                GapRalDevInfo data = arrayInst[i];
                result.Add(data.Encode());
            }
            return result;
        }
    }
    /// <summary>
    /// Fixed 16-byte key with byte alignment.
    /// </summary>
    public class GapSecKey : IEncodable
    {
        /// <summary>
        /// Number of bytes a key occupies on the wire, both when read and when written.
        /// </summary>
        public static readonly int ArrayLength = 16;
        /// <summary>
        /// Always 1, so rounding an offset to this alignment leaves it unchanged.
        /// </summary>
        public static int Alignment 
        {
            get 
            {
                int result = 1;
                result = Math.Max(result, 1);
                return result;
            }
        }
        public byte[] ArrayInst { get; private set; }

        /// <summary>
        /// Keeps the given array as is, without copying or checking its length; Encode checks the
        /// length later.
        /// </summary>
        public GapSecKey(byte[] data)
        {
            this.ArrayInst = data;
        }

        /// <summary>
        /// Copies exactly ArrayLength bytes starting at offset into a new array and advances offset
        /// by 16. The length check runs before any change to offset, so a failed read leaves offset
        /// where it was, which GapSecKeyArray relies on to end its loop.
        /// </summary>
        public GapSecKey(byte[] data, ref int offset)
        {
            // Divides by 1, so the offset is unchanged; it is the general round-up formula with an
            // alignment of 1.
            offset = ((offset) + 1 - 1) / 1;
            // Throws when fewer than 16 bytes remain. Example: a 20-byte buffer at offset 8 leaves
            // 12 bytes, so this throws.
            if (data.Length  - offset < GapSecKey.ArrayLength)
            {
                throw new ArgumentOutOfRangeException();
            }
            this.ArrayInst = new byte[GapSecKey.ArrayLength];
            Array.Copy(data, offset, this.ArrayInst, 0, GapSecKey.ArrayLength);
            offset += GapSecKey.ArrayLength;
        }

        /// <summary>
        /// Always yields exactly 16 bytes: a longer key throws, and a shorter one is padded with
        /// zeros. A 10-byte key gives its 10 bytes followed by 6 zeros.
        /// </summary>
        public DataBlock Encode()
        {
            DataBlock result = new DataBlock();
            if (this.ArrayInst.Length > GapSecKey.ArrayLength)
            {
                throw new ArgumentOutOfRangeException();
            }
            result.Add(this.ArrayInst);
            for (int i = this.ArrayInst.Length; i < GapSecKey.ArrayLength; i++)
            {
                result.Add((byte)0);
            }
            return result;
        }
    }
    /// <summary>
    /// Sequence of 16-byte keys with no stored count; parsing takes as many whole keys as the
    /// buffer holds from the offset.
    /// </summary>
    public class GapSecKeyArray : IEncodable
    {
        /// <summary>
        /// Never assigned, so it holds the default 0.
        /// </summary>
        public static readonly int ArrayLength;
        public static int Alignment 
        {
            get 
            {
                return GapSecKey.Alignment;
            }
        }
        public GapSecKey[] ArrayInst { get; private set; }

        public GapSecKeyArray(GapSecKey[] data)
        {
            this.ArrayInst = data;
        }

        /// <summary>
        /// Reads keys until GapSecKey throws ArgumentOutOfRangeException for a short tail. Example:
        /// 40 bytes from offset 0 give two keys, and offset ends at 32. Other exception types are
        /// not caught and propagate. With fewer than 16 bytes, ArrayInst is left unassigned.
        /// </summary>
        public GapSecKeyArray(byte[] data, ref int offset)
        {
            offset = ((offset) + GapSecKey.Alignment - 1) / GapSecKey.Alignment * GapSecKey.Alignment;
            List<GapSecKey> list = new List<GapSecKey>();
            try
            {
                while (true)
                {
                    list.Add(new GapSecKey(data, ref offset));
                }
            }
            catch (ArgumentOutOfRangeException)
            {
            }
            finally
            {
                if (list.Count != 0)
                {
                    this.ArrayInst = new GapSecKey[list.Count];
                    for (int i = 0; i < list.Count; i++)
                    {
                        this.ArrayInst[i] = list[i];
                    }
                }
            }
        }

        /// <summary>
        /// Writes each key's fixed 16-byte encoding in order, so the result is 16 times the element
        /// count.
        /// </summary>
        public DataBlock Encode()
        {
            DataBlock result = new DataBlock();
            GapSecKey[] arrayInst = this.ArrayInst;
            for (int i = 0; i < arrayInst.Length; i++)
            {
                GapSecKey data = arrayInst[i];
                result.Add(data.Encode());
            }
            return result;
        }
    }
    /// <summary>
    /// Four 16-bit values, each aligned to 2 bytes, giving an 8-byte record with no internal
    /// padding.
    /// </summary>
    public class GapSlvPref : IEncodable
    {
        private const int SIZE_OF_CONINTVMIN = 2;
        private const int SIZE_OF_CONINTVMAX = 2;
        private const int SIZE_OF_SLAVELATENCY = 2;
        private const int SIZE_OF_CONNTIMEOUT = 2;
        /// <summary>
        /// Always 2, because each of the four sizes is 2; Encode pads the tail to this value.
        /// </summary>
        public static int Alignment
        {
            get
            {
                int result = 1;
                result = Math.Max(result, GapSlvPref.SIZE_OF_CONINTVMIN);
                result = Math.Max(result, GapSlvPref.SIZE_OF_CONINTVMAX);
                result = Math.Max(result, GapSlvPref.SIZE_OF_SLAVELATENCY);
                result = Math.Max(result, GapSlvPref.SIZE_OF_CONNTIMEOUT);
                return result;
            }
        }
        public ushort ConIntvMin { get; private set; }
        public ushort ConIntvMax { get; private set; }
        public ushort SlaveLatency { get; private set; }
        public ushort ConnTimeout { get; private set; }

        public GapSlvPref(ushort conIntvMin, ushort conIntvMax, ushort slaveLatency, ushort connTimeout)
        {
            this.ConIntvMin = conIntvMin;
            this.ConIntvMax = conIntvMax;
            this.SlaveLatency = slaveLatency;
            this.ConnTimeout = connTimeout;
        }
        /// <summary>
        /// Before each field the offset is rounded up to an even value, then a little-endian ushort
        /// is read. Starting at offset 5, the first read is at 6 and offset ends at 14. On an even
        /// start no padding is skipped, and the record takes 8 bytes.
        /// </summary>
        public GapSlvPref(byte[] data, ref int offset)
        {
            offset = ((offset) + GapSlvPref.SIZE_OF_CONINTVMIN - 1) / GapSlvPref.SIZE_OF_CONINTVMIN * GapSlvPref.SIZE_OF_CONINTVMIN;
            this.ConIntvMin = Utility.ReadUInt16LittleEndian(data, offset);
            offset += 2;
            offset = ((offset) + GapSlvPref.SIZE_OF_CONINTVMAX - 1) / GapSlvPref.SIZE_OF_CONINTVMAX * GapSlvPref.SIZE_OF_CONINTVMAX;
            this.ConIntvMax = Utility.ReadUInt16LittleEndian(data, offset);
            offset += 2;
            offset = ((offset) + GapSlvPref.SIZE_OF_SLAVELATENCY - 1) / GapSlvPref.SIZE_OF_SLAVELATENCY * GapSlvPref.SIZE_OF_SLAVELATENCY;
            this.SlaveLatency = Utility.ReadUInt16LittleEndian(data, offset);
            offset += 2;
            offset = ((offset) + GapSlvPref.SIZE_OF_CONNTIMEOUT - 1) / GapSlvPref.SIZE_OF_CONNTIMEOUT * GapSlvPref.SIZE_OF_CONNTIMEOUT;
            this.ConnTimeout = Utility.ReadUInt16LittleEndian(data, offset);
            offset += 2;
        }

        /// <summary>
        /// Each field lands on an even index of a block that starts empty, so these loops and the
        /// final one never add bytes and the result is 8 bytes.
        /// </summary>
        public DataBlock Encode()
        {
            DataBlock result = new DataBlock();
            while (result.Count % GapSlvPref.SIZE_OF_CONINTVMIN != 0)
            {
                result.Add((byte)0);
            }
            result.Add(this.ConIntvMin);
            while (result.Count % GapSlvPref.SIZE_OF_CONINTVMAX != 0)
            {
                result.Add((byte)0);
            }
            result.Add(this.ConIntvMax);
            while (result.Count % GapSlvPref.SIZE_OF_SLAVELATENCY != 0)
            {
                result.Add((byte)0);
            }
            result.Add(this.SlaveLatency);
            while (result.Count % GapSlvPref.SIZE_OF_CONNTIMEOUT != 0)
            {
                result.Add((byte)0);
            }
            result.Add(this.ConnTimeout);
            while (result.Count % GapSlvPref.Alignment != 0)
            {
                result.Add((byte)0);
            }
            return result;
        }
    }
    /// <summary>
    /// Reply record holding a handle, a length and a one-byte status.
    /// </summary>
    public class GattcAttInfoCfm : IEncodable
    {
        private const int SIZE_OF_HANDLE = 2;
        private const int SIZE_OF_LENGTH = 2;
        public ushort Handle { get; private set; }
        public ushort Length { get; private set; }
        public HostStackErrorCode Status { get; private set; }

        public GattcAttInfoCfm(ushort handle, ushort length, HostStackErrorCode status)
        {
            this.Handle = handle;
            this.Length = length;
            this.Status = status;
        }

        /// <summary>
        /// Layout is handle at 0, length at 2 and status at 4, for 5 bytes in all. There is no
        /// trailing padding, so the result has odd length.
        /// </summary>
        public DataBlock Encode()
        {
            DataBlock result = new DataBlock();
            while (result.Count % GattcAttInfoCfm.SIZE_OF_HANDLE != 0)
            {
                result.Add((byte)0);
            }
            result.Add(this.Handle);
            while (result.Count % GattcAttInfoCfm.SIZE_OF_LENGTH != 0)
            {
                result.Add((byte)0);
            }
            result.Add(this.Length);
            // The status enum is cast to a single byte, so only its low 8 bits are written.
            result.Add((byte)this.Status);
            return result;
        }
    }
    /// <summary>
    /// Request record carrying a single handle.
    /// </summary>
    public class GattcAttInfoReqInd
    {
        private const int SIZE_OF_HANDLE = 2;
        public ushort Handle { get; private set; }

        /// <summary>
        /// Rounds offset up to even, reads a little-endian handle, and advances offset by 2.
        /// </summary>
        public GattcAttInfoReqInd(byte[] data, ref int offset)
        {
            offset = ((offset) + GattcAttInfoReqInd.SIZE_OF_HANDLE - 1) / GattcAttInfoReqInd.SIZE_OF_HANDLE * GattcAttInfoReqInd.SIZE_OF_HANDLE;
            this.Handle = Utility.ReadUInt16LittleEndian(data, offset);
            offset += 2;
        }
    }
    /// <summary>
    /// Completion record holding an operation code, a status and a sequence number.
    /// </summary>
    public class GattcCmpEvt
    {
        private const int SIZE_OF_SEQNUM = 2;
        public GattcOperation Operation { get; private set; }
        public HostStackErrorCode Status { get; private set; }
        public ushort SeqNum { get; private set; }
        /// <summary>
        /// Reads two unaligned bytes and then rounds up to even for the sequence number. From
        /// offset 0: operation at 0, status at 1, sequence at 2, ending at 4. From offset 1: bytes
        /// at 1 and 2, offset 3 rounds to 4, sequence at 4, ending at 6.
        /// </summary>
        public GattcCmpEvt(byte[] data, ref int offset)
        {
            this.Operation = (GattcOperation)Utility.ReadUInt8(data, offset);
            offset += 1;
            this.Status = (HostStackErrorCode)Utility.ReadUInt8(data, offset);
            offset += 1;
            offset = ((offset) + GattcCmpEvt.SIZE_OF_SEQNUM - 1) / GattcCmpEvt.SIZE_OF_SEQNUM * GattcCmpEvt.SIZE_OF_SEQNUM;
            this.SeqNum = Utility.ReadUInt16LittleEndian(data, offset);
            offset += 2;
        }
    }
    /// <summary>
    /// Descriptor record with a handle, a UUID length byte and a UUID.
    /// </summary>
    public class GattcDiscCharDescInd
    {
        private const int SIZE_OF_ATTRHDL = 2;
        public ushort AttrHdl { get; private set; }
        public byte UuidLen { get; private set; }
        public ByteArray Uuid { get; private set; }
        /// <summary>
        /// Handle at the rounded-even offset and the length byte right after it, then the offset is
        /// aligned for the ByteArray. UuidLen is stored but not passed to the ByteArray
        /// constructor, which gets only the buffer and offset.
        /// </summary>
        public GattcDiscCharDescInd(byte[] data, ref int offset)
        {
            offset = ((offset) + GattcDiscCharDescInd.SIZE_OF_ATTRHDL - 1) / GattcDiscCharDescInd.SIZE_OF_ATTRHDL * GattcDiscCharDescInd.SIZE_OF_ATTRHDL;
            this.AttrHdl = Utility.ReadUInt16LittleEndian(data, offset);
            offset += 2;
            this.UuidLen = Utility.ReadUInt8(data, offset);
            offset += 1;
            offset = ((offset) + ByteArray.Alignment - 1) / ByteArray.Alignment * ByteArray.Alignment;
            this.Uuid = new ByteArray(data, ref offset);
        }
    }
    /// <summary>
    /// Characteristic record with two handles, a property byte, a UUID length byte and a UUID.
    /// </summary>
    public class GattcDiscCharInd
    {
        private const int SIZE_OF_ATTRHDL = 2;
        private const int SIZE_OF_POINTERHDL = 2;
        public ushort AttrHdl { get; private set; }
        public ushort PointerHdl { get; private set; }
        public byte Prop { get; private set; }
        public byte UuidLen { get; private set; }
        public ByteArray Uuid { get; private set; }
        /// <summary>
        /// From an even start, the handles take offsets 0–3 and Prop and UuidLen take 4 and 5. The
        /// UUID then starts at 6 rounded up to ByteArray.Alignment.
        /// </summary>
        public GattcDiscCharInd(byte[] data, ref int offset)
        {
            offset = ((offset) + GattcDiscCharInd.SIZE_OF_ATTRHDL - 1) / GattcDiscCharInd.SIZE_OF_ATTRHDL * GattcDiscCharInd.SIZE_OF_ATTRHDL;
            this.AttrHdl = Utility.ReadUInt16LittleEndian(data, offset);
            offset += 2;
            offset = ((offset) + GattcDiscCharInd.SIZE_OF_POINTERHDL - 1) / GattcDiscCharInd.SIZE_OF_POINTERHDL * GattcDiscCharInd.SIZE_OF_POINTERHDL;
            this.PointerHdl = Utility.ReadUInt16LittleEndian(data, offset);
            offset += 2;
            this.Prop = Utility.ReadUInt8(data, offset);
            offset += 1;
            this.UuidLen = Utility.ReadUInt8(data, offset);
            offset += 1;
            offset = ((offset) + ByteArray.Alignment - 1) / ByteArray.Alignment * ByteArray.Alignment;
            this.Uuid = new ByteArray(data, ref offset);
        }
    }
    /// <summary>
    /// Command whose encoding places five fixed fields ahead of a ByteArray UUID.
    /// </summary>
    public class GattcDiscCmd : IEncodable
    {
        private const int SIZE_OF_UUIDLEN = 1;
        private const int SIZE_OF_SEQNUM = 2;
        private const int SIZE_OF_STARTHDL = 2;
        private const int SIZE_OF_ENDHDL = 2;
        public GattcOperation Operation { get; private set; }
        public byte UuidLen { get; private set; }
        public ushort SeqNum { get; private set; }
        public ushort StartHdl { get; private set; }
        public ushort EndHdl { get; private set; }
        public ByteArray Uuid { get; private set; }
        public GattcDiscCmd(GattcOperation operation, byte uuidLen, ushort seqNum, ushort startHdl, ushort endHdl, ByteArray uuid)
        {
            this.Operation = operation;
            this.UuidLen = uuidLen;
            this.SeqNum = seqNum;
            this.StartHdl = startHdl;
            this.EndHdl = endHdl;
            this.Uuid = uuid;
        }

        /// <summary>
        /// Layout is operation at 0, UuidLen at 1, SeqNum at 2, StartHdl at 4 and EndHdl at 6. That
        /// makes 8 bytes before the UUID is padded to its alignment and appended.
        /// </summary>
        public DataBlock Encode()
        {
            DataBlock result = new DataBlock();
            result.Add((byte)this.Operation);
            // With a size of 1 this condition is never true, so UuidLen always follows Operation
            // directly.
            while (result.Count % GattcDiscCmd.SIZE_OF_UUIDLEN != 0)
            {
                result.Add((byte)0);
            }
            result.Add(this.UuidLen);
            // After two single bytes the count is 2, already even, so this loop adds nothing in
            // practice.
            while (result.Count % GattcDiscCmd.SIZE_OF_SEQNUM != 0)
            {
                result.Add((byte)0);
            }
            result.Add(this.SeqNum);
            while (result.Count % GattcDiscCmd.SIZE_OF_STARTHDL != 0)
            {
                result.Add((byte)0);
            }
            result.Add(this.StartHdl);
            while (result.Count % GattcDiscCmd.SIZE_OF_ENDHDL != 0)
            {
                result.Add((byte)0);
            }
            result.Add(this.EndHdl);
            while (result.Count % ByteArray.Alignment != 0)
            {
                result.Add((byte)0);
            }
            result.Add(this.Uuid.Encode());
            return result;
        }
    }
    /// <summary>
    /// Included-service record with three handles, a UUID length byte and a UUID.
    /// </summary>
    public class GattcDiscSvcInclInd
    {
        private const int SIZE_OF_ATTRHDL = 2;
        private const int SIZE_OF_STARTHDL = 2;
        private const int SIZE_OF_ENDHDL = 2;
        public ushort AttrHdl { get; private set; }
        public ushort StartHdl { get; private set; }
        public ushort EndHdl { get; private set; }
        public byte UuidLen { get; private set; }
        public ByteArray Uuid { get; private set; }

        /// <summary>
        /// From an even start the three handles fill offsets 0–5, UuidLen is at 6, and the UUID
        /// starts at 7 rounded up to ByteArray.Alignment.
        /// </summary>
        public GattcDiscSvcInclInd(byte[] data, ref int offset)
        {
            offset = ((offset) + GattcDiscSvcInclInd.SIZE_OF_ATTRHDL - 1) / GattcDiscSvcInclInd.SIZE_OF_ATTRHDL * GattcDiscSvcInclInd.SIZE_OF_ATTRHDL;
            this.AttrHdl = Utility.ReadUInt16LittleEndian(data, offset);
            offset += 2;
            offset = ((offset) + GattcDiscSvcInclInd.SIZE_OF_STARTHDL - 1) / GattcDiscSvcInclInd.SIZE_OF_STARTHDL * GattcDiscSvcInclInd.SIZE_OF_STARTHDL;
            this.StartHdl = Utility.ReadUInt16LittleEndian(data, offset);
            offset += 2;
            offset = ((offset) + GattcDiscSvcInclInd.SIZE_OF_ENDHDL - 1) / GattcDiscSvcInclInd.SIZE_OF_ENDHDL * GattcDiscSvcInclInd.SIZE_OF_ENDHDL;
            this.EndHdl = Utility.ReadUInt16LittleEndian(data, offset);
            offset += 2;
            this.UuidLen = Utility.ReadUInt8(data, offset);
            offset += 1;
            offset = ((offset) + ByteArray.Alignment - 1) / ByteArray.Alignment * ByteArray.Alignment;
            this.Uuid = new ByteArray(data, ref offset);
        }
    }
    /// <summary>
    /// Service record with a handle range, a UUID length byte and a UUID.
    /// </summary>
    public class GattcDiscSvcInd
    {
        private const int SIZE_OF_STARTHDL = 2;
        private const int SIZE_OF_ENDHDL = 2;
        public ushort StartHdl { get; private set; }
        public ushort EndHdl { get; private set; }
        public byte UuidLen { get; private set; }
        public ByteArray Uuid { get; private set; }
        /// <summary>
        /// From an even start, StartHdl is at 0, EndHdl at 2 and UuidLen at 4, and the UUID begins
        /// at 5 rounded up to ByteArray.Alignment.
        /// </summary>
        public GattcDiscSvcInd(byte[] data, ref int offset)
        {
            offset = ((offset) + GattcDiscSvcInd.SIZE_OF_STARTHDL - 1) / GattcDiscSvcInd.SIZE_OF_STARTHDL * GattcDiscSvcInd.SIZE_OF_STARTHDL;
            this.StartHdl = Utility.ReadUInt16LittleEndian(data, offset);
            offset += 2;
            offset = ((offset) + GattcDiscSvcInd.SIZE_OF_ENDHDL - 1) / GattcDiscSvcInd.SIZE_OF_ENDHDL * GattcDiscSvcInd.SIZE_OF_ENDHDL;
            this.EndHdl = Utility.ReadUInt16LittleEndian(data, offset);
            offset += 2;
            this.UuidLen = Utility.ReadUInt8(data, offset);
            offset += 1;
            offset = ((offset) + ByteArray.Alignment - 1) / ByteArray.Alignment * ByteArray.Alignment;
            this.Uuid = new ByteArray(data, ref offset);
        }
    }
    /// <summary>
    /// Reply record holding only a handle.
    /// </summary>
    public class GattcEventCfm : IEncodable
    {
        private const int SIZE_OF_HANDLE = 2;
        public ushort Handle { get; private set; }
        public GattcEventCfm(ushort handle)
        {
            this.Handle = handle;
        }

        /// <summary>
        /// The block starts empty, so no padding is added and the result is just the 2-byte handle.
        /// </summary>
        public DataBlock Encode()
        {
            DataBlock result = new DataBlock();
            while (result.Count % GattcEventCfm.SIZE_OF_HANDLE != 0)
            {
                result.Add((byte)0);
            }
            result.Add(this.Handle);
            return result;
        }
    }
    /// <summary>
    /// Event record with a one-byte type, a length, a handle and a value.
    /// </summary>
    public class GattcEventInd
    {
        private const int SIZE_OF_LENGTH = 2;
        private const int SIZE_OF_HANDLE = 2;
        public GattcOperation Type { get; private set; }
        public ushort Length { get; private set; }
        public ushort Handle { get; private set; }
        public ByteArray Value { get; private set; }
        /// <summary>
        /// From an even start, Type is at 0, one byte is skipped to reach even offset 2 for Length,
        /// Handle is at 4, and Value starts at 6 rounded up to ByteArray.Alignment. Length is
        /// stored separately and is not passed to the ByteArray constructor.
        /// </summary>
        public GattcEventInd(byte[] data, ref int offset)
        {
            this.Type = (GattcOperation)Utility.ReadUInt8(data, offset);
            offset += 1;
            offset = ((offset) + GattcEventInd.SIZE_OF_LENGTH - 1) / GattcEventInd.SIZE_OF_LENGTH * GattcEventInd.SIZE_OF_LENGTH;
            this.Length = Utility.ReadUInt16LittleEndian(data, offset);
            offset += 2;
            offset = ((offset) + GattcEventInd.SIZE_OF_HANDLE - 1) / GattcEventInd.SIZE_OF_HANDLE * GattcEventInd.SIZE_OF_HANDLE;
            this.Handle = Utility.ReadUInt16LittleEndian(data, offset);
            offset += 2;
            offset = ((offset) + ByteArray.Alignment - 1) / ByteArray.Alignment * ByteArray.Alignment;
            this.Value = new ByteArray(data, ref offset);
        }
    }
    /// <summary>
    /// Same field layout and parsing steps as GattcEventInd, kept as a separate type.
    /// </summary>
    public class GattcEventReqInd
    {
        private const int SIZE_OF_LENGTH = 2;
        private const int SIZE_OF_HANDLE = 2;
        public GattcOperation Type { get; private set; }
        public ushort Length { get; private set; }
        public ushort Handle { get; private set; }
        public ByteArray Value { get; private set; }
        /// <summary>
        /// Type byte, then Length and Handle each at an even offset, then the ByteArray at its own
        /// alignment. From offset 0 this gives 0, 2, 4 and then 6 rounded up.
        /// </summary>
        public GattcEventReqInd(byte[] data, ref int offset)
        {
            this.Type = (GattcOperation)Utility.ReadUInt8(data, offset);
            offset += 1;
            offset = ((offset) + GattcEventReqInd.SIZE_OF_LENGTH - 1) / GattcEventReqInd.SIZE_OF_LENGTH * GattcEventReqInd.SIZE_OF_LENGTH;
            this.Length = Utility.ReadUInt16LittleEndian(data, offset);
            offset += 2;
            offset = ((offset) + GattcEventReqInd.SIZE_OF_HANDLE - 1) / GattcEventReqInd.SIZE_OF_HANDLE * GattcEventReqInd.SIZE_OF_HANDLE;
            this.Handle = Utility.ReadUInt16LittleEndian(data, offset);
            offset += 2;
            offset = ((offset) + ByteArray.Alignment - 1) / ByteArray.Alignment * ByteArray.Alignment;
            this.Value = new ByteArray(data, ref offset);
        }
    }
    /// <summary>
    /// Command holding an operation code and a sequence number.
    /// </summary>
    public class GattcExcMtuCmd : IEncodable
    {
        private const int SIZE_OF_SEQNUM = 2;
        public GattcOperation Operation { get; private set; }
        public ushort SeqNum { get; private set; }

        public GattcExcMtuCmd(GattcOperation operation, ushort seqNum)
        {
            this.Operation = operation;
            this.SeqNum = seqNum;
        }

        /// <summary>
        /// Operation goes at 0, one zero byte pads to even, and SeqNum takes bytes 2–3, for a
        /// 4-byte result.
        /// </summary>
        public DataBlock Encode()
        {
            DataBlock result = new DataBlock();
            result.Add((byte)this.Operation);
            while (result.Count % GattcExcMtuCmd.SIZE_OF_SEQNUM != 0)
            {
                result.Add((byte)0);
            }
            result.Add(this.SeqNum);
            return result;
        }
    }
}
