/*
 * Encodes and decodes a control-point request and response, each made of an opcode byte, plus a
 * response byte for the response, followed by a value aligned to 4. The request value holds one of
 * three alternatives, a 32-bit, 8-bit or 16-bit number, chosen by which constructor built it, and
 * Encode writes only that alternative. Decoding a value reads all three interpretations from the
 * same start, because the byte form carries no marker of which one applies.
 */
using System;
using System.Linq;

namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    public class CppCtnlPtReq : IEncodable
    {
        public static Int32 Alignment
        {
            get
            {
                // Equals CppCtnlPtReqVal.Alignment, 4, because the value is the most strictly
                // aligned member.
                return Math.Max(Math.Max(1, 1), CppCtnlPtReqVal.Alignment);
            }
        }

        public Byte OpCode {get; private set;}
        public CppCtnlPtReqVal Value {get; private set;}

        public CppCtnlPtReq(Byte opCode, CppCtnlPtReqVal value)
        {
            OpCode = opCode;
            Value = value;
        }

        public CppCtnlPtReq(Byte[] data, ref Int32 offset)
        {
            OpCode = Utility.ReadUInt8(data, offset++);
            // Rounds offset up to a multiple of 4 after the opcode: with a start of 0 the opcode
            // sits at 0 and the value is read from 4.
            offset = (offset + CppCtnlPtReqVal.Alignment - 1) / CppCtnlPtReqVal.Alignment * CppCtnlPtReqVal.Alignment; ;
            Value = new CppCtnlPtReqVal(data, ref offset);
        }

        public DataBlock Encode()
        {
            DataBlock dataBlock = new DataBlock();
            while (dataBlock.Count % 1 != 0)
            {
                dataBlock.Add((Byte)(0x00));
            }
            dataBlock.Add(OpCode);
            // Inserts three zero bytes after the opcode so the value begins at 4, matching the
            // reading constructor.
            while (dataBlock.Count % CppCtnlPtReqVal.Alignment != 0)
            {
                dataBlock.Add((Byte)(0x00));
            }
            dataBlock.Add(Value.Encode());
            // Pads the total to a multiple of 4: a one-byte SensorLoc ends at 5 and is padded to
            // 8, while a four-byte CumulVal already ends at 8.
            while (dataBlock.Count % CppCtnlPtReq.Alignment != 0)
            {
                dataBlock.Add((Byte)(0x00));
            }
            return dataBlock;
        }
    }

    public class CppCtnlPtReqVal : IEncodable
    {
        public static Int32 Alignment
        {
            get
            {
                return 4;
            }
        }

        /// <summary>
        /// Records which constructor built the instance; Encode switches on it to choose which
        /// property to write, and the other two properties stay 0.
        /// </summary>
        private cValType mValType;

        public UInt32 CumulVal {get; private set;}
        public Byte SensorLoc {get; private set;}
        public UInt16 OtherUint16 {get; private set;}

        public CppCtnlPtReqVal(UInt32 cumulVal)
        {
            mValType = cValType.cumulVal;
            CumulVal = cumulVal;
            SensorLoc = 0;
            OtherUint16 = 0;
        }

        public CppCtnlPtReqVal(Byte sensorLoc)
        {
            mValType = cValType.sensorLoc;
            SensorLoc = sensorLoc;
            CumulVal = 0;
            OtherUint16 = 0;
        }

        public CppCtnlPtReqVal(UInt16 otherUint16)
        {
            mValType = cValType.otherUint16;
            OtherUint16 = otherUint16;
            CumulVal = 0;
            SensorLoc = 0;
        }

        /// <summary>
        /// Reads CumulVal from offset rounded up to 4, SensorLoc at offset itself and OtherUint16
        /// from offset rounded up to 2, all over the same bytes. Each read sits in its own try with
        /// an empty catch, so a read that throws, such as one past the end of a short array, leaves
        /// that property at 0 while the others still load. None of these reads changes offset.
        /// </summary>
        public CppCtnlPtReqVal(Byte[] data, ref Int32 offset)
        {
            try
            {
                Int32 alignedOffset = (offset + 3) / 4 * 4;
                CumulVal = Utility.ReadUInt32LittleEndian(data, alignedOffset);
            }
            catch
            {
            }
            try
            {
                SensorLoc = Utility.ReadUInt8(data, offset);
            }
            catch
            {
            }
            try
            {
                Int32 alignedOffset = (offset + 1) / 2 * 2;
                OtherUint16 = Utility.ReadUInt16LittleEndian(data, alignedOffset);
            }
            catch
            {
            }
        }

        public DataBlock Encode()
        {
            DataBlock dataBlock = new DataBlock();
            DataBlock currDataBlock = new DataBlock();
            // Only the alternative recorded in mValType is appended, giving 4, 1 or 2 value bytes
            // for CumulVal, SensorLoc or OtherUint16.
            switch (mValType)
            {
                case cValType.cumulVal:
                    currDataBlock.Add(CumulVal);
                    break;
                case cValType.sensorLoc:
                    currDataBlock.Add(SensorLoc);
                    break;
                case cValType.otherUint16:
                    currDataBlock.Add(OtherUint16);
                    break;
            }
            dataBlock.Add(currDataBlock);
            for (Int32 i = currDataBlock.Count; i < 0; i++)
            {
                dataBlock.Add((Byte)(0x00));
            }
            return dataBlock;
        }

        private enum cValType
        {
            cumulVal,
            sensorLoc,
            otherUint16,
        }
    }

    public class CppCtnlPtRsp : IEncodable
    {
        public static Int32 Alignment
        {
            get
            {
                // The larger of 1 and CppCtnlPtRspVal.Alignment, so the whole response aligns like
                // its value.
                return Math.Max(Math.Max(Math.Max(1, 1), 1), CppCtnlPtRspVal.Alignment);
            }
        }

        public Byte ReqOpCode {get; private set;}
        public Byte RespValue {get; private set;}
        public CppCtnlPtRspVal Value {get; private set;}

        public CppCtnlPtRsp(Byte reqOpCode, Byte respValue, CppCtnlPtRspVal value)
        {
            ReqOpCode = reqOpCode;
            RespValue = respValue;
            Value = value;
        }

        public CppCtnlPtRsp(Byte[] data, ref Int32 offset)
        {
            ReqOpCode = Utility.ReadUInt8(data, offset++);
            RespValue = Utility.ReadUInt8(data, offset++);
            // With a zero start the two leading bytes take positions 0 and 1; offset is then
            // rounded up to a multiple of the value's alignment before the value is read.
            offset = (offset + CppCtnlPtRspVal.Alignment - 1) / CppCtnlPtRspVal.Alignment * CppCtnlPtRspVal.Alignment; ;
            Value = new CppCtnlPtRspVal(data, ref offset);
        }

        public DataBlock Encode()
        {
            DataBlock dataBlock = new DataBlock();
            while (dataBlock.Count % 1 != 0)
            {
                dataBlock.Add((Byte)(0x00));
            }
            dataBlock.Add(ReqOpCode);
            while (dataBlock.Count % 1 != 0)
            {
                dataBlock.Add((Byte)(0x00));
            }
            dataBlock.Add(RespValue);
            // Zero bytes after RespValue bring Count to a multiple of the value's alignment, the
            // same position the reading constructor rounds to.
            while (dataBlock.Count % CppCtnlPtRspVal.Alignment != 0)
            {
                dataBlock.Add((Byte)(0x00));
            }
            dataBlock.Add(Value.Encode());
            while (dataBlock.Count % CppCtnlPtRsp.Alignment != 0)
            {
                dataBlock.Add((Byte)(0x00));
            }
            return dataBlock;
        }
    }
}
