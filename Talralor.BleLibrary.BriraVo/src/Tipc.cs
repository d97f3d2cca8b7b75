/*
 * Converts request, response and nested content records between objects and byte buffers laid out
 * like C structs: before each field the position is rounded up to that field's alignment, and most
 * records are padded at the end to their own Alignment. Request types only build bytes, through
 * Encode into a fresh DataBlock. Response and indication types only parse, reading a shared byte
 * array through a ref offset that each constructor moves past the bytes it reads, so the caller
 * can continue with the next field. Composite records hand off to the nested types' constructors
 * and Encode methods in field order, so the encode path and the parse path must use the same
 * Alignment values. TipcRdValueTag is a tagged union: its encode side writes one chosen payload,
 * while its parse side tries every payload at the same position.
 */
using System;
using Talralor.BleLibrary;

namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    /// <summary>
    /// Record of a PrfSvc, a Chars2Array and a ushort Descs, in that order, each placed at its own
    /// alignment. It can be built from values and encoded, or parsed from bytes.
    /// </summary>
    public class ScpsContent : IEncodable
    {
        private PrfSvc svc;

        private Chars2Array chars;

        private ushort descs;

        /// <summary>
        /// Largest alignment of the three members, never less than 2 because of the ushort Descs.
        /// Encode pads the record's end to a multiple of this value, and the records that contain
        /// it align its start to it.
        /// </summary>
        public static int Alignment
        {
            get
            {
                return Math.Max(Math.Max(Math.Max(1, PrfSvc.Alignment), Chars2Array.Alignment), 2);
            }
        }

        public PrfSvc Svc
        {
            get
            {
                return this.svc;
            }
            private set
            {
                this.svc = value;
            }
        }

        public Chars2Array Chars
        {
            get
            {
                return this.chars;
            }
            private set
            {
                this.chars = value;
            }
        }

        public ushort Descs
        {
            get
            {
                return this.descs;
            }
            private set
            {
                this.descs = value;
            }
        }

        public ScpsContent(PrfSvc svc, Chars2Array chars, ushort descs)
        {
            this.Svc = svc;
            this.Chars = chars;
            this.Descs = descs;
        }

        /// <summary>
        /// Parses the record starting at offset, rounding offset up to each member's alignment
        /// before reading it, and leaves offset just past Descs. The rounding is (offset + a - 1) /
        /// a * a: with a = 4, offset 5 becomes 8 and offset 8 stays 8.
        /// </summary>
        public ScpsContent(byte[] data, ref int offset)
        {
            offset = (offset + PrfSvc.Alignment - 1) / PrfSvc.Alignment * PrfSvc.Alignment;
            this.Svc = new PrfSvc(data, ref offset);
            offset = (offset + Chars2Array.Alignment - 1) / Chars2Array.Alignment * Chars2Array.Alignment;
            this.Chars = new Chars2Array(data, ref offset);
            // Same rounding with a fixed alignment of 2: offset 7 becomes 8 and offset 6 stays 6.
            offset = (offset + 1) / 2 * 2;
            // Descs is read as two little-endian bytes. The next line moves offset past them, and
            // no rounding to the record's Alignment follows.
            this.Descs = Utility.ReadUInt16LittleEndian(data, offset);
            offset = offset + 2;
        }

        /// <summary>
        /// Starts from an empty block, so padding is measured from the record's own start, and the
        /// first loop never runs because 0 is a multiple of any alignment. A container pads to this
        /// record's Alignment before appending the result, so that start is aligned in the
        /// container too.
        /// </summary>
        public DataBlock Encode()
        {
            DataBlock block = new DataBlock();
            while (block.Count % PrfSvc.Alignment != 0)
            {
                block.Add((byte)0);
            }
            block.Add(this.Svc.Encode());
            while (block.Count % Chars2Array.Alignment != 0)
            {
                block.Add((byte)0);
            }
            block.Add(this.Chars.Encode());
            while (block.Count % 2 != 0)
            {
                block.Add((byte)0);
            }
            // Appended through DataBlock's ushort overload; the parser reads this field as two
            // little-endian bytes at an even position.
            block.Add(this.Descs);
            // Tail padding makes the encoded length a multiple of Alignment, like the size of a C
            // struct.
            while (block.Count % ScpsContent.Alignment != 0)
            {
                block.Add((byte)0);
            }
            return block;
        }
    }

    /// <summary>
    /// PrfSvc followed by PrfCharInf, each at its own alignment. This is the same layout as
    /// TipcNdcsContent.
    /// </summary>
    public class SvcContent : IEncodable
    {
        private PrfSvc svc;

        private PrfCharInf characts;

        public static int Alignment
        {
            get
            {
                // Largest of the two members' alignments, and at least 1.
                return Math.Max(Math.Max(1, PrfSvc.Alignment), PrfCharInf.Alignment);
            }
        }

        public PrfSvc Svc
        {
            get
            {
                return this.svc;
            }
            private set
            {
                this.svc = value;
            }
        }

        public PrfCharInf Characts
        {
            get
            {
                return this.characts;
            }
            private set
            {
                this.characts = value;
            }
        }

        public SvcContent(PrfSvc svc, PrfCharInf characts)
        {
            this.Svc = svc;
            this.Characts = characts;
        }

        /// <summary>
        /// Aligns to each member in turn and leaves offset just past the PrfCharInf, without
        /// skipping any tail padding.
        /// </summary>
        public SvcContent(byte[] data, ref int offset)
        {
            offset = (offset + PrfSvc.Alignment - 1) / PrfSvc.Alignment * PrfSvc.Alignment;
            this.Svc = new PrfSvc(data, ref offset);
            offset = (offset + PrfCharInf.Alignment - 1) / PrfCharInf.Alignment * PrfCharInf.Alignment;
            this.Characts = new PrfCharInf(data, ref offset);
        }

        public DataBlock Encode()
        {
            DataBlock block = new DataBlock();
            while (block.Count % PrfSvc.Alignment != 0)
            {
                block.Add((byte)0);
            }
            block.Add(this.Svc.Encode());
            while (block.Count % PrfCharInf.Alignment != 0)
            {
                block.Add((byte)0);
            }
            block.Add(this.Characts.Encode());
            // Pads the end to Alignment, so the encoded length is a multiple of it.
            while (block.Count % SvcContent.Alignment != 0)
            {
                block.Add((byte)0);
            }
            return block;
        }
    }

    /// <summary>
    /// Parse-only message holding one TipCurrTime.
    /// </summary>
    public class TipcCtInd
    {
        private TipCurrTime ctVal;

        public TipCurrTime CtVal
        {
            get
            {
                return this.ctVal;
            }
            private set
            {
                this.ctVal = value;
            }
        }

        public TipcCtInd(byte[] data, ref int offset)
        {
            // Rounds to TipCurrTime.Alignment. TipCurrTime's constructor then rounds again to
            // PrfDateTime.Alignment, and that second rounding leaves offset unchanged, because
            // TipCurrTime.Alignment equals max(1, PrfDateTime.Alignment).
            offset = (offset + TipCurrTime.Alignment - 1) / TipCurrTime.Alignment * TipCurrTime.Alignment;
            this.CtVal = new TipCurrTime(data, ref offset);
        }
    }

    /// <summary>
    /// Encode-only request carrying one ushort configuration value.
    /// </summary>
    public class TipcCtNtfCfgReq : IEncodable
    {
        private ushort cfgVal;

        public ushort CfgVal
        {
            get
            {
                return this.cfgVal;
            }
            private set
            {
                this.cfgVal = value;
            }
        }

        public TipcCtNtfCfgReq(ushort cfgVal)
        {
            this.CfgVal = cfgVal;
        }

        /// <summary>
        /// The block is empty when the loop runs, so no padding is added. The result is exactly the
        /// two bytes of CfgVal, with no tail padding.
        /// </summary>
        public DataBlock Encode()
        {
            DataBlock block = new DataBlock();
            while (block.Count % 2 != 0)
            {
                block.Add((byte)0);
            }
            block.Add(this.CfgVal);
            return block;
        }
    }

    public class TipcCtNtfCfgRsp
    {
        private byte status;

        public byte Status
        {
            get
            {
                return this.status;
            }
            private set
            {
                this.status = value;
            }
        }

        /// <summary>
        /// Reads one status byte at offset; the post-increment passes the old position to ReadUInt8
        /// and leaves offset one byte further on.
        /// </summary>
        public TipcCtNtfCfgRsp(byte[] data, ref int offset)
        {
            this.Status = Utility.ReadUInt8(data, offset++);
        }
    }

    /// <summary>
    /// Same layout as ScpsContent but with a Chars3Array: a PrfSvc, then a Chars3Array, then a
    /// ushort Descs at an even position.
    /// </summary>
    public class TipcCtsContent : IEncodable
    {
        private PrfSvc svc;

        private Chars3Array chars;

        private ushort descs;

        public static int Alignment
        {
            get
            {
                // At least 2 because of Descs. TipcEnableReq and TipcEnableRsp round to this value
                // before the record's first byte.
                return Math.Max(Math.Max(Math.Max(1, PrfSvc.Alignment), Chars3Array.Alignment), 2);
            }
        }

        public PrfSvc Svc
        {
            get
            {
                return this.svc;
            }
            private set
            {
                this.svc = value;
            }
        }

        public Chars3Array Chars
        {
            get
            {
                return this.chars;
            }
            private set
            {
                this.chars = value;
            }
        }

        public ushort Descs
        {
            get
            {
                return this.descs;
            }
            private set
            {
                this.descs = value;
            }
        }

        public TipcCtsContent(PrfSvc svc, Chars3Array chars, ushort descs)
        {
            this.Svc = svc;
            this.Chars = chars;
            this.Descs = descs;
        }

        /// <summary>
        /// Parses each member after rounding offset to its alignment, and leaves offset just past
        /// Descs.
        /// </summary>
        public TipcCtsContent(byte[] data, ref int offset)
        {
            offset = (offset + PrfSvc.Alignment - 1) / PrfSvc.Alignment * PrfSvc.Alignment;
            this.Svc = new PrfSvc(data, ref offset);
            offset = (offset + Chars3Array.Alignment - 1) / Chars3Array.Alignment * Chars3Array.Alignment;
            this.Chars = new Chars3Array(data, ref offset);
            // Rounds to an even position for Descs: offset 9 becomes 10, and offset 10 stays 10.
            offset = (offset + 1) / 2 * 2;
            this.Descs = Utility.ReadUInt16LittleEndian(data, offset);
            offset = offset + 2;
        }

        public DataBlock Encode()
        {
            DataBlock block = new DataBlock();
            while (block.Count % PrfSvc.Alignment != 0)
            {
                block.Add((byte)0);
            }
            block.Add(this.Svc.Encode());
            while (block.Count % Chars3Array.Alignment != 0)
            {
                block.Add((byte)0);
            }
            block.Add(this.Chars.Encode());
            while (block.Count % 2 != 0)
            {
                block.Add((byte)0);
            }
            block.Add(this.Descs);
            // Pads the end to Alignment, so the next record in a container begins at a multiple of
            // it when the container itself starts aligned.
            while (block.Count % TipcCtsContent.Alignment != 0)
            {
                block.Add((byte)0);
            }
            return block;
        }
    }

    /// <summary>
    /// Encode-only request: a connection-type byte followed by three content records, each started
    /// at that record's Alignment.
    /// </summary>
    public class TipcEnableReq : IEncodable
    {
        private byte conType;

        private TipcCtsContent cts;

        private TipcNdcsContent ndcs;

        private TipcRtusContent rtus;

        public byte ConType
        {
            get
            {
                return this.conType;
            }
            private set
            {
                this.conType = value;
            }
        }

        public TipcCtsContent Cts
        {
            get
            {
                return this.cts;
            }
            private set
            {
                this.cts = value;
            }
        }

        public TipcNdcsContent Ndcs
        {
            get
            {
                return this.ndcs;
            }
            private set
            {
                this.ndcs = value;
            }
        }

        public TipcRtusContent Rtus
        {
            get
            {
                return this.rtus;
            }
            private set
            {
                this.rtus = value;
            }
        }

        public TipcEnableReq(byte conType, TipcCtsContent cts, TipcNdcsContent ndcs, TipcRtusContent rtus)
        {
            this.ConType = conType;
            this.Cts = cts;
            this.Ndcs = ndcs;
            this.Rtus = rtus;
        }

        /// <summary>
        /// The block ends with the last byte of Rtus; no tail padding is added after it.
        /// </summary>
        public DataBlock Encode()
        {
            DataBlock block = new DataBlock();
            // Any count modulo 1 is 0, so this loop never adds bytes, and ConType is always the
            // first byte.
            while (block.Count % 1 != 0)
            {
                block.Add((byte)0);
            }
            block.Add(this.ConType);
            // TipcCtsContent.Alignment is at least 2, so at least one zero byte follows ConType:
            // with alignment 2, a count of 1 becomes 2.
            while (block.Count % TipcCtsContent.Alignment != 0)
            {
                block.Add((byte)0);
            }
            // Encode is called on Cts, Ndcs and Rtus in turn, so all three must be non-null.
            block.Add(this.Cts.Encode());
            while (block.Count % TipcNdcsContent.Alignment != 0)
            {
                block.Add((byte)0);
            }
            block.Add(this.Ndcs.Encode());
            while (block.Count % TipcRtusContent.Alignment != 0)
            {
                block.Add((byte)0);
            }
            block.Add(this.Rtus.Encode());
            return block;
        }
    }

    /// <summary>
    /// Parse-only response matching TipcEnableReq's layout, with a status byte in the position
    /// where the request has ConType.
    /// </summary>
    public class TipcEnableRsp
    {
        private byte status;

        private TipcCtsContent cts;

        private TipcNdcsContent ndcs;

        private TipcRtusContent rtus;

        public byte Status
        {
            get
            {
                return this.status;
            }
            private set
            {
                this.status = value;
            }
        }

        public TipcCtsContent Cts
        {
            get
            {
                return this.cts;
            }
            private set
            {
                this.cts = value;
            }
        }

        public TipcNdcsContent Ndcs
        {
            get
            {
                return this.ndcs;
            }
            private set
            {
                this.ndcs = value;
            }
        }

        public TipcRtusContent Rtus
        {
            get
            {
                return this.rtus;
            }
            private set
            {
                this.rtus = value;
            }
        }

        /// <summary>
        /// Reads the status byte, then each record after rounding offset to that record's
        /// Alignment. Starting at offset 0, status is read at 0 and offset becomes 1. Because
        /// TipcCtsContent.Alignment is at least 2, Cts starts at 2 or later. Each record's own
        /// constructor then rounds again to its members' alignments.
        /// </summary>
        public TipcEnableRsp(byte[] data, ref int offset)
        {
            this.Status = Utility.ReadUInt8(data, offset++);
            offset = (offset + TipcCtsContent.Alignment - 1) / TipcCtsContent.Alignment * TipcCtsContent.Alignment;
            this.Cts = new TipcCtsContent(data, ref offset);
            offset = (offset + TipcNdcsContent.Alignment - 1) / TipcNdcsContent.Alignment * TipcNdcsContent.Alignment;
            this.Ndcs = new TipcNdcsContent(data, ref offset);
            offset = (offset + TipcRtusContent.Alignment - 1) / TipcRtusContent.Alignment * TipcRtusContent.Alignment;
            this.Rtus = new TipcRtusContent(data, ref offset);
        }
    }

    /// <summary>
    /// PrfSvc followed by PrfCharInf, each at its own alignment, which is the same layout as
    /// SvcContent.
    /// </summary>
    public class TipcNdcsContent : IEncodable
    {
        private PrfSvc svc;

        private PrfCharInf chars;

        public static int Alignment
        {
            get
            {
                // Largest of the two members' alignments, and at least 1.
                return Math.Max(Math.Max(1, PrfSvc.Alignment), PrfCharInf.Alignment);
            }
        }

        public PrfSvc Svc
        {
            get
            {
                return this.svc;
            }
            private set
            {
                this.svc = value;
            }
        }

        public PrfCharInf Chars
        {
            get
            {
                return this.chars;
            }
            private set
            {
                this.chars = value;
            }
        }

        public TipcNdcsContent(PrfSvc svc, PrfCharInf chars)
        {
            this.Svc = svc;
            this.Chars = chars;
        }

        /// <summary>
        /// Leaves offset just past the PrfCharInf. TipcEnableRsp then rounds it to
        /// TipcRtusContent.Alignment before the next record.
        /// </summary>
        public TipcNdcsContent(byte[] data, ref int offset)
        {
            offset = (offset + PrfSvc.Alignment - 1) / PrfSvc.Alignment * PrfSvc.Alignment;
            this.Svc = new PrfSvc(data, ref offset);
            offset = (offset + PrfCharInf.Alignment - 1) / PrfCharInf.Alignment * PrfCharInf.Alignment;
            this.Chars = new PrfCharInf(data, ref offset);
        }

        public DataBlock Encode()
        {
            DataBlock block = new DataBlock();
            while (block.Count % PrfSvc.Alignment != 0)
            {
                block.Add((byte)0);
            }
            block.Add(this.Svc.Encode());
            while (block.Count % PrfCharInf.Alignment != 0)
            {
                block.Add((byte)0);
            }
            block.Add(this.Chars.Encode());
            // Pads the end to Alignment, so the encoded length is a multiple of it.
            while (block.Count % TipcNdcsContent.Alignment != 0)
            {
                block.Add((byte)0);
            }
            return block;
        }
    }

    /// <summary>
    /// Encode-only request made of a single byte.
    /// </summary>
    public class TipcRdCharReq : IEncodable
    {
        private byte charCode;

        public byte CharCode
        {
            get
            {
                return this.charCode;
            }
            private set
            {
                this.charCode = value;
            }
        }

        public TipcRdCharReq(byte charCode)
        {
            this.CharCode = charCode;
        }

        public DataBlock Encode()
        {
            DataBlock block = new DataBlock();
            // Modulo 1 is always 0, so this loop never pads and the block is exactly one byte.
            while (block.Count % 1 != 0)
            {
                block.Add((byte)0);
            }
            block.Add(this.CharCode);
            return block;
        }
    }

    /// <summary>
    /// Parse-only response: an op code byte, a status byte, then a TipcRdValueTag at an even
    /// position.
    /// </summary>
    public class TipcRdCharRsp
    {
        private byte opCode;

        private byte status;

        private TipcRdValueTag value;

        public byte OpCode
        {
            get
            {
                return this.opCode;
            }
            private set
            {
                this.opCode = value;
            }
        }

        public byte Status
        {
            get
            {
                return this.status;
            }
            private set
            {
                this.status = value;
            }
        }

        public TipcRdValueTag Value
        {
            get
            {
                return this.value;
            }
            private set
            {
                this.value = value;
            }
        }

        public TipcRdCharRsp(byte[] data, ref int offset)
        {
            this.OpCode = Utility.ReadUInt8(data, offset++);
            this.Status = Utility.ReadUInt8(data, offset++);
            // TipcRdValueTag.Alignment is 2. From offset 0, the two header bytes leave offset at
            // 2, which stays 2; from offset 1, they leave it at 3, which rounds to 4.
            offset = (offset + TipcRdValueTag.Alignment - 1) / TipcRdValueTag.Alignment * TipcRdValueTag.Alignment;
            // The TipcRdValueTag parser reads through its own copies of offset. After this line,
            // offset still points at the start of the value, not past it.
            this.Value = new TipcRdValueTag(data, ref offset);
        }
    }

    /// <summary>
    /// Tagged union over a notification configuration ushort and five time records. Each payload
    /// constructor sets kind to match its argument, stores that argument and clears every other
    /// payload to null or 0. Encode writes only the payload that kind selects.
    /// </summary>
    public class TipcRdValueTag : IEncodable
    {
        /// <summary>
        /// Selects the payload Encode writes. Only the payload constructors set it; the byte parser
        /// leaves it at the default 0, which is NtfCfg.
        /// </summary>
        private TipcRdValueTag.ValueKind kind;

        private ushort ntfCfg;

        private TipCurrTime currTime;

        private TipLocTimeInfo locTimeInfo;

        private TipRefTimeInfo refTimeInfo;

        private TipTimeWithDst timeWithDst;

        private TipTimeUpdState timeUpdState;

        /// <summary>
        /// Fixed at 2 rather than taken from the payload types. NtfCfg is the only member the
        /// parser rounds to this value.
        /// </summary>
        public static int Alignment
        {
            get
            {
                return 2;
            }
        }

        public ushort NtfCfg
        {
            get
            {
                return this.ntfCfg;
            }
            private set
            {
                this.ntfCfg = value;
            }
        }

        public TipCurrTime CurrTime
        {
            get
            {
                return this.currTime;
            }
            private set
            {
                this.currTime = value;
            }
        }

        public TipLocTimeInfo LocTimeInfo
        {
            get
            {
                return this.locTimeInfo;
            }
            private set
            {
                this.locTimeInfo = value;
            }
        }

        public TipRefTimeInfo RefTimeInfo
        {
            get
            {
                return this.refTimeInfo;
            }
            private set
            {
                this.refTimeInfo = value;
            }
        }

        public TipTimeWithDst TimeWithDst
        {
            get
            {
                return this.timeWithDst;
            }
            private set
            {
                this.timeWithDst = value;
            }
        }

        public TipTimeUpdState TimeUpdState
        {
            get
            {
                return this.timeUpdState;
            }
            private set
            {
                this.timeUpdState = value;
            }
        }

        public TipcRdValueTag(ushort ntfCfg)
        {
            this.kind = TipcRdValueTag.ValueKind.NtfCfg;
            this.NtfCfg = ntfCfg;
            this.CurrTime = null;
            this.LocTimeInfo = null;
            this.RefTimeInfo = null;
            this.TimeWithDst = null;
            this.TimeUpdState = null;
        }

        public TipcRdValueTag(TipCurrTime currTime)
        {
            this.kind = TipcRdValueTag.ValueKind.CurrTime;
            this.CurrTime = currTime;
            this.NtfCfg = 0;
            this.LocTimeInfo = null;
            this.RefTimeInfo = null;
            this.TimeWithDst = null;
            this.TimeUpdState = null;
        }

        public TipcRdValueTag(TipLocTimeInfo locTimeInfo)
        {
            this.kind = TipcRdValueTag.ValueKind.LocTimeInfo;
            this.LocTimeInfo = locTimeInfo;
            this.NtfCfg = 0;
            this.CurrTime = null;
            this.RefTimeInfo = null;
            this.TimeWithDst = null;
            this.TimeUpdState = null;
        }

        public TipcRdValueTag(TipRefTimeInfo refTimeInfo)
        {
            this.kind = TipcRdValueTag.ValueKind.RefTimeInfo;
            this.RefTimeInfo = refTimeInfo;
            this.NtfCfg = 0;
            this.CurrTime = null;
            this.LocTimeInfo = null;
            this.TimeWithDst = null;
            this.TimeUpdState = null;
        }

        public TipcRdValueTag(TipTimeWithDst timeWithDst)
        {
            this.kind = TipcRdValueTag.ValueKind.TimeWithDst;
            this.TimeWithDst = timeWithDst;
            this.NtfCfg = 0;
            this.CurrTime = null;
            this.LocTimeInfo = null;
            this.RefTimeInfo = null;
            this.TimeUpdState = null;
        }

        public TipcRdValueTag(TipTimeUpdState timeUpdState)
        {
            this.kind = TipcRdValueTag.ValueKind.TimeUpdState;
            this.TimeUpdState = timeUpdState;
            this.NtfCfg = 0;
            this.CurrTime = null;
            this.LocTimeInfo = null;
            this.RefTimeInfo = null;
            this.TimeWithDst = null;
        }

        /// <summary>
        /// Tries every payload at the same start, each with its own copy of offset, and swallows
        /// any exception. A payload whose parse fails stays null, or 0 for NtfCfg, while the others
        /// can still be filled. One buffer can produce several non-null properties, and nothing
        /// here records which one is meaningful. The caller's offset is never changed.
        /// </summary>
        public TipcRdValueTag(byte[] data, ref int offset)
        {
            try
            {
                // Only NtfCfg is rounded to an even position: offset 3 reads from 4, and offset 4
                // reads from 4. The other payloads start at the raw offset and do whatever
                // alignment their own constructors do.
                int ntfCfgOffset = (offset + 1) / 2 * 2;
                this.NtfCfg = Utility.ReadUInt16LittleEndian(data, ntfCfgOffset);
            }
            catch
            {
            }
            try
            {
                int currTimeOffset = offset;
                this.CurrTime = new TipCurrTime(data, ref currTimeOffset);
            }
            catch
            {
            }
            try
            {
                int locTimeInfoOffset = offset;
                this.LocTimeInfo = new TipLocTimeInfo(data, ref locTimeInfoOffset);
            }
            catch
            {
            }
            try
            {
                int refTimeInfoOffset = offset;
                this.RefTimeInfo = new TipRefTimeInfo(data, ref refTimeInfoOffset);
            }
            catch
            {
            }
            try
            {
                int timeWithDstOffset = offset;
                this.TimeWithDst = new TipTimeWithDst(data, ref timeWithDstOffset);
            }
            catch
            {
            }
            try
            {
                int timeUpdStateOffset = offset;
                this.TimeUpdState = new TipTimeUpdState(data, ref timeUpdStateOffset);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Builds the encoding of the selected payload only; no padding is added before or after it
        /// here.
        /// </summary>
        public DataBlock Encode()
        {
            DataBlock block = new DataBlock();
            DataBlock content = new DataBlock();
            TipcRdValueTag.ValueKind current = this.kind;
            switch (current)
            {
                case TipcRdValueTag.ValueKind.NtfCfg:
                    {
                        // NtfCfg is appended through DataBlock's ushort overload into the fresh
                        // content block.
                        content.Add(this.NtfCfg);
                        break;
                    }
                case TipcRdValueTag.ValueKind.CurrTime:
                    {
                        // Replaces content with the payload's own encoding, so this payload must
                        // be non-null. A value parsed from bytes keeps kind NtfCfg and never
                        // reaches this case.
                        content = this.CurrTime.Encode();
                        break;
                    }
                case TipcRdValueTag.ValueKind.LocTimeInfo:
                    {
                        content = this.LocTimeInfo.Encode();
                        break;
                    }
                case TipcRdValueTag.ValueKind.RefTimeInfo:
                    {
                        content = this.RefTimeInfo.Encode();
                        break;
                    }
                case TipcRdValueTag.ValueKind.TimeWithDst:
                    {
                        content = this.TimeWithDst.Encode();
                        break;
                    }
                case TipcRdValueTag.ValueKind.TimeUpdState:
                    {
                        content = this.TimeUpdState.Encode();
                        break;
                    }
            }
            block.Add(content);
            return block;
        }

        /// <summary>
        /// Discriminator values for kind; the field's default 0 is NtfCfg.
        /// </summary>
        private enum ValueKind
        {
            NtfCfg = 0,
            CurrTime = 1,
            LocTimeInfo = 2,
            RefTimeInfo = 3,
            TimeWithDst = 4,
            TimeUpdState = 5
        }
    }

    /// <summary>
    /// PrfSvc followed by a Chars2Array. This is ScpsContent's layout without the trailing Descs.
    /// </summary>
    public class TipcRtusContent : IEncodable
    {
        private PrfSvc svc;

        private Chars2Array chars;

        public static int Alignment
        {
            get
            {
                // Largest of the two members' alignments, and at least 1. Unlike ScpsContent,
                // there is no floor of 2, because there is no ushort member.
                return Math.Max(Math.Max(1, PrfSvc.Alignment), Chars2Array.Alignment);
            }
        }

        public PrfSvc Svc
        {
            get
            {
                return this.svc;
            }
            private set
            {
                this.svc = value;
            }
        }

        public Chars2Array Chars
        {
            get
            {
                return this.chars;
            }
            private set
            {
                this.chars = value;
            }
        }

        public TipcRtusContent(PrfSvc svc, Chars2Array chars)
        {
            this.Svc = svc;
            this.Chars = chars;
        }

        /// <summary>
        /// Aligns to each member in turn and leaves offset just past the Chars2Array.
        /// </summary>
        public TipcRtusContent(byte[] data, ref int offset)
        {
            offset = (offset + PrfSvc.Alignment - 1) / PrfSvc.Alignment * PrfSvc.Alignment;
            this.Svc = new PrfSvc(data, ref offset);
            offset = (offset + Chars2Array.Alignment - 1) / Chars2Array.Alignment * Chars2Array.Alignment;
            this.Chars = new Chars2Array(data, ref offset);
        }

        public DataBlock Encode()
        {
            DataBlock block = new DataBlock();
            while (block.Count % PrfSvc.Alignment != 0)
            {
                block.Add((byte)0);
            }
            block.Add(this.Svc.Encode());
            while (block.Count % Chars2Array.Alignment != 0)
            {
                block.Add((byte)0);
            }
            block.Add(this.Chars.Encode());
            // Pads the end to Alignment, so the encoded length is a multiple of it.
            while (block.Count % TipcRtusContent.Alignment != 0)
            {
                block.Add((byte)0);
            }
            return block;
        }
    }

    /// <summary>
    /// A date-time record followed by three single-byte fields.
    /// </summary>
    public class TipCurrTime : IEncodable
    {
        private PrfDateTime dateTime;

        private byte dayOfWeek;

        private byte fraction256;

        private byte adjustReason;

        public static int Alignment
        {
            get
            {
                // Each single-byte field contributes 1, so this reduces to max(1,
                // PrfDateTime.Alignment).
                return Math.Max(Math.Max(Math.Max(Math.Max(1, PrfDateTime.Alignment), 1), 1), 1);
            }
        }

        public PrfDateTime DateTime
        {
            get
            {
                return this.dateTime;
            }
            private set
            {
                this.dateTime = value;
            }
        }

        public byte DayOfWeek
        {
            get
            {
                return this.dayOfWeek;
            }
            private set
            {
                this.dayOfWeek = value;
            }
        }

        public byte Fraction256
        {
            get
            {
                return this.fraction256;
            }
            private set
            {
                this.fraction256 = value;
            }
        }

        public byte AdjustReason
        {
            get
            {
                return this.adjustReason;
            }
            private set
            {
                this.adjustReason = value;
            }
        }

        public TipCurrTime(PrfDateTime dateTime, byte dayOfWeek, byte fraction256, byte adjustReason)
        {
            this.DateTime = dateTime;
            this.DayOfWeek = dayOfWeek;
            this.Fraction256 = fraction256;
            this.AdjustReason = adjustReason;
        }

        /// <summary>
        /// Aligns to the date-time, parses it, then reads the three bytes in order with
        /// post-increment, which leaves offset just past AdjustReason.
        /// </summary>
        public TipCurrTime(byte[] data, ref int offset)
        {
            offset = (offset + PrfDateTime.Alignment - 1) / PrfDateTime.Alignment * PrfDateTime.Alignment;
            this.DateTime = new PrfDateTime(data, ref offset);
            this.DayOfWeek = Utility.ReadUInt8(data, offset++);
            this.Fraction256 = Utility.ReadUInt8(data, offset++);
            this.AdjustReason = Utility.ReadUInt8(data, offset++);
        }

        public DataBlock Encode()
        {
            DataBlock block = new DataBlock();
            while (block.Count % PrfDateTime.Alignment != 0)
            {
                block.Add((byte)0);
            }
            block.Add(this.DateTime.Encode());
            // The modulo-1 loops between the bytes never pad, so the three bytes follow the
            // date-time directly. Only the final loop can add zeros, up to a multiple of
            // Alignment.
            while (block.Count % 1 != 0)
            {
                block.Add((byte)0);
            }
            block.Add(this.DayOfWeek);
            while (block.Count % 1 != 0)
            {
                block.Add((byte)0);
            }
            block.Add(this.Fraction256);
            while (block.Count % 1 != 0)
            {
                block.Add((byte)0);
            }
            block.Add(this.AdjustReason);
            while (block.Count % TipCurrTime.Alignment != 0)
            {
                block.Add((byte)0);
            }
            return block;
        }
    }

    /// <summary>
    /// Encode-only request of one byte, produced with no padding.
    /// </summary>
    public class TipcWrTimeUdpCtnlPtReq : IEncodable
    {
        private byte value;

        public byte Value
        {
            get
            {
                return this.value;
            }
            private set
            {
                this.value = value;
            }
        }

        public TipcWrTimeUdpCtnlPtReq(byte value)
        {
            this.Value = value;
        }

        public DataBlock Encode()
        {
            DataBlock block = new DataBlock();
            while (block.Count % 1 != 0)
            {
                block.Add((byte)0);
            }
            block.Add(this.Value);
            return block;
        }
    }

    public class TipcWrTimeUpdCtnlPtRsp
    {
        private byte status;

        public byte Status
        {
            get
            {
                return this.status;
            }
            private set
            {
                this.status = value;
            }
        }

        /// <summary>
        /// Reads one status byte and moves offset on by one.
        /// </summary>
        public TipcWrTimeUpdCtnlPtRsp(byte[] data, ref int offset)
        {
            this.Status = Utility.ReadUInt8(data, offset++);
        }
    }

    /// <summary>
    /// Two single-byte fields, a signed time zone and an unsigned offset. With alignment 1, no
    /// padding comes before, between or after them.
    /// </summary>
    public class TipLocTimeInfo : IEncodable
    {
        private sbyte timeZone;

        private byte dstOffset;

        public static int Alignment
        {
            get
            {
                // Every term is 1, so this is always 1.
                return Math.Max(Math.Max(1, 1), 1);
            }
        }

        public sbyte TimeZone
        {
            get
            {
                return this.timeZone;
            }
            private set
            {
                this.timeZone = value;
            }
        }

        public byte DstOffset
        {
            get
            {
                return this.dstOffset;
            }
            private set
            {
                this.dstOffset = value;
            }
        }

        public TipLocTimeInfo(sbyte timeZone, byte dstOffset)
        {
            this.TimeZone = timeZone;
            this.DstOffset = dstOffset;
        }

        public TipLocTimeInfo(byte[] data, ref int offset)
        {
            // The first byte is read as signed and the second as unsigned, which leaves offset two
            // bytes further on.
            this.TimeZone = Utility.ReadInt8(data, offset++);
            this.DstOffset = Utility.ReadUInt8(data, offset++);
        }

        public DataBlock Encode()
        {
            DataBlock block = new DataBlock();
            while (block.Count % 1 != 0)
            {
                block.Add((byte)0);
            }
            // Writes the signed time zone as its single two's-complement byte, matching the one
            // byte the constructor reads.
            block.Add(unchecked((byte)this.TimeZone));
            while (block.Count % 1 != 0)
            {
                block.Add((byte)0);
            }
            block.Add(this.DstOffset);
            // Alignment is 1, so this loop never adds bytes and the encoding is exactly two bytes
            // long.
            while (block.Count % TipLocTimeInfo.Alignment != 0)
            {
                block.Add((byte)0);
            }
            return block;
        }
    }
}
