/*
 * Holds a control point response made of two byte fields and a 16-bit SuppLoc, and converts it to
 * and from a byte layout in which the 16-bit field starts on an even offset. The decoding
 * constructor reads from a shared buffer and moves the caller's offset forward, so several
 * structures can be decoded one after another. Encode builds the same layout from an empty block
 * and pads the end to Alignment.
 */
using System;
using System.Linq;

namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    public class CscpScCtnlPtRsp : IEncodable
    {
        /// <summary>
        /// This evaluates to 2, the widest alignment among the three fields.
        /// </summary>
        public static int Alignment => Math.Max(Math.Max(Math.Max(1, 1), 1), 2);
        public byte ReqOpCode { get; private set; }
        public byte RespValue { get; private set; }
        public UInt16 SuppLoc { get; private set; }

        public CscpScCtnlPtRsp(byte reqOpCode, byte respValue, UInt16 suppLoc)
        {
            ReqOpCode = reqOpCode;
            RespValue = respValue;
            SuppLoc = suppLoc;
        }
        public CscpScCtnlPtRsp(byte[] data, ref int offset)
        {
            ReqOpCode = Utility.ReadUInt8(data, offset);
            offset = offset + 1;
            RespValue = Utility.ReadUInt8(data, offset);
            offset = offset + 1;
            // Integer division rounds the offset up to an even number. For example, from start
            // offset 5 the two bytes sit at 5 and 6, offset 7 becomes 8, SuppLoc is read from 8
            // and 9, and the offset ends at 10.
            offset = ((offset + 1) / 2) * 2;
            SuppLoc = Utility.ReadUInt16LittleEndian(data, offset);
            offset = offset + 2;
        }


        public DataBlock Encode()
        {
            var output = new DataBlock();
            while ((output.Count % 1) != 0)
            {
                output.Add((Byte)0);
            }
            output.Add(ReqOpCode);
            while ((output.Count % 1) != 0)
            {
                output.Add((Byte)0);
            }
            output.Add(RespValue);
            // After the two byte fields Count is 2, which is already even, so SuppLoc follows them
            // directly.
            while ((output.Count % 2) != 0)
            {
                output.Add((Byte)0);
            }
            output.Add(SuppLoc);
            while ((output.Count % Alignment) != 0)
            {
                output.Add((Byte)0);
            }
            return output;
        }
    }
}
