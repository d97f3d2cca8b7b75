/*
 * Encodes an enable request: a Conidx byte followed by two 16-bit notification configuration
 * values, each starting at an even offset. Only encoding is provided.
 */
using System;

namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    public class CscpsEnableReq : IEncodable
    {
        public byte Conidx { get; private set; }
        public UInt16 CscMeasNtfCfg { get; private set; }
        public UInt16 ScCtnlPtNtfCfg { get; private set; }

        public CscpsEnableReq(byte conidx, UInt16 cscMeasNtfCfg, UInt16 scCtnlPtNtfCfg)
        {
            Conidx = conidx;
            CscMeasNtfCfg = cscMeasNtfCfg;
            ScCtnlPtNtfCfg = scCtnlPtNtfCfg;
        }


        public DataBlock Encode()
        {
            var output = new DataBlock();
            while ((output.Count % 1) != 0)
            {
                output.Add((Byte)0);
            }
            output.Add(Conidx);
            // After the one-byte Conidx, Count is 1, so one zero byte is added and CscMeasNtfCfg
            // starts at offset 2.
            while ((output.Count % 2) != 0)
            {
                output.Add((Byte)0);
            }
            output.Add(CscMeasNtfCfg);
            // Count is 4 after the first 16-bit value, so the second one follows directly and the
            // request is six bytes long.
            while ((output.Count % 2) != 0)
            {
                output.Add((Byte)0);
            }
            output.Add(ScCtnlPtNtfCfg);
            return output;
        }
    }
}
