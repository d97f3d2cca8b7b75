/*
 * Builds and parses the little-endian, zero-padded byte layouts of GATT client messages that pass
 * between this library and the stack. Outgoing types implement IEncodable. Their Encode appends
 * each field to a DataBlock, first adding zero bytes until the count is a multiple of that field's
 * alignment. Containers pad to a nested type's static Alignment before appending that type's own
 * encoding. Incoming types take a byte array and a ref offset, round the offset up to each field's
 * alignment, read the field, and move the offset past it, so a caller can decode several
 * structures in turn from one buffer. GattcReadReq and GattcSdpAttInfo each wrap one of several
 * alternative structures: a constructor picks the variant when building, and each variant is tried
 * in turn when parsing.
 */
using System;
using System.Collections.Generic;

namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    /// <summary>
    /// Structure that must be passed as request to GATTC_EXECUTE_WRITE_CMD command
    /// </summary>
    public class GattcExecuteWriteCmd : IEncodable
    {
        /// <summary>
        /// specifies the operation to perform:
        ///  - GATTC_READ
        ///  - GATTC_WRITE
        ///  - GATTC_EVENT
        ///  - GATTC_EVENT_REQ
        ///  - GATTC_INDICATE
        ///  - GATTC_WRITE_NO_RESPONSE
        ///  - GATTC_WRITE_SIGNED
        /// 
        /// </summary>
        public GattcOperation Operation { get; private set; }

        /// <summary>
        /// Stored as a raw byte even though it carries a boolean; Encode writes it unchanged as the
        /// second byte of the message.
        /// </summary>
        public byte Execute { get; private set; } // bool

        public ushort SeqNum { get; private set; }

        public GattcExecuteWriteCmd(GattcOperation operation, byte execute, ushort seqNum)
        {
            this.Operation = operation;
            this.Execute = execute;
            this.SeqNum = seqNum;
        }

        /// <summary>
        /// Operation goes at byte 0 and Execute at byte 1. The two single bytes already make the
        /// count 2, so the even-alignment loop adds nothing and SeqNum starts at byte 2.
        /// </summary>
        public DataBlock Encode()
        {
            DataBlock bytes = new DataBlock();

            // The enum is narrowed to one byte, so only its low eight bits reach the wire.
            bytes.Add((byte)Operation);
            while (bytes.Count % 1 != 0) { bytes.Add((byte)0x0); }

            bytes.Add(Execute);
            while (bytes.Count % 2 != 0) { bytes.Add((byte)0x0); }

            bytes.Add(SeqNum);

            return bytes;
        }

    }

    /// <summary>
    /// Indication message for MTU changed event
    /// </summary>
    public class GattcMtuChangedInd
    {
        public ushort Mtu { get; private set; }
        public ushort SeqNum { get; private set; }

        /// <summary>
        /// Reads two 16-bit little-endian fields and rounds offset up to even before each. For
        /// example, starting at 3, Mtu is read from bytes 4–5, SeqNum from 6–7, and offset returns
        /// as 8.
        /// </summary>
        public GattcMtuChangedInd(byte[] data, ref int offset)
        {
            // ((offset + 1) / 2) * 2 rounds up to the next even number: 5 becomes 6, while 4 stays
            // 4.
            offset = ((offset + 1) / 2) * 2; // align to 2 bytes
            this.Mtu = Utility.ReadUInt16LittleEndian(data, offset); offset += 2;
            offset = ((offset + 1) / 2) * 2; // align to 2 bytes
            this.SeqNum = Utility.ReadUInt16LittleEndian(data, offset); offset += 2;
        }
    }

    /// <summary>
    /// Structure that must be passed as parameter of GATTC_READ_BY_UUID_REQ
    /// Use following alignment: 
    /// - 4
    /// </summary>
    public class GattcReadByUuid : IEncodable
    {
        /// <summary>
        /// The nested Max calls over the constants reduce to 2, so this is the larger of 2 and
        /// ByteArray.Alignment. Encode's trailing padding uses it, and so can a container that
        /// embeds this structure.
        /// </summary>
        public static int Alignment
        { get { return Math.Max(Math.Max(Math.Max(Math.Max(1, 2), 2), 1), ByteArray.Alignment); } }

        /// <summary>
        /// Range of handles to be checked (0x0001 to 0xFFFF)
        /// </summary>
        public ushort StartHdl { get; private set; }
        public ushort EndHdl { get; private set; }

        public byte UuidLen { get; private set; }
        public ByteArray Uuid { get; private set; }

        /// <summary>
        /// UuidLen is stored as given; nothing here compares it with the contents of Uuid.
        /// </summary>
        public GattcReadByUuid(ushort startHdl, ushort endHdl, byte uuidLen, ByteArray uuid)
        {
            this.StartHdl = startHdl;
            this.EndHdl = endHdl;
            this.UuidLen = uuidLen;
            this.Uuid = uuid;
        }

        /// <summary>
        /// Mirrors Encode. It reads two even-aligned 16-bit handles, then the one-byte UuidLen,
        /// whose post-increment moves offset past it. It then jumps to the next multiple of
        /// ByteArray.Alignment before the ByteArray decodes itself and moves offset further.
        /// </summary>
        public GattcReadByUuid(byte[] data, ref int offset)
        {
            offset = ((offset + 1) / 2) * 2; // align to 2 bytes
            this.StartHdl = Utility.ReadUInt16LittleEndian(data, offset); offset += 2;
            offset = ((offset + 1) / 2) * 2; // align to 2 bytes
            this.EndHdl = Utility.ReadUInt16LittleEndian(data, offset); offset += 2;
            this.UuidLen = Utility.ReadUInt8(data, offset++);
            // General round-up: adding Alignment - 1 and then dividing with integers moves offset
            // to the next multiple. With an alignment of 4, offset 5 becomes 8 and offset 8 stays
            // 8.
            offset = ((offset + ByteArray.Alignment - 1) / ByteArray.Alignment) * ByteArray.Alignment; // align to 4 bytes
            this.Uuid = new ByteArray(data, ref offset);
        }

        /// <summary>
        /// From an empty block, StartHdl and EndHdl need no padding and UuidLen follows them
        /// directly. Zero bytes then fill up to a multiple of ByteArray.Alignment before the
        /// ByteArray's own encoding is appended.
        /// </summary>
        public DataBlock Encode()
        {
            DataBlock bytes = new DataBlock();

            while (bytes.Count % 2 != 0) { bytes.Add((byte)0x0); }
            bytes.Add(StartHdl);
            while (bytes.Count % 2 != 0) { bytes.Add((byte)0x0); }
            bytes.Add(EndHdl);
            while (bytes.Count % 1 != 0) { bytes.Add((byte)0x0); }
            bytes.Add(UuidLen);

            while (bytes.Count % ByteArray.Alignment != 0) { bytes.Add((byte)0x0); }
            bytes.Add(Uuid.Encode());

            // Trailing padding makes the whole encoding a multiple of Alignment, so whatever a
            // containing message appends next starts on that boundary.
            while (bytes.Count % Alignment != 0) { bytes.Add((byte)0x0); }

            return bytes;
        }

    }

    /// <summary>
    /// Confirm message used for all Read responses messages sent by profiles
    /// </summary>
    public class GattcReadCfm : IEncodable
    {
        public ushort Handle { get; private set; }
        public ushort Length { get; private set; }
        public HostStackErrorCode Status { get; private set; }
        public ByteArray Value { get; private set; }

        public GattcReadCfm(ushort handle, ushort length, HostStackErrorCode status, ByteArray value)
        {
            this.Handle = handle;
            this.Length = length;
            this.Status = status;
            this.Value = value;
        }

        /// <summary>
        /// Handle and Length are even-aligned 16-bit fields, and the one-byte Status follows them
        /// directly. Padding to ByteArray.Alignment then separates Status from the Value encoding.
        /// </summary>
        public DataBlock Encode()
        {
            DataBlock bytes = new DataBlock();

            while (bytes.Count % 2 != 0) { bytes.Add((byte)0x0); }
            bytes.Add(Handle);
            while (bytes.Count % 2 != 0) { bytes.Add((byte)0x0); }
            bytes.Add(Length);
            // Status is cast to a byte, so only the low eight bits of the error code are written.
            bytes.Add((byte)Status);

            while (bytes.Count % ByteArray.Alignment != 0) { bytes.Add((byte)0x0); }
            bytes.Add(Value.Encode());

            return bytes;
        }

    }

    /// <summary>
    /// Structure that must be passed as request to GATTC_READ_CMD command
    /// Use following alignment: 
    /// - GattcReadReq.Alignment
    /// </summary>
    public class GattcReadCmd : IEncodable
    {
        /// <summary>
        /// Command code
        /// </summary>
        public GattcOperation Operation { get; private set; }

        /// <summary>
        /// Number of attributes to read
        /// </summary>
        public Byte Nb { get; private set; }

        /// <summary>
        /// Requested operation sequence number
        /// </summary>
        public ushort SeqNum { get; private set; }

        /// <summary>
        /// Read request
        /// </summary>
        public GattcReadReq Req { get; private set; }

        public GattcReadCmd(GattcOperation operation, byte nb, ushort seqNum, GattcReadReq req)
        {
            this.Operation = operation;
            this.Nb = nb;
            this.SeqNum = seqNum;
            this.Req = req;
        }

        /// <summary>
        /// Operation and Nb take bytes 0 and 1, and SeqNum starts at byte 2 without padding. Zero
        /// bytes up to GattcReadReq.Alignment then separate this header from the encoding of the
        /// selected read request.
        /// </summary>
        public DataBlock Encode()
        {
            DataBlock bytes = new DataBlock();

            bytes.Add((byte)Operation);
            while (bytes.Count % 1 != 0) { bytes.Add((byte)0x0); }
            bytes.Add(Nb);
            while (bytes.Count % 2 != 0) { bytes.Add((byte)0x0); }
            bytes.Add(SeqNum);
            while (bytes.Count % GattcReadReq.Alignment != 0) { bytes.Add((byte)0x0); }
            bytes.Add(Req.Encode());

            return bytes;
        }

    }

    /// <summary>
    /// Indication message for Read responses sent by the peer if no error occurs
    /// </summary>
    public class GattcReadInd
    {
        public ushort Handle { get; private set; }
        public ushort Offset { get; private set; }
        public ushort Length { get; private set; }
        public ByteArray Value { get; private set; }

        /// <summary>
        /// Three 16-bit fields are read, each at an even offset. Offset is then rounded up to
        /// ByteArray.Alignment, and the ByteArray decodes the value and moves offset past it.
        /// </summary>
        public GattcReadInd(byte[] data, ref int offset)
        {
            offset = ((offset + 1) / 2) * 2; // align to 2 bytes
            this.Handle = Utility.ReadUInt16LittleEndian(data, offset); offset += 2;
            offset = ((offset + 1) / 2) * 2; // align to 2 bytes
            this.Offset = Utility.ReadUInt16LittleEndian(data, offset); offset += 2;
            offset = ((offset + 1) / 2) * 2; // align to 2 bytes
            this.Length = Utility.ReadUInt16LittleEndian(data, offset); offset += 2;
            offset = ((offset + ByteArray.Alignment - 1) / ByteArray.Alignment) * ByteArray.Alignment; // align to 4 bytes
            this.Value = new ByteArray(data, ref offset);
        }
    }

    /// <summary>
    /// Structure that must be passed as parameter of GATTC_READ_MULTIPLE_ARRAY
    /// Use following alignment: 
    /// - 2
    ///
    /// </summary>
    public class GattcReadMultiple : IEncodable
    {
        /// <summary>
        /// The constant Max calls evaluate to 2, the alignment of its two 16-bit fields.
        /// </summary>
        public static int Alignment
        { get { return Math.Max(Math.Max(1, 2), 2); } }

        public ushort Handle { get; private set; }
        public ushort Len { get; private set; }

        public GattcReadMultiple(ushort handle, ushort len)
        {
            this.Handle = handle;
            this.Len = len;
        }

        public GattcReadMultiple(byte[] data, ref int offset)
        {
            offset = ((offset + 1) / 2) * 2; // align to 2 bytes
            this.Handle = Utility.ReadUInt16LittleEndian(data, offset); offset += 2;
            offset = ((offset + 1) / 2) * 2; // align to 2 bytes
            this.Len = Utility.ReadUInt16LittleEndian(data, offset); offset += 2;
        }

        /// <summary>
        /// Both fields are 16 bits wide, so from an empty block Handle and Len follow each other
        /// with no inner padding. The trailing loop then finds the count already even.
        /// </summary>
        public DataBlock Encode()
        {
            DataBlock bytes = new DataBlock();

            while (bytes.Count % 2 != 0) { bytes.Add((byte)0x0); }
            bytes.Add(Handle);
            while (bytes.Count % 2 != 0) { bytes.Add((byte)0x0); }
            bytes.Add(Len);

            while (bytes.Count % Alignment != 0) { bytes.Add((byte)0x0); }

            return bytes;
        }

    }

    /// <summary>
    /// Wraps a run of GattcReadMultiple entries that has no count or length prefix of its own on
    /// the wire.
    /// </summary>
    public class GattcReadMultipleArray : IEncodable
    {
        /// <summary>
        /// 0 means the following elements are not an array but a single element (array length == 1 but not inside an array)
        /// </summary>
        public static readonly int ArrayLength;
        /// <summary>
        /// Matches the element alignment, so a container pads to 2 before embedding the array.
        /// </summary>
        public static int Alignment
        { get { return GattcReadMultiple.Alignment; } }

        public GattcReadMultiple[] ArrayInst { get; private set; }

        public GattcReadMultipleArray(GattcReadMultiple[] data)
        {
            this.ArrayInst = data;
        }

        /// <summary>
        /// Decodes elements back to back, sharing the caller's offset, until building an element
        /// throws. The number of entries is found only by that failure, not from a stored count.
        /// </summary>
        public GattcReadMultipleArray(byte[] data, ref int offset)
        {
            // Rounds offset up to the element alignment before the first element is read.
            offset = ((offset + GattcReadMultiple.Alignment - 1) / GattcReadMultiple.Alignment) * GattcReadMultiple.Alignment; // align to 2 bytes
            var array = new List<GattcReadMultiple>();
            try
            {
                // This loop has no exit condition; an exception from the element constructor is
                // the only way out of it.
                while (true)
                {
                    array.Add(new GattcReadMultiple(data, ref offset));
                }
            }
            catch
            {
                // With no complete element, the original exception is rethrown and construction
                // fails. With at least one element, the exception is swallowed and the elements
                // read so far are kept.
                if (array.Count == 0)
                    throw;
            }
            finally
            {
                // Runs on both the normal and the exception path, copying the parsed elements into
                // ArrayInst in order. ArrayInst is left unset only when the rethrow above has
                // already ended construction.
                if (array.Count > 0)
                {
                    this.ArrayInst = new GattcReadMultiple[array.Count];
                    for (int i = 0; i < array.Count; i++)
                        this.ArrayInst[i] = array[i];
                }
            }
        }

        /// <summary>
        /// Concatenates the element encodings with no padding between them, since each element's
        /// Encode already ends on its 2-byte boundary. A null ArrayInst makes the foreach throw.
        /// </summary>
        public DataBlock Encode()
        {
            DataBlock bytes = new DataBlock();
            foreach (var element in ArrayInst)
            {
                bytes.Add(element.Encode());
            }
            return bytes;
        }

    }

    /// <summary>
    /// Structure that must be passed as parameter of GATTC_READ_REQ
    /// 
    /// </summary>
    public class GattcReadReq : IEncodable
    {
        /// <summary>
        /// Fixed at 2; GattcReadCmd pads its header to this value before appending the request.
        /// </summary>
        public static int Alignment
        { get { return 2; } }

        /// <summary>
        /// choice between simple read or multi reads
        /// If multi reads are performed, multiple contains the array of elements
        /// to read.
        /// </summary>
        private enum ReadType
        {
            Simple, ByUuid, Multiple
        }
        /// <summary>
        /// Assigned only by the typed constructors; Encode switches on it to decide which member to
        /// write.
        /// </summary>
        private ReadType Selection;

        // Simple read type
        public GattcReadSimple Simple { get; private set; }

        // Multiple read while knowing UUIDs
        public GattcReadByUuid ByUuid { get; private set; }

        // Multiple read while knowing the handles
        public GattcReadMultipleArray Multiple { get; private set; }

        /// <summary>
        /// Each typed constructor records its variant in Selection and sets the other two members
        /// to null, so exactly one member is populated.
        /// </summary>
        public GattcReadReq(GattcReadSimple simple)
        {
            Selection = ReadType.Simple;
            Simple = simple;
            ByUuid = null;
            Multiple = null;
        }

        public GattcReadReq(GattcReadByUuid byUuid)
        {
            Selection = ReadType.ByUuid;
            ByUuid = byUuid;
            Simple = null;
            Multiple = null;
        }

        public GattcReadReq(GattcReadMultipleArray multiple)
        {
            Selection = ReadType.Multiple;
            Multiple = multiple;
            Simple = null;
            ByUuid = null;
        }

        /// <summary>
        /// result may be simple, byUuid or multiple
        /// </summary>
        /// <param name="data"></param>
        /// <param name="offset">!!! in/out parameter!!!</param>
        public GattcReadReq(byte[] data, ref int offset)
        {
            // Each variant is parsed from its own copy of offset, so this constructor never moves
            // the caller's offset. Every variant that decodes without throwing is kept, and a
            // variant that fails stays null. Selection is not assigned here and keeps its default
            // value, Simple, which is the branch Encode would take.
            try
            {
                int _offset = offset;
                Simple = new GattcReadSimple(data, ref _offset);
            }
            catch
            {
            }

            try
            {
                int _offset = offset;
                ByUuid = new GattcReadByUuid(data, ref _offset);
            }
            catch
            {
            }

            try
            {
                int _offset = offset;
                Multiple = new GattcReadMultipleArray(data, ref _offset);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Writes only the member named by Selection, so the result is that member's own encoding.
        /// A null member in the chosen branch makes the call throw.
        /// </summary>
        public DataBlock Encode()
        {
            DataBlock bytes = new DataBlock();
            DataBlock data = new DataBlock();
            switch (Selection)
            {
                case ReadType.Simple:
                    data = Simple.Encode();
                    break;
                case ReadType.ByUuid:
                    data = ByUuid.Encode();
                    break;
                case ReadType.Multiple:
                    data = Multiple.Encode();
                    break;
            }
            bytes.Add(data);
            for (int i = data.Count; i < 0; i++)
            {
                bytes.Add((byte)0x0);
            }

            return bytes;
        }

    }

    /// <summary>
    /// Read request indication
    /// </summary>
    public class GattcReadReqInd
    {
        public ushort Handle { get; private set; }

        /// <summary>
        /// Rounds offset up to even, reads one 16-bit little-endian handle, and leaves offset just
        /// past it.
        /// </summary>
        public GattcReadReqInd(byte[] data, ref int offset)
        {
            offset = ((offset + 1) / 2) * 2; // align to 2 bytes
            this.Handle = Utility.ReadUInt16LittleEndian(data, offset); offset += 2;
        }
    }

    /// <summary>
    /// Structure that must be passed as parameter of GATTC_READ_SIMPLE_REQ
    /// Use following alignment: 
    /// - 2
    /// </summary>
    public class GattcReadSimple : IEncodable
    {
        /// <summary>
        /// The constant Max calls evaluate to 2, the alignment of its three 16-bit fields.
        /// </summary>
        public static int Alignment
        { get { return Math.Max(Math.Max(Math.Max(1, 2), 2), 2); } }

        public ushort Handle { get; private set; }
        public ushort Offset { get; private set; }
        public ushort Length { get; private set; }

        public GattcReadSimple(ushort handle, ushort offset, ushort length)
        {
            this.Handle = handle;
            this.Offset = offset;
            this.Length = length;
        }

        /// <summary>
        /// Reads three 16-bit fields back to back. From an even start no bytes are skipped:
        /// starting at 10, the fields come from 10, 12 and 14, and offset ends at 16.
        /// </summary>
        public GattcReadSimple(byte[] data, ref int offset)
        {
            offset = ((offset + 1) / 2) * 2; // align to 2 bytes
            this.Handle = Utility.ReadUInt16LittleEndian(data, offset); offset += 2;
            offset = ((offset + 1) / 2) * 2; // align to 2 bytes
            this.Offset = Utility.ReadUInt16LittleEndian(data, offset); offset += 2;
            offset = ((offset + 1) / 2) * 2; // align to 2 bytes
            this.Length = Utility.ReadUInt16LittleEndian(data, offset); offset += 2;
        }

        /// <summary>
        /// From an empty block the three 16-bit fields need no padding and the count stays even.
        /// Neither the inner loops nor the trailing loop adds bytes.
        /// </summary>
        public DataBlock Encode()
        {
            DataBlock bytes = new DataBlock();

            while (bytes.Count % 2 != 0) { bytes.Add((byte)0x0); }
            bytes.Add(Handle);
            while (bytes.Count % 2 != 0) { bytes.Add((byte)0x0); }
            bytes.Add(Offset);
            while (bytes.Count % 2 != 0) { bytes.Add((byte)0x0); }
            bytes.Add(Length);

            while (bytes.Count % Alignment != 0) { bytes.Add((byte)0x0); }

            return bytes;
        }
    }

    /// <summary>
    /// Structure that must be passed as request to GATTC_REGISTER_PEER_EVT_CMD command
    /// </summary>
    public class GattcRegToPeerEvtCmd : IEncodable
    {
        /// <summary>
        /// specifies the operation to perform:
        ///  - GATTC_REGISTER
        ///   or
        ///  - GATTC_UNREGISTER
        ///
        /// </summary>
        public GattcOperation Operation { get; private set; }

        public ushort SeqNum { get; private set; }
        public ushort StartHdl { get; private set; }
        public ushort EndHdl { get; private set; }

        public GattcRegToPeerEvtCmd(GattcOperation operation, ushort seqNum, ushort startHdl, ushort endHdl)
        {
            this.Operation = operation;
            this.SeqNum = seqNum;
            this.StartHdl = startHdl;
            this.EndHdl = endHdl;
        }

        /// <summary>
        /// Operation takes byte 0, and one zero byte fills byte 1 so that SeqNum starts on an even
        /// count. StartHdl and EndHdl then follow as 16-bit values.
        /// </summary>
        public DataBlock Encode()
        {
            DataBlock bytes = new DataBlock();

            bytes.Add((byte)Operation);
            while (bytes.Count % 2 != 0) { bytes.Add((byte)0x0); }

            bytes.Add(SeqNum);
            while (bytes.Count % 2 != 0) { bytes.Add((byte)0x0); }

            bytes.Add(StartHdl);
            while (bytes.Count % 2 != 0) { bytes.Add((byte)0x0); }

            bytes.Add(EndHdl);

            return bytes;
        }

    }

    /// <summary>
    /// Generic attribute information from SDP
    /// </summary>
    public class GattcSdpAtt : IEncodable
    {
        /// <summary>
        /// Reduces to VariableLengthUuid.Alignment whenever that value is at least 1, so the whole
        /// attribute is rounded to the UUID's alignment.
        /// </summary>
        public static int Alignment
        { get { return Math.Max(Math.Max(1, 1), VariableLengthUuid.Alignment); } }

        public GattcSdpAttType AttType { get; private set; }
        public byte UuidLen { get; private set; }

        public VariableLengthUuid Uuid { get; private set; }

        public GattcSdpAtt(GattcSdpAttType attType, byte uuidLen, VariableLengthUuid uuid)
        {
            this.AttType = attType;
            this.UuidLen = uuidLen;
            this.Uuid = uuid;
        }

        /// <summary>
        /// AttType and UuidLen are consecutive bytes read with no leading alignment. Offset is then
        /// rounded up to VariableLengthUuid.Alignment, and the UUID decodes itself and moves offset
        /// further.
        /// </summary>
        public GattcSdpAtt(byte[] data, ref int offset)
        {
            // The byte is cast straight to the enum, so a value with no named member is kept as it
            // is, not rejected.
            this.AttType = (GattcSdpAttType)Utility.ReadUInt8(data, offset++);
            this.UuidLen = Utility.ReadUInt8(data, offset++);
            offset = ((offset + VariableLengthUuid.Alignment - 1) / VariableLengthUuid.Alignment) * VariableLengthUuid.Alignment; // align to 8 bytes
            this.Uuid = new VariableLengthUuid(data, ref offset);
        }

        /// <summary>
        /// Mirrors the decoder: two single bytes, padding to the UUID's alignment, the UUID's
        /// encoding, then trailing padding to Alignment so a containing message stays aligned.
        /// </summary>
        public DataBlock Encode()
        {
            DataBlock bytes = new DataBlock();

            bytes.Add((byte)AttType);
            while (bytes.Count % 1 != 0) { bytes.Add((byte)0x0); }
            bytes.Add(UuidLen);
            while (bytes.Count % VariableLengthUuid.Alignment != 0) { bytes.Add((byte)0x0); }
            bytes.Add(Uuid.Encode());

            while (bytes.Count % Alignment != 0) { bytes.Add((byte)0x0); }

            return bytes;
        }

    }


    /// <summary>
    /// Attribute character information from SDP
    /// </summary>
    public class GattcSdpAttChar : IEncodable
    {
        /// <summary>
        /// The constant Max calls evaluate to 2, set by the 16-bit Handle.
        /// </summary>
        public static int Alignment
        { get { return Math.Max(Math.Max(1, 1), 2); } }

        public GattcSdpAttType AttType { get; private set; }

        public byte Prop { get; private set; }

        public ushort Handle { get; private set; }

        public GattcSdpAttChar(GattcSdpAttType attType, byte prop, ushort handle)
        {
            this.AttType = attType;
            this.Prop = prop;
            this.Handle = handle;
        }

        /// <summary>
        /// Example starting at 6: AttType is read at 6 and Prop at 7. Offset 8 is already even, so
        /// Handle comes from 8–9 and offset ends at 10.
        /// </summary>
        public GattcSdpAttChar(byte[] data, ref int offset)
        {
            this.AttType = (GattcSdpAttType)Utility.ReadUInt8(data, offset++);
            this.Prop = Utility.ReadUInt8(data, offset++);
            offset = ((offset + 1) / 2) * 2; // align to 2 bytes
            this.Handle = Utility.ReadUInt16LittleEndian(data, offset);
            offset += 2;
        }

        /// <summary>
        /// AttType and Prop already make the count even, so Handle lands at byte 2 with no padding.
        /// The trailing loop then has nothing to add.
        /// </summary>
        public DataBlock Encode()
        {
            DataBlock bytes = new DataBlock();

            bytes.Add((byte)AttType);
            while (bytes.Count % 1 != 0) { bytes.Add((byte)0x0); }

            bytes.Add(Prop);
            while (bytes.Count % 2 != 0) { bytes.Add((byte)0x0); }

            bytes.Add(Handle);

            while (bytes.Count % Alignment != 0) { bytes.Add((byte)0x0); }

            return bytes;
        }

    }

    /// <summary>
    /// Attribute information from SDP (service, include, attribute or characteristic)
    /// </summary>
    public class GattcSdpAttInfo : IEncodable
    {
        /// <summary>
        /// Fixed at 2, the alignment a container uses before embedding this structure.
        /// </summary>
        public static int Alignment
        { get { return 2; } }

        /// <summary>
        /// choice between type attribute valid values for this field are: GATTC_SDP_INC_SVC, 
        /// GATTC_SDP_ATT_SVC, GATTC_SDP_ATT_CHAR or GATTC_SDP_ATT
        /// </summary>
        private enum AttInfoType
        {
            Type, Char, IncSvc, Att
        }
        /// <summary>
        /// Assigned only by the typed constructors; Encode switches on it to pick which variant to
        /// write.
        /// </summary>
        private AttInfoType Selection;

        // type att information
        public byte AttType { get; private set; }

        // characteristic attribute information
        public GattcSdpAttChar AttChar { get; private set; }

        // included service
        public GattcSdpIncludeSvc IncSvc { get; private set; }

        // attribute information
        public GattcSdpAtt Att { get; private set; }

        /// <summary>
        /// The Type variant carries only a raw type byte, and Encode writes it as a single byte.
        /// </summary>
        public GattcSdpAttInfo(byte attType)
        {
            Selection = AttInfoType.Type;
            AttType = attType;
            AttChar = null;
            IncSvc = null;
            Att = null;
        }

        /// <summary>
        /// Each typed constructor sets Selection and clears the other members. AttType is a byte
        /// and cannot be null, so it is reset to 0 instead.
        /// </summary>
        public GattcSdpAttInfo(GattcSdpAttChar attChar)
        {
            Selection = AttInfoType.Char;
            AttChar = attChar;
            AttType = 0;
            IncSvc = null;
            Att = null;
        }

        public GattcSdpAttInfo(GattcSdpIncludeSvc incSvc)
        {
            Selection = AttInfoType.IncSvc;
            IncSvc = incSvc;
            AttType = 0;
            AttChar = null;
            Att = null;
        }

        public GattcSdpAttInfo(GattcSdpAtt att)
        {
            Selection = AttInfoType.Att;
            Att = att;
            AttType = 0;
            AttChar = null;
            IncSvc = null;
        }

        /// <summary>
        /// result may be type, char, includeService or att
        /// </summary>
        /// <param name="data"></param>
        /// <param name="offset">!!! in/out parameter!!!</param>
        public GattcSdpAttInfo(byte[] data, ref int offset)
        {
            // AttType is read at offset without moving it. Each structured variant below is then
            // parsed from its own copy, so this constructor never moves offset. Every read that
            // succeeds is kept, so several members can be filled from the same bytes.
            try
            {
                AttType = Utility.ReadUInt8(data, offset);
            }
            catch
            {
            }

            try
            {
                int _offset = offset;
                AttChar = new GattcSdpAttChar(data, ref _offset);
            }
            catch
            {
            }

            try
            {
                int _offset = offset;
                IncSvc = new GattcSdpIncludeSvc(data, ref _offset);
            }
            catch
            {
            }

            try
            {
                int _offset = offset;
                Att = new GattcSdpAtt(data, ref _offset);
            }
            catch
            {
            }

        }

        /// <summary>
        /// Writes only the variant chosen by Selection: the Type case appends the single AttType
        /// byte, and the others append their full encodings, trailing padding included.
        /// </summary>
        public DataBlock Encode()
        {
            DataBlock bytes = new DataBlock();
            DataBlock data = new DataBlock();

            switch (Selection)
            {
                case AttInfoType.Type:
                    data.Add(AttType);
                    break;
                case AttInfoType.Char:
                    data = AttChar.Encode();
                    break;
                case AttInfoType.IncSvc:
                    data = IncSvc.Encode();
                    break;
                case AttInfoType.Att:
                    data = Att.Encode();
                    break;
            }
            bytes.Add(data);
            for (int i = data.Count; i < 0; i++)
            {
                bytes.Add((byte)0x0);
            }

            return bytes;
        }

    }
}
