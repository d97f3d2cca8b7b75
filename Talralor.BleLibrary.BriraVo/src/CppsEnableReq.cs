/*
 * Encodes an enable request as the Conidx byte, a zero pad byte, then the 16-bit PrflNtfIndCfg on
 * an even boundary.
 */
using System;

namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    public class CppsEnableReq : IEncodable
    {        
        private byte conidx;
        private ushort prflNtfIndCfg;                
        public byte Conidx
        {
            get { return conidx; }
            private set { conidx = value; }
        }
        public ushort PrflNtfIndCfg
        {
            get { return prflNtfIndCfg; }
            private set { prflNtfIndCfg = value; }
        }
                
        public CppsEnableReq(byte conidx, ushort prflNtfIndCfg)
        {
            this.Conidx = conidx;
            this.PrflNtfIndCfg = prflNtfIndCfg;
        }
        public DataBlock Encode()
        {
            DataBlock bytedatablock1 = new DataBlock();
            // Count is 0 here, and any count modulo 1 is 0, so this loop never pads.
            while ((bytedatablock1.Count % 1) != 0)
            {
                bytedatablock1.Add((byte)0);
            }
            bytedatablock1.Add((byte)this.Conidx);
            // After Conidx the count is 1, so one zero byte is added and the 16-bit field starts
            // at position 2.
            while ((bytedatablock1.Count % 2) != 0)
            {
                bytedatablock1.Add((byte)0);
            }
            bytedatablock1.Add((UInt16)this.PrflNtfIndCfg);
            return bytedatablock1;
        }
}
}
