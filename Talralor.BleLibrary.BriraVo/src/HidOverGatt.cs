namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    using System;

    /// <summary>
    /// Report indication
    /// </summary>
    public class HogprhReportInd
    {
        /// <summary>
        /// HID instance index [0:6]
        /// </summary>
        public byte HidIdx { get; private set; }
        
        /// <summary>
        /// Report index [0:254]
        /// </summary>
        public byte ReportIdx { get; private set; }
        
        /// <summary>
        /// Report data
        /// </summary>
        public HogprhReport Report { get; private set; }
        
        /// <summary>
        /// Creates a new instance of the <see cref="HogprhReportInd"/> class.
        /// </summary>
        /// <param name="data">Data to decode.</param>
        /// <param name="offset">Array offset on which the decoding will start.</param>
        public HogprhReportInd(byte[] data, ref int offset)
        {
            // Each field is read at the current offset and advances it by one, so HidIdx and
            // ReportIdx sit at consecutive bytes with no padding between them.
            this.HidIdx = Utility.ReadUInt8(data, offset++);
            this.ReportIdx = Utility.ReadUInt8(data, offset++);
            // Rounds the offset up to the next multiple of the report's alignment before decoding
            // it; with alignment 2 and offset 3 this gives ((3 + 1) / 2) * 2 = 4, skipping one pad
            // byte.
            offset = ((offset + HogprhReport.Alignment - 1) / HogprhReport.Alignment) * 
	            	HogprhReport.Alignment;
            // The nested decoder advances offset past the report, so the caller's offset ends
            // after the whole indication.
            this.Report = new HogprhReport(data, ref offset);
        }
    }

    /// <summary>
    /// Report Map
    /// </summary>
    public class HogprhReportMap : IEncodable
    {
        /// <summary>
        /// Attribute length
        /// </summary>
        public ushort Length { get; private set; }
        
        /// <summary>
        /// Attribute Value
        /// </summary>
        public ByteArray Value { get; private set; }
        
        /// <summary>
        /// Alignment
        /// </summary>
        public static int Alignment
        {
	        get
	        {
	            // The structure must align to its widest member: 2 for the ushort Length, or
	            // ByteArray's alignment if that is larger.
	            return Math.Max(Math.Max(1, 2), ByteArray.Alignment);
	        }
        }

        /// <summary>
        /// Creates a new instance of the <see cref="HogprhReportMap"/> class.
        /// </summary>
        /// <param name="length">Used to initialize <see cref="P:Length"/>.</param>
        /// <param name="value">Used to initialize <see cref="P:Value"/>.</param>
        public HogprhReportMap(ushort length, ByteArray value)
        {
            this.Length = length;
            this.Value = value;
        }
        
        /// <summary>
        /// Creates a new instance of the <see cref="HogprhReportMap"/> class.
        /// </summary>
        /// <param name="data">Data to decode.</param>
        /// <param name="offset">Array offset on which the decoding will start.</param>
        public HogprhReportMap(byte[] data, ref int offset)
        {
            // Length is a 16-bit field, so the offset is rounded up to even first; an odd offset
            // such as 5 becomes 6.
            offset = ((offset + 1) / 2) * 2;
            this.Length = Utility.ReadUInt16LittleEndian(data, offset);
            offset = offset + 2;
            // The value starts on ByteArray's alignment boundary, which may leave pad bytes after
            // Length.
            offset = ((offset + ByteArray.Alignment - 1) / ByteArray.Alignment) * 
	            	ByteArray.Alignment;
            this.Value = new ByteArray(data, ref offset);
        }
        
        /// <summary>
        /// Encodes the current object to a byte array.
        /// </summary>
        /// <returns>DataBlock containing the encoded current object.</returns>
        public DataBlock Encode()
        {
	        DataBlock data = new DataBlock();
            // Pads to a 2-byte boundary for Length; the block starts empty, so this loop adds
            // nothing on its own and only keeps the pattern that the decoder mirrors.
            while((data.Count % 2) != 0)
            {
                data.Add((byte)0);
            }
            
            data.Add(this.Length);
            // Mirrors the padding the decoder skips before Value; encoder and decoder must apply
            // the same rounding or the fields shift.
            while((data.Count % ByteArray.Alignment) != 0)
            {
                data.Add((byte)0);
            }
            
            data.Add(this.Value.Encode());
            // Trailing padding makes the total size a multiple of the structure's alignment, so an
            // element that follows in an enclosing block starts aligned.
            while((data.Count % HogprhReportMap.Alignment) != 0)
            {
                data.Add((byte)0);
            }
            
	        return data;
        }
    }

    /// <summary>
    /// Report Map Reference
    /// </summary>
    public class HogprhReportMapRef : IEncodable
    {
        /// <summary>
        /// Length of UUID
        /// </summary>
        public byte UuidLen { get; private set; }
        
        /// <summary>
        /// UUID of characteristic reporting information
        /// </summary>
        public ByteArray Uuid { get; private set; }
        
        /// <summary>
        /// Alignment
        /// </summary>
        public static int Alignment
        {
	        get
	        {
	            // Only the byte length and the ByteArray member count, so the alignment is
	            // whatever ByteArray requires, never less than 1.
	            return Math.Max(Math.Max(1, 1), ByteArray.Alignment);
	        }
        }

        /// <summary>
        /// Creates a new instance of the <see cref="HogprhReportMapRef"/> class.
        /// </summary>
        /// <param name="uuidLen">Used to initialize <see cref="P:UuidLen"/>.</param>
        /// <param name="uuid">Used to initialize <see cref="P:Uuid"/>.</param>
        public HogprhReportMapRef(byte uuidLen, ByteArray uuid)
        {
            this.UuidLen = uuidLen;
            this.Uuid = uuid;
        }
        
        /// <summary>
        /// Creates a new instance of the <see cref="HogprhReportMapRef"/> class.
        /// </summary>
        /// <param name="data">Data to decode.</param>
        /// <param name="offset">Array offset on which the decoding will start.</param>
        public HogprhReportMapRef(byte[] data, ref int offset)
        {
            this.UuidLen = Utility.ReadUInt8(data, offset++);
            // One byte of UuidLen is followed by padding up to ByteArray's alignment before the
            // UUID itself.
            offset = ((offset + ByteArray.Alignment - 1) / ByteArray.Alignment) * 
	            	ByteArray.Alignment;
            this.Uuid = new ByteArray(data, ref offset);
        }
        
        /// <summary>
        /// Encodes the current object to a byte array.
        /// </summary>
        /// <returns>DataBlock containing the encoded current object.</returns>
        public DataBlock Encode()
        {
	        DataBlock data = new DataBlock();
            // A modulus of 1 is always 0, so this loop never adds a byte; single-byte fields need
            // no padding.
            while((data.Count % 1) != 0)
            {
                data.Add((byte)0);
            }
            
            data.Add(this.UuidLen);
            while((data.Count % ByteArray.Alignment) != 0)
            {
                data.Add((byte)0);
            }
            
            data.Add(this.Uuid.Encode());
            while((data.Count % HogprhReportMapRef.Alignment) != 0)
            {
                data.Add((byte)0);
            }
            
	        return data;
        }
    }

    /// <summary>
    /// Report Characteristic Reference
    /// </summary>
    public class HogprhReportRef : IEncodable
    {
        /// <summary>
        /// Report identifier
        /// </summary>
        public byte Id { get; private set; }
        
        /// <summary>
        /// Report type
        /// </summary>
        public byte Type { get; private set; }
        
        /// <summary>
        /// Alignment
        /// </summary>
        public static int Alignment
        {
	        get
	        {
	            // Both members are single bytes, so the structure has alignment 1 and never
	            // receives padding.
	            return Math.Max(Math.Max(1, 1), 1);
	        }
        }

        /// <summary>
        /// Creates a new instance of the <see cref="HogprhReportRef"/> class.
        /// </summary>
        /// <param name="id">Used to initialize <see cref="P:Id"/>.</param>
        /// <param name="type">Used to initialize <see cref="P:Type"/>.</param>
        public HogprhReportRef(byte id, byte type)
        {
            this.Id = id;
            this.Type = type;
        }
        
        /// <summary>
        /// Creates a new instance of the <see cref="HogprhReportRef"/> class.
        /// </summary>
        /// <param name="data">Data to decode.</param>
        /// <param name="offset">Array offset on which the decoding will start.</param>
        public HogprhReportRef(byte[] data, ref int offset)
        {
            // Id and Type are read from adjacent bytes, giving a fixed two-byte layout.
            this.Id = Utility.ReadUInt8(data, offset++);
            this.Type = Utility.ReadUInt8(data, offset++);
        }
        
        /// <summary>
        /// Encodes the current object to a byte array.
        /// </summary>
        /// <returns>DataBlock containing the encoded current object.</returns>
        public DataBlock Encode()
        {
	        DataBlock data = new DataBlock();
            while((data.Count % 1) != 0)
            {
                data.Add((byte)0);
            }
            
            data.Add(this.Id);
            while((data.Count % 1) != 0)
            {
                data.Add((byte)0);
            }
            
            data.Add(this.Type);
            while((data.Count % HogprhReportRef.Alignment) != 0)
            {
                data.Add((byte)0);
            }
            
	        return data;
        }
    }

    /// <summary>
    /// Write Request
    /// </summary>
    public class HogprhWriteReq : IEncodable
    {
        /// <summary>
        /// Parameters
        /// </summary>
        public byte Info { get; private set; }
        
        /// <summary>
        /// HID instance index [0:6]
        /// </summary>
        public byte HidIdx { get; private set; }
        
        /// <summary>
        /// Report index [0:254]
        /// </summary>
        public byte ReportIdx { get; private set; }
        
        /// <summary>
        /// Write command
        /// </summary>
        public byte WrCmd { get; private set; }
        
        /// <summary>
        /// Data
        /// </summary>
        public HogprhData Data { get; private set; }

        /// <summary>
        /// Creates a new instance of the <see cref="HogprhWriteReq"/> class.
        /// </summary>
        /// <param name="info">Used to initialize <see cref="P:Info"/>.</param>
        /// <param name="hidIdx">Used to initialize <see cref="P:HidIdx"/>.</param>
        /// <param name="reportIdx">Used to initialize <see cref="P:ReportIdx"/>.</param>
        /// <param name="wrCmd">Used to initialize <see cref="P:WrCmd"/>.</param>
        /// <param name="data">Used to initialize <see cref="P:Data"/>.</param>
        public HogprhWriteReq(byte info, byte hidIdx, byte reportIdx, byte wrCmd, HogprhData data)
        {
            this.Info = info;
            this.HidIdx = hidIdx;
            this.ReportIdx = reportIdx;
            this.WrCmd = wrCmd;
            this.Data = data;
        }
        
        /// <summary>
        /// Encodes the current object to a byte array.
        /// </summary>
        /// <returns>DataBlock containing the encoded current object.</returns>
        public DataBlock Encode()
        {
	        // Four single-byte fields come first with no padding between them, so Data follows at
	        // offset 4 plus any padding that HogprhData's alignment requires.
	        DataBlock data = new DataBlock();
            while((data.Count % 1) != 0)
            {
                data.Add((byte)0);
            }
            
            data.Add(this.Info);
            while((data.Count % 1) != 0)
            {
                data.Add((byte)0);
            }
            
            data.Add(this.HidIdx);
            while((data.Count % 1) != 0)
            {
                data.Add((byte)0);
            }
            
            data.Add(this.ReportIdx);
            while((data.Count % 1) != 0)
            {
                data.Add((byte)0);
            }
            
            data.Add(this.WrCmd);
            // With alignment 8, for example, the four header bytes are followed by 4 zero bytes;
            // with alignment 1 or 2 or 4 none are needed.
            while((data.Count % HogprhData.Alignment) != 0)
            {
                data.Add((byte)0);
            }
            
            // No trailing padding is added here, so the block ends exactly where Data's encoding
            // ends.
            data.Add(this.Data.Encode());
	        return data;
        }
    }

    /// <summary>
    /// Write Response
    /// </summary>
    public class HogprhWriteRsp
    {
        /// <summary>
        /// Status
        /// </summary>
        public byte Status { get; private set; }
        
        /// <summary>
        /// Parameters
        /// </summary>
        public byte Info { get; private set; }
        
        /// <summary>
        /// HID instance index [0:6]
        /// </summary>
        public byte HidIdx { get; private set; }
        
        /// <summary>
        /// Report index [0:254]
        /// </summary>
        public byte ReportIdx { get; private set; }
        
        /// <summary>
        /// Creates a new instance of the <see cref="HogprhWriteRsp"/> class.
        /// </summary>
        /// <param name="data">Data to decode.</param>
        /// <param name="offset">Array offset on which the decoding will start.</param>
        public HogprhWriteRsp(byte[] data, ref int offset)
        {
            // Four consecutive bytes with no padding; the offset advances by 4 in total.
            this.Status = Utility.ReadUInt8(data, offset++);
            this.Info = Utility.ReadUInt8(data, offset++);
            this.HidIdx = Utility.ReadUInt8(data, offset++);
            this.ReportIdx = Utility.ReadUInt8(data, offset++);
        }
    }
}
