/*
 * Encodes a read request that carries only a CharCode, so the output is that single value with no
 * header or padding.
 */
using System;

namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    public class DiscRdCharReq : IEncodable
    {
        public byte CharCode { get; private set; }

        public DiscRdCharReq(byte charCode)
        {
            CharCode = charCode;
        }

        public DataBlock Encode()
        {
            var output = new DataBlock();
            while ((output.Count % 1) != 0)
            {
                output.Add((Byte)0);
            }
            output.Add(CharCode);
            return output;
        }
    }
}
