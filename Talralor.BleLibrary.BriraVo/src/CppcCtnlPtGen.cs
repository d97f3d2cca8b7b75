/*
 * Wraps the control-point request and response and an enable request and response in an outer
 * layer that puts one leading byte ahead of the inner structure and pads or rounds to that
 * structure's Alignment before it. The request classes only encode, and the response classes only
 * decode from a byte array at a ref offset.
 */
using System;

namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    public class CppcCtnlPtCfgReq : IEncodable
    {
        public Byte Operation {get; private set;}
        public CppCtnlPtReq CtnlPt {get; private set;}

        public CppcCtnlPtCfgReq(Byte operation, CppCtnlPtReq ctnlPt)
        {
            Operation = operation;
            CtnlPt = ctnlPt;
        }

        public DataBlock Encode()
        {
            DataBlock dataBlock = new DataBlock();
            while (dataBlock.Count % 1 != 0)
            {
                dataBlock.Add((Byte)(0x00));
            }
            dataBlock.Add(Operation);
            // The inner request aligns to 4, so three zero bytes follow Operation and the encoded
            // request starts at 4.
            while (dataBlock.Count % CppCtnlPtReq.Alignment != 0)
            {
                dataBlock.Add((Byte)(0x00));
            }
            dataBlock.Add(CtnlPt.Encode());
            return dataBlock;
        }
    }

    public class CppcCtnlPtRsp
    {
        public CppCtnlPtRsp Rsp {get; private set;}

        public CppcCtnlPtRsp(Byte[] data, ref Int32 offset)
        {
            // Rounds offset up to the response's alignment before any byte is read, so a response
            // starting at an unaligned index skips to the next boundary.
            offset = (offset + CppCtnlPtRsp.Alignment - 1) / CppCtnlPtRsp.Alignment * CppCtnlPtRsp.Alignment; ;
            Rsp = new CppCtnlPtRsp(data, ref offset);
        }
    }

    public class CppcEnableReq : IEncodable
    {
        public Byte ConType {get; private set;}
        public CppcCpsContent Cps {get; private set;}

        public CppcEnableReq(Byte conType, CppcCpsContent cps)
        {
            ConType = conType;
            Cps = cps;
        }

        public DataBlock Encode()
        {
            DataBlock dataBlock = new DataBlock();
            while (dataBlock.Count % 1 != 0)
            {
                dataBlock.Add((Byte)(0x00));
            }
            dataBlock.Add(ConType);
            // Pads after ConType up to CppcCpsContent.Alignment, the same position CppcEnableRsp
            // rounds offset to before reading its Cps.
            while (dataBlock.Count % CppcCpsContent.Alignment != 0)
            {
                dataBlock.Add((Byte)(0x00));
            }
            dataBlock.Add(Cps.Encode());
            return dataBlock;
        }
    }

    public class CppcEnableRsp
    {
        public Byte Status {get; private set;}
        public CppcCpsContent Cps {get; private set;}

        public CppcEnableRsp(Byte[] data, ref Int32 offset)
        {
            Status = Utility.ReadUInt8(data, offset++);
            // Status takes one byte, and offset is then rounded up to CppcCpsContent.Alignment
            // before the nested content is read.
            offset = (offset + CppcCpsContent.Alignment - 1) / CppcCpsContent.Alignment * CppcCpsContent.Alignment; ;
            Cps = new CppcCpsContent(data, ref offset);
        }
    }
}
