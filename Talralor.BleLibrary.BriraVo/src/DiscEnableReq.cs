/*
 * Encodes an enable request: a ConType byte, zero padding up to DiscDisContent.Alignment, then the
 * encoded DiscDisContent. Only encoding is provided.
 */
using System;

namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    public class DiscEnableReq : IEncodable
    {
        public byte ConType { get; private set; }
        public DiscDisContent Dis { get; private set; }

        public DiscEnableReq(byte conType, DiscDisContent dis)
        {
            ConType = conType;
            Dis = dis;
        }


        public DataBlock Encode()
        {
            var output = new DataBlock();
            while ((output.Count % 1) != 0)
            {
                output.Add((Byte)0);
            }
            output.Add(ConType);
            // If DiscDisContent.Alignment were 4, three zero bytes would follow ConType; with an
            // alignment of 1 none would be added.
            while ((output.Count % DiscDisContent.Alignment) != 0)
            {
                output.Add((Byte)0);
            }
            output.Add(Dis.Encode());
            return output;
        }
    }
}
