namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    using System;

    /// <summary>
    /// Enable confirmation parameters of indicate characteristic
    /// </summary>
    public class HrpcCfgIndntfReq : IEncodable
    {
        /// <summary>
        /// Value
        /// </summary>
        public ushort CfgVal { get; private set; }

        /// <summary>
        /// Creates a new instance of the <see cref="HrpcCfgIndntfReq"/> class.
        /// </summary>
        /// <param name="cfgVal">Used to initialize <see cref="P:CfgVal"/>.</param>
        public HrpcCfgIndntfReq(ushort cfgVal)
        {
            this.CfgVal = cfgVal;
        }
        
        /// <summary>
        /// Encodes the current object to a byte array.
        /// </summary>
        /// <returns>DataBlock containing the encoded current object.</returns>
        public DataBlock Encode()
        {
	        DataBlock data = new DataBlock();
            // Starts empty, so no padding is added; CfgVal is then written as two bytes.
            while((data.Count % 2) != 0)
            {
                data.Add((byte)0);
            }
            
            data.Add(this.CfgVal);
	        return data;
        }
    }

    /// <summary>
    /// Enable confirmation parameters of indicate characteristic
    /// </summary>
    public class HrpcCfgIndntfRsp
    {
        /// <summary>
        /// Status
        /// </summary>
        public byte Status { get; private set; }
        
        /// <summary>
        /// Creates a new instance of the <see cref="HrpcCfgIndntfRsp"/> class.
        /// </summary>
        /// <param name="data">Data to decode.</param>
        /// <param name="offset">Array offset on which the decoding will start.</param>
        public HrpcCfgIndntfRsp(byte[] data, ref int offset)
        {
            this.Status = Utility.ReadUInt8(data, offset++);
        }
    }

    /// <summary>
    /// Enable client parameters
    /// </summary>
    public class HrpcEnableReq : IEncodable
    {
        /// <summary>
        /// Type of connection
        /// </summary>
        public byte ConType { get; private set; }
        
        /// <summary>
        /// HRS description
        /// </summary>
        public HrsContent Hrs { get; private set; }

        /// <summary>
        /// Creates a new instance of the <see cref="HrpcEnableReq"/> class.
        /// </summary>
        /// <param name="conType">Used to initialize <see cref="P:ConType"/>.</param>
        /// <param name="hrs">Used to initialize <see cref="P:Hrs"/>.</param>
        public HrpcEnableReq(byte conType, HrsContent hrs)
        {
            this.ConType = conType;
            this.Hrs = hrs;
        }
        
        /// <summary>
        /// Encodes the current object to a byte array.
        /// </summary>
        /// <returns>DataBlock containing the encoded current object.</returns>
        public DataBlock Encode()
        {
	        // ConType is one byte, so the HRS description normally begins after padding up to
	        // HrsContent's alignment, which is at least 2.
	        DataBlock data = new DataBlock();
            while((data.Count % 1) != 0)
            {
                data.Add((byte)0);
            }
            
            data.Add(this.ConType);
            while((data.Count % HrsContent.Alignment) != 0)
            {
                data.Add((byte)0);
            }
            
            data.Add(this.Hrs.Encode());
	        return data;
        }
    }

    /// <summary>
    /// Enable client confirmation
    /// </summary>
    public class HrpcEnableRsp
    {
        /// <summary>
        /// Status
        /// </summary>
        public byte Status { get; private set; }
        
        /// <summary>
        /// HRS description
        /// </summary>
        public HrsContent Hrs { get; private set; }
        
        /// <summary>
        /// Creates a new instance of the <see cref="HrpcEnableRsp"/> class.
        /// </summary>
        /// <param name="data">Data to decode.</param>
        /// <param name="offset">Array offset on which the decoding will start.</param>
        public HrpcEnableRsp(byte[] data, ref int offset)
        {
            this.Status = Utility.ReadUInt8(data, offset++);
            // Skips the pad bytes after Status; with alignment 2 and Status at offset 0, the
            // content starts at offset 2.
            offset = ((offset + HrsContent.Alignment - 1) / HrsContent.Alignment) * 
	            	HrsContent.Alignment;
            this.Hrs = new HrsContent(data, ref offset);
        }
    }

    /// <summary>
    /// Indication value of the Heart Rate Measurement characteristic
    /// </summary>
    public class HrpcHrMeasInd
    {
        /// <summary>
        /// Heart rate measurement structure
        /// </summary>
        public HrsHrMeas MeasVal { get; private set; }
        
        /// <summary>
        /// Creates a new instance of the <see cref="HrpcHrMeasInd"/> class.
        /// </summary>
        /// <param name="data">Data to decode.</param>
        /// <param name="offset">Array offset on which the decoding will start.</param>
        public HrpcHrMeasInd(byte[] data, ref int offset)
        {
            // An indication carries only the measurement, so the first step aligns the start
            // offset to HrsHrMeas's alignment.
            offset = ((offset + HrsHrMeas.Alignment - 1) / HrsHrMeas.Alignment) * 
	            	HrsHrMeas.Alignment;
            this.MeasVal = new HrsHrMeas(data, ref offset);
        }
    }

    /// <summary>
    /// Read a characteristic value
    /// </summary>
    public class HrpcRdCharReq : IEncodable
    {
        /// <summary>
        /// Characteristic code
        /// </summary>
        public byte CharCode { get; private set; }
        
        /// <summary>
        /// Creates a new instance of the <see cref="HrpcRdCharReq"/> class.
        /// </summary>
        /// <param name="charCode">Used to initialize <see cref="P:CharCode"/>.</param>
        public HrpcRdCharReq(byte charCode)
        {
            this.CharCode = charCode;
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
            
            data.Add(this.CharCode);
	        return data;
        }
    }

    /// <summary>
    /// Response to a characteristic value request
    /// </summary>
    public class HrpcRdCharRsp
    {
        /// <summary>
        /// Attribute handle
        /// </summary>
        public ushort Handle { get; private set; }
        
        /// <summary>
        /// Attribute length
        /// </summary>
        public ushort Length { get; private set; }
        
        /// <summary>
        /// Status
        /// </summary>
        public byte Status { get; private set; }
        
        /// <summary>
        /// Attribute value about a characteristic
        /// </summary>
        public ByteArray Data { get; private set; }
        
        /// <summary>
        /// Creates a new instance of the <see cref="HrpcRdCharRsp"/> class.
        /// </summary>
        /// <param name="data">Data to decode.</param>
        /// <param name="offset">Array offset on which the decoding will start.</param>
        public HrpcRdCharRsp(byte[] data, ref int offset)
        {
            // Both the handle and the length are 16-bit values aligned to even offsets; reading
            // from offset 1 would start at 2.
            offset = ((offset + 1) / 2) * 2;
            this.Handle = Utility.ReadUInt16LittleEndian(data, offset);
            offset = offset + 2;
            // Handle ends on an even offset, so this rounding changes nothing today but keeps each
            // 16-bit field aligned on its own.
            offset = ((offset + 1) / 2) * 2;
            this.Length = Utility.ReadUInt16LittleEndian(data, offset);
            offset = offset + 2;
            // Status follows Length directly; the data that follows is then aligned to ByteArray's
            // boundary, which can insert padding after Status.
            this.Status = Utility.ReadUInt8(data, offset++);
            offset = ((offset + ByteArray.Alignment - 1) / ByteArray.Alignment) * 
	            	ByteArray.Alignment;
            this.Data = new ByteArray(data, ref offset);
        }
    }

    /// <summary>
    /// Write Heart Rate Ctrl Point value
    /// </summary>
    public class HrpcWrCntlPointReq : IEncodable
    {
        /// <summary>
        /// New control point value
        /// </summary>
        public byte Val { get; private set; }
        
        /// <summary>
        /// Creates a new instance of the <see cref="HrpcWrCntlPointReq"/> class.
        /// </summary>
        /// <param name="val">Used to initialize <see cref="P:Val"/>.</param>
        public HrpcWrCntlPointReq(byte val)
        {
            this.Val = val;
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
            
            data.Add(this.Val);
	        return data;
        }
    }
    

    /// <summary>
    /// Confirm Heart Rate Ctrl Point value write
    /// </summary>
    public class HrpcWrCntlPointRsp
    {
        /// <summary>
        /// Status
        /// </summary>
        public byte Status { get; private set; }
        
        /// <summary>
        /// Creates a new instance of the <see cref="HrpcWrCntlPointRsp"/> class.
        /// </summary>
        /// <param name="data">Data to decode.</param>
        /// <param name="offset">Array offset on which the decoding will start.</param>
        public HrpcWrCntlPointRsp(byte[] data, ref int offset)
        {
            this.Status = Utility.ReadUInt8(data, offset++);
        }
    }
}
