/*
 * Defines protocol messages that are turned into byte blocks or parsed back from byte arrays, with
 * fields laid out in C-struct style. Requests build a DataBlock by appending fields in order,
 * inserting zero bytes so that each field starts at a multiple of its alignment. Responses and
 * indications are parsed by constructors that read from a byte array at a ref offset and advance
 * it, so one buffer can be parsed in sequence. Nested types expose a static Alignment, which
 * containers use both to pad before encoding and to round the offset up before parsing.
 */
using System;
using Talralor.BleLibrary.BriraVo.Driver;

namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    //
    // MESSAGE FORMAT DEFINITION
    //

    public class ProxmRdReq : IEncodable {
        private byte svcCode;

        public byte SvcCode { get { return this.svcCode; } private set { this.svcCode = value; } }

        public ProxmRdReq(byte svcCode)
        {
            this.SvcCode = svcCode;
        }

        /// <summary>
        /// The result is a single byte holding the service code; one-byte fields have alignment 1,
        /// so no padding comes before them.
        /// </summary>
        public DataBlock Encode()
        {
            DataBlock block = new DataBlock();
            while (block.Count % 1 != 0) {
                block.Add((byte)0);
            }
            block.Add(this.SvcCode);
            return block;
        }
    }

    /// <summary>
    /// A response read from three consecutive bytes in wire order: service code, status, value.
    /// </summary>
    public class ProxmRdRsp {
        private byte svcCode;

        private byte status;

        private byte value;

        public byte SvcCode { get { return this.svcCode; } private set { this.svcCode = value; } }

        public byte Status { get { return this.status; } private set { this.status = value; } }

        public byte Value { get { return this.value; } private set { this.value = value; } }

        /// <summary>
        /// Each read uses the current offset and then increments it, so the caller's offset ends
        /// three bytes further on; starting at 4, this reads bytes 4, 5 and 6 and leaves offset at
        /// 7 for the next parse.
        /// </summary>
        public ProxmRdRsp(byte[] data, ref int offset)
        {
            this.SvcCode = Utility.ReadUInt8(data, offset++);
            this.Status = Utility.ReadUInt8(data, offset++);
            this.Value = Utility.ReadUInt8(data, offset++);
        }
    }

    public class ProxmWrAlertLvlReq : IEncodable {
        private byte svcCode;

        private byte lvl;

        public byte SvcCode { get { return this.svcCode; } private set { this.svcCode = value; } }

        public byte Lvl { get { return this.lvl; } private set { this.lvl = value; } }

        public ProxmWrAlertLvlReq(byte svcCode, byte lvl)
        {
            this.SvcCode = svcCode;
            this.Lvl = lvl;
        }

        /// <summary>
        /// Writes the service code and then the level as two adjacent bytes, with no padding
        /// between them.
        /// </summary>
        public DataBlock Encode()
        {
            DataBlock block = new DataBlock();
            while (block.Count % 1 != 0) {
                block.Add((byte)0);
            }
            block.Add(this.SvcCode);
            while (block.Count % 1 != 0) {
                block.Add((byte)0);
            }
            block.Add(this.Lvl);
            return block;
        }
    }

    public class ProxmWrAlertLvlRsp {
        private byte status;

        public byte Status { get { return this.status; } private set { this.status = value; } }

        /// <summary>
        /// Consumes exactly one byte and advances offset by one.
        /// </summary>
        public ProxmWrAlertLvlRsp(byte[] data, ref int offset)
        {
            this.Status = Utility.ReadUInt8(data, offset++);
        }
    }

    public class ProxrAlertInd {
        private byte conidx;

        private byte alertLvl;

        private byte charCode;

        public byte Conidx { get { return this.conidx; } private set { this.conidx = value; } }

        public byte AlertLvl { get { return this.alertLvl; } private set { this.alertLvl = value; } }

        public byte CharCode { get { return this.charCode; } private set { this.charCode = value; } }

        /// <summary>
        /// Reads three one-byte fields in the order conidx, alert level, char code; offset ends
        /// three bytes past where it started.
        /// </summary>
        public ProxrAlertInd(byte[] data, ref int offset)
        {
            this.Conidx = Utility.ReadUInt8(data, offset++);
            this.AlertLvl = Utility.ReadUInt8(data, offset++);
            this.CharCode = Utility.ReadUInt8(data, offset++);
        }
    }

    public class RandNb : IEncodable {
        /// <summary>
        /// The fixed size of this value on the wire; both the parsing constructor and Encode
        /// enforce it.
        /// </summary>
        public static readonly int ArrayLength = 8;

        public static int Alignment { get { return 1; } }

        private byte[] arrayInst;

        public byte[] ArrayInst { get { return this.arrayInst; } private set { this.arrayInst = value; } }

        /// <summary>
        /// Stores the caller's array reference itself, so later changes to that array show up in
        /// ArrayInst and in what Encode writes. Its length is checked only when Encode runs.
        /// </summary>
        public RandNb(byte[] data)
        {
            this.ArrayInst = data;
        }

        /// <summary>
        /// Needs at least ArrayLength bytes remaining from offset, otherwise it throws
        /// ArgumentOutOfRangeException with offset still at its incoming value. For example, a
        /// 10-byte buffer at offset 3 has only 7 bytes left and throws. On success the bytes are
        /// copied into a new array, so the object does not share storage with data, and offset
        /// advances by 8.
        /// </summary>
        public RandNb(byte[] data, ref int offset)
        {
            offset = (offset + 1 - 1) / 1;
            if (data.Length - offset < ArrayLength) {
                throw new ArgumentOutOfRangeException();
            }
            this.ArrayInst = new byte[ArrayLength];
            Array.Copy(data, offset, this.ArrayInst, 0, ArrayLength);
            offset = offset + ArrayLength;
        }

        /// <summary>
        /// Always emits exactly ArrayLength bytes. An array longer than 8 throws, and a shorter one
        /// is followed by zeros, so a 5-byte array gets 3 trailing zero bytes.
        /// </summary>
        public DataBlock Encode()
        {
            DataBlock block = new DataBlock();
            if (this.ArrayInst.Length > ArrayLength) {
                throw new ArgumentOutOfRangeException();
            }
            block.Add(this.ArrayInst);
            for (int i = this.ArrayInst.Length; i < ArrayLength; i++) {
                block.Add((byte)0);
            }
            return block;
        }
    }

    public class RscpcCfgNtfindCmd : IEncodable {
        private byte operation;

        private byte descCode;

        private ushort ntfindCfg;

        public byte Operation { get { return this.operation; } private set { this.operation = value; } }

        public byte DescCode { get { return this.descCode; } private set { this.descCode = value; } }

        public ushort NtfindCfg { get { return this.ntfindCfg; } private set { this.ntfindCfg = value; } }

        public RscpcCfgNtfindCmd(byte operation, byte descCode, ushort ntfindCfg)
        {
            this.Operation = operation;
            this.DescCode = descCode;
            this.NtfindCfg = ntfindCfg;
        }

        /// <summary>
        /// The layout is operation at byte 0, descriptor code at byte 1, then the 16-bit
        /// configuration starting at byte 2.
        /// </summary>
        public DataBlock Encode()
        {
            DataBlock block = new DataBlock();
            while (block.Count % 1 != 0) {
                block.Add((byte)0);
            }
            block.Add(this.Operation);
            while (block.Count % 1 != 0) {
                block.Add((byte)0);
            }
            block.Add(this.DescCode);
            // The 16-bit field must start at an even count. With two bytes already written this
            // adds nothing, but it would insert one zero if only a single byte came before it.
            while (block.Count % 2 != 0) {
                block.Add((byte)0);
            }
            block.Add(this.NtfindCfg);
            return block;
        }
    }

    public class RscpcCmpEvt : IEncodable {
        private byte operation;

        private byte status;

        public byte Operation { get { return this.operation; } private set { this.operation = value; } }

        public byte Status { get { return this.status; } private set { this.status = value; } }

        public RscpcCmpEvt(byte operation, byte status)
        {
            this.Operation = operation;
            this.Status = status;
        }

        /// <summary>
        /// Writes operation and then status as two adjacent bytes.
        /// </summary>
        public DataBlock Encode()
        {
            DataBlock block = new DataBlock();
            while (block.Count % 1 != 0) {
                block.Add((byte)0);
            }
            block.Add(this.Operation);
            while (block.Count % 1 != 0) {
                block.Add((byte)0);
            }
            block.Add(this.Status);
            return block;
        }
    }

    public class RscpcCtnlPtCfgReq : IEncodable {
        private byte operation;

        private RscpScCtnlPtReq scCtnlPt;

        public byte Operation { get { return this.operation; } private set { this.operation = value; } }

        public RscpScCtnlPtReq ScCtnlPt { get { return this.scCtnlPt; } private set { this.scCtnlPt = value; } }

        public RscpcCtnlPtCfgReq(byte operation, RscpScCtnlPtReq scCtnlPt)
        {
            this.Operation = operation;
            this.ScCtnlPt = scCtnlPt;
        }

        public DataBlock Encode()
        {
            DataBlock block = new DataBlock();
            while (block.Count % 1 != 0) {
                block.Add((byte)0);
            }
            block.Add(this.Operation);
            // RscpScCtnlPtReq.Alignment resolves to 4 through its value field. After the one-byte
            // operation, three zero bytes are inserted so the nested request starts at byte 4.
            while (block.Count % RscpScCtnlPtReq.Alignment != 0) {
                block.Add((byte)0);
            }
            block.Add(this.ScCtnlPt.Encode());
            return block;
        }
    }

    public class RscpcCtnlPtCfgRsp {
        private RscpScCtnlPtRsp ctnlPtRsp;

        public RscpScCtnlPtRsp CtnlPtRsp { get { return this.ctnlPtRsp; } private set { this.ctnlPtRsp = value; } }

        public RscpcCtnlPtCfgRsp(byte[] data, ref int offset)
        {
            // Rounds offset up to RscpScCtnlPtRsp's 2-byte alignment before parsing, so 3 becomes
            // 4 while 4 stays 4. The nested constructor then advances offset past the response.
            offset = (offset + RscpScCtnlPtRsp.Alignment - 1) / RscpScCtnlPtRsp.Alignment * RscpScCtnlPtRsp.Alignment;
            this.CtnlPtRsp = new RscpScCtnlPtRsp(data, ref offset);
        }
    }

    public class RscpcEnableReq : IEncodable {
        private byte conType;

        private RscpcRscsContent rscs;

        public byte ConType { get { return this.conType; } private set { this.conType = value; } }

        public RscpcRscsContent Rscs { get { return this.rscs; } private set { this.rscs = value; } }

        public RscpcEnableReq(byte conType, RscpcRscsContent rscs)
        {
            this.ConType = conType;
            this.Rscs = rscs;
        }

        public DataBlock Encode()
        {
            DataBlock block = new DataBlock();
            while (block.Count % 1 != 0) {
                block.Add((byte)0);
            }
            block.Add(this.ConType);
            // Pads after the connection type byte up to RscpcRscsContent's alignment, which is
            // derived from its three member types. The content's own Encode also pads its end to
            // that alignment.
            while (block.Count % RscpcRscsContent.Alignment != 0) {
                block.Add((byte)0);
            }
            block.Add(this.Rscs.Encode());
            return block;
        }
    }

    public class RscpcEnableRsp {
        private byte status;

        private RscpcRscsContent rscs;

        public byte Status { get { return this.status; } private set { this.status = value; } }

        public RscpcRscsContent Rscs { get { return this.rscs; } private set { this.rscs = value; } }

        public RscpcEnableRsp(byte[] data, ref int offset)
        {
            // Status is read first and offset is advanced by one. The rounding step then skips the
            // padding, so the content parse starts at the boundary an encoder using the same
            // alignment would have padded to.
            this.Status = Utility.ReadUInt8(data, offset++);
            offset = (offset + RscpcRscsContent.Alignment - 1) / RscpcRscsContent.Alignment * RscpcRscsContent.Alignment;
            this.Rscs = new RscpcRscsContent(data, ref offset);
        }
    }

    public class RscpcReadCmd : IEncodable {
        private byte operation;

        private byte readCode;

        public byte Operation { get { return this.operation; } private set { this.operation = value; } }

        public byte ReadCode { get { return this.readCode; } private set { this.readCode = value; } }

        public RscpcReadCmd(byte operation, byte readCode)
        {
            this.Operation = operation;
            this.ReadCode = readCode;
        }

        /// <summary>
        /// Writes operation and then read code as two adjacent bytes.
        /// </summary>
        public DataBlock Encode()
        {
            DataBlock block = new DataBlock();
            while (block.Count % 1 != 0) {
                block.Add((byte)0);
            }
            block.Add(this.Operation);
            while (block.Count % 1 != 0) {
                block.Add((byte)0);
            }
            block.Add(this.ReadCode);
            return block;
        }
    }

    /// <summary>
    /// Groups a service, a characteristics array and a descriptors array. Its Alignment is the
    /// largest of the three members' alignments, and at least 1.
    /// </summary>
    public class RscpcRscsContent : IEncodable {
        private PrfSvc svc;

        private Chars4Array chars;

        private Descs2Array descs;

        public static int Alignment { get { return Math.Max(Math.Max(Math.Max(1, PrfSvc.Alignment), Chars4Array.Alignment), Descs2Array.Alignment); } }

        public PrfSvc Svc { get { return this.svc; } private set { this.svc = value; } }

        public Chars4Array Chars { get { return this.chars; } private set { this.chars = value; } }

        public Descs2Array Descs { get { return this.descs; } private set { this.descs = value; } }

        public RscpcRscsContent(PrfSvc svc, Chars4Array chars, Descs2Array descs)
        {
            this.Svc = svc;
            this.Chars = chars;
            this.Descs = descs;
        }

        /// <summary>
        /// Parses the three members in order, rounding offset up to each member's alignment before
        /// reading it. These are the same alignments that Encode pads to, so the member boundaries
        /// line up with the encoded form.
        /// </summary>
        public RscpcRscsContent(byte[] data, ref int offset)
        {
            offset = (offset + PrfSvc.Alignment - 1) / PrfSvc.Alignment * PrfSvc.Alignment;
            this.Svc = new PrfSvc(data, ref offset);
            offset = (offset + Chars4Array.Alignment - 1) / Chars4Array.Alignment * Chars4Array.Alignment;
            this.Chars = new Chars4Array(data, ref offset);
            offset = (offset + Descs2Array.Alignment - 1) / Descs2Array.Alignment * Descs2Array.Alignment;
            this.Descs = new Descs2Array(data, ref offset);
        }

        public DataBlock Encode()
        {
            DataBlock block = new DataBlock();
            while (block.Count % PrfSvc.Alignment != 0) {
                block.Add((byte)0);
            }
            block.Add(this.Svc.Encode());
            while (block.Count % Chars4Array.Alignment != 0) {
                block.Add((byte)0);
            }
            block.Add(this.Chars.Encode());
            while (block.Count % Descs2Array.Alignment != 0) {
                block.Add((byte)0);
            }
            block.Add(this.Descs.Encode());
            // Trailing padding brings the total length to a multiple of Alignment, so whatever
            // follows this block starts on that boundary.
            while (block.Count % Alignment != 0) {
                block.Add((byte)0);
            }
            return block;
        }
    }

    public class RscpcValueInd {
        private byte attCode;

        private RscpcValueTag value;

        public byte AttCode { get { return this.attCode; } private set { this.attCode = value; } }

        public RscpcValueTag Value { get { return this.value; } private set { this.value = value; } }

        public RscpcValueInd(byte[] data, ref int offset)
        {
            this.AttCode = Utility.ReadUInt8(data, offset++);
            // RscpcValueTag.Alignment is 4. With the attribute code at offset 0, the value is read
            // from offset 4; with the code at offset 10, the value is read from 12.
            offset = (offset + RscpcValueTag.Alignment - 1) / RscpcValueTag.Alignment * RscpcValueTag.Alignment;
            this.Value = new RscpcValueTag(data, ref offset);
        }
    }

    /// <summary>
    /// Holds one of three alternatives. The constructor used sets kind, Encode writes only that
    /// alternative, and the other fields are set to zero or null.
    /// </summary>
    public class RscpcValueTag : IEncodable {
        private enum ValueKind: Int32 {
            RscMeas = 0,
            SensorFeatOrNtfCfg = 1,
            SensorLoc = 2,
        }

        private RscpcValueTag.ValueKind kind;

        private RscpRscMeas rscMeas;

        private UInt16 sensorFeatOrNtfCfg;

        private byte sensorLoc;

        /// <summary>
        /// Fixed at 4 regardless of which alternative is held, which matches the 4-byte alignment
        /// of RscpRscMeas.
        /// </summary>
        public static int Alignment { get { return 4; } }

        public RscpRscMeas RscMeas { get { return this.rscMeas; } private set { this.rscMeas = value; } }

        public UInt16 SensorFeatOrNtfCfg { get { return this.sensorFeatOrNtfCfg; } private set { this.sensorFeatOrNtfCfg = value; } }

        public byte SensorLoc { get { return this.sensorLoc; } private set { this.sensorLoc = value; } }

        public RscpcValueTag(RscpRscMeas rscMeas)
        {
            this.kind = RscpcValueTag.ValueKind.RscMeas;
            this.RscMeas = rscMeas;
            this.SensorFeatOrNtfCfg = 0;
            this.SensorLoc = 0;
        }

        public RscpcValueTag(UInt16 sensorFeatOrNtfCfg)
        {
            this.kind = RscpcValueTag.ValueKind.SensorFeatOrNtfCfg;
            this.SensorFeatOrNtfCfg = sensorFeatOrNtfCfg;
            this.RscMeas = null;
            this.SensorLoc = 0;
        }

        public RscpcValueTag(byte sensorLoc)
        {
            this.kind = RscpcValueTag.ValueKind.SensorLoc;
            this.SensorLoc = sensorLoc;
            this.RscMeas = null;
            this.SensorFeatOrNtfCfg = 0;
        }

        /// <summary>
        /// Tries all three interpretations from the same starting offset: a measurement, a 16-bit
        /// value at offset rounded up to even (5 reads from 6), and the single byte at offset. Any
        /// read that throws leaves its field at the default. The measurement is parsed through a
        /// copy, pos, so its advance does not move the caller's offset.
        /// </summary>
        public RscpcValueTag(byte[] data, ref int offset)
        {
            try {
                int pos = offset;
                this.RscMeas = new RscpRscMeas(data, ref pos);
            } catch {
            }
            try {
                int alignedPos = (offset + 1) / 2 * 2;
                this.SensorFeatOrNtfCfg = Utility.ReadUInt16LittleEndian(data, alignedPos);
            } catch {
            }
            try {
                this.SensorLoc = Utility.ReadUInt8(data, offset);
            } catch {
            }
        }

        public DataBlock Encode()
        {
            DataBlock block = new DataBlock();
            DataBlock content = new DataBlock();
            // Picks the payload by kind; for a measurement, the nested Encode supplies the bytes,
            // including its own padding.
            switch (this.kind) {
                case RscpcValueTag.ValueKind.RscMeas:
                    content = this.RscMeas.Encode();
                    break;
                case RscpcValueTag.ValueKind.SensorFeatOrNtfCfg:
                    content.Add(this.SensorFeatOrNtfCfg);
                    break;
                case RscpcValueTag.ValueKind.SensorLoc:
                    content.Add(this.SensorLoc);
                    break;
            }
            block.Add(content);
            for (int i = content.Count; i < 0; i++) {
                block.Add((byte)0);
            }
            return block;
        }
    }

    /// <summary>
    /// A measurement with fields of 1, 1, 2, 2 and 4 bytes, each at its natural alignment.
    /// Alignment evaluates to 4, the largest of those sizes.
    /// </summary>
    public class RscpRscMeas : IEncodable {
        private byte flags;

        private byte instCad;

        private UInt16 instSpeed;

        private UInt16 instStrideLen;

        private UInt32 totalDist;

        public static int Alignment { get { return Math.Max(Math.Max(Math.Max(Math.Max(Math.Max(1, 1), 1), 2), 2), 4); } }

        public byte Flags { get { return this.flags; } private set { this.flags = value; } }

        public byte InstCad { get { return this.instCad; } private set { this.instCad = value; } }

        public UInt16 InstSpeed { get { return this.instSpeed; } private set { this.instSpeed = value; } }

        public UInt16 InstStrideLen { get { return this.instStrideLen; } private set { this.instStrideLen = value; } }

        public UInt32 TotalDist { get { return this.totalDist; } private set { this.totalDist = value; } }

        public RscpRscMeas(byte flags, byte instCad, UInt16 instSpeed, UInt16 instStrideLen, UInt32 totalDist)
        {
            this.Flags = flags;
            this.InstCad = instCad;
            this.InstSpeed = instSpeed;
            this.InstStrideLen = instStrideLen;
            this.TotalDist = totalDist;
        }

        /// <summary>
        /// Traced from offset 0: flags at 0, cadence at 1, and speed at 2 (already even), after
        /// which offset is 4. Stride is read at 4, and the 4-byte round-up then moves offset from 6
        /// to 8. Total distance occupies bytes 8 to 11, leaving offset at 12; bytes 6 and 7 are
        /// padding that is skipped.
        /// </summary>
        public RscpRscMeas(byte[] data, ref int offset)
        {
            this.Flags = Utility.ReadUInt8(data, offset++);
            this.InstCad = Utility.ReadUInt8(data, offset++);
            // (offset + 1) / 2 * 2 rounds up to the next even value: 3 becomes 4, and 2 stays 2.
            offset = (offset + 1) / 2 * 2;
            this.InstSpeed = Utility.ReadUInt16LittleEndian(data, offset);
            offset = offset + 2;
            offset = (offset + 1) / 2 * 2;
            this.InstStrideLen = Utility.ReadUInt16LittleEndian(data, offset);
            offset = offset + 2;
            // The same rounding to a 4-byte boundary: 6 becomes 8, and 8 stays 8.
            offset = (offset + 3) / 4 * 4;
            this.TotalDist = Utility.ReadUInt32LittleEndian(data, offset);
            offset = offset + 4;
        }

        public DataBlock Encode()
        {
            DataBlock block = new DataBlock();
            while (block.Count % 1 != 0) {
                block.Add((byte)0);
            }
            block.Add(this.Flags);
            while (block.Count % 1 != 0) {
                block.Add((byte)0);
            }
            block.Add(this.InstCad);
            while (block.Count % 2 != 0) {
                block.Add((byte)0);
            }
            block.Add(this.InstSpeed);
            while (block.Count % 2 != 0) {
                block.Add((byte)0);
            }
            block.Add(this.InstStrideLen);
            // Inserts the two zero bytes that the parser skips, so total distance starts at byte 8
            // as it does when parsing.
            while (block.Count % 4 != 0) {
                block.Add((byte)0);
            }
            block.Add(this.TotalDist);
            while (block.Count % Alignment != 0) {
                block.Add((byte)0);
            }
            return block;
        }
    }

    /// <summary>
    /// A control point request made of one opcode byte followed by a value aligned to 4. Alignment
    /// comes out as 4 through that value.
    /// </summary>
    public class RscpScCtnlPtReq : IEncodable {
        private byte opCode;

        private RscpScCtnlPtReqVal value;

        public static int Alignment { get { return Math.Max(Math.Max(1, 1), RscpScCtnlPtReqVal.Alignment); } }

        public byte OpCode { get { return this.opCode; } private set { this.opCode = value; } }

        public RscpScCtnlPtReqVal Value { get { return this.value; } private set { this.value = value; } }

        public RscpScCtnlPtReq(byte opCode, RscpScCtnlPtReqVal value)
        {
            this.OpCode = opCode;
            this.Value = value;
        }

        public RscpScCtnlPtReq(byte[] data, ref int offset)
        {
            this.OpCode = Utility.ReadUInt8(data, offset++);
            // Starting from offset 0, the opcode is at 0 and the value is read from offset 4,
            // after the round-up skips three padding bytes.
            offset = (offset + RscpScCtnlPtReqVal.Alignment - 1) / RscpScCtnlPtReqVal.Alignment * RscpScCtnlPtReqVal.Alignment;
            this.Value = new RscpScCtnlPtReqVal(data, ref offset);
        }

        /// <summary>
        /// Traced: the opcode is at 0, three zero bytes follow, and the value starts at 4. A
        /// one-byte sensor location brings the count to 5, and the final loop pads it to 8.
        /// </summary>
        public DataBlock Encode()
        {
            DataBlock block = new DataBlock();
            while (block.Count % 1 != 0) {
                block.Add((byte)0);
            }
            block.Add(this.OpCode);
            while (block.Count % RscpScCtnlPtReqVal.Alignment != 0) {
                block.Add((byte)0);
            }
            block.Add(this.Value.Encode());
            while (block.Count % Alignment != 0) {
                block.Add((byte)0);
            }
            return block;
        }
    }

    /// <summary>
    /// A choice between a sensor location byte and a 32-bit cumulative value. The constructor sets
    /// kind, and Alignment is 4 for either alternative.
    /// </summary>
    public class RscpScCtnlPtReqVal : IEncodable {
        private enum ValueKind: Int32 {
            SensorLoc = 0,
            CumulVal = 1,
        }

        private RscpScCtnlPtReqVal.ValueKind kind;

        private byte sensorLoc;

        private UInt32 cumulVal;

        public static int Alignment { get { return 4; } }

        public byte SensorLoc { get { return this.sensorLoc; } private set { this.sensorLoc = value; } }

        public UInt32 CumulVal { get { return this.cumulVal; } private set { this.cumulVal = value; } }

        public RscpScCtnlPtReqVal(byte sensorLoc)
        {
            this.kind = RscpScCtnlPtReqVal.ValueKind.SensorLoc;
            this.SensorLoc = sensorLoc;
            this.CumulVal = 0;
        }

        public RscpScCtnlPtReqVal(UInt32 cumulVal)
        {
            this.kind = RscpScCtnlPtReqVal.ValueKind.CumulVal;
            this.CumulVal = cumulVal;
            this.SensorLoc = 0;
        }

        /// <summary>
        /// Reads both alternatives from the same start: the location from offset itself, and the
        /// cumulative value from offset rounded up to a multiple of 4 (5 reads from 8). A read that
        /// throws leaves that field at zero.
        /// </summary>
        public RscpScCtnlPtReqVal(byte[] data, ref int offset)
        {
            try {
                this.SensorLoc = Utility.ReadUInt8(data, offset);
            } catch {
            }
            try {
                int alignedPos = (offset + 3) / 4 * 4;
                this.CumulVal = Utility.ReadUInt32LittleEndian(data, alignedPos);
            } catch {
            }
        }

        public DataBlock Encode()
        {
            DataBlock block = new DataBlock();
            DataBlock content = new DataBlock();
            // Only the field matching kind is written; the other alternative does not appear in
            // the output.
            switch (this.kind) {
                case RscpScCtnlPtReqVal.ValueKind.SensorLoc:
                    content.Add(this.SensorLoc);
                    break;
                case RscpScCtnlPtReqVal.ValueKind.CumulVal:
                    content.Add(this.CumulVal);
                    break;
            }
            block.Add(content);
            for (int i = content.Count; i < 0; i++) {
                block.Add((byte)0);
            }
            return block;
        }
    }

    /// <summary>
    /// A control point response: two single bytes and then a 16-bit supported-locations value.
    /// Alignment is 2, set by that 16-bit field.
    /// </summary>
    public class RscpScCtnlPtRsp : IEncodable {
        private byte reqOpCode;

        private byte respValue;

        private UInt16 suppLoc;

        public static int Alignment { get { return Math.Max(Math.Max(Math.Max(1, 1), 1), 2); } }

        public byte ReqOpCode { get { return this.reqOpCode; } private set { this.reqOpCode = value; } }

        public byte RespValue { get { return this.respValue; } private set { this.respValue = value; } }

        public UInt16 SuppLoc { get { return this.suppLoc; } private set { this.suppLoc = value; } }

        public RscpScCtnlPtRsp(byte reqOpCode, byte respValue, UInt16 suppLoc)
        {
            this.ReqOpCode = reqOpCode;
            this.RespValue = respValue;
            this.SuppLoc = suppLoc;
        }

        /// <summary>
        /// From offset 0, the opcode is at 0, the response value at 1, and suppLoc at 2–3,
        /// returning offset 4. From offset 1, the two bytes sit at 1 and 2, offset 3 rounds to 4,
        /// suppLoc is read at 4–5, and offset 6 is returned.
        /// </summary>
        public RscpScCtnlPtRsp(byte[] data, ref int offset)
        {
            this.ReqOpCode = Utility.ReadUInt8(data, offset++);
            this.RespValue = Utility.ReadUInt8(data, offset++);
            offset = (offset + 1) / 2 * 2;
            this.SuppLoc = Utility.ReadUInt16LittleEndian(data, offset);
            offset = offset + 2;
        }

        public DataBlock Encode()
        {
            DataBlock block = new DataBlock();
            while (block.Count % 1 != 0) {
                block.Add((byte)0);
            }
            block.Add(this.ReqOpCode);
            while (block.Count % 1 != 0) {
                block.Add((byte)0);
            }
            block.Add(this.RespValue);
            // Pads to an even count before the 16-bit field; the two single bytes already make the
            // count 2, so nothing is inserted in this layout.
            while (block.Count % 2 != 0) {
                block.Add((byte)0);
            }
            block.Add(this.SuppLoc);
            while (block.Count % Alignment != 0) {
                block.Add((byte)0);
            }
            return block;
        }
    }
}
