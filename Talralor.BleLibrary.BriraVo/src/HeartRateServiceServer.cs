namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    using System;

    /// <summary>
    /// Send indication about Heart Rate Measurement
    /// </summary>
    public class HrpsCfgIndntfInd
    {
        /// <summary>
        /// Connection index
        /// </summary>
        public byte Conidx { get; private set; }
        
        /// <summary>
        /// Value
        /// </summary>
        public ushort CfgVal { get; private set; }
        
        /// <summary>
        /// Creates a new instance of the <see cref="HrpsCfgIndntfInd"/> class.
        /// </summary>
        /// <param name="data">Data to decode.</param>
        /// <param name="offset">Array offset on which the decoding will start.</param>
        public HrpsCfgIndntfInd(byte[] data, ref int offset)
        {
            this.Conidx = Utility.ReadUInt8(data, offset++);
            // Conidx occupies one byte, so for an even start a pad byte is skipped before the
            // 16-bit CfgVal: offsets 0, then 2–3, for four bytes in total.
            offset = ((offset + 1) / 2) * 2;
            this.CfgVal = Utility.ReadUInt16LittleEndian(data, offset);
            // The offset is advanced past CfgVal so that a caller decoding further fields
            // continues after it.
            offset = offset + 2;
        }
    }

    /// <summary>
    /// Database configuration
    /// </summary>
    public class HrpsDbCfg : IEncodable
    {
        /// <summary>
        /// Sensor features
        /// </summary>
        public byte Features { get; private set; }
        
        /// <summary>
        /// Body sensor location value
        /// </summary>
        public byte BodySensorLoc { get; private set; }
        
        /// <summary>
        /// Creates a new instance of the <see cref="HrpsDbCfg"/> class.
        /// </summary>
        /// <param name="features">Used to initialize <see cref="P:Features"/>.</param>
        /// <param name="bodySensorLoc">Used to initialize <see cref="P:BodySensorLoc"/>.</param>
        public HrpsDbCfg(byte features, byte bodySensorLoc)
        {
            this.Features = features;
            this.BodySensorLoc = bodySensorLoc;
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
            
            // Two adjacent bytes with no padding, so the encoded block is always two bytes long.
            data.Add(this.Features);
            while((data.Count % 1) != 0)
            {
                data.Add((byte)0);
            }
            
            data.Add(this.BodySensorLoc);
	        return data;
        }
    }

    /// <summary>
    /// Heart Rate Service enable request
    /// </summary>
    public class HrpsEnableReq : IEncodable
    {
        /// <summary>
        /// Connection index
        /// </summary>
        public byte Conidx { get; private set; }
        
        /// <summary>
        /// Heart Rate Measurement characteristic configuration
        /// </summary>
        public ushort HrMeasNtf { get; private set; }
        
        /// <summary>
        /// Creates a new instance of the <see cref="HrpsEnableReq"/> class.
        /// </summary>
        /// <param name="conidx">Used to initialize <see cref="P:Conidx"/>.</param>
        /// <param name="hrMeasNtf">Used to initialize <see cref="P:HrMeasNtf"/>.</param>
        public HrpsEnableReq(byte conidx, ushort hrMeasNtf)
        {
            this.Conidx = conidx;
            this.HrMeasNtf = hrMeasNtf;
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
            
            data.Add(this.Conidx);
            // One pad byte follows Conidx so HrMeasNtf lands on offset 2; the block is four bytes.
            while((data.Count % 2) != 0)
            {
                data.Add((byte)0);
            }
            
            data.Add(this.HrMeasNtf);
	        return data;
        }
    }

    /// <summary>
    /// Heart Rate Service enable confirmation
    /// </summary>
    public class HrpsEnableRsp
    {
        /// <summary>
        /// Connection index
        /// </summary>
        public byte Conidx { get; private set; }
        
        /// <summary>
        /// Status
        /// </summary>
        public byte Status { get; private set; }
        
        /// <summary>
        /// Creates a new instance of the <see cref="HrpsEnableRsp"/> class.
        /// </summary>
        /// <param name="data">Data to decode.</param>
        /// <param name="offset">Array offset on which the decoding will start.</param>
        public HrpsEnableRsp(byte[] data, ref int offset)
        {
            this.Conidx = Utility.ReadUInt8(data, offset++);
            this.Status = Utility.ReadUInt8(data, offset++);
        }
    }

    /// <summary>
    /// Energy Expanded reset notification
    /// </summary>
    public class HrpsEnergyExpResetInd
    {
        /// <summary>
        /// Connection index
        /// </summary>
        public byte Conidx { get; private set; }
        
        /// <summary>
        /// Creates a new instance of the <see cref="HrpsEnergyExpResetInd"/> class.
        /// </summary>
        /// <param name="data">Data to decode.</param>
        /// <param name="offset">Array offset on which the decoding will start.</param>
        public HrpsEnergyExpResetInd(byte[] data, ref int offset)
        {
            this.Conidx = Utility.ReadUInt8(data, offset++);
        }
    }

    /// <summary>
    /// Send heart rate measurement
    /// </summary>
    public class HrpsMeasSendReq : IEncodable
    {
        /// <summary>
        /// Heart rate measurement structure
        /// </summary>
        public HrsHrMeas MeasVal { get; private set; }
        
        /// <summary>
        /// Creates a new instance of the <see cref="HrpsMeasSendReq"/> class.
        /// </summary>
        /// <param name="measVal">Used to initialize <see cref="P:MeasVal"/>.</param>
        public HrpsMeasSendReq(HrsHrMeas measVal)
        {
            this.MeasVal = measVal;
        }
        
        /// <summary>
        /// Encodes the current object to a byte array.
        /// </summary>
        /// <returns>DataBlock containing the encoded current object.</returns>
        public DataBlock Encode()
        {
	        DataBlock data = new DataBlock();
            // The block is empty at this point, so the padding loop adds nothing and the
            // measurement starts at offset 0.
            while((data.Count % HrsHrMeas.Alignment) != 0)
            {
                data.Add((byte)0);
            }
            
            // Any trailing padding comes from HrsHrMeas.Encode, which rounds its own size up to
            // its alignment.
            data.Add(this.MeasVal.Encode());
	        return data;
        }
    }

    /// <summary>
    /// Confirm heart rate measurement sending request
    /// </summary>
    public class HrpsMeasSendRsp
    {
        /// <summary>
        /// Status
        /// </summary>
        public byte Status { get; private set; }
        
        /// <summary>
        /// Creates a new instance of the <see cref="HrpsMeasSendRsp"/> class.
        /// </summary>
        /// <param name="data">Data to decode.</param>
        /// <param name="offset">Array offset on which the decoding will start.</param>
        public HrpsMeasSendRsp(byte[] data, ref int offset)
        {
            this.Status = Utility.ReadUInt8(data, offset++);
        }
    }
}
