/*
 * Builds and parses fixed-layout binary records: classes with an Encode method write their fields
 * in order into a DataBlock, and classes with a (byte[] data, ref int offset) constructor read the
 * same kind of layout back from a shared buffer. Before each field both sides insert or skip zero
 * padding so that the field starts at a multiple of its alignment: one for single bytes, two for
 * UInt16 values, and the nested type's own Alignment for UUIDs, byte arrays, attribute info and
 * service descriptors. Parsers advance the caller's offset through the ref parameter, so several
 * records can be read one after another from one buffer. Field order and padding must stay
 * identical between the writer and the reader of a layout, or every later field shifts.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    /// <summary>
    /// One record that can be built from values and encoded, or parsed from a buffer. Its layout is
    /// an AttType byte, a UuidLen byte, the UUID at VariableLengthUuid.Alignment, then StartHdl and
    /// EndHdl at even positions.
    /// </summary>
    public class GattcSdpIncludeSvc : IEncodable
    {
        public GattcSdpIncludeSvc(GattcSdpAttType attType, byte uuidLen, VariableLengthUuid uuid, ushort startHdl, ushort endHdl)
        {
            AttType = attType;
            UuidLen = uuidLen;
            Uuid = uuid;
            StartHdl = startHdl;
            EndHdl = endHdl;
        }

        /// <summary>
        /// Reads at absolute positions in data, starting at offset. Each step moves offset forward,
        /// so the caller's offset ends just past EndHdl. Trailing padding that Encode appends is
        /// not consumed here.
        /// </summary>
        public GattcSdpIncludeSvc(byte[] data, ref int offset)
        {
            AttType = (GattcSdpAttType)Utility.ReadUInt8(data, offset);
            offset += 1;
            UuidLen = Utility.ReadUInt8(data, offset);
            offset += 1;
            // Rounds offset up to the next multiple of the UUID alignment. For example, with an
            // alignment of 4, offset 2 gives (2 + 3) / 4 * 4 = 4, while offset 4 stays 4.
            offset = (offset + VariableLengthUuid.Alignment - 1) / VariableLengthUuid.Alignment * VariableLengthUuid.Alignment;
            Uuid = new VariableLengthUuid(data, ref offset);
            // Rounds an odd offset up to the next even one: (5 + 1) / 2 * 2 = 6, while (6 + 1) / 2
            // * 2 = 6 leaves an even offset alone.
            offset = (offset + 1) / 2 * 2;
            StartHdl = Utility.ReadUInt16LittleEndian(data, offset);
            offset += 2;
            offset = (offset + 1) / 2 * 2;
            EndHdl = Utility.ReadUInt16LittleEndian(data, offset);
            offset += 2;
        }

        /// <summary>
        /// Padding is computed from data.Count, the position inside this block, so the bytes line
        /// up with what the parser expects only when the block is placed at a position that is
        /// already a multiple of Alignment.
        /// </summary>
        public DataBlock Encode()
        {
            var data = new DataBlock();
            
            data.Add((Byte)AttType);
            while (data.Count % 1 != 0) data.Add((byte)0);
            
            data.Add(UuidLen);
            while (data.Count % VariableLengthUuid.Alignment != 0) data.Add((byte)0);
            
            data.Add(Uuid.Encode());
            while (data.Count % 2 != 0) data.Add((byte)0);
            
            data.Add(StartHdl);
            while (data.Count % 2 != 0) data.Add((byte)0);
            
            // After EndHdl, zero bytes extend the block to a multiple of Alignment so that a
            // following record in a sequence starts aligned.
            data.Add(EndHdl);
            
            while (data.Count % Alignment != 0) data.Add((byte)0);
            return data;
        }

        /// <summary>
        /// Every property in these classes has a private setter, so its value is fixed once a
        /// constructor has run.
        /// </summary>
        private GattcSdpAttType attType;
        public GattcSdpAttType AttType
        {
            get
            {
                return attType;
            }
            private set
            {
                attType = value;
            }
        }

        private Byte uuidLen;
        public Byte UuidLen
        {
            get
            {
                return uuidLen;
            }
            private set
            {
                uuidLen = value;
            }
        }

        private VariableLengthUuid uuid;
        public VariableLengthUuid Uuid
        {
            get
            {
                return uuid;
            }
            private set
            {
                uuid = value;
            }
        }

        private UInt16 startHdl;
        public UInt16 StartHdl
        {
            get
            {
                return startHdl;
            }
            private set
            {
                startHdl = value;
            }
        }

        private UInt16 endHdl;
        public UInt16 EndHdl
        {
            get
            {
                return endHdl;
            }
            private set
            {
                endHdl = value;
            }
        }

        /// <summary>
        /// The record's alignment is the largest alignment of its members. The two UInt16 handles
        /// make it at least 2, and it is larger if the UUID needs more.
        /// </summary>
        public static int Alignment
        {
            get
            {
                return Math.Max(Math.Max(Math.Max(Math.Max(1, 1), VariableLengthUuid.Alignment), 2), 2);
            }
        }
    }


    /// <summary>
    /// Outgoing command that is encode-only. It writes Operation and UuidLen as adjacent bytes,
    /// then SeqNum, StartHdl and EndHdl at even positions, then the UUID.
    /// </summary>
    public class GattcSdpSvcDiscCmd : IEncodable
    {
        public GattcSdpSvcDiscCmd(GattcOperation operation, byte uuidLen, ushort seqNum, ushort startHdl, ushort endHdl, VariableLengthUuid uuid)
        {
            Operation = operation;
            UuidLen = uuidLen;
            SeqNum = seqNum;
            StartHdl = startHdl;
            EndHdl = endHdl;
            Uuid = uuid;
        }

        public DataBlock Encode()
        {
            var data = new DataBlock();
            
            data.Add((Byte)Operation);
            while (data.Count % 1 != 0) data.Add((byte)0);
            
            // UuidLen follows Operation directly because neither byte needs alignment. The padding
            // that follows puts SeqNum on an even position.
            data.Add(UuidLen);
            while (data.Count % 2 != 0) data.Add((byte)0);
            
            data.Add(SeqNum);
            while (data.Count % 2 != 0) data.Add((byte)0);
            
            data.Add(StartHdl);
            while (data.Count % 2 != 0) data.Add((byte)0);
            
            // After EndHdl the block is padded to the UUID's alignment. Unlike GattcSdpIncludeSvc,
            // nothing is appended after the UUID.
            data.Add(EndHdl);
            while (data.Count % VariableLengthUuid.Alignment != 0) data.Add((byte)0);
            
            data.Add(Uuid.Encode());
            
            return data;
        }


        private GattcOperation operation;
        public GattcOperation Operation
        {
            get
            {
                return operation;
            }
            private set
            {
                operation = value;
            }
        }

        private Byte uuidLen;
        public Byte UuidLen
        {
            get
            {
                return uuidLen;
            }
            private set
            {
                uuidLen = value;
            }
        }

        private UInt16 seqNum;
        public UInt16 SeqNum
        {
            get
            {
                return seqNum;
            }
            private set
            {
                seqNum = value;
            }
        }

        private UInt16 startHdl;
        public UInt16 StartHdl
        {
            get
            {
                return startHdl;
            }
            private set
            {
                startHdl = value;
            }
        }

        private UInt16 endHdl;
        public UInt16 EndHdl
        {
            get
            {
                return endHdl;
            }
            private set
            {
                endHdl = value;
            }
        }

        private VariableLengthUuid uuid;
        public VariableLengthUuid Uuid
        {
            get
            {
                return uuid;
            }
            private set
            {
                uuid = value;
            }
        }
    }


    /// <summary>
    /// Parse-only record with the same UUID and handle layout as GattcSdpIncludeSvc, without the
    /// leading AttType byte. It ends with an attribute-info block.
    /// </summary>
    public class GattcSdpSvcInd
    {
        public GattcSdpSvcInd(byte[] data, ref int offset)
        {
            // UuidLen is read at offset itself without alignment. The UUID position is then
            // rounded up from offset + 1.
            UuidLen = Utility.ReadUInt8(data, offset);
            offset += 1;
            offset = (offset + VariableLengthUuid.Alignment - 1) / VariableLengthUuid.Alignment * VariableLengthUuid.Alignment;
            Uuid = new VariableLengthUuid(data, ref offset);
            offset = (offset + 1) / 2 * 2;
            StartHdl = Utility.ReadUInt16LittleEndian(data, offset);
            offset += 2;
            offset = (offset + 1) / 2 * 2;
            EndHdl = Utility.ReadUInt16LittleEndian(data, offset);
            offset += 2;
            // Info is aligned to GattcSdpAttInfo.Alignment. Its constructor continues advancing
            // the same offset, so the caller's offset ends after the info block.
            offset = (offset + GattcSdpAttInfo.Alignment - 1) / GattcSdpAttInfo.Alignment * GattcSdpAttInfo.Alignment;
            Info = new GattcSdpAttInfo(data, ref offset);
        }

        private Byte uuidLen;
        public Byte UuidLen
        {
            get
            {
                return uuidLen;
            }
            private set
            {
                uuidLen = value;
            }
        }

        private VariableLengthUuid uuid;
        public VariableLengthUuid Uuid
        {
            get
            {
                return uuid;
            }
            private set
            {
                uuid = value;
            }
        }

        private UInt16 startHdl;
        public UInt16 StartHdl
        {
            get
            {
                return startHdl;
            }
            private set
            {
                startHdl = value;
            }
        }

        private UInt16 endHdl;
        public UInt16 EndHdl
        {
            get
            {
                return endHdl;
            }
            private set
            {
                endHdl = value;
            }
        }

        private GattcSdpAttInfo info;
        public GattcSdpAttInfo Info
        {
            get
            {
                return info;
            }
            private set
            {
                info = value;
            }
        }
    }


    /// <summary>
    /// Outgoing command that is encode-only: an Operation byte, three UInt16 values, then a byte
    /// array aligned to ByteArray.Alignment.
    /// </summary>
    public class GattcSendEvtCmd : IEncodable
    {
        public GattcSendEvtCmd(GattcOperation operation, ushort seqNum, ushort handle, ushort length, ByteArray value)
        {
            Operation = operation;
            SeqNum = seqNum;
            Handle = handle;
            Length = length;
            Value = value;
        }

        public DataBlock Encode()
        {
            var data = new DataBlock();
            
            // SeqNum needs an even position, so one zero byte follows the single Operation byte.
            data.Add((Byte)Operation);
            while (data.Count % 2 != 0) data.Add((byte)0);
            
            data.Add(SeqNum);
            while (data.Count % 2 != 0) data.Add((byte)0);
            
            data.Add(Handle);
            while (data.Count % 2 != 0) data.Add((byte)0);
            
            // Length is written exactly as passed to the constructor. Encode does not compare it
            // with the size of Value.
            data.Add(Length);
            while (data.Count % ByteArray.Alignment != 0) data.Add((byte)0);
            
            data.Add(Value.Encode());
            
            return data;
        }


        private GattcOperation operation;
        public GattcOperation Operation
        {
            get
            {
                return operation;
            }
            private set
            {
                operation = value;
            }
        }

        private UInt16 seqNum;
        public UInt16 SeqNum
        {
            get
            {
                return seqNum;
            }
            private set
            {
                seqNum = value;
            }
        }

        private UInt16 handle;
        public UInt16 Handle
        {
            get
            {
                return handle;
            }
            private set
            {
                handle = value;
            }
        }

        private UInt16 length;
        public UInt16 Length
        {
            get
            {
                return length;
            }
            private set
            {
                length = value;
            }
        }

        private ByteArray value;
        public ByteArray Value
        {
            get
            {
                return value;
            }
            private set
            {
                this.value = value;
            }
        }
    }


    /// <summary>
    /// Outgoing command with the same opening as GattcSendEvtCmd, followed by two UInt16 values. It
    /// has no trailing padding, so the block ends right after SvcEhdl.
    /// </summary>
    public class GattcSendSvcChangedCmd : IEncodable
    {
        public GattcSendSvcChangedCmd(GattcOperation operation, ushort seqNum, ushort svcShdl, ushort svcEhdl)
        {
            Operation = operation;
            SeqNum = seqNum;
            SvcShdl = svcShdl;
            SvcEhdl = svcEhdl;
        }

        public DataBlock Encode()
        {
            var data = new DataBlock();
            
            data.Add((Byte)Operation);
            while (data.Count % 2 != 0) data.Add((byte)0);
            
            data.Add(SeqNum);
            while (data.Count % 2 != 0) data.Add((byte)0);
            
            data.Add(SvcShdl);
            while (data.Count % 2 != 0) data.Add((byte)0);
            
            data.Add(SvcEhdl);
            return data;
        }


        private GattcOperation operation;
        public GattcOperation Operation
        {
            get
            {
                return operation;
            }
            private set
            {
                operation = value;
            }
        }

        private UInt16 seqNum;
        public UInt16 SeqNum
        {
            get
            {
                return seqNum;
            }
            private set
            {
                seqNum = value;
            }
        }

        private UInt16 svcShdl;
        public UInt16 SvcShdl
        {
            get
            {
                return svcShdl;
            }
            private set
            {
                svcShdl = value;
            }
        }

        private UInt16 svcEhdl;
        public UInt16 SvcEhdl
        {
            get
            {
                return svcEhdl;
            }
            private set
            {
                svcEhdl = value;
            }
        }
    }


    /// <summary>
    /// Parses a single UInt16. Offset 3, for example, is rounded to 4, the value is read from bytes
    /// 4 and 5, and offset is left at 6.
    /// </summary>
    public class GattcSvcChangedCfgInd
    {
        public GattcSvcChangedCfgInd(byte[] data, ref int offset)
        {
            offset = (offset + 1) / 2 * 2;
            IndCfg = Utility.ReadUInt16LittleEndian(data, offset);
            offset += 2;
        }

        private UInt16 indCfg;
        public UInt16 IndCfg
        {
            get
            {
                return indCfg;
            }
            private set
            {
                indCfg = value;
            }
        }
    }


    public class GattcSvcChangedSetCfgReq : IEncodable
    {
        public GattcSvcChangedSetCfgReq(ushort indCfg)
        {
            IndCfg = indCfg;
        }

        /// <summary>
        /// The block is still empty here, so the even-alignment loop adds nothing and IndCfg is the
        /// first data in the block.
        /// </summary>
        public DataBlock Encode()
        {
            var data = new DataBlock();
            
            while (data.Count % 2 != 0) data.Add((byte)0);
            
            data.Add(IndCfg);
            return data;
        }


        private UInt16 indCfg;
        public UInt16 IndCfg
        {
            get
            {
                return indCfg;
            }
            private set
            {
                indCfg = value;
            }
        }
    }


    public class GattcWriteCfm : IEncodable
    {
        public GattcWriteCfm(ushort handle, HostStackErrorCode status)
        {
            Handle = handle;
            Status = status;
        }

        /// <summary>
        /// Handle comes first. Status is cast to a single byte and appended directly after it, with
        /// no padding between or after them.
        /// </summary>
        public DataBlock Encode()
        {
            var data = new DataBlock();
            
            while (data.Count % 2 != 0) data.Add((byte)0);
            
            data.Add(Handle);
            data.Add((Byte)Status);
            
            return data;
        }


        private UInt16 handle;
        public UInt16 Handle
        {
            get
            {
                return handle;
            }
            private set
            {
                handle = value;
            }
        }

        private HostStackErrorCode status;
        public HostStackErrorCode Status
        {
            get
            {
                return status;
            }
            private set
            {
                status = value;
            }
        }
    }


    /// <summary>
    /// Outgoing write command: two single-byte fields, five UInt16 values, then the byte array to
    /// write.
    /// </summary>
    public class GattcWriteCmd : IEncodable
    {
        public GattcWriteCmd(GattcOperation operation, byte autoExecute, ushort seqNum, ushort handle, ushort offset, ushort length, ushort cursor, ByteArray value)
        {
            Operation = operation;
            AutoExecute = autoExecute;
            SeqNum = seqNum;
            Handle = handle;
            Offset = offset;
            Length = length;
            Cursor = cursor;
            Value = value;
        }

        public DataBlock Encode()
        {
            var data = new DataBlock();
            
            data.Add((Byte)Operation);
            while (data.Count % 1 != 0) data.Add((byte)0);
            
            // AutoExecute sits right after Operation because single bytes need no alignment. The
            // padding after it puts SeqNum on an even position.
            data.Add(AutoExecute);
            while (data.Count % 2 != 0) data.Add((byte)0);
            
            data.Add(SeqNum);
            while (data.Count % 2 != 0) data.Add((byte)0);
            
            data.Add(Handle);
            while (data.Count % 2 != 0) data.Add((byte)0);
            
            data.Add(Offset);
            while (data.Count % 2 != 0) data.Add((byte)0);
            
            data.Add(Length);
            while (data.Count % 2 != 0) data.Add((byte)0);
            
            // Cursor is the last UInt16. The block is then padded to ByteArray.Alignment before
            // Value is appended.
            data.Add(Cursor);
            while (data.Count % ByteArray.Alignment != 0) data.Add((byte)0);
            
            data.Add(Value.Encode());
            
            return data;
        }


        private GattcOperation operation;
        public GattcOperation Operation
        {
            get
            {
                return operation;
            }
            private set
            {
                operation = value;
            }
        }

        private Byte autoExecute;
        public Byte AutoExecute
        {
            get
            {
                return autoExecute;
            }
            private set
            {
                autoExecute = value;
            }
        }

        private UInt16 seqNum;
        public UInt16 SeqNum
        {
            get
            {
                return seqNum;
            }
            private set
            {
                seqNum = value;
            }
        }

        private UInt16 handle;
        public UInt16 Handle
        {
            get
            {
                return handle;
            }
            private set
            {
                handle = value;
            }
        }

        private UInt16 offset;
        public UInt16 Offset
        {
            get
            {
                return offset;
            }
            private set
            {
                offset = value;
            }
        }

        private UInt16 length;
        public UInt16 Length
        {
            get
            {
                return length;
            }
            private set
            {
                length = value;
            }
        }

        private UInt16 cursor;
        public UInt16 Cursor
        {
            get
            {
                return cursor;
            }
            private set
            {
                cursor = value;
            }
        }

        private ByteArray value;
        public ByteArray Value
        {
            get
            {
                return value;
            }
            private set
            {
                this.value = value;
            }
        }
    }


    /// <summary>
    /// Parses three even-aligned UInt16 values followed by a byte array. The property named Offset
    /// holds a value read from the data and is separate from the parse position.
    /// </summary>
    public class GattcWriteReqInd
    {
        public GattcWriteReqInd(byte[] data, ref int offset)
        {
            // Inside this constructor, the lowercase name offset refers to the ref parameter,
            // which hides the private field of the same name. Assignments to Offset go through the
            // property and store into the field.
            offset = (offset + 1) / 2 * 2;
            Handle = Utility.ReadUInt16LittleEndian(data, offset);
            offset += 2;
            offset = (offset + 1) / 2 * 2;
            Offset = Utility.ReadUInt16LittleEndian(data, offset);
            offset += 2;
            offset = (offset + 1) / 2 * 2;
            Length = Utility.ReadUInt16LittleEndian(data, offset);
            offset += 2;
            // Value starts at the next multiple of ByteArray.Alignment. The ByteArray constructor
            // decides how many bytes it consumes and advances offset past them.
            offset = (offset + ByteArray.Alignment - 1) / ByteArray.Alignment * ByteArray.Alignment;
            Value = new ByteArray(data, ref offset);
        }

        private UInt16 handle;
        public UInt16 Handle
        {
            get
            {
                return handle;
            }
            private set
            {
                handle = value;
            }
        }

        /// <summary>
        /// Backing field for the Offset property. It is not the read position used by the
        /// constructor.
        /// </summary>
        private UInt16 offset;
        public UInt16 Offset
        {
            get
            {
                return offset;
            }
            private set
            {
                offset = value;
            }
        }

        private UInt16 length;
        public UInt16 Length
        {
            get
            {
                return length;
            }
            private set
            {
                length = value;
            }
        }

        private ByteArray value;
        public ByteArray Value
        {
            get
            {
                return value;
            }
            private set
            {
                this.value = value;
            }
        }
    }


    /// <summary>
    /// Outgoing request that wraps one service descriptor and encodes nothing besides it.
    /// </summary>
    public class GattmAddSvcReq : IEncodable
    {
        public GattmAddSvcReq(GattmSvcDesc svcDesc)
        {
            SvcDesc = svcDesc;
        }

        public DataBlock Encode()
        {
            var data = new DataBlock();
            
            while (data.Count % GattmSvcDesc.Alignment != 0) data.Add((byte)0);
            
            // The alignment loop above runs on an empty block and adds nothing, so the
            // descriptor's own encoding is the whole message.
            data.Add(SvcDesc.Encode());
            return data;
        }


        private GattmSvcDesc svcDesc;
        public GattmSvcDesc SvcDesc
        {
            get
            {
                return svcDesc;
            }
            private set
            {
                svcDesc = value;
            }
        }
    }


    /// <summary>
    /// Parses a UInt16 followed by a single status byte. Starting at offset 1, for example, the
    /// offset is rounded to 2, StartHdl is read from bytes 2 and 3, Status is read from byte 4, and
    /// offset ends at 5.
    /// </summary>
    public class GattmAddSvcRsp
    {
        public GattmAddSvcRsp(byte[] data, ref int offset)
        {
            offset = (offset + 1) / 2 * 2;
            StartHdl = Utility.ReadUInt16LittleEndian(data, offset);
            offset += 2;
            // Status is read without alignment because it is a single byte.
            Status = Utility.ReadUInt8(data, offset);
            offset += 1;
        }

        private UInt16 startHdl;
        public UInt16 StartHdl
        {
            get
            {
                return startHdl;
            }
            private set
            {
                startHdl = value;
            }
        }

        private Byte status;
        public Byte Status
        {
            get
            {
                return status;
            }
            private set
            {
                status = value;
            }
        }
    }


    /// <summary>
    /// Attribute descriptor that can be encoded or parsed: a fixed-length UUID at its own
    /// alignment, then Perm, MaxLen and ExtPerm at even positions.
    /// </summary>
    public class GattmAttDesc : IEncodable
    {
        public GattmAttDesc(FixLengthUuid uuid, ushort perm, ushort maxLen, ushort extPerm)
        {
            Uuid = uuid;
            Perm = perm;
            MaxLen = maxLen;
            ExtPerm = extPerm;
        }

        public GattmAttDesc(byte[] data, ref int offset)
        {
            // Each descriptor first aligns to the UUID's alignment. When descriptors are read in a
            // sequence, this step also skips any padding left after the previous descriptor.
            offset = (offset + FixLengthUuid.Alignment - 1) / FixLengthUuid.Alignment * FixLengthUuid.Alignment;
            Uuid = new FixLengthUuid(data, ref offset);
            offset = (offset + 1) / 2 * 2;
            Perm = Utility.ReadUInt16LittleEndian(data, offset);
            offset += 2;
            offset = (offset + 1) / 2 * 2;
            MaxLen = Utility.ReadUInt16LittleEndian(data, offset);
            offset += 2;
            offset = (offset + 1) / 2 * 2;
            ExtPerm = Utility.ReadUInt16LittleEndian(data, offset);
            offset += 2;
        }

        /// <summary>
        /// Mirrors the parser's field order. Because padding is measured from the start of this
        /// block, each descriptor's internal layout is the same wherever the block is placed, as
        /// long as the block starts aligned.
        /// </summary>
        public DataBlock Encode()
        {
            var data = new DataBlock();
            
            while (data.Count % FixLengthUuid.Alignment != 0) data.Add((byte)0);
            
            data.Add(Uuid.Encode());
            while (data.Count % 2 != 0) data.Add((byte)0);
            
            data.Add(Perm);
            while (data.Count % 2 != 0) data.Add((byte)0);
            
            data.Add(MaxLen);
            while (data.Count % 2 != 0) data.Add((byte)0);
            
            // ExtPerm is followed by zero padding up to Alignment, so descriptors encoded back to
            // back each start on an aligned boundary.
            data.Add(ExtPerm);
            
            while (data.Count % Alignment != 0) data.Add((byte)0);
            return data;
        }

        private FixLengthUuid uuid;
        public FixLengthUuid Uuid
        {
            get
            {
                return uuid;
            }
            private set
            {
                uuid = value;
            }
        }

        private UInt16 perm;
        public UInt16 Perm
        {
            get
            {
                return perm;
            }
            private set
            {
                perm = value;
            }
        }

        private UInt16 maxLen;
        public UInt16 MaxLen
        {
            get
            {
                return maxLen;
            }
            private set
            {
                maxLen = value;
            }
        }

        private UInt16 extPerm;
        public UInt16 ExtPerm
        {
            get
            {
                return extPerm;
            }
            private set
            {
                extPerm = value;
            }
        }

        /// <summary>
        /// The largest member alignment. It is at least 2 because of the UInt16 fields, and larger
        /// if FixLengthUuid.Alignment is.
        /// </summary>
        public static int Alignment
        {
            get
            {
                return Math.Max(Math.Max(Math.Max(Math.Max(1, FixLengthUuid.Alignment), 2), 2), 2);
            }
        }
    }


    /// <summary>
    /// Sequence of attribute descriptors with no count field. Its length comes from the array that
    /// was passed in, or, when parsing, from how many descriptors fit before the end of the buffer.
    /// </summary>
    public class GattmAttDescArray : IEncodable
    {
        public static readonly int ArrayLength;

        public GattmAttDescArray(GattmAttDesc[] data)
        {
            ArrayInst = data;
        }

        public GattmAttDescArray(byte[] data, ref int offset)
        {
            // The start position is aligned once, to the element alignment, before the loop. After
            // that, each descriptor realigns itself at the start of its own read.
            offset = (offset + GattmAttDesc.Alignment - 1) / GattmAttDesc.Alignment * GattmAttDesc.Alignment;
            var tempList = new List<GattmAttDesc>();
            // The loop reads descriptors until the offset reaches the end of the buffer. The
            // finally block keeps what was read; if a read past the end throws, the exception
            // still propagates to the caller.
            try
            {
                while (offset < data.Length)
                {
                    tempList.Add(new GattmAttDesc(data, ref offset));
                }
            }
            finally
            {
                // If no descriptor was read, for example because offset already equalled
                // data.Length, ArrayInst keeps its default value of null.
                if (tempList.Count > 0)
                {
                    ArrayInst = new GattmAttDesc[tempList.Count];
                    for (var i = 0; i < tempList.Count; i++)
                    {
                        ArrayInst[i] = tempList[i];
                    }
                }
            }
        }

        /// <summary>
        /// Elements are simply concatenated. No padding is added between them here, because each
        /// GattmAttDesc.Encode already ends on a multiple of GattmAttDesc.Alignment.
        /// </summary>
        public DataBlock Encode()
        {
            var data = new DataBlock();
            foreach (var item in ArrayInst)
            {
                data.Add(item.Encode());
            }
            return data;
        }

        private GattmAttDesc[] values;
        public GattmAttDesc[] ArrayInst
        {
            get
            {
                return values;
            }
            private set
            {
                values = value;
            }
        }

        /// <summary>
        /// An array is aligned like its element type, so a container pads to this value before
        /// placing the array.
        /// </summary>
        public static int Alignment
        {
            get
            {
                return GattmAttDesc.Alignment;
            }
        }
    }


    /// <summary>
    /// Encode-only request that carries a single UInt16 handle at the start of the block.
    /// </summary>
    public class GattmAttGetPermissionReq : IEncodable
    {
        public GattmAttGetPermissionReq(ushort handle)
        {
            Handle = handle;
        }

        public DataBlock Encode()
        {
            var data = new DataBlock();
            
            while (data.Count % 2 != 0) data.Add((byte)0);
            
            data.Add(Handle);
            return data;
        }


        private UInt16 handle;
        public UInt16 Handle
        {
            get
            {
                return handle;
            }
            private set
            {
                handle = value;
            }
        }
    }


    public class GattmAttGetPermissionRsp
    {
        /// <summary>
        /// Starting from an even offset such as 0, Handle is read from bytes 0 and 1, Perm from 2
        /// and 3, and ExtPerm from 4 and 5. Status is then read unaligned from byte 6, and offset
        /// ends at 7.
        /// </summary>
        public GattmAttGetPermissionRsp(byte[] data, ref int offset)
        {
            offset = (offset + 1) / 2 * 2;
            Handle = Utility.ReadUInt16LittleEndian(data, offset);
            offset += 2;
            offset = (offset + 1) / 2 * 2;
            Perm = Utility.ReadUInt16LittleEndian(data, offset);
            offset += 2;
            offset = (offset + 1) / 2 * 2;
            ExtPerm = Utility.ReadUInt16LittleEndian(data, offset);
            offset += 2;
            // Status is a single byte, so it is read right after ExtPerm without rounding the
            // offset.
            Status = Utility.ReadUInt8(data, offset);
            offset += 1;
        }

        private UInt16 handle;
        public UInt16 Handle
        {
            get
            {
                return handle;
            }
            private set
            {
                handle = value;
            }
        }

        private UInt16 perm;
        public UInt16 Perm
        {
            get
            {
                return perm;
            }
            private set
            {
                perm = value;
            }
        }

        private UInt16 extPerm;
        public UInt16 ExtPerm
        {
            get
            {
                return extPerm;
            }
            private set
            {
                extPerm = value;
            }
        }

        private Byte status;
        public Byte Status
        {
            get
            {
                return status;
            }
            private set
            {
                status = value;
            }
        }
    }


    /// <summary>
    /// Encode-only request with the same layout as GattmAttGetPermissionReq: a single UInt16 handle
    /// at the start of the block.
    /// </summary>
    public class GattmAttGetValueReq : IEncodable
    {
        public GattmAttGetValueReq(ushort handle)
        {
            Handle = handle;
        }

        public DataBlock Encode()
        {
            // The block is empty when the alignment loop runs, so Handle is written at position 0.
            var data = new DataBlock();
            
            while (data.Count % 2 != 0) data.Add((byte)0);
            
            data.Add(Handle);
            return data;
        }


        private UInt16 handle;
        public UInt16 Handle
        {
            get
            {
                return handle;
            }
            private set
            {
                handle = value;
            }
        }
    }
}
